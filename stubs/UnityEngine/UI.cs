// Stand-in for the Unity engine: UnityEngine.UI (graphics, buttons, toggles, input fields, scroll
// rects and the graphic raycaster). Nothing is drawn: the `screen` command prints the graphics
// (UICommands.Describe) and the typed commands press, toggle, type and hover (UICommands).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public bool raycastTarget { get; set; } = true;
    }

    public class Text : Graphic
    {
        string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        internal bool Usable => interactable && enabled && gameObject.activeInHierarchy;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Usable)
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        bool m_IsOn;

        // Setting a new value calls onValueChanged with it.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Usable)
                isOn = !isOn;
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public SubmitEvent onEndEdit = new SubmitEvent();

        // The child Text that shows the text, as in Unity.
        public Text textComponent;

        string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set
            {
                m_Text = value ?? "";
                if (textComponent != null)
                    textComponent.text = m_Text;
            }
        }

        public bool wasCanceled { get; internal set; }

        public bool isFocused { get; internal set; }

        public void ActivateInputField()
        {
            isFocused = true;
            wasCanceled = false;
        }

        // Ends an edit as Enter (canceled false) or Escape (canceled true) does.
        internal void EndEdit(bool canceled)
        {
            isFocused = false;
            wasCanceled = canceled;
            onEndEdit.Invoke(m_Text);
        }
    }

    public enum CanvasUpdate
    {
        Layout = 1,
    }

    public class ScrollRect : UIBehaviour
    {
        // Layout is not computed by the stand-in: children keep the positions they are given.
        public void Rebuild(CanvasUpdate executing)
        {
        }
    }

    public class GraphicRaycaster : UIBehaviour
    {
        // Appends every active raycast-target graphic under this canvas whose rect (world position
        // +/- sizeDelta/2 in x and y) holds eventData.position, topmost (drawn last) first.
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if (!gameObject.activeInHierarchy)
                return;
            var drawn = new List<Graphic>();
            Collect(transform, drawn);
            var p = eventData.position;
            for (int i = drawn.Count - 1; i >= 0; i--)
            {
                var g = drawn[i];
                if (!g.enabled || !g.raycastTarget)
                    continue;
                var center = g.transform.position;
                var rt = g.transform as RectTransform;
                var size = rt != null ? rt.sizeDelta : new Vector2(0f, 0f);
                if (Math.Abs(p.x - center.x) <= size.x / 2f && Math.Abs(p.y - center.y) <= size.y / 2f)
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }

        // Active graphics in drawing order: parents before children, siblings in order.
        static void Collect(Transform t, List<Graphic> drawn)
        {
            var g = t.GetComponent<Graphic>();
            if (g != null)
                drawn.Add(g);
            for (int i = 0; i < t.childCount; i++)
            {
                var child = t.GetChild(i);
                if (child.gameObject.activeSelf)
                    Collect(child, drawn);
            }
        }
    }

    // Hooks for the typed commands and the `screen` command. Each returns whether something took
    // the input (false: the object is inactive, has nothing for it or is not interactable).
    internal static class UICommands
    {
        static bool Live(Component c) =>
            c.gameObject.activeInHierarchy && (!(c is Behaviour) || ((Behaviour)c).enabled);

        static List<T> Handlers<T>(GameObject go) where T : class
        {
            var list = new List<T>();
            foreach (var c in go.GetComponents<Component>())
                if (c is T && Live(c))
                    list.Add(c as T);
            return list;
        }

        // A click on go: goes to the nearest object from go up its parents with a click handler
        // (Button, Toggle, EventTrigger or a script), as Unity's event system does.
        internal static bool Press(GameObject go)
        {
            if (!go.activeInHierarchy)
                return false;
            var data = new PointerEventData(EventSystem.current);
            for (var t = go.transform; t != null; t = t.parent)
            {
                var handlers = Handlers<IPointerClickHandler>(t.gameObject);
                if (handlers.Count == 0)
                    continue;
                foreach (var h in handlers)
                    h.OnPointerClick(data);
                return true;
            }
            return false;
        }

        internal static bool SetToggle(GameObject go, bool on)
        {
            var toggle = go.GetComponent<Toggle>();
            if (toggle == null || !toggle.Usable)
                return false;
            toggle.isOn = on;
            return true;
        }

        // Types text into the input field and ends the edit with Enter.
        internal static bool Type(GameObject go, string text)
        {
            var field = go.GetComponent<InputField>();
            if (field == null || !field.Usable)
                return false;
            field.text = text;
            field.EndEdit(false);
            return true;
        }

        // Ends the input field's edit with Escape.
        internal static bool Cancel(GameObject go)
        {
            var field = go.GetComponent<InputField>();
            if (field == null || !field.Usable)
                return false;
            field.EndEdit(true);
            return true;
        }

        // The pointer entering (or leaving) go from outside: go and each of its parents get
        // OnPointerEnter (OnPointerExit), as Unity's event system sends them.
        internal static bool Hover(GameObject go, bool enter)
        {
            if (!go.activeInHierarchy)
                return false;
            var data = new PointerEventData(EventSystem.current);
            bool any = false;
            for (var t = go.transform; t != null; t = t.parent)
            {
                if (enter)
                {
                    foreach (var h in Handlers<IPointerEnterHandler>(t.gameObject))
                    {
                        h.OnPointerEnter(data);
                        any = true;
                    }
                }
                else
                {
                    foreach (var h in Handlers<IPointerExitHandler>(t.gameObject))
                    {
                        h.OnPointerExit(data);
                        any = true;
                    }
                }
            }
            return any;
        }

        // What the graphic shows: a Text's text, an Image's sprite name.
        internal static string Describe(Graphic g)
        {
            var text = g as Text;
            if (text != null)
                return text.text;
            var image = g as Image;
            if (image != null && image.color != Color.white)
                return (image.sprite != null ? image.sprite.name + " " : "") + image.color;
            if (image != null)
                return image.sprite != null ? image.sprite.name : null;
            return "";
        }
    }
}
