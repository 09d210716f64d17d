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
        internal sealed class Entry
        {
            internal Type[] types;
            internal string tag;
            internal int parent = -1;
            internal bool active = true;
            internal readonly List<(string button, string method)> calls = new List<(string, string)>();
        }

        internal readonly List<Entry> roots = new List<Entry>();
        internal readonly Dictionary<string, Type[]> held = new Dictionary<string, Type[]>(), added = new Dictionary<string, Type[]>();
        internal readonly HashSet<string> hidden = new HashSet<string>();
        internal readonly Dictionary<string, string> nested = new Dictionary<string, string>();
        internal readonly List<(string name, float length)> clips = new List<(string, float)>();
        internal readonly Dictionary<string, SceneSpec> prefabs = new Dictionary<string, SceneSpec>();
        internal readonly Dictionary<string, int> items = new Dictionary<string, int>();
        internal readonly List<(int root, string field, Type type, Action<Component>[] setups)> prefabArrays = new List<(int, string, Type, Action<Component>[])>();
        internal readonly Dictionary<int, Action<GameObject>> setups = new Dictionary<int, Action<GameObject>>();

        public SceneSpec Root(Type type, string tag = null) => Root(tag, type);

        public SceneSpec Root(string tag, params Type[] types)
        {
            roots.Add(new Entry { types = types, tag = tag });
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

        /// <summary>An object holding the script under the last root, active or not as the scene was saved.</summary>
        public SceneSpec Child(Type type, bool active = true)
        {
            roots.Add(new Entry { types = new[] { type }, parent = roots.FindLastIndex(e => e.parent < 0), active = active });
            return this;
        }

        /// <summary>A button under the last object whose click calls its script's public method (a listener the
        /// scene file holds).</summary>
        public SceneSpec Calls(string button, string method)
        {
            roots[roots.Count - 1].calls.Add((button, method));
            return this;
        }

        /// <summary>The object wired for fields of this name (a template the scripts clone) holds one child for each
        /// of these scripts, as the scene built it.</summary>
        public SceneSpec Holds(string field, params Type[] childTypes)
        {
            held[field] = childTypes;
            return this;
        }

        /// <summary>The object wired for fields of this name also holds these scripts.</summary>
        public SceneSpec Adds(string field, params Type[] types)
        {
            added[field] = types;
            return this;
        }

        /// <summary>The object wired for fields of this name sits in a panel of the given name under its owner (in the
        /// scene, whatever its name).</summary>
        public SceneSpec Nested(string field, string panel)
        {
            nested[field] = panel;
            return this;
        }

        /// <summary>The objects wired for fields of these names (templates) were saved inactive.</summary>
        public SceneSpec Hidden(params string[] fields)
        {
            hidden.UnionWith(fields);
            return this;
        }

        /// <summary>Clips of the scene's art: every Animation that the scene wires holds them.</summary>
        public SceneSpec Clips(params (string name, float length)[] clips)
        {
            this.clips.AddRange(clips);
            return this;
        }

        /// <summary>How many objects, each its own, the scene's list fields of this name hold (named "field[i]").</summary>
        public SceneSpec Items(string field, int count)
        {
            items[field] = count;
            return this;
        }

        /// <summary>The prefab that the scene's GameObject fields of this name refer to: one object with these scripts.</summary>
        public SceneSpec Prefab(string field, params Type[] types)
        {
            prefabs[field] = new SceneSpec().Root(null, types);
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

        /// <summary>The program stops: the scenes it declared go with it.</summary>
        internal static void Reset() => scenes.Clear();
    }

    public static class Prefabs
    {
        static readonly Dictionary<string, SceneSpec> prefabs = new Dictionary<string, SceneSpec>();
        static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();

        /// <summary>Declares a prefab that Resources.Load finds under the given path (a path ending in "*" stands for
        /// every path that starts with the rest: a folder of prefabs alike); its scripts take their values from the
        /// JSON file at that path in Resources, if there is one.</summary>
        public static SceneSpec Register(string path) => prefabs[path] = new SceneSpec();

        /// <summary>The prefab's template: an object in no scene, which Instantiate clones.</summary>
        internal static GameObject Load(string path)
        {
            if (built.TryGetValue(path, out var go) && go) return go;
            if (!prefabs.TryGetValue(path, out var spec) &&
                (spec = prefabs.FirstOrDefault(p => p.Key.EndsWith("*") && path.StartsWith(p.Key.TrimEnd('*'))).Value) == null) return null;
            go = Wiring.Build(spec, null).Single();
            go.name = Path.GetFileName(path);
            var json = Resources.ReadText(path);
            if (json != null)
                foreach (var c in go.components.Where(c => Wiring.IsGameType(c.GetType()))) JsonUtility.FromJsonOverwrite(json, c);
            return built[path] = go;
        }

        internal static void Reset()
        {
            prefabs.Clear();
            built.Clear();
        }
    }

    internal static class Wiring
    {
        const int MaxDepth = 4;
        static SceneSpec building;

        internal static IEnumerable<Type> GameTypes() =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a != typeof(Object).Assembly && !a.IsDynamic && !a.GetName().Name.StartsWith("System") && !a.GetName().Name.StartsWith("Microsoft"))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } });

        internal static bool IsGameType(Type t) => t.Assembly != typeof(Object).Assembly;

        internal static List<GameObject> Build(SceneSpec spec, SceneManagement.SceneManager.SceneData scene)
        {
            var all = new List<GameObject>();
            var outer = building;
            building = spec;
            using (GameObject.Constructing())
            {
                foreach (var e in spec.roots)
                {
                    var go = new GameObject(e.types[0].Name, e.parent < 0 ? scene : null);
                    if (e.parent >= 0) go.transform.SetParentSilently(all[e.parent].transform);
                    go.SetActiveSilently(e.active);
                    if (e.tag != null) go.tag = e.tag;
                    foreach (var t in e.types) Configure(go.AddComponentSilently(t));
                    foreach (var (button, method) in e.calls)
                    {
                        var script = go.components[1];
                        var b = (UI.Button)new GameObject(button, (SceneManagement.SceneManager.SceneData)null).AddComponentSilently(typeof(UI.Button));
                        b.transform.SetParentSilently(go.transform);
                        b.onClick.AddListener(() => script.GetType().GetMethod(method).Invoke(script, null));
                    }
                    all.Add(go);
                }
                var roots = all.Where((go, i) => spec.roots[i].parent < 0).ToList();
                foreach (var go in all)
                    foreach (var c in go.components.ToList()) Fill(c, roots, 0);
                foreach (var (root, field, type, setups) in spec.prefabArrays)
                {
                    var owner = all[root].GetComponent(spec.roots[root].types[0]);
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
                foreach (var setup in spec.setups) setup.Value(all[setup.Key]);
                building = outer;
                return roots;
            }
        }

        /// <summary>Values a job needs from a config the editor would have set: Resources/&lt;type name&gt;.json.</summary>
        internal static void Configure(object target)
        {
            var json = Resources.ReadText(target.GetType().Name);
            if (json != null) JsonUtility.FromJsonOverwrite(json, target);
        }

        /// <summary>Fills the serialized fields of a component created by a scene or prefab, as the editor would
        /// have wired them: a component of a game type that the scene holds, else a new child object (a mesh filter
        /// with its mesh renderer, a dropdown with its caption label, a TMP text as UI text); a new child
        /// for a GameObject; a new instance for a ScriptableObject (configured as a component is); a blank placeholder
        /// for art; empty collections.</summary>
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
                else if (t.IsGenericType)
                {
                    var list = (System.Collections.IList)Activator.CreateInstance(t);
                    f.SetValue(target, list);
                    if (owner != null && building != null && building.items.TryGetValue(f.Name, out var count) && typeof(Component).IsAssignableFrom(t.GetGenericArguments()[0]))
                        for (int i = 0; i < count; i++) list.Add(Wire(t.GetGenericArguments()[0], f.Name + "[" + i + "]", owner, roots, depth, shared: false));
                }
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

        static Object Wire(Type t, string fieldName, GameObject owner, List<GameObject> roots, int depth, bool shared = true)
        {
            if (t == typeof(GameObject))
                return building != null && building.prefabs.TryGetValue(fieldName, out var prefab) ? Build(prefab, null).Single() : Child(owner, fieldName);
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (IsGameType(t) && shared)
                    foreach (var root in roots)
                    {
                        var existing = root.GetComponentInChildren(t, true);
                        if (existing != null) return existing;
                    }
                if (t == typeof(TMPro.TMP_Text)) t = typeof(TMPro.TextMeshProUGUI);
                if (t.IsAbstract) return null;
                var child = Child(owner, fieldName);
                var c = child.AddComponentSilently(t);
                if (building != null && building.added.TryGetValue(fieldName, out var addedTypes))
                    foreach (var at in addedTypes) child.AddComponentSilently(at);
                if (typeof(Transform).IsAssignableFrom(t)) return c;
                if (t == typeof(MeshFilter)) child.AddComponentSilently(typeof(MeshRenderer));
                if (c is TMPro.TMP_Dropdown dropdown)
                {
                    var label = new GameObject("Label", (SceneManagement.SceneManager.SceneData)null);
                    label.transform.SetParentSilently(child.transform);
                    dropdown.captionText = (TMPro.TMP_Text)label.AddComponentSilently(typeof(TMPro.TextMeshProUGUI));
                }
                if (building != null && building.held.TryGetValue(fieldName, out var heldTypes))
                    foreach (var ht in heldTypes)
                    {
                        var held = new GameObject(ht.Name, (SceneManagement.SceneManager.SceneData)null);
                        held.transform.SetParentSilently(child.transform);
                        held.AddComponentSilently(ht);
                    }
                Configure(c);
                if (c is Animation animation && building != null)
                    foreach (var (name, length) in building.clips) animation.AddClip(StandIn.Clips.Animation(name, length), name);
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
            string panel = null;
            var inPanel = building != null && building.nested.TryGetValue(name, out panel);
            if (inPanel) owner = owner.transform.Find(panel)?.gameObject ?? Child(owner, panel);
            if (inPanel || !name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase)) go.transform.SetParentSilently(owner.transform);
            if (building != null && building.hidden.Contains(name)) go.SetActiveSilently(false);
            return go;
        }
    }
}
