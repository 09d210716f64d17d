/*
 * Provides, as a feature callback, a new factory each time; its CreateManager coroutine builds an
 * asset bundle manager from the "MainManifest.json" manifest, with no active variants and a null
 * manager config.
 */
using System.Collections.Generic;
using System.Linq;
using Alsanor.Coroutines;
using Alsanor.Services.AssetBundleManager;

namespace PuzzleCore
{

    public class StandardAssetBundleManagerFactory : Feature
    {
        public IAssetBundleManagerFactory OnGetAssetBundleManagerFactory()
        {
            return new Factory();
        }

        public class Factory : IAssetBundleManagerFactory
        {
            public IEnumerator< IAssetBundleManager > CreateManager()
            {
                return new AssetBundleManagerBuilder()
                        .WithManifests("MainManifest.json")
                        .WithActiveVariants(Enumerable.Empty<string>())
                        .WithBundleManagerConfig(null)
                        .Build();
            }
        }
    }

}
