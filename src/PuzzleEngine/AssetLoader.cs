/*
 * Keeps a process-wide registry of asset proxies keyed by id, extension and type, and sends their
 * loading to the AssetLoader subclass that was constructed last. Callers register proxies with
 * LoadLater or the Register helpers. They then fill them in bulk through LoadAllAsync, or on
 * demand through Load, which falls back to the subclass's synchronous load. On level init the
 * feature registers views for pool entities and spawnable items and relaxes objective proxies;
 * OnLoadAssets then loads everything pending. Component proxies and the GameObject proxy of the
 * same prefab are kept in step on assignment and on release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Alsanor.Services.AssetBundleManager;
using Alsanor.Coroutines;

namespace PuzzleCore
{
	/// <summary>
	/// Holds where to find one asset, the bundle it came from and, once SetAsset runs, the asset
	/// and a finished flag. SetAsset(null) also counts as finished.
	/// </summary>
	public
		class AssetProxy< T > :
			IProxy< T >, IProxy
		where
			T : UnityEngine.Object
		{
            /// <summary>
            /// Computed on the first read of key and then cached, so later changes to assetId or
            /// extension do not change the key.
            /// </summary>
            protected string _key;

		public System.Type type
		{
			get
			{
				return typeof(T);
			}
		}

		public string assetId
		{
			get;
			set;
		}

		public string extension
		{
			get;
			set;
		}

		public T asset
		{
			get;
			private set;
		}

		public bool finishedLoading
		{
			get;
			private set;
		}

		public void SetAsset(T asset)
		{
			this.asset = asset;
            finishedLoading = true;
		}

		public T GetAsset()
		{
			return asset;
		}

		/// <summary>
		/// Untyped entry point used by AssignAsset and the release methods. When the cast fails it
		/// logs and leaves the proxy unfinished, so Load will try again later.
		/// </summary>
		void IProxy.SetAsset(UnityEngine.Object asset)
		{
		    try
		    {
		        SetAsset((T) asset);
		    }
		    catch (Exception)
		    {
                Log.Error("Could not cast " + assetId + " of type " + asset.GetType() + " to " + typeof(T));
		    }
		}

		UnityEngine.Object IProxy.GetAsset()
		{
			return asset;
		}

        public string key
        {
            get
            {
                return _key ?? (_key = AssetLoader.GetKey(assetId, extension, type));
            }
        }

        public bool ignoreAssetNotFound { 
            get;
            set;
        }

        public AssetProxy< T > SetIgnoreAssetNotFound(bool ignoreAssetNotFound)
        {
            this.ignoreAssetNotFound = ignoreAssetNotFound;
            return this;
        }

        public string assetBundleName { get; set; }

		/// <summary>
		/// Lets a proxy stand in for its asset. Reading it before loading logs an error unless
		/// missing assets are tolerated, and it still returns the current, possibly null, asset.
		/// </summary>
		public static implicit operator T(AssetProxy< T > obj)
		{
			if (obj == null)
			{
				return null;
			}
			if (!obj.finishedLoading && !obj.ignoreAssetNotFound)
			{
				Log.ErrorFormat("Asset {0} (type: {1}) hasn't finished loading. Make sure to load asset before accessing it.", obj.assetId, obj.type);
			}
			return obj.asset;
		}
	}

	public abstract
		class AssetLoader :
			Feature
	{
		/// <summary>
		/// Shared by every loader instance and keyed by GetKey; Release removes single entries and
		/// ReleaseAll empties it.
		/// </summary>
		protected static readonly Dictionary< string, IProxy >	assets	= new Dictionary< string, IProxy >();
		public static bool logWarningWhenLoadingSync = true;


        private Round _round;
        private Pool _pool;
        private Events _events;

        /// <summary>
        /// Target of every static load and release call. Each constructor overwrites it;
        /// constructing two different subclasses only logs an error.
        /// </summary>
        private static AssetLoader instance;

		protected abstract IEnumerator< OptionalResult< UnityEngine.Object > > DoLoadAsync( IProxy proxy );

		protected abstract T DoLoad< T >( AssetProxy< T > proxy ) where T : UnityEngine.Object;

		public AssetLoader()
		{
            if (instance != null && instance.GetType() != this.GetType())
            {
                Log.Error("Enable only one of the Features that inherit from AssetLoader.");
            }
            
            instance = this;
		}

        private Round round
        {
            get
            {
                return _round ?? (_round = Injector.Get<Round>());
            }
        }

        private Pool pool
        {
            get
            {
                return _pool ?? (_pool = Injector.Get<Pool>());
            }
        }

        private Events events
        {
            get
            {
                return _events ?? (_events = Injector.Get<Events>());
            }
        }

		private static AssetLoader GetInstance()
		{
		    return instance;
		}

		protected virtual void DoUnloadAsset(IProxy proxy, bool unloadAssetBundleIfLastAsset)
		{
		}

		protected virtual void DoUnloadAll(bool unloadAssets)
		{
		}

		[Priority(100)]
		public void OnLevelInitialized()
		{
			// One scratch entity whose definition is swapped for each spawning entry, so
			// events.InitItem can be run on it without adding entities to the pool.
			Entity tempEntity = new Entity();

            for (int i = 0; i < pool.entities.Count; i++)
			{
                Entity entity = pool.entities[i];
				if (entity.type != null)
				{
					RegisterEntityViewAssetProxy(entity);
				}
			}
			
			for (int i = 0; i < round.currentLevel.spawningSets.Count; i++)
			{
				SpawningSet spawningSet = round.currentLevel.spawningSets[i];
				for (int j = 0; j < spawningSet.entries.Count; j++)
				{
					SpawningSet.Entry item = spawningSet.entries[j];
					tempEntity.definition = item.definition;
					events.InitItem(tempEntity);

					if (tempEntity.type != null)
					{
						RegisterEntityViewAssetProxy(tempEntity);
					}
				}
			}

            // Objective assets may be absent, so their proxies are marked to tolerate a missing
            // asset, and LoadAllAsync then loads them without asserting.
            for (int i = 0; i < round.objectiveProgress.Count; i++)
            {
                Objective.ProxyForObjectiveSprite(round.objectiveProgress[i]).
                    ignoreAssetNotFound = true;
                Objective.ProxyForObjectiveEntityTypeGameObject(round.objectiveProgress[i]).
                    ignoreAssetNotFound = true;
            }


            events.RegisterAssetProxiesToPreload();
		}


		public IEnumerator OnLoadAssets()
		{
            return Coroutines.OnComplete(LoadAllAsync(), events.AssetsLoaded);
		}

        public IEnumerator OnPreloadAssetBundles(DownloadMonitor monitor)
        {
            return PreloadAssetBundles(monitor);
        }

	    protected virtual IEnumerator PreloadAssetBundles(DownloadMonitor monitor)
	    {
            return Coroutines.Empty();
	    }

		public static AssetProxy< GameObject > LoadLater( string id, string extension = ".prefab" )
		{
			return LoadLater< GameObject >( id, extension );
		}

		private static readonly Type		componentType	= typeof(Component);
		private static readonly Type gameObjectType = typeof(GameObject);
		
		/// <summary>
		/// Returns the registered proxy for the key, or creates and registers an empty one.
		/// Example: asking for a component of "Entities/Gem" when the GameObject proxy of that
		/// prefab has already finished gives a new proxy that is already filled, with no further
		/// load.
		/// </summary>
		public static
			AssetProxy< T > LoadLater< T >( string id, string extension = ".prefab" )
		where
			T : UnityEngine.Object
		{
			IProxy proxy;
			Type type = typeof(T);
			string key = GetKey(id, extension, type);
			if (!assets.TryGetValue(key, out proxy))
			{
				if (componentType.IsAssignableFrom(type) &&
					assets.TryGetValue(GetKey(id, extension, gameObjectType), out proxy) &&
					proxy.finishedLoading)
				{
					var newProxy = new AssetProxy<T>
					{
						assetId = id,
						extension = extension,
						assetBundleName = proxy.assetBundleName
					};
					// GetComponent<T> can return null, and the new proxy is still marked finished.
					newProxy.SetAsset(((GameObject) proxy.GetAsset()).GetComponent<T>());
					proxy = newProxy;
				}
				else
				{
					proxy = new AssetProxy< T >
					{
						assetId = id,
						extension = extension
					};
				}
				assets[ key ] = proxy;
			}
            try
            {
                return (AssetProxy<T>)proxy;
            } catch 
            {
				Log.ErrorFormat("Casting exception for proxy {0}. Has Type {1}, tried casting to {2}", proxy.assetId, proxy.type, typeof(T));
                return null;
            }
		}

		/// <summary>
		/// Plain concatenation; e.g. "Entities/Gem" + ".prefab" + typeof(GameObject) gives
		/// "Entities/Gem.prefabUnityEngine.GameObject". With a null type only the first two parts
		/// remain, which Release uses as a prefix.
		/// </summary>
		public static string GetKey(string id, string extension, Type type)
		{
			return id + extension + type;
		}

		/// <summary>
		/// Does not load: it registers the proxy if needed and reports whether it has finished.
		/// Finished can be true while the asset is null.
		/// </summary>
		public static bool TryGet< T >( string id, out T asset, string extension = ".prefab" ) where T : UnityEngine.Object
		{
			IProxy proxy = LoadLater< T >( id, extension );
			asset = (T)proxy.GetAsset();

			return proxy.finishedLoading;
		}

		public static bool TryLoad< T >( string id, out T asset, string extension = ".prefab" ) where T : UnityEngine.Object
		{
			asset = Load< T >( id, extension, false );
			return asset != null;
		}

		public static
			T Load< T >( string id, string extension = ".prefab", bool assertLoaded = true )
		where
			T : UnityEngine.Object
		{
			AssetProxy<T> proxy = LoadLater< T >( id, extension );
			return Load(proxy, assertLoaded);
		}

	    /// <summary>
	    /// Only unfinished proxies reach the subclass's synchronous DoLoad; a finished proxy
	    /// returns what it stores, even null.
	    /// </summary>
	    public static T Load<T>(AssetProxy<T> proxy, bool assertLoaded = true) where T : UnityEngine.Object
	    {
			if (!proxy.finishedLoading)
			{
				if (logWarningWhenLoadingSync)
				{
					Log.InfoFormat("Asset {0} (type: {1}) hasn't been preloaded, will try to load it synchronously", proxy.assetId, proxy.type);
				}

				T asset = GetInstance().DoLoad(proxy);

				AssignAsset(proxy, asset, assertLoaded);
			}
			return proxy.GetAsset();
		}

		/// <summary>
		/// The registry is copied with ToArray first because AssignAsset can add GameObject proxies
		/// to it while loads complete. Each proxy asserts unless it tolerates a missing asset.
		/// </summary>
		public static IEnumerator LoadAllAsync()
		{
			return Coroutines.StartAllAndAwait(
				assets.Values.ToArray().Where(p => !p.finishedLoading),
				p => LoadAsync(p, !p.ignoreAssetNotFound));
		}

		public static IEnumerator< AssetProxy< T > > LoadAsync< T >( string assetId, string extension = ".prefab", bool assertLoaded = true ) where T : UnityEngine.Object
		{
	        AssetProxy<T> proxy = LoadLater< T >( assetId, extension );

			return GetInstance().DoLoadAsync( proxy ).ContinueWith(
				result => (AssetProxy<T>)AssignAsset(proxy, result.ValueOrDefault, assertLoaded)
			);
		}



		public static IEnumerator<IProxy> LoadAsync<T>(AssetProxy<T> proxy, bool assertLoaded) where T : UnityEngine.Object
	    {
			return GetInstance().DoLoadAsync(proxy).ContinueWith(
                result => AssignAsset(proxy, result.ValueOrDefault, assertLoaded)
            );
        }

		/// <summary>
		/// All three LoadAsync overloads end in AssignAsset and differ only in how they get the
		/// proxy and in what type they yield.
		/// </summary>
		public static IEnumerator<IProxy> LoadAsync(IProxy proxy, bool assertLoaded)
		{
			return GetInstance().DoLoadAsync(proxy).ContinueWith(
				result => AssignAsset(proxy, result.ValueOrDefault, assertLoaded)
			);
		}

	    /// <summary>
	    /// For a component asset, the owning GameObject is also stored under the GameObject key of
	    /// the same prefab, creating that proxy if needed, so later GameObject and component
	    /// lookups reuse it.
	    /// </summary>
	    private static IProxy AssignAsset(IProxy proxy, UnityEngine.Object asset, bool assertLoaded)
	    {
			if (asset != null && componentType.IsAssignableFrom(proxy.type))
			{
				string goKey = GetKey(proxy.assetId, proxy.extension, gameObjectType);
				IProxy goProxy;
				if (!assets.TryGetValue(goKey, out goProxy))
				{
					goProxy = new AssetProxy<GameObject>
					{
						assetId = proxy.assetId,
						extension = proxy.extension,
						assetBundleName = proxy.assetBundleName
					};
					assets[goKey] = goProxy;
				}
				goProxy.SetAsset(((Component) asset).gameObject);
			}

			proxy.SetAsset(asset);

			return proxy;
		}

        public static bool Has<T>(string id, string extension = ".prefab") where T : UnityEngine.Object
        {
            return assets.ContainsKey(GetKey(id, extension, typeof(T)));
        }

		/// <summary>
		/// Removes and clears the proxy. For a component it then clears the single remaining entry
		/// whose key starts with that prefab's id and extension, and only if exactly one is left.
		/// Example: releasing "Entities/Gem.prefab" as EntityView while just its GameObject proxy
		/// remains removes both.
		/// </summary>
		public static void Release(IProxy proxy, bool unloadAssetBundleIfLastAsset)
		{
			assets.Remove(proxy.key);
			proxy.SetAsset(null);
			
			// release corresponding game object
			if (componentType.IsAssignableFrom(proxy.type))
			{
				string keyWithoutType = GetKey(proxy.assetId, proxy.extension, null);
				var goLoaders = assets.Values.Where(p => p.key.StartsWith(keyWithoutType)).ToArray();
				if (goLoaders.Length == 1)
				{
					var goProxy = goLoaders[0];
					assets.Remove(goProxy.key);
					goProxy.SetAsset(null);
				}
			}

			// Runs after the registry update, so the subclass's bundle check no longer counts the
			// released proxy.
			GetInstance().DoUnloadAsset(proxy, unloadAssetBundleIfLastAsset);
		}

		/// <summary>
		/// Each proxy is cleared before the registry is emptied, so holders of a proxy see it
		/// finished with a null asset.
		/// </summary>
		public static void ReleaseAll(bool unloadAssets)
		{
			foreach (var loader in assets.Values)
			{
				loader.SetAsset(null);
			}
			assets.Clear();
			GetInstance().DoUnloadAll(unloadAssets);
		}

		private static void RegisterEntityViewAssetProxy( Entity e )
		{
            // The prefab name, when set, takes precedence over the entity type as the asset id.
            RegisterEntityViewAssetProxy(e.prefab ?? e.type);
        }

        /// <summary>
        /// Registers an EntityView proxy for "Entities/&lt;id&gt;.prefab"; an existing entry is
        /// left untouched.
        /// </summary>
        public static void RegisterEntityViewAssetProxy(string id)
        {
            var assetId = "Entities/" + id;
            var extension = ".prefab";

            string key = GetKey(assetId, extension, typeof(EntityView));
            if (!assets.ContainsKey(key))
            {
                IProxy proxy = new AssetProxy<EntityView>
                {
                    assetId = assetId,
                    extension = extension,
                };
                assets[key] = proxy;
            }
        }

        public static void RegisterEntityGameObjectAssetProxy(string id)
        {
            var assetId = "Entities/" + id;
            var extension = ".prefab";

            string key = GetKey(assetId, extension, typeof(GameObject));
            if (!assets.ContainsKey(key))
            {
                IProxy proxy = new AssetProxy<GameObject>
                {
                    assetId = assetId,
                    extension = extension,
                };
                assets[key] = proxy;
            }
        }

    }

}
