// Stand-in for the Unity engine: Resources, JSON prefabs, Instantiate's deep copy and the
// serializer's defaults for a component's fields. Art (sprites, textures, materials, clips) is a
// blank placeholder named after its path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            var key = type.Name + ":" + path;
            Object found;
            if (cache.TryGetValue(key, out found)) return found;
            var file = Path.Combine(Root, path);
            // A component type matches none of these branches and gives null, while Unity's
            // Resources.Load returns that component from the prefab's root object. Any other asset
            // type except GameObject and TextAsset gets a fresh instance even when no file exists
            // at the path, where Unity returns null.
            if (type.IsAssignableFrom(typeof(GameObject)) && File.Exists(file + ".prefab"))
                found = Prefabs.Load(file + ".prefab", Path.GetFileName(path));
            else if (type.IsAssignableFrom(typeof(TextAsset)) && (File.Exists(file + ".json") || File.Exists(file + ".txt")))
                found = new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(File.Exists(file + ".json") ? file + ".json" : file + ".txt") };
            else if (type != typeof(Object) && type != typeof(GameObject) && type != typeof(TextAsset) && !typeof(Component).IsAssignableFrom(type))
            {
                found = (Object)Activator.CreateInstance(type, true);
                found.name = path;
            }
            if (found != null) cache[key] = found;
            return found;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            var ext = typeof(T) == typeof(GameObject) ? "*.prefab" : "*";
            return Directory.GetFiles(dir, ext, SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.GetRelativePath(Root, f).Replace('\\', '/'))
                .Select(f => Load<T>(f.Substring(0, f.Length - Path.GetExtension(f).Length)))
                .Where(o => o != null).ToArray();
        }
    }

    // Builds prefab assets from their JSON files, clones objects, and fills serialized defaults.
    internal static class Prefabs
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static Type FindType(string name)
        {
            Type t;
            if (types.TryGetValue(name, out t)) return t;
            t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .Where(x => typeof(Component).IsAssignableFrom(x))
                .FirstOrDefault(x => x.FullName == name || x.Name == name);
            if (t == null) throw new InvalidOperationException("prefab component type not found: " + name);
            return types[name] = t;
        }

        internal static GameObject Load(string file, string defaultName)
        {
            var fixups = new List<Action<GameObject>>();
            Runner.AssetMode = true;
            GameObject root;
            try
            {
                root = Build(JObject.Parse(File.ReadAllText(file)), defaultName, fixups);
            }
            finally
            {
                Runner.AssetMode = false;
            }
            foreach (var f in fixups) f(root);
            foreach (var c in root.GetComponentsInChildren<Component>(true)) FillSerializedDefaults(c);
            return root;
        }

        static GameObject Build(JObject j, string defaultName, List<Action<GameObject>> fixups)
        {
            var go = new GameObject((string)j["name"] ?? defaultName, true, j["rect"] != null);
            var tr = go.transform;
            if (j["rect"] != null) ((RectTransform)tr).sizeDelta = (Vector2)Convert(j["rect"], typeof(Vector2), null);
            if (j["position"] != null) tr.localPosition = (Vector3)Convert(j["position"], typeof(Vector3), null);
            if (j["rotation"] != null) tr.localRotation = (Quaternion)Convert(j["rotation"], typeof(Quaternion), null);
            if (j["scale"] != null) tr.localScale = (Vector3)Convert(j["scale"], typeof(Vector3), null);
            if (j["tag"] != null) go.tag = (string)j["tag"];
            var layer = j["layer"];
            if (layer != null) go.layer = layer.Type == JTokenType.Integer ? (int)layer : LayerMask.NameToLayer((string)layer);
            foreach (JObject cj in (JArray)j["components"] ?? new JArray())
            {
                var c = go.AddComponent(FindType((string)cj["type"]));
                if (cj["enabled"] != null && c is Behaviour) ((Behaviour)c).enabled = (bool)cj["enabled"];
                var fields = (JObject)cj["fields"];
                if (fields == null) continue;
                foreach (var p in fields.Properties())
                {
                    var member = Member(c.GetType(), p.Name);
                    if (member == null) throw new InvalidOperationException("no field " + p.Name + " on " + c.GetType().Name);
                    var value = p.Value;
                    fixups.Add(root => Set(c, member, Convert(value, MemberType(member), root)));
                }
            }
            foreach (JObject child in (JArray)j["children"] ?? new JArray())
                Build(child, "GameObject", fixups).transform.SetParent(tr, false);
            if (j["active"] != null) go.SetActive((bool)j["active"]);
            return go;
        }

        static MemberInfo Member(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                var f = t.GetField(name, flags);
                if (f != null) return f;
                var p = t.GetProperty(name, flags);
                if (p != null && p.CanWrite) return p;
            }
            return null;
        }

        static Type MemberType(MemberInfo m) { return m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType; }

        static void Set(object target, MemberInfo m, object value)
        {
            if (m is FieldInfo f) f.SetValue(target, value);
            else ((PropertyInfo)m).SetValue(target, value);
        }

        static float[] Floats(JToken t) { return t.Select(x => (float)x).ToArray(); }

        static object Convert(JToken t, Type type, GameObject root)
        {
            if (t.Type == JTokenType.Null) return null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                var s = (string)t;
                if (!s.StartsWith("#")) return Resources.Load(s, type);
                var tr = s.Length <= 1 ? root.transform : root.transform.Find(s.Substring(1).TrimStart('/'));
                if (tr == null) throw new InvalidOperationException("no object " + s + " in prefab " + root.name);
                return type == typeof(GameObject) ? tr.gameObject : (object)tr.gameObject.GetComponent(type);
            }
            if (type == typeof(Vector2)) { var v = Floats(t); return new Vector2(v[0], v[1]); }
            if (type == typeof(Vector3)) { var v = Floats(t); return new Vector3(v[0], v[1], v[2]); }
            if (type == typeof(Quaternion)) { var v = Floats(t); return Quaternion.Euler(v[0], v[1], v[2]); }
            if (type == typeof(Color)) { var v = Floats(t); return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1); }
            if (type.IsEnum) return t.Type == JTokenType.String ? Enum.Parse(type, (string)t) : Enum.ToObject(type, (int)t);
            if (type.IsArray)
            {
                var items = t.Select(x => Convert(x, type.GetElementType(), root)).ToArray();
                var arr = Array.CreateInstance(type.GetElementType(), items.Length);
                Array.Copy(items, arr, items.Length);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var x in t) list.Add(Convert(x, type.GetGenericArguments()[0], root));
                return list;
            }
            if (t is JObject o && type.IsClass && type != typeof(string))
            {
                var obj = Activator.CreateInstance(type, true);
                foreach (var p in o.Properties())
                {
                    var m = Member(type, p.Name);
                    Set(obj, m, Convert(p.Value, MemberType(m), root));
                }
                return obj;
            }
            return t.ToObject(type);
        }

        static bool IsEngine(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static bool Serialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
        }

        static bool SerializableClass(Type t)
        {
            return t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType;
        }

        // The fields of a component (and of its nested serializable classes) that a copy carries.
        static IEnumerable<FieldInfo> Fields(Type type, bool component)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (component && (t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object))) yield break;
                foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (component && IsEngine(t) ? !f.IsInitOnly : Serialized(f))
                        yield return f;
            }
        }

        // As Unity's serializer: null strings, arrays, lists and serializable classes get an empty value.
        internal static void FillSerializedDefaults(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(target.GetType(), target is Component))
            {
                if (IsEngine(f.DeclaringType) || f.GetValue(target) != null) continue;
                var ft = f.FieldType;
                object value = null;
                if (ft == typeof(string)) value = "";
                else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                else if (SerializableClass(ft))
                {
                    value = Activator.CreateInstance(ft, true);
                    FillSerializedDefaults(value, depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var go = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(go, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                foreach (var f in Fields(pair.Key.GetType(), true))
                {
                    var value = Remap(f.GetValue(pair.Key), map, 0);
                    if (value != Skip) f.SetValue(pair.Value, value);
                }
                if (pair.Key is Behaviour b) ((Behaviour)pair.Value).enabled = b.enabled;
            }
            var all = new List<GameObject> { copy };
            for (int i = 0; i < all.Count; i++)
            {
                all[i].isAsset = false;
                Runner.Register(all[i]);
                all.AddRange(all[i].transform.children.Select(c => c.gameObject));
            }
            Runner.Activate(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var srcT = src.transform;
            // The root copy keeps the source's name, while Unity's Instantiate adds " (Clone)" to
            // it.
            var go = new GameObject(src.name, true, srcT is RectTransform);
            map[src] = go;
            map[srcT] = go.transform;
            go.tag = src.tag;
            go.layer = src.layer;
            go.transform.localPosition = srcT.localPosition;
            go.transform.localRotation = srcT.localRotation;
            go.transform.localScale = srcT.localScale;
            if (srcT is RectTransform rt)
            {
                ((RectTransform)go.transform).sizeDelta = rt.sizeDelta;
                ((RectTransform)go.transform).pivot = rt.pivot;
            }
            if (!src.activeSelf) go.SetActive(false);
            foreach (var c in src.components.Skip(1).Where(c => !c.destroyed))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in srcT.children)
                CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static readonly object Skip = new object();

        // A copy of a serialized value, with references into the copied tree pointed at the copies;
        // Skip for what the serializer doesn't carry.
        static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object o)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            var type = value.GetType();
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(Remap(arr.GetValue(i), map, depth) is var x && x == Skip ? null : x, i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var x in (IList)value)
                {
                    var item = Remap(x, map, depth);
                    list.Add(item == Skip ? null : item);
                }
                return list;
            }
            if (SerializableClass(type) && depth < 7)
            {
                var copy = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                foreach (var f in Fields(type, false))
                {
                    var x = Remap(f.GetValue(value), map, depth + 1);
                    if (x != Skip) f.SetValue(copy, x);
                }
                return copy;
            }
            return Skip;
        }
    }
}
