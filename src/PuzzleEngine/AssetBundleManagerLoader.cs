/*
 * Loads assets out of asset bundles for the shared proxy registry, by finding the bundle mapping
 * that covers a proxy in the core configuration and asking an asset bundle manager for the asset.
 * The manager is held as a future: it comes from the constructor, from the injector, or from the
 * factory that the events service returns, and the first async load or bundle preload creates it.
 * Synchronous loads work only after that future has completed. Unloading checks the static
 * registry to decide when a bundle has no assets left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.Services.AssetBundleManager;

namespace PuzzleCore
{
    public class AssetBundleManagerLoader :
        AssetLoader
    {
        private Configuration _configuration;
        private Events _events;

        /// <summary>
        /// Null until the constructor or GetAssetBundleManager sets it; the sync load and unload
        /// paths read it directly.
        /// </summary>
        private Future<IAssetBundleManager> manager;

        public AssetBundleManagerLoader() {}
        /// <summary>
        /// Supplies a ready manager as a completed future, so GetAssetBundleManager never consults
        /// the injector or the factory.
        /// </summary>
        public AssetBundleManagerLoader(IAssetBundleManager manager)
        {
            this.manager = Future.FromResult(manager);
        }

        private Configuration configuration
        {
            get
            {
                return _configuration ?? (_configuration = Injector.Get<Configuration>());
            }
        }

        private Events events
        {
            get
            {
                return _events ?? (_events = Injector.Get<Events>());
            }
        }

        protected override IEnumerator<OptionalResult<UnityEngine.Object>> DoLoadAsync(IProxy proxy)
        {
            // A null mapping means no configured bundle covers this proxy, so the coroutine yields
            // an empty result instead of failing.
            Configuration.AssetBundleMapping mapping = configuration.core.GetAssetBundleMappingForAssetPath(proxy);

            if (mapping == null)
            {
                return Coroutines.Yield(OptionalResult<UnityEngine.Object>.None);
            }

            // Recorded on the proxy so unloading can later tell which bundle the asset came from.
            proxy.assetBundleName = mapping.assetBundleName;
            // Component types are requested as a plain Object, the prefab, and GetRequestedAsset
            // extracts the component afterwards.
            var type = typeof(Component).IsAssignableFrom(proxy.type)
                         ? typeof(UnityEngine.Object)
                         : proxy.type;

            // Chain: await the manager, load by full path, then turn a GameObject into the
            // requested component; an AssetNotFoundException becomes an empty result.
            return Coroutines.Catch(Coroutines.ContinueWith(
                    Coroutines.ContinueWith(GetAssetBundleManager(), m => m.LoadAssetAsync(type ?? typeof(UnityEngine.Object), proxy.assetBundleName, GetFullPath(proxy, mapping.basePath), null)), 
                    asset => OptionalResult.Create(GetRequestedAsset(proxy, asset))),
                (AssetNotFoundException e) => OptionalResult<UnityEngine.Object>.None);
        }

        protected override T DoLoad<T>(AssetProxy<T> proxy)
        {
            Configuration.AssetBundleMapping mapping = configuration.core.GetAssetBundleMappingForAssetPath(proxy);
            if(mapping == null)
            {
                return null;
            }

            // Sync loading cannot wait, so a manager that was never created, is still being built,
            // or came out null makes the load return null.
            bool isManagerLoaded = manager != null && manager.IsCompleted && manager.Result != null;
            if (!isManagerLoaded)
            {
                return null;
            }

            proxy.assetBundleName = mapping.assetBundleName;

            // Unlike the async path, only MonoBehaviour types are swapped, here for GameObject;
            // other component types are requested as themselves.
            var type = typeof(MonoBehaviour)
                .IsAssignableFrom(proxy.type)
                ? typeof(GameObject)
                : proxy.type;
            
            // A missing asset returns null, like a missing mapping, so callers see a single
            // failure value.
            try
            {
                var asset = manager.Result.LoadAssetSync(type, proxy.assetBundleName, GetFullPath(proxy, mapping.basePath));
                return (T)GetRequestedAsset(proxy, asset);
            }
            catch (AssetNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Not an iterator, so the null check and the assignment run at call time; later calls
        /// reuse the same future, and the manager is created once even when many loads start
        /// together. An injected manager takes precedence over the factory.
        /// </summary>
        private IEnumerator<IAssetBundleManager> GetAssetBundleManager()
        {
            if (manager == null)
            {
                if (Injector.Has<IAssetBundleManager>())
                {
                    manager = Future.FromResult(Injector.Get<IAssetBundleManager>());
                }
                else
                {
                    manager = Coroutines.Start(events.GetAssetBundleManagerFactory().CreateManager());
                }
            }

            return manager.Await();
        }

        /// <summary>
        /// The mapping's base path wins over the configured assetBasePath, and it is passed through
        /// EnsureTrailingDirectorySeparatorChar with '/'. When both are empty, the result is
        /// assetId plus extension alone, e.g. "Entities/Gem.prefab".
        /// </summary>
        private string GetFullPath(IProxy proxy, string mappingBasePath)
        {
            string basePath = string.IsNullOrEmpty(mappingBasePath) ? configuration.core.assetBasePath : mappingBasePath;
            basePath = string.IsNullOrEmpty(basePath) ? string.Empty : basePath.EnsureTrailingDirectorySeparatorChar('/');
            return basePath + proxy.assetId + proxy.extension;
        }

        /// <summary>
        /// Calls to this method are compiled only when UNITY_EDITOR is defined.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void ReplaceShader(UnityEngine.Object asset)
        {
            GameObject obj = asset as GameObject;
            if (obj == null)
            {
                return;
            }

            ReplaceShaderInGameObject(obj);

            foreach (MonoBehaviour mb in obj.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // GetFields with no binding flags returns only public fields, so non-public
                // references are not visited.
                var fields= mb.GetType().GetFields();
                foreach (var fieldInfo in fields)
                {
                    if (fieldInfo.FieldType == typeof(GameObject))
                    {
                        GameObject go = (GameObject)fieldInfo.GetValue(mb);
                        if (go != null)
                        {
                            ReplaceShaderInGameObject(go);
                        }
                    }
                    else if (fieldInfo.FieldType == typeof(MonoBehaviour))
                    {
                        MonoBehaviour behaviour = (MonoBehaviour) fieldInfo.GetValue(mb);
                        if (behaviour != null)
                        {
                            ReplaceShaderInGameObject(behaviour.gameObject);
                        }
                    }
                }
            }


        }

        private void ReplaceShaderInGameObject(GameObject go)
        {
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
            {
                if (r.sharedMaterial && r.sharedMaterial.shader)
                {
                    // Replaces the shader by looking it up by name; the change lands on the shared
                    // material and so affects every renderer that uses it.
                    r.sharedMaterial.shader = Shader.Find(r.sharedMaterial.shader.name);
                }
            }
        }

        /// <summary>
        /// When a GameObject came back but the proxy wants another type, the component of that type
        /// is fetched, which is null if the object lacks one. Any other asset passes through
        /// unchanged.
        /// </summary>
        private UnityEngine.Object GetRequestedAsset(IProxy proxy, UnityEngine.Object asset)
        {
            GameObject go = asset as GameObject;
            if ( go != null && proxy.type != typeof(GameObject))
            {
                return go.GetComponent(proxy.type);
            }

            return asset;
        }

        /// <summary>
        /// The bundle is unloaded, with true for its loaded objects, only on request and only when
        /// no registry entry still names it.
        /// </summary>
        protected override void DoUnloadAsset(IProxy proxy, bool unloadAssetBundleIfLastAsset)
        {
            if (unloadAssetBundleIfLastAsset && NoAssetsFromAssetBundleLeft(proxy.assetBundleName))
            {
                manager.Result.UnloadAssetBundle(proxy.assetBundleName, true);
            }
        }

        /// <summary>
        /// A null bundle name returns false, so an asset that never came from a bundle never
        /// triggers an unload.
        /// </summary>
        private bool NoAssetsFromAssetBundleLeft(string assetBundleName)
        {
            if (assetBundleName == null)
                return false;

            foreach (var pair in assets)
            {
                if (pair.Value.assetBundleName == assetBundleName)
                    return false;
            }

            return true;
        }

        protected override void DoUnloadAll(bool unloadAssets)
        {
            foreach (Configuration.AssetBundleMapping mapping in configuration.core.assetBundleMappings)
            {
                manager.Result.UnloadAssetBundle(mapping.assetBundleName, unloadAssets);
            }
        }

        protected override IEnumerator PreloadAssetBundles(DownloadMonitor monitor)
        {
            // Gets or creates the manager first, then starts preloads for all configured bundles
            // together, reporting to one monitor, and completes when every preload finishes.
            return Coroutines.ContinueWith(GetAssetBundleManager(), m => Coroutines.StartAllAndAwait(configuration.core.assetBundleMappings, mapping => m.PreloadAssetBundle(mapping.assetBundleName, monitor)));
            
        }
    }

}
