using System;

namespace PuzzleCore
{
	/// <summary>An asset requested by id that a loader fills in later.</summary>
	public interface IProxy
	{
		Type type { get; }
		string assetId { get; set; }
		string extension { get; set; }
		string key { get; }
		bool finishedLoading { get; }
		bool ignoreAssetNotFound { get; set; }
		string assetBundleName { get; set; }
		void SetAsset(UnityEngine.Object asset);
		UnityEngine.Object GetAsset();
	}
}
