/*
 * Typed asset accessor: read the asset, set it, or get it.
 */
namespace PuzzleCore
{
	public interface IProxy<T> where T : UnityEngine.Object
	{
		T asset { get; }
		void SetAsset(T asset);
		T GetAsset();
	}
}
