/*
 * Holds one puzzle level's serializable data: board size and per-cell strings, objectives, moves,
 * spawning sets and assorted configs. Init must run before InitColors, because it guarantees
 * spawningSets is non-null and numbers each entry by its list position. InitColors rebuilds
 * colorFlags from spawning entries and grid items, and the colors property reads those flags.
 * Before serialization, covers holding only blank data is replaced by an empty array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PuzzleCore
{
	[Serializable]
	public class Level :
		ISerializationCallbackReceiver
	{
		public const int FORMAT_VERSION = 2;

		public int	formatVersion	= FORMAT_VERSION;
		public string				id;
		public string				difficulty				= "standard";
		public List<TutorialStep>	tutorialSteps;
		public int					moves;
		public PreGameBoostersLevelConfiguration preGameBoosters;
		public TricklingConfig tricklingConfig = new TricklingConfig();
		public ReshuffleConfig reshuffle;
		public float				hintsDelay				= 5f;
		public float				hintsInterval			= 4f;

		public int width;
		public int height;
		public string[] fields;
		public string[] items;
		public string[] covers;
		public Objective[] objectives = Array<Objective>.Empty;

		public List<SpawningConstraint>	globalSpawningConstraints;

		public List<SpawningSet> spawningSets;
		public List<SpawnerVisual> spawnerVisuals;

		[NonSerialized]
		public bool dirty;

		public ColorReplacerConfig colorReplacer;
		public PowerUpConfig		powerUpConfig;

		/// <summary>
		/// One flag per color index, set by InitColors and read by colors.
		/// </summary>
		private bool[] colorFlags = new bool[EntityColors.EntityColorCount];

		public Features features;
		public ClimbingGemConfig climbingGemConfig = new ClimbingGemConfig();
		
		public IntVector2 size
		{
			get
			{
				return new IntVector2(width, height);
			}
		}

		public SpawningSet defaultSpawningSet
		{
			get
			{
				// Null when there are no sets, not an empty default.
				return (spawningSets != null && spawningSets.Count > 0) ? spawningSets[0] : null;
			}
		}

		public IEnumerable<EntityColor> colors
		{
			get
			{
				// Colors come out in ascending index order.
				for(int i = 0; i < colorFlags.Length; i ++ )
				{
					if (colorFlags[i])
					{
						yield return (EntityColor)i;
					}
				}
			}
		}

		public int GetGlobalSpawningContraintsIndex(string definition, string configuration)
		{
			if(globalSpawningConstraints == null)
			{
				return -1;
			}
			
			// FindIndex also returns -1 on no match, so callers see the same value as for a null
			// list.
			return globalSpawningConstraints.FindIndex(
				a => a.configuration == configuration && a.definition == definition
				);
		}

        public void Init()
        {
            // Only the first set is checked; if it lacks entries, the whole list is replaced by a
            // single default set.
            if (spawningSets == null ||
                spawningSets.Count == 0 ||
                spawningSets[0].entries == null)
            {
                spawningSets = new List<SpawningSet>()
                {
                    DefaultSpawningSet.Create(),
                };
            }
            
            foreach (SpawningSet set in spawningSets)
            {
                for (int i = 0; i < set.entries.Count; i++)
                {
                    // The entry is written back after setting index, so the change sticks even if
                    // Entry is a value type.
                    SpawningSet.Entry entry = set.entries[i];
                    entry.index = i;
                    set.entries[i] = entry;
                }
            }

			if (features == null)
			{
				features = new Features();
			}
        }

		public void InitColors(Grid grid)
		{
			// Clearing first keeps colors from an earlier call from lingering.
			for (int i = 0; i < colorFlags.Length; i++)
			{
				colorFlags[i] = false;
			}
			
			// SpawningSet
			foreach (var spawningSet in spawningSets)
			{
				foreach (var spawningEntry in spawningSet.entries)
				{
					// An "o" entry names a color by index in configuration; int.Parse throws if
					// that text is not an integer.
					if (spawningEntry.definition == "o")
					{
						colorFlags[int.Parse(spawningEntry.configuration)] = true;
					}
				}
			}
			
			// Grid
			for (int i = 0; i < grid.items.GetLength(0); i++)
			{
				for (int j = 0; j < grid.items.GetLength(1); j++)
				{
					var item = grid.items[i, j];
					if (item != null)
					{
						EntityColor color = item.color;
						// Items whose color is not an actual color set no flag.
						if (EntityColors.IsActualColor(color))
						{
							colorFlags[(int)color] = true;
						}
					}
				}
			}
		}

		#region ISerializationCallbackReceiver Members

		public void OnBeforeSerialize()
		{
			// For example, {"| |", null} becomes empty, while {"a|"} is kept because one part is
			// non-blank.
			if (covers != null &&
                covers.All(c => c == null || c.Split('|').All(s => s.Trim().Length == 0)))
			{
				covers = Array<string>.Empty;
			}
		}

		public void OnAfterDeserialize()
		{
		}

		#endregion

		[Serializable]
		public class ClimbingGemConfig
		{
			public int maxOnBoard;
			public int maxSpawn;
		}

    }

}
