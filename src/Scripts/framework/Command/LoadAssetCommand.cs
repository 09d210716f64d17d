/*
 * Loads one asset of type T by path and extension through AssetLoader on the command's coroutine.
 * The asset is stored in Asset and passed to an optional callback. Callers can yield on the
 * returned Coroutine to wait until the load has finished.
 */
using System;
using PuzzleCore;
using UnityEngine;
using alsanor.spiritbubbles.foundation;
using Alsanor.Coroutines;

namespace alsanor.switchcraft.application.Command
{
    public class LoadAssetCommand<T> : BaseAsyncCommand where T : UnityEngine.Object
    {
        public T Asset;

        public Coroutine ExecuteAsync(string path, string extension, Action<T> onLoad = null) {
            ResourcesLoader resourcesLoader = Injector.Get<ResourcesLoader>();
            return StartCoroutine(Run(path, extension, onLoad));
        }

        protected System.Collections.IEnumerator Run(string path, string extension, Action<T> onLoad = null) {
            return AssetLoader.LoadAsync<T>(path, extension, true)
            .ContinueWith( assetProxy => {
                // Asset is set before the callback runs, so the callback and later readers of
                // Asset see the same object.
                Asset = assetProxy.asset;
                if(onLoad!=null) {
                    onLoad(Asset);
                }
            } );
        }
    }
}
