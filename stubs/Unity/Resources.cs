// Stand-in for UnityEngine.Resources and UnityEngine.TextAsset: assets loaded by path from the Resources folder
// beside the program (Resources.path in the stand-in). A text file loads as a TextAsset; a
// ScriptableObject takes its values from a JSON file at its path; a prefab comes from the host's table
// (UnityEngine.StandIn.Prefabs); art that the project does not ship (sprites, textures, clips) is a blank placeholder.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>The folder that stands for Unity's Resources folders; the host or a test may point it elsewhere.</summary>
        public static string path = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string assetPath) where T : Object => Load(assetPath, typeof(T)) as T;

        public static Object Load(string assetPath, Type type)
        {
            if (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type))
            {
                var prefab = StandIn.Prefabs.Load(assetPath);
                return type == typeof(GameObject) ? prefab : prefab?.GetComponent(type);
            }
            var file = Find(assetPath);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (file == null || type.IsAbstract) return null;
                var so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                so.name = Path.GetFileName(assetPath);
                return so;
            }
            if (file != null && type.IsAssignableFrom(typeof(TextAsset)))
                return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(assetPath) };
            // Any other concrete type gets a placeholder even when no file is at the path; Unity
            // gives null for a path with no asset.
            if (type.IsAbstract || type == typeof(Object) || type == typeof(TextAsset)) return null;
            var placeholder = (Object)Activator.CreateInstance(type, true);
            placeholder.name = Path.GetFileName(assetPath);
            return placeholder;
        }

        public static ResourceRequest LoadAsync(string assetPath, Type type)
        {
            var request = new ResourceRequest();
            StandIn.PlayerLoop.Enqueue(request, () => request.asset = Load(assetPath, type));
            return request;
        }

        public static Object[] FindObjectsOfTypeAll(Type type) =>
            Object.All().Where(type.IsInstanceOfType).ToArray();

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            // This completes without unloading anything; Unity frees the assets nothing uses.
            StandIn.PlayerLoop.Enqueue(op, () => { });
            return op;
        }

        /// <summary>The file at a Resources path, whatever its extension.</summary>
        static string Find(string assetPath)
        {
            var full = Path.Combine(path, assetPath.Replace('/', Path.DirectorySeparatorChar));
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(full);
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
        }

        internal static string ReadText(string assetPath)
        {
            var file = Find(assetPath);
            return file == null ? null : File.ReadAllText(file);
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this(new byte[0]) { }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
    }
}
