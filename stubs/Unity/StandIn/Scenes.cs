// Part of the Unity stand-in, in a namespace of its own (Unity has none of this): the table of scenes and prefabs
// that the host fills in place of the engine's scene and prefab files, and the filling of the fields a scene or
// prefab would have wired in the editor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    /// <summary>What a scene or prefab holds: its root objects, each with its script types and an optional tag.</summary>
    public sealed class SceneSpec
    {
        internal readonly List<(Type[] types, string tag)> roots = new List<(Type[], string)>();
        internal readonly List<(int root, string field, Type type, Action<Component>[] setups)> prefabArrays = new List<(int, string, Type, Action<Component>[])>();
        internal readonly Dictionary<int, Action<GameObject>> setups = new Dictionary<int, Action<GameObject>>();

        public SceneSpec Root(Type type, string tag = null) => Root(tag, type);

        public SceneSpec Root(string tag, params Type[] types)
        {
            roots.Add((types, tag));
            return this;
        }

        /// <summary>The last root's array field holds prefabs of its element type, one for each setup given (the
        /// values the editor gave that prefab).</summary>
        public SceneSpec PrefabArray<T>(string field, params Action<T>[] setups) where T : Component
        {
            prefabArrays.Add((roots.Count - 1, field, typeof(T), setups.Select(s => (Action<Component>)(c => s((T)c))).ToArray()));
            return this;
        }

        /// <summary>What the editor set on the last root beyond its wired fields (e.g. the clips of its animation).</summary>
        public SceneSpec Setup(Action<GameObject> setup)
        {
            setups[roots.Count - 1] = setup;
            return this;
        }
    }

    public static class Scenes
    {
        static readonly Dictionary<string, SceneSpec> scenes = new Dictionary<string, SceneSpec>();

        /// <summary>Declares a scene by name; its roots are added to the spec returned.</summary>
        public static SceneSpec Register(string name) => scenes[name] = new SceneSpec();

        /// <summary>A registered scene, or a modal dialog scene: the root type named after the scene plus "Root".</summary>
        internal static bool Exists(string name) => Spec(name) != null;

        static SceneSpec Spec(string name)
        {
            if (scenes.TryGetValue(name, out var spec)) return spec;
            var rootType = Wiring.GameTypes().FirstOrDefault(t => t.Name == name + "Root" && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract);
            return rootType == null ? null : new SceneSpec().Root(rootType);
        }

        internal static List<GameObject> Build(string name, SceneManagement.SceneManager.SceneData scene) =>
            Wiring.Build(Spec(name), scene);
    }

    public static class Prefabs
    {
        static readonly Dictionary<string, SceneSpec> prefabs = new Dictionary<string, SceneSpec>();
        static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();

        /// <summary>Declares a prefab that Resources.Load finds under the given path; a path ending in "*" stands
        /// for every path that starts with the rest (a folder of prefabs alike).</summary>
        public static SceneSpec Register(string path) => prefabs[path] = new SceneSpec();

        /// <summary>The prefab's template: an object in no scene, which Instantiate clones.</summary>
        internal static GameObject Load(string path)
        {
            if (built.TryGetValue(path, out var go) && go) return go;
            if (!prefabs.TryGetValue(path, out var spec) &&
                (spec = prefabs.FirstOrDefault(p => p.Key.EndsWith("*") && path.StartsWith(p.Key.TrimEnd('*'))).Value) == null) return null;
            go = Wiring.Build(spec, null).Single();
            go.name = Path.GetFileName(path);
            return built[path] = go;
        }

        internal static void Reset() => built.Clear();
    }

    internal static class Wiring
    {
        const int MaxDepth = 4;

        internal static IEnumerable<Type> GameTypes() =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a != typeof(Object).Assembly && !a.IsDynamic && !a.GetName().Name.StartsWith("System") && !a.GetName().Name.StartsWith("Microsoft"))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } });

        static bool IsGameType(Type t) => t.Assembly != typeof(Object).Assembly;

        internal static List<GameObject> Build(SceneSpec spec, SceneManagement.SceneManager.SceneData scene)
        {
            var roots = new List<GameObject>();
            using (GameObject.Constructing())
            {
                foreach (var (types, tag) in spec.roots)
                {
                    var go = new GameObject(types[0].Name, scene);
                    if (tag != null) go.tag = tag;
                    foreach (var t in types) Configure(go.AddComponentSilently(t));
                    roots.Add(go);
                }
                foreach (var go in roots)
                    foreach (var c in go.components.ToList()) Fill(c, roots, 0);
                foreach (var (root, field, type, setups) in spec.prefabArrays)
                {
                    var owner = roots[root].GetComponent(spec.roots[root].types[0]);
                    var array = Array.CreateInstance(type, setups.Length);
                    for (int i = 0; i < setups.Length; i++)
                    {
                        var prefab = new GameObject(type.Name, (SceneManagement.SceneManager.SceneData)null).AddComponentSilently(type);
                        Configure(prefab);
                        foreach (var c in prefab.gameObject.components.ToList()) Fill(c, roots, 1);
                        setups[i](prefab);
                        array.SetValue(prefab, i);
                    }
                    Serialization.SerializedFields(owner.GetType()).First(f => f.Name == field).SetValue(owner, array);
                }
                foreach (var setup in spec.setups) setup.Value(roots[setup.Key]);
            }
            return roots;
        }

        /// <summary>Values a job needs from a config the editor would have set: Resources/&lt;type name&gt;.json.</summary>
        internal static void Configure(object target)
        {
            var json = Resources.ReadText(target.GetType().Name);
            if (json != null) JsonUtility.FromJsonOverwrite(json, target);
        }

        /// <summary>Fills the serialized fields of a component created by a scene or prefab, as the editor would
        /// have wired them: a component of a game type that the scene holds, else a new child object (a mesh filter
        /// with the renderer that draws it, a TMP text as UI text); a new child for a GameObject; a new instance for a
        /// ScriptableObject (configured as a component is); a blank placeholder for art; empty collections.</summary>
        static void Fill(object target, List<GameObject> roots, int depth)
        {
            var owner = (target as Component)?.gameObject;
            foreach (var f in Serialization.SerializedFields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == typeof(Object).Assembly && target is Object) continue;
                var value = f.GetValue(target);
                var t = f.FieldType;
                if (value is Object o)
                {
                    if (o) continue;
                }
                else if (value != null)
                {
                    if (depth < MaxDepth && Serialization.IsSerializableType(t) && !t.IsValueType) Fill(value, roots, depth + 1);
                    continue;
                }
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType) f.SetValue(target, Activator.CreateInstance(t));
                else if (!typeof(Object).IsAssignableFrom(t))
                {
                    if (t.IsValueType) continue;
                    var nested = Activator.CreateInstance(t, true);
                    f.SetValue(target, nested);
                    if (depth < MaxDepth) Fill(nested, roots, depth + 1);
                }
                else if (depth >= MaxDepth || owner == null && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))) continue;
                else f.SetValue(target, Wire(t, f.Name, owner, roots, depth));
            }
        }

        static Object Wire(Type t, string fieldName, GameObject owner, List<GameObject> roots, int depth)
        {
            if (t == typeof(GameObject)) return Child(owner, fieldName);
            if (t == typeof(TMPro.TMP_Text)) t = typeof(TMPro.TextMeshProUGUI);
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (IsGameType(t))
                    foreach (var root in roots)
                    {
                        var existing = root.GetComponentInChildren(t, true);
                        if (existing != null) return existing;
                    }
                if (t.IsAbstract) return null;
                var child = Child(owner, fieldName);
                var c = child.AddComponentSilently(t);
                if (t == typeof(MeshFilter)) child.AddComponentSilently(typeof(MeshRenderer));
                if (typeof(Transform).IsAssignableFrom(t)) return c;
                Configure(c);
                foreach (var added in child.components.ToList()) Fill(added, roots, depth + 1);
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(t))
            {
                if (t.IsAbstract) return null;
                var so = ScriptableObject.CreateInstance(t);
                Configure(so);
                return so;
            }
            return t.IsAbstract ? null : (Object)Activator.CreateInstance(t, true);
        }

        /// <summary>A new child object; for a field named as a prefab ("...Prefab"), an object in no scene, as a
        /// prefab asset is, which the script instantiates.</summary>
        static GameObject Child(GameObject owner, string name)
        {
            var go = new GameObject(name, (SceneManagement.SceneManager.SceneData)null);
            if (!name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase)) go.transform.SetParentSilently(owner.transform);
            return go;
        }
    }
}
