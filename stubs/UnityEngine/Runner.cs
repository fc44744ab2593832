// Stand-in for the Unity engine: the player loop. It keeps the scene's objects, sends the messages
// in Unity's order, runs coroutines, destroys and loads scenes at the end of a frame, and plays
// typed commands (DESIGN.md, "Typed commands"); `screen` prints what a person would see and hear.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Runner
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static bool building;
        static string pendingScene;
        internal static bool AssetMode;
        internal static bool Quit;

        public static TextWriter Output = Console.Out;
        public static readonly List<string> Errors = new List<string>();
        // Set by the start: a line about a world object for `screen` (its map node).
        public static Func<GameObject, string> DescribeWorld = go => "";

        public static string SceneName { get; private set; } = "";

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            if (objects.Count > 256 && objects.Count(o => o.destroyed) > objects.Count / 2) objects.RemoveAll(o => o.destroyed);
            return objects.Where(o => !o.destroyed).ToArray();
        }

        static MonoBehaviour[] Behaviours()
        {
            return SceneObjects().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
        }

        // Sends Awake/OnEnable/OnDisable where an object's or component's active state changed.
        internal static void Activate(GameObject go)
        {
            if (building || go.isAsset || go.destroyed) return;
            foreach (var g in Subtree(go)) Sync(g);
        }

        static List<GameObject> Subtree(GameObject go)
        {
            var list = new List<GameObject> { go };
            for (int i = 0; i < list.Count; i++)
                list.AddRange(list[i].transform.children.Select(c => c.gameObject));
            return list;
        }

        static void Sync(GameObject g)
        {
            foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.destroyed) continue;
                bool active = g.activeInHierarchy;
                if (active && !mb.awoken)
                {
                    mb.awoken = true;
                    mb.Call("Awake");
                }
                bool on = mb.enabled && g.activeInHierarchy && !mb.destroyed;
                if (on && !mb.messagesOn)
                {
                    mb.messagesOn = true;
                    mb.Call("OnEnable");
                }
                else if (!on && mb.messagesOn)
                {
                    mb.messagesOn = false;
                    mb.Call("OnDisable");
                }
                if (!g.activeInHierarchy) mb.StopAllCoroutines();
            }
        }

        internal static void ScheduleDestroy(Object obj, float when) { doomed.Add(new KeyValuePair<Object, float>(obj, when)); }

        // Builds a scene now, in place of the current one.
        public static void LoadScene(string name)
        {
            Action build;
            if (!scenes.TryGetValue(name, out build)) throw new ArgumentException("No scene named " + name);
            foreach (var go in SceneObjects().Where(o => o.transform.parent == null)) go.DestroyNow();
            objects.Clear();
            doomed.Clear();
            SceneName = name;
            Quit = false;
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            foreach (var go in objects.ToArray())
                if (!go.destroyed) Sync(go);
        }

        internal static void RequestScene(string name) { pendingScene = name; }

        // One frame: time, Start, OnMouseOver, Update, coroutines, LateUpdate, OnGUI, then destroys and scene loads.
        public static void Frame()
        {
            Time.Advance();
            Input.BeginFrame();
            var all = Behaviours();
            foreach (var mb in all)
                if (mb.messagesOn && !mb.started && !mb.destroyed)
                {
                    mb.started = true;
                    mb.Call("Start");
                }
            MouseOver();
            // No FixedUpdate or physics step runs anywhere in this loop, unlike Unity's player
            // loop.
            Send(all, "Update");
            foreach (var co in all.SelectMany(b => b.coroutines).ToArray())
                if (co.Ready()) co.Step();
            Send(all, "LateUpdate");
            GUI.Drawn.Clear();
            Send(all, "OnGUI");
            EndFrame();
        }

        static void Send(MonoBehaviour[] all, string message)
        {
            foreach (var mb in all)
                if (mb.messagesOn && mb.started && !mb.destroyed) mb.Call(message);
        }

        static void MouseOver()
        {
            RaycastHit hit;
            var cam = Camera.main;
            if (cam == null || !Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit)) return;
            // Only OnMouseOver is sent, to the object hit nearest under the cursor. Unity also
            // sends OnMouseEnter, OnMouseExit, OnMouseDown and the rest of that family.
            foreach (var mb in hit.collider.gameObject.components.OfType<MonoBehaviour>().ToArray())
                if (mb.messagesOn && mb.Has("OnMouseOver")) mb.Call("OnMouseOver");
        }

        static void EndFrame()
        {
            var due = doomed.Where(d => d.Value <= Time.time).ToArray();
            doomed.RemoveAll(d => d.Value <= Time.time);
            foreach (var d in due) d.Key.DestroyNow();
            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                LoadScene(name);
            }
        }

        // Plays typed commands until `quit`, the end of input or Application.Quit.
        public static void Run(TextReader input)
        {
            Quit = false;
            string line;
            while (!Quit && (line = input.ReadLine()) != null)
                Execute(line);
        }

        public static void Execute(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) return;
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                Command(parts[0].ToLowerInvariant(), arg);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidOperationException)
            {
                Output.WriteLine("! " + e.Message);
            }
        }

        static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        static void Command(string cmd, string arg)
        {
            switch (cmd)
            {
                case "wait":
                    Wait(Number(arg));
                    break;
                case "key":
                    Input.Press(ParseKey(arg), true);
                    Frame();
                    Input.Press(ParseKey(arg), false);
                    Frame();
                    break;
                case "hold":
                case "release":
                    Input.Press(ParseKey(arg), cmd == "hold");
                    Frame();
                    break;
                case "click":
                case "rightclick":
                    Command("key", cmd == "click" ? "Mouse0" : "Mouse1");
                    break;
                case "mouse":
                    var xy = arg.Split(' ');
                    Input.MoveMouse(Number(xy[0]), Number(xy[1]));
                    Frame();
                    break;
                case "scroll":
                    Input.scroll = Number(arg);
                    Frame();
                    Input.scroll = 0;
                    break;
                case "axis":
                    int av = arg.LastIndexOf(' ');
                    Input.axes[arg.Substring(0, av)] = Number(arg.Substring(av + 1));
                    break;
                case "button":
                    UICommands.Press(Active(arg));
                    Frame();
                    break;
                case "toggle":
                    int sp = arg.LastIndexOf(' ');
                    UICommands.SetToggle(Active(arg.Substring(0, sp)), arg.Substring(sp + 1) == "on");
                    Frame();
                    break;
                case "type":
                    var pt = arg.Split(new[] { ' ' }, 2);
                    UICommands.Type(Active(pt[0]), pt.Length > 1 ? pt[1] : "");
                    Frame();
                    break;
                case "cancel":
                    UICommands.Cancel(Active(arg));
                    Frame();
                    break;
                case "hover":
                case "unhover":
                    UICommands.Hover(Active(arg), cmd == "hover");
                    Frame();
                    break;
                case "screen":
                    Screen();
                    break;
                case "quit":
                    Quit = true;
                    break;
                default:
                    throw new ArgumentException("unknown command " + cmd);
            }
        }

        public static void Wait(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Time.frameStep));
            for (int i = 0; i < frames && !Quit; i++) Frame();
        }

        static KeyCode ParseKey(string name)
        {
            KeyCode k;
            if (!Enum.TryParse(name, true, out k)) throw new ArgumentException("unknown key " + name);
            return k;
        }

        // Finds a UI object by hierarchy path from a root object; NAME[i] picks the i-th same-named sibling.
        public static GameObject FindPath(string path)
        {
            IEnumerable<Transform> level = SceneObjects().Where(o => o.transform.parent == null).Select(o => o.transform);
            Transform found = null;
            foreach (var part in path.Split('/'))
            {
                var name = part;
                int index = 0;
                int br = part.IndexOf('[');
                if (br > 0 && part.EndsWith("]"))
                {
                    name = part.Substring(0, br);
                    index = int.Parse(part.Substring(br + 1, part.Length - br - 2));
                }
                found = level.Where(t => t.gameObject.name == name).ElementAtOrDefault(index);
                if (found == null) throw new ArgumentException("no object " + path);
                level = found.children;
            }
            return found.gameObject;
        }

        static GameObject Active(string path)
        {
            var go = FindPath(path);
            if (!go.activeInHierarchy) throw new ArgumentException(path + " is not shown");
            return go;
        }

        public static string PathOf(Transform t)
        {
            var name = t.gameObject.name;
            var siblings = t.parent == null
                ? SceneObjects().Where(o => o.transform.parent == null).Select(o => o.transform).ToList()
                : t.parent.children;
            int same = siblings.Where(s => s.gameObject.name == name).ToList().IndexOf(t);
            if (same > 0) name += "[" + same + "]";
            return t.parent == null ? name : PathOf(t.parent) + "/" + name;
        }

        static void Screen()
        {
            var o = Output;
            o.WriteLine("== screen: {0} ==", SceneName);
            o.WriteLine("time {0:0.0}s, {1}", Time.time, Time.timeScale > 0 ? "running" : "paused");
            o.WriteLine("cursor: {0}", Cursor.Current == null ? "default" : Cursor.Current.name);
            var sounds = Object.FindObjectsOfType<AudioSource>();
            o.WriteLine("sound: {0}", sounds.Length == 0 ? "none" : string.Join(", ", sounds.Select(a => a.name + (a.mute ? " muted" : " on"))));
            foreach (var l in Object.FindObjectsOfType<Light>()) o.WriteLine("light {0}: intensity {1:0.00}", l.name, l.intensity);
            if (Camera.main != null) o.WriteLine("camera: {0}, background {1}", Camera.main.transform.position, Camera.main.backgroundColor);
            foreach (var canvas in Object.FindObjectsOfType<Canvas>().Where(c => c.transform.parent == null || c.transform.parent.GetComponentInParent<Canvas>() == null))
                foreach (var g in canvas.GetComponentsInChildren<Graphic>())
                    if (g.enabled && (g is Text || g is Image))
                    {
                        var text = UICommands.Describe(g);
                        if (!string.IsNullOrEmpty(text)) o.WriteLine("  {0}: {1}", PathOf(g.transform), text);
                    }
            foreach (var label in GUI.Drawn) o.WriteLine("  gui: {0}", label);
            foreach (var root in SceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy))
            {
                if (root.name != "Assets")
                {
                    if (root.GetComponentsInChildren<Renderer>().Any(r => r.enabled)) World(root, "");
                    continue;
                }
                foreach (Transform group in root.transform)
                    foreach (Transform item in group)
                    {
                        var renderers = item.GetComponentsInChildren<Renderer>();
                        if (item.gameObject.activeInHierarchy && (renderers.Length == 0 || renderers.Any(r => r.enabled)))
                            World(item.gameObject, group.name + "/");
                    }
            }
        }

        static void World(GameObject go, string group)
        {
            var said = new[] { DescribeWorld(go) }.Concat(Colours(go)).Where(s => s != "");
            Output.WriteLine("  {0}{1} at {2} {3}", group, go.name, go.transform.position, string.Join(", ", said));
        }

        // The colours scripts have set on the object's materials; a blank material's white says nothing.
        static IEnumerable<string> Colours(GameObject go)
        {
            return go.GetComponentsInChildren<Renderer>().Where(r => r.sharedMaterial != null)
                .SelectMany(r => r.sharedMaterial.colors.Where(c => c.Key != "_Color" || c.Value != Color.white)
                    .Select(c => string.Format("{0} {1} {2}", r.name, c.Key, c.Value)));
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }

        internal static float frameStep { get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30); } }

        internal static void Advance()
        {
            frameCount++;
            // Every frame lasts exactly one fixed step of 1/targetFrameRate seconds, or 1/30 s
            // when no rate is set. With a rate of 60, deltaTime is about 0.0167 × timeScale
            // however long the frame really took. So deltaTime, unscaledTime and
            // realtimeSinceStartup follow this step, not the wall clock as in Unity.
            unscaledDeltaTime = frameStep;
            unscaledTime += unscaledDeltaTime;
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
        }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }

        /// <summary>
        /// This only sets a flag: the current frame still finishes, Wait runs no further frames and
        /// Run reads no more commands, while Unity's Quit ends the player.
        /// </summary>
        public static void Quit() { Runner.Quit = true; }

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(string name) { SceneManager.LoadScene(name); }
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to Runner.Output rather than to Unity's console and log file; LogError also
        /// appends to Runner.Errors.
        /// </summary>
        public static void Log(object message) { Runner.Output.WriteLine(message); }

        public static void LogWarning(object message) { Runner.Output.WriteLine("Warning: " + message); }

        public static void LogError(object message)
        {
            Runner.Errors.Add(message + "");
            Runner.Output.WriteLine("Error: " + message);
        }

        public static void LogException(Exception e)
        {
            // Only the exception's type, message and first stack line are kept, while Unity logs
            // the whole trace.
            var top = (e.StackTrace ?? "").Split('\n').FirstOrDefault() ?? "";
            LogError(e.GetType().Name + ": " + e.Message + " " + top.Trim());
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get { return Runner.SceneName; } }
    }

    public static class SceneManager
    {
        /// <summary>
        /// The scene must have been given to Runner.RegisterScene and is built at the end of the
        /// current frame. An unknown name throws ArgumentException from that frame's end, while
        /// Unity logs an error at this call.
        /// </summary>
        public static void LoadScene(string sceneName) { Runner.RequestScene(sceneName); }
        public static Scene GetActiveScene() { return new Scene(); }
    }
}
