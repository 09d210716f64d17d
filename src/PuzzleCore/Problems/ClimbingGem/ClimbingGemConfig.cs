/*
 * Holds climbing gem settings as public serializable fields only, with no logic or validation of
 * values.
 */
using System;

namespace PuzzleCore
{
	[Serializable]
	public class ClimbingGemConfig
	{
		public string assetId;
		public bool hasColor;
		public int idleTurns;
		public int movesDistance;
		public bool onlySuperGemDamage;
		public bool capSpawingWithObjective;
		public bool instantKill;
        public int playerMovesDamage;
		public int hitpoints;
	}
}
