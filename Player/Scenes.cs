// The scenes of the game, built in code as Unity would load them from scene files. One builder per
// scene (the other files of this class); this part registers them and holds the small helpers
// they share. UI positions are screen points (the Canvas spans 1920 x 1080); the world's map sits
// near screen (0, 0) in the stand-in's top-down camera, so the UI keeps clear of that corner.
using System.Linq;
using Assets.Script;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        public const string Title = "Title";
        public const string Game = "test2";
        public const string UIBlockTest = "UIBlockTest";
        public const string ColorPickerDemo = "ColorPickerDemo";

        public static void Register()
        {
            Runner.RegisterScene(Title, BuildTitle);
            Runner.RegisterScene(Game, BuildGame);
            Runner.RegisterScene(UIBlockTest, BuildUIBlockTest);
            Runner.RegisterScene(ColorPickerDemo, BuildColorPickerDemo);
        }

        // What `screen` says about a world object of the game: its map node, the model a damaged
        // raft tile shows, and the slots a pillar shows toward the tiles it holds.
        public static string DescribeWorld(GameObject go)
        {
            if (GameManager.Map == null || GameManager.Map.Graph == null)
            {
                return "";
            }
            var node = "node " + go.transform.position.GetNode();
            var broken = go.GetComponent<BrokenRender>();
            if (broken != null && !broken.perfectObject.activeSelf)
            {
                return node + (broken.brokenObject1.activeSelf ? ", Broken1" : ", Broken");
            }
            var pillar = go.GetComponent<Pillar>();
            if (pillar != null)
            {
                return node + string.Concat(pillar.slots.Where(s => s.gameObject.activeSelf).Select(s => ", " + s.name));
            }
            return node;
        }

        static GameObject Node(string name, Transform parent)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        static GameObject Node(string name, Transform parent, Vector3 localPosition)
        {
            var go = Node(name, parent);
            go.transform.localPosition = localPosition;
            return go;
        }

        static Camera MainCamera(string name, Vector3 position, Vector3 euler)
        {
            var go = new GameObject(name);
            go.tag = "MainCamera";
            go.transform.position = position;
            go.transform.eulerAngles = euler;
            return go.AddComponent<Camera>();
        }

        static EventSystem MakeEventSystem()
        {
            return new GameObject("EventSystem").AddComponent<EventSystem>();
        }

        static Canvas MakeCanvas(string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = LayerMask.NameToLayer("UI");
            var rt = (RectTransform)go.transform;
            rt.position = new Vector3(960, 540, 0);
            rt.sizeDelta = new Vector2(1920, 1080);
            var canvas = go.AddComponent<Canvas>();
            go.AddComponent<GraphicRaycaster>();
            return canvas;
        }

        // A UI object at screen point (x, y) with size (w, h).
        static GameObject Rect(string name, Transform parent, float x, float y, float w, float h)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = LayerMask.NameToLayer("UI");
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.position = new Vector3(x, y, 0);
            rt.sizeDelta = new Vector2(w, h);
            return go;
        }

        static GameObject Panel(string name, Transform parent, float x, float y, float w, float h)
        {
            var go = Rect(name, parent, x, y, w, h);
            go.AddComponent<Image>();
            return go;
        }

        static Text Label(string name, Transform parent, float x, float y, float w, float h, string text)
        {
            var t = Rect(name, parent, x, y, w, h).AddComponent<Text>();
            t.text = text;
            return t;
        }

        // A button with a "Text" label child, or with an icon sprite when label is null.
        static Button MakeButton(string name, Transform parent, float x, float y, float w, float h, string label, UnityAction onClick)
        {
            var go = Panel(name, parent, x, y, w, h);
            if (label == null)
            {
                go.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/" + name);
            }
            else
            {
                Label("Text", go.transform, x, y, w, h, label);
            }
            var button = go.AddComponent<Button>();
            button.onClick.AddListener(onClick);
            return button;
        }

        static Toggle MakeToggle(string name, Transform parent, float x, float y, string label, bool isOn, UnityAction<bool> onValueChanged)
        {
            var go = Panel(name, parent, x, y, 200, 40);
            Label("Label", go.transform, x, y, 200, 40, label);
            var toggle = go.AddComponent<Toggle>();
            toggle.isOn = isOn;
            toggle.onValueChanged.AddListener(onValueChanged);
            return toggle;
        }

        static GameObject Cube(string name, Vector3 position, Vector3 size)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<MeshRenderer>();
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            return go;
        }
    }
}
