/*
 * String identifiers compared with Booster.type. Each booster feature returns one as its Type, and
 * the lowercased value names its effect prefab, for example fx_boost_cross.
 */
using UnityEngine;

namespace PuzzleCore
{
	public class BoosterType
	{
		public const string Cross = "Cross";
		public const string Rainbow = "Rainbow";
		public const string TileDestroy = "TileDestroy";
		public const string TileHit = "TileHit";
		public const string DoubleObjectiveRemoverGemPreGame = "DoubleObjectiveRemoverGemPreGame";
		public const string LineAndBombPreGame = "LineAndBombPreGame";
		public const string RainbowPreGame = "RainbowPreGame";
	}
}
