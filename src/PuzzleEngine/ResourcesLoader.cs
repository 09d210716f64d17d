/*
 * Loads from Unity's Resources folders by assetId alone, ignoring extension and bundle name; the
 * async path passes the proxy's type, the sync path T.
 */
using System.Collections.Generic;
using UnityEngine;
using Alsanor.Coroutines;

namespace PuzzleCore
{
	public class ResourcesLoader :
		AssetLoader
	{

		protected override IEnumerator< OptionalResult<UnityEngine.Object> > DoLoadAsync ( IProxy proxy )
		{
			return Coroutines.ContinueWith(Coroutines.Yield(Resources.LoadAsync(proxy.assetId, proxy.type)),
                request => OptionalResult.Create(request.asset));
		}

		protected override T DoLoad< T >( AssetProxy< T > proxy )
		{
            return Resources.Load<T>(proxy.assetId);
		}

	}

	
}
