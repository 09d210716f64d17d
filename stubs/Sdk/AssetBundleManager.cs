// Stand-in for the maker's asset bundle service (Alsanor.Services.AssetBundleManager). No bundles ship here: a
// bundle's assets are the project's Resources, loaded by their path without its extension.
using System;
using System.Collections.Generic;
using System.IO;

namespace Alsanor.Services.AssetBundleManager
{
    public class AssetNotFoundException : Exception
    {
        public AssetNotFoundException(string message) : base(message) { }
    }

    public class DownloadMonitor { }

    public interface IAssetBundleManager
    {
        IEnumerator<UnityEngine.Object> LoadAssetAsync(Type type, string assetBundleName, string assetPath, DownloadMonitor monitor);
        UnityEngine.Object LoadAssetSync(Type type, string assetBundleName, string assetPath);
        System.Collections.IEnumerator PreloadAssetBundle(string assetBundleName, DownloadMonitor monitor);
        void UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects);
    }

    public interface IAssetBundleManagerFactory
    {
        IEnumerator<IAssetBundleManager> CreateManager();
    }

    public class AssetBundleManagerBuilder
    {
        public AssetBundleManagerBuilder WithManifests(params string[] manifests) => this;
        public AssetBundleManagerBuilder WithActiveVariants(IEnumerable<string> variants) => this;
        public AssetBundleManagerBuilder WithBundleManagerConfig(object config) => this;

        public IEnumerator<IAssetBundleManager> Build()
        {
            yield return new ResourcesBundleManager();
        }

        sealed class ResourcesBundleManager : IAssetBundleManager
        {
            public IEnumerator<UnityEngine.Object> LoadAssetAsync(Type type, string assetBundleName, string assetPath, DownloadMonitor monitor)
            {
                yield return LoadAssetSync(type, assetBundleName, assetPath);
            }

            public UnityEngine.Object LoadAssetSync(Type type, string assetBundleName, string assetPath)
            {
                var path = Path.ChangeExtension(assetPath, null);
                return UnityEngine.Resources.Load(path, type) ?? throw new AssetNotFoundException(assetBundleName + ": " + path);
            }

            public System.Collections.IEnumerator PreloadAssetBundle(string assetBundleName, DownloadMonitor monitor)
            {
                yield break;
            }

            public void UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects) { }
        }
    }
}
