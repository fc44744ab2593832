// Stand-in for the Unity engine: the components and assets the scripts touch that have no
// behaviour here beyond keeping their state (canvas, animator, renderers, materials, meshes,
// textures, sprites, audio source, light, rigidbody, particle system), IMGUI (GUI records the
// labels drawn this frame), the cursor and the screen size. Nothing is drawn or simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    // Parameters and layer weights are kept so they can be read back. There is no controller:
    // every parameter and layer asked for exists.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly List<string> layers = new List<string> { "Base Layer" };
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;

        // A trigger stays set: no state machine consumes it.
        public void SetTrigger(string name) => bools[name] = true;

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;

        public int GetLayerIndex(string layerName)
        {
            if (!layers.Contains(layerName))
                layers.Add(layerName);
            return layers.IndexOf(layerName);
        }

        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;

        // The base layer weighs 1, the others 0 until set.
        public float GetLayerWeight(int layerIndex) =>
            layerWeights.TryGetValue(layerIndex, out var w) ? w : (layerIndex == 0 ? 1f : 0f);
    }

    public class Renderer : Component
    {
        Material m_Material;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        // As in Unity, the first read makes this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_Material == null || m_Material.owner != this)
                {
                    m_Material = m_Material != null ? new Material(m_Material) : new Material();
                    m_Material.owner = this;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                if (value != null)
                    value.owner = this;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }

        // Sets the first positionCount positions, as Unity does.
        public void SetPositions(Vector3[] points)
        {
            for (int i = 0; i < positions.Length && i < points.Length; i++)
                positions[i] = points[i];
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public Vector3 GetPosition(int index) => positions[index];
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        // The renderer this material was made or set for by Renderer.material.
        internal Renderer owner;

        // A blank material (white main colour), as the stand-in's asset placeholders are.
        internal Material()
        {
            colors["_Color"] = new Color(1f, 1f, 1f, 1f);
        }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value) => colors[name] = value;

        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default(Color);
    }

    public class Mesh : Object
    {
        internal Mesh()
        {
        }

        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        internal Texture2D()
        {
        }
    }

    public class Sprite : Object
    {
        internal Sprite()
        {
        }
    }

    public class AudioSource : Behaviour
    {
        public bool mute { get; set; }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    // No physics step: forces become velocity at once (mass 1, one 0.02 s step) and nothing moves.
    public class Rigidbody : Component
    {
        const float Step = 0.02f;

        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        public void AddRelativeForce(Vector3 force)
        {
            if (!isKinematic)
                velocity += transform.rotation * force * Step;
        }

        public void AddRelativeTorque(Vector3 torque)
        {
            if (!isKinematic)
                angularVelocity += transform.rotation * torque * Step;
        }
    }

    public class ParticleSystem : Component
    {
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic,
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor };
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        // The texts drawn this frame, in drawing order; the player loop clears it before OnGUI.
        internal static readonly List<string> Drawn = new List<string>();

        public static GUISkin skin { get; } = new GUISkin { name = "Default" };

        public static void Label(Rect position, string text, GUIStyle style) => Drawn.Add(text);
    }

    public enum CursorMode
    {
        Auto,
    }

    public static class Cursor
    {
        // The texture last set; null is the system arrow.
        internal static Texture2D Current;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Current = texture;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}
