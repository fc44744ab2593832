// Stand-in for the Unity engine: layers, box colliders, raycasts and the top-down camera.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "TouchLayer", "Building", "Player", "Shark", "Seagull" };

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }

        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] : ""; }
    }

    public class Collider : Component
    {
        bool isEnabled = true;
        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
        /// <summary>
        /// A collider that is not a box has an empty box at its position here, while Unity gives
        /// the world bounds of its real shape.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // The world box: the local box turned and scaled by the transform, as an axis-aligned box.
        public override Bounds bounds
        {
            get
            {
                var m = transform.localToWorldMatrix;
                var e = size * 0.5f;
                var x = m.MultiplyVector(new Vector3(e.x, 0, 0));
                var y = m.MultiplyVector(new Vector3(0, e.y, 0));
                var z = m.MultiplyVector(new Vector3(0, 0, e.z));
                var ext = new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                    Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
                return new Bounds(m.MultiplyPoint3x4(center), ext * 2);
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }

        // The nearest enabled box on an active object of the masked layers.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = maxDistance;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float d;
                // Each collider is tested as its world axis-aligned box, so a turned box is hit
                // over a larger area than in Unity. A ray that starts inside a box hits it at
                // distance 0, while Unity skips colliders that contain the ray's origin.
                if (Hit(c.bounds, ray, out d) && d <= best)
                {
                    best = d;
                    hitInfo = new RaycastHit { point = ray.origin + ray.direction * d, distance = d, collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        static bool Hit(Bounds b, Ray ray, out float dist)
        {
            float near = 0, far = float.PositiveInfinity;
            dist = 0;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i], min = b.min[i], max = b.max[i];
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < min || o > max) return false;
                    continue;
                }
                float t1 = (min - o) / d, t2 = (max - o) / d;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
                if (near > far) return false;
            }
            dist = near;
            return true;
        }
    }

    // A top-down camera: screen point (x, y) is world (x, z).
    public class Camera : Behaviour
    {
        const float Height = 1000f;

        public Color backgroundColor { get; set; }

        static Camera cached;

        public static Camera main
        {
            get
            {
                if (cached != null && cached.isActiveAndEnabled) return cached;
                var cams = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                // With no enabled camera tagged MainCamera, this falls back to any enabled camera,
                // while Unity returns null.
                cached = cams.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
                return cached;
            }
        }

        public Ray ScreenPointToRay(Vector3 pos) { return new Ray(new Vector3(pos.x, Height, pos.y), Vector3.down); }

        public Vector3 WorldToScreenPoint(Vector3 position) { return new Vector3(position.x, position.z, 0); }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return new Vector2(worldPoint.x, worldPoint.z); }
    }
}
