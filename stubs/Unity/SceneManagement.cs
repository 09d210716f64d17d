// Stand-in for UnityEngine.SceneManagement: scenes loaded by name (single or additive, at the start of the next
// frame, as Unity loads them), unloaded, the active scene and sceneLoaded. What a scene holds comes from the
// table the host fills (UnityEngine.StandIn.Scenes); engine scenes themselves are not written.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneManager.SceneData data;

        internal Scene(SceneManager.SceneData data) { this.data = data; }

        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;
        public bool IsValid() => data != null;
        public GameObject[] GetRootGameObjects() => data?.roots.Where(g => g).ToArray() ?? new GameObject[0];

        public override bool Equals(object o) => o is Scene s && s.data == data;
        public override int GetHashCode() => data?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public string name;
            public bool loaded;
            public readonly List<GameObject> roots = new List<GameObject>();
        }

        static readonly List<SceneData> scenes = new List<SceneData>();
        static SceneData active;
        internal static readonly Scene DontDestroyOnLoadScene = new Scene(new SceneData { name = "DontDestroyOnLoad", loaded = true });

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static IEnumerable<SceneData> LoadedScenes() => scenes.Concat(new[] { DontDestroyOnLoadScene.data });

        /// <summary>Back to one empty scene, as at the start of the player (the stand-in's reset).</summary>
        internal static void Reset()
        {
            foreach (var s in LoadedScenes().ToList())
                foreach (var root in s.roots.ToList()) Object.DestroyImmediate(root);
            scenes.Clear();
            DontDestroyOnLoadScene.data.roots.Clear();
            sceneLoaded = null;
            active = new SceneData { name = "", loaded = true };
            scenes.Add(active);
        }

        public static int sceneCount => scenes.Count;
        public static Scene GetSceneAt(int index) => new Scene(scenes[index]);
        public static Scene GetSceneByName(string name) => new Scene(scenes.FirstOrDefault(s => s.name == name));
        public static Scene GetActiveScene() => new Scene(active);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.data == DontDestroyOnLoadScene.data) return false;
            active = scene.data;
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!StandIn.Scenes.Exists(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            StandIn.PlayerLoop.Enqueue(op, () => Load(sceneName, mode));
            return op;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in scenes.ToList()) Unload(s);
            var data = new SceneData { name = sceneName };
            scenes.Add(data);
            if (mode == LoadSceneMode.Single || active == null) active = data;
            var built = StandIn.Scenes.Build(sceneName, data);
            data.loaded = true;
            foreach (var root in built) root.RunActivation();
            sceneLoaded?.Invoke(new Scene(data), mode);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Unloading the only loaded scene is allowed here and leaves no active scene once it
            // runs. Unity instead refuses to unload the last loaded scene.
            if (!scene.isLoaded) throw new System.ArgumentException("Scene to unload is invalid");
            var op = new AsyncOperation();
            StandIn.PlayerLoop.Enqueue(op, () => Unload(scene.data));
            return op;
        }

        static void Unload(SceneData data)
        {
            if (!scenes.Contains(data)) return;
            foreach (var root in data.roots.ToList()) Object.DestroyImmediate(root);
            data.loaded = false;
            scenes.Remove(data);
            if (active == data) active = scenes.FirstOrDefault();
        }
    }
}
