using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PuzzleCore
{
	/// <summary>
	/// The purpose of smart assignment is to always give a player the opportunity to make a move.
	/// So after the core loop has settled, it takes all entities that were marked as 
	/// "needsSmartAssignment == true" and checks if it can find any matches. If there are matches,
	/// it will assign random entities, otherwise it will try to a create a match.
	/// </summary>
	public class SmartAssignment : Controller
	{
		[Inject] protected FindMatches findMatches;
		[Inject] protected Grid grid;
		[Inject] protected ViewFactory viewFactory;
		[Inject] protected Round round;
		[Inject] protected Events events;
		[Inject] protected FindMoves findMoves;
		[Inject] protected FindSupergemMoves findSupergemMoves;
		[Inject] protected ReshuffleSystem reshuffleSystem;
		[Inject] protected Pool pool;
		[Inject] protected Configuration configuration;
		[Inject] protected SpawningDistances spawningDistances;

		public bool alwaysPreventMatches;

		/// <summary>
		/// Index-aligned with spawningSets: entry i holds the existing and potential moves of
		/// spawning set i.
		/// </summary>
		List<FindMoves.SpawningSetMoves> moves;
		/// <summary>
		/// Set by CountItems and reduced by UpdateSpawningStates. FillWithWeightedEntries compares
		/// it with minStillToFulfill to decide when a min must be forced.
		/// </summary>
		int assignableEntitiesCount;

		// Current mode indicator: set true for crucial parts of smart assignment if matches should be prevented
		bool preventMatches;

		// Matrix of assigned moves: used so that later moves don't overwride earlier moves
		Matrix<bool> touchedPositions;

		// Backtracking is now used to find leftover moves. If moves are not allowed to contain 
		// matches then our first attempt will always try to not create matches - if we can't find 
		// a move without a match, a second try will be started where it is allowed to create matches.
		const int BacktrackingThreshold = 10000;
		/// <summary>
		/// Shared by every recursion level of one search pass, so the 10000 limit caps the total
		/// picks in that pass, not the picks per position.
		/// </summary>
		int backtrackingIterations;

		List<IntVector2> openPositions = new List<IntVector2>();
		List<IntVector2> createdEntitiesAt = new List<IntVector2>();

		// A class that maintains the state of currently created entities.
		// Containing how often each spawning set entry config was assigned as well as 
		// the minimum amount and the index of the spawning set
		// Using the class for every position we need is more effective than 
		// checking the spawning sets entries on every try
		public class SpawningSetState
		{
			/// <summary>
			/// Starts as the sum of min over entries with min &gt; 0. Each counted entity of such
			/// an entry decrements it, even past that entry's min, so it can drop below zero.
			/// </summary>
			public int minStillToFulfill;
			public List<int> countPerSpawningSetEntry = new List<int>();
			/// <summary>
			/// Keyed by entry.entityConfig. CountItems looks entities up by definition +
			/// configuration, so both keys must be built the same way.
			/// </summary>
			public Dictionary<string, int> entryIndexForDefinitionConfiguration = new Dictionary<string, int>();

			public void Reset()
			{
				minStillToFulfill = 0;
				countPerSpawningSetEntry.Clear();
				entryIndexForDefinitionConfiguration.Clear();
			}
		}

		List<SpawningSetState> spawningSetStates = new List<SpawningSetState>();
		SpawningSetState globalSpawningSetState = new SpawningSetState();

		// Allocations/Caches
		List<SpawningSet> spawningSets = new List<SpawningSet>();
		List<SpawningConstraint> globalSpawningConstraints = new List<SpawningConstraint>();
		StringBuilder createdMovesLog = new StringBuilder();
		List<SpawningSet.Entry> createMoveSpawningSetEntries = new List<SpawningSet.Entry>();
		List<KeyValuePair<IntVector2, Entity>> others = new List<KeyValuePair<IntVector2, Entity>>();
		/// <summary>
		/// Indexed by pattern position, so a move pattern may have at most four positions.
		/// </summary>
		bool[] matchableState = new bool[4];

		// Phase 1 : we will try to create potential moves (which could be caused by spawned entities or entities of other spawning sets) by editing existing entities
		// Phase 2 : the rest an be fulfilled by Backtracking
		public void Assign(
			Matrix<Entity> items,
			bool preventMatches = false,
			bool isReshuffling = false)
		{
			if(EarlyExitBecauseNothingToAssign(items))
			{
				// nothing to do
				return;
			}
			// Setup must run before CountItems, which reads the refreshed spawningSets clones.
			Setup(items.size, preventMatches);
			CountItems(
				spawningSets, 
				globalSpawningConstraints, 
				items);
			moves = findMoves.Find(items, spawningSets);
			createdMovesLog.AppendLine("Currently existing moves: " + moves.SumBy(x => x.existingMoves.Count));
			bool anySpawningSetFullfilled = false;
			// if there is currently no move, we remove moves that are too close to the spawner
			// so we create big long matches on the top
			if(moves.All(m => m.existingMoves.Count == 0))
			{
				RemovePotentialMovesCloseToSpawner(moves, items.size, isReshuffling);
			}
			if(!anySpawningSetFullfilled)
			{
				// CreateMove marks every entity it assigns as no longer needing smart assignment,
				// so the backtracking below only sees leftover positions.
				CreateMoves(items, moves);
			}
			AssignRemainingItemsViaBacktrackingSearch(items);

			// if we also allowed matches and still not found a solution we found an edge case where only 
			// just assigned entities are part of a group any every psotion can be matched or created move 
			// would it. This is rare and caused by exclusion of those entities from Backtracking. Here 
			// we try a second time with matches
			if(!this.preventMatches && PreventEdgeCaseOfMatchContainingAllJustCreatedEntities(items))
			{
				this.preventMatches = true;
				AssignRemainingItemsViaBacktrackingSearch(items);
				this.preventMatches = false;
			}
		}

		bool EarlyExitBecauseNothingToAssign(Matrix<Entity> items)
		{
			for(int i = 0; i < items.size.x; i++)
			{
				for(int j = 0; j < items.size.y; j++)
				{
					var e = items[i, j];
					if(e != null && e.needsSmartAssignment)
					{
						return false;
					}
				}
			}
			return true;
		}

		void Setup(IntVector2 size, bool preventMatches)
		{
			createdMovesLog.Length = 0;
			this.preventMatches = preventMatches || alwaysPreventMatches;
			// Reallocated only when the grid size changes. Otherwise it is cleared, so marks from
			// the previous call don't block new moves.
			if(touchedPositions.size != size)
			{
				touchedPositions = new Matrix<bool>(size.x, size.y);
			}
			else
			{
				touchedPositions.Clear();
			}
			for(int i = 0; i < round.currentLevel.spawningSets.Count; i++)
			{
				var spawningSet = round.currentLevel.spawningSets[i];
				if(spawningSets.Count <= i)
				{
					// Clones are cached and overwritten in place on later calls. The entries list
					// is trimmed to the level's current entry count.
					spawningSets.Add(spawningSet.Clone());
				}
				else
				{
					var clone = spawningSets[i];
					clone.id = spawningSet.id;
					// we must update the minMoveCreationDistance here so settings in main menu take effect
					clone.minMoveCreationDistance = spawningSet.minMoveCreationDistance;
					clone.minMoves = spawningSet.minMoves;
					for(int j = 0; j < spawningSet.entries.Count; j++)
					{
						if(clone.entries.Count <= j)
						{
							clone.entries.Add(spawningSet.entries[j]);
						}
						else
						{
							clone.entries[j] = spawningSet.entries[j];
						}
					}
					if(clone.entries.Count > spawningSet.entries.Count)
					{
						clone.entries.RemoveRange(
							spawningSet.entries.Count,
							clone.entries.Count - spawningSet.entries.Count);
					}
				}
			}

			// Refilled on every call so constraint values changed in the level are picked up.
			globalSpawningConstraints.Clear();
			if(round.currentLevel.globalSpawningConstraints != null)
			{
				for(int i = 0; i < round.currentLevel.globalSpawningConstraints.Count; i++)
				{
					if(globalSpawningConstraints.Count <= i)
					{
						globalSpawningConstraints.Add(
							round.currentLevel.globalSpawningConstraints[i]);
					}
					else
					{
						globalSpawningConstraints[i] = 
							round.currentLevel.globalSpawningConstraints[i];
					}
				}
			}
		}

		void AssignRemainingItemsViaBacktrackingSearch(Matrix<Entity> items)
		{
			// Collect all open positions, that is, entities that are allowed to be used for smart assignment
			openPositions.Clear();
			for(int i = 0; i < items.size.x; i++)
			{
				for(int j = 0; j < items.size.y; j++)
				{
					var e = items[i, j];
					if(e != null && e.needsSmartAssignment)
					{
						openPositions.Add(new IntVector2(i, j));
					}
				}
			}
			// Start assignment
			if(openPositions.Count > 0)
			{
				backtrackingIterations = 0;
				// Shuffled so assignment order, and so any bias from it, differs on each call.
				openPositions.Shuffle();
				bool success = BacktrackingSearch(0, items);
				// Reset again so the rule-free second pass gets its own full iteration budget.
				backtrackingIterations = 0;
				if(!success)
				{
					// if we fail, we start over ignoring rules
					BacktrackingSearch(0, items, false);
				}
			}
		}

		bool PreventEdgeCaseOfMatchContainingAllJustCreatedEntities(Matrix<Entity> items)
		{
			// collect newly created entities
			createdEntitiesAt.Clear();
			foreach(var e in items.EntryAndIndex)
			{
				if(e.value != null)
				{
					// -1 or the current Engine.time counts as created in this step. Only entities
					// with an actual color are considered.
					if(e.value.timeAddedToEntities == -1 
						|| e.value.timeAddedToEntities == Engine.time)
					{
						if(EntityColors.IsActualColor(e.value.color))
						{
							createdEntitiesAt.Add(e.index);
						}
					}
				}
			}

			// find all matches and try to find one that contains all new entities
			if(createdEntitiesAt.Count > 2)
			{
				var m = findMatches.FindMatchAtPosition(createdEntitiesAt[0], items, true, true);
				if(m != null)
				{
					for(int i = 0; i < createdEntitiesAt.Count; i++)
					{
						var p = createdEntitiesAt[i];
						if(!m.entities.Contains(items[p]))
						{
							return false;
						}
					}
					// set them free so they get assigned again
					for(int i = 0; i < createdEntitiesAt.Count; i++)
					{
						var pos = createdEntitiesAt[i];
						PrepareForSmartAssignment(items[pos], pos);
					}
					return true;
				}
			}
			return false;
		}

		bool DoWeHaveEnoughMoves(List<FindMoves.SpawningSetMoves> allSpawningSetMoves, Matrix<Entity> items)
		{
			for(int i = 0; i < allSpawningSetMoves.Count; i++)
			{
				var spawningSet = spawningSets[i];
				if(!spawningSet.active)
				{
					continue;
				}
				var setMoves = allSpawningSetMoves[i];
				// Returns false as soon as an active set that wants moves has neither existing nor
				// potential moves.
				if(spawningSet.minMoves > 0 
					&& (setMoves.existingMoves.Count + setMoves.potentialMoves.Count) == 0)
				{
					if(configuration.core.checkSupergemMovesWhenRequestingReshuffle)
					{
						return false;
					}
					// if we have zero moves and want at least one move, check if there is 
					// a supergem move (supergem combination or make existing colored 
					// into supergem)
					return findSupergemMoves.Find(items).Count > 0;
				}
			}
			return true;
		}

		// if there is currently no move, we remove moves that are too close to the spawner
		void RemovePotentialMovesCloseToSpawner(
			List<FindMoves.SpawningSetMoves> allSpawningSetMoves,
			IntVector2 gridSize,
			bool isReshuffling)
		{
			for(int i = 0; i < allSpawningSetMoves.Count; i++)
			{
				var spawningSet = spawningSets[i];
				if(!spawningSet.active || spawningSet.minMoveCreationDistance == 0)
				{
					continue;
				}
				var setMoves = allSpawningSetMoves[i];
				// Walks backwards because RemoveAt shifts later items. While reshuffling it stops
				// once only minMoves potential moves remain, so those are kept.
				for(int j = setMoves.potentialMoves.Count - 1;
					j >= 0 && (!isReshuffling || setMoves.potentialMoves.Count > spawningSet.minMoves);
					j--)
				{
					var move = setMoves.potentialMoves[j];
					var pattern = findMoves.GetPattern(move.patternIndex);
					// Center of the pattern, using integer division. For example, position (2,5)
					// with size (3,2) gives (3,6).
					var edgePosition = move.position + pattern.size / 2;
					// A minMoveCreationDistance of 0 disables this removal (see the check above).
					// Otherwise moves at that distance or closer are dropped.
					if(spawningDistances.infos[edgePosition.x, edgePosition.y].crudeDistance 
						<= spawningSet.minMoveCreationDistance)
					{
						setMoves.potentialMoves.RemoveAt(j);
					}
				}
			}
		}

		void CreateMoves(Entity[,] items, List<FindMoves.SpawningSetMoves> allSpawningSetMoves)
		{
			for(int i = 0; i < allSpawningSetMoves.Count; i++)
			{
				var spawningSet = spawningSets[i];
				if(!spawningSet.active)
				{
					continue;
				}
				var setMoves = allSpawningSetMoves[i];
				var minMoves = spawningSets[i].minMoves;
				if(reshuffleSystem.inProgress)
				{
					if(minMoves == 0)
					{
						minMoves = 1; // at least one so the player never can't make a move
					}
				}
				// as long as we have potential moves && still not satisfied the min moves 
				while(setMoves.potentialMoves.Count > 0 && setMoves.existingMoves.Count < minMoves)
				{
					var randomIndex = LogicRandom.Range(0, setMoves.potentialMoves.Count);
					var potentialMove = setMoves.potentialMoves[randomIndex];
					var pattern = findMoves.GetPattern(potentialMove.patternIndex);
					// Patterns overlapping cells used by an earlier created move are skipped, so
					// later moves never overwrite earlier ones.
					if(pattern.positions.All(offset => !touchedPositions[potentialMove.position + offset])
						&& CreateMove(
							items, 
							pattern, 
							potentialMove, 
							i))
					{
						setMoves.existingMoves.Add(potentialMove);
					}
					// remove it from potential moves either way
					setMoves.potentialMoves.RemoveAt(randomIndex);
				}
			}
		}

		bool CreateMove(
			Matrix<Entity> items, 
			FindMoves.Pattern pattern, 
			FindMoves.Move potentialMove, 
			int spawningSetIndex)
		{
			var set = spawningSets[spawningSetIndex];
			var setState = spawningSetStates[spawningSetIndex];
			string definition;
			string configuration;
			var color = potentialMove.color;
			SpawningSet.Entry pickedEntry = new SpawningSet.Entry();
			if(potentialMove.color == EntityColor.None)
			{
				// fill createMoveEntries with weighted entries
				createMoveSpawningSetEntries.Clear();
				// The assign amount is the whole pattern length, so max and min are checked
				// against all cells this move will fill.
				FillWithWeightedEntries(
					createMoveSpawningSetEntries,
					pattern.positions.Length,
					setState,
					set,
					"o");

				if(createMoveSpawningSetEntries.Count == 0)
				{
					return false;
				}

				// randomly select one of those weighted entries as our move
				pickedEntry = SpawningSet.PickSpawningSetEntry(createMoveSpawningSetEntries);
				if(pickedEntry.definition == null || pickedEntry.configuration == null)
				{
					return false;
				}
				configuration = pickedEntry.configuration;
				definition = pickedEntry.definition;
				// can we reliably assume that this entity is like this? no. but this is a try
				int value;
				// A configuration that isn't an integer leaves value at 0, and the color becomes
				// (EntityColor)0.
				int.TryParse(configuration, out value);
				color = (EntityColor)value;
			}
			else
			{
				// The move's color is fixed here, so the configuration is that color's number and
				// the definition is "o".
				configuration = ((int)potentialMove.color).ToString();
				definition = "o";
			}

			createdMovesLog.AppendFormat(
				"Created move - potential move: {0}, spawning set:{1}, pattern: ",
				potentialMove,
				spawningSetIndex);

			var allow = true;
			// Pattern cells are colored and made matchable only for the match test, then restored
			// to Random and their earlier matchable flag.
			if(preventMatches)
			{
				for(int i = 0; i < pattern.positions.Length; i++)
				{
					var position = pattern.positions[i];
					var e = items[potentialMove.position + position];
					if(e.needsSmartAssignment)
					{
						e.color = color;
						matchableState[i] = e.matchable;
						e.matchable = true;
					}
				}
				foreach(var position in pattern.positions)
				{
					var match = findMatches.FindMatchAtPosition(
						potentialMove.position + position,
						items,
						true,
						true);
					if(match != null)
					{
						allow = false;
						break;
					}
				}
				for(int i = 0; i < pattern.positions.Length; i++)
				{
					var position = pattern.positions[i];
					var e = items[potentialMove.position + position];
					if(e.needsSmartAssignment)
					{
						e.color = EntityColor.Random;
						e.matchable = matchableState[i];
					}
				}
			}
			if(allow)
			{
				// Must be empty before the check, which fills it at the same indices as the
				// pattern positions.
				others.Clear();
				allow = CheckForPreservedStateEntitiesInMove(items, pattern, potentialMove, color);
			}
			if(allow)
			{
				for(int i = 0; i < pattern.positions.Length; i++)
				{
					var position = pattern.positions[i];
					var p = potentialMove.position + position;
					var e = items[p];

					// The preserved-state entity is moved to the free spot found for it. The
					// entity from that spot takes this cell with the move's color, and the
					// assignment below applies to it.
					if(e.reshuffle.preserveState)
					{
						var other = others[i];
						items[other.Key] = e;
						items[p] = other.Value;
						e.position = e.move.target = other.Key;
						other.Value.position = other.Value.move.target = p;
						other.Value.color = color;
						e = other.Value;
					}

					// Only cells that were open for assignment count toward spawning set totals.
					if(e.needsSmartAssignment)
					{
						UpdateSpawningStates(1, setState, pickedEntry);
					}
					AssignEntity(e, definition, configuration, items, p);
					touchedPositions[p] = true;
					createdMovesLog.AppendFormat(p + ", ");
				}
				createdMovesLog.AppendLine();
			}
			return allow;
		}

		bool CheckForPreservedStateEntitiesInMove(
			Matrix<Entity> items, 
			FindMoves.Pattern pattern, 
			FindMoves.Move potentialMove,
			EntityColor color)
		{
			for(int i = 0; i < pattern.positions.Length; i++)
			{
				var position = pattern.positions[i];
				var p = potentialMove.position + position;
				var e = items[p];

				if(e.reshuffle.preserveState)
				{
					Entity other = null;
					IntVector2 otherPosition = IntVector2.zero;
					// For each preserved-state cell, keep it if it already has the move's color.
					// Otherwise find a reshuffling entity elsewhere to swap with: one that is
					// smart-assignable or a matching color that canMatch. It must not be claimed
					// already, not lie inside the pattern, and with preventMatches not produce a
					// match after the swap.
					if(e.color == color)
					{
						// its already the right color so we can preserve
						other = e;
						otherPosition = p;
					}
					// otherwise we search a free space to swap the state entity to 
					// that space and we can keep the state entity at the spot
					else
					{
						for(int j = 0; j < items.size.x && other == null; j++)
						{
							for(int k = 0; k < items.size.y && other == null; k++)
							{
								// exclude all positions that are already used by other preserve state entities 
								// or are excluded as matches (don't create themselves)
								// same applies to next move state entities
								if(others.Any(o => o.Key.x == j && o.Key.y == k))
								{
									continue;
								}
								otherPosition = new IntVector2(j, k);
								other = items[otherPosition];
								if(other != null)
								{
									var isNeedsSmartAssignment = 
										other.needsSmartAssignment && !other.reshuffle.preserveState;
									var isSameColor = 
										isNeedsSmartAssignment 
										|| (other.color == color && other.canMatch);
									if(!(isSameColor && other.reshuffle.isReshuffling))
									{
										// only allow moves with same color to the preserved move
										other = null;
									}
								}
								if(other != null)
								{
									foreach(var p2 in pattern.positions)
									{
										if(potentialMove.position + p2 == otherPosition)
										{
											other = null;
											break;
										}
									}
								}

								if(other != null && preventMatches)
								{
									// Trial swap, undone right after the match test.
									items[otherPosition] = e;
									items[p] = other;
									var isSmartAssignable 
										= other.needsSmartAssignment && !other.reshuffle.preserveState;
									var otherMatchable = other.matchable;
									var otherColor = other.color;
									if(isSmartAssignable)
									{
										other.color = color;
										other.matchable = true;
									}
									// if a match is found at either position the swap is not used
									var createsMatch 
										= findMatches.FindMatchAtPosition(p, items, false, true) != null
										|| findMatches.FindMatchAtPosition(otherPosition, items, false, true) != null;
									items[otherPosition] = other;
									items[p] = e;
									if(isSmartAssignable)
									{
										other.color = otherColor;
										other.matchable = otherMatchable;
									}
									if(createsMatch)
									{
										other = null;
									}
								}
							}
						}
					}
					// no free position found
					if(other == null)
					{
						return false;
					}
					if(other.reshuffle.preserveState)
					{
						// A preserved-state partner keeps its state and is taken out of smart
						// assignment.
						other.needsSmartAssignment = false;
					}
					// Sized to the pattern length so CreateMove can read others[i] for pattern
					// position i.
					others.EnsureAmount(pattern.positions.Length);
					others[i] = new KeyValuePair<IntVector2, Entity>(otherPosition, other);
				}
			}
			return true;
		}

		public struct EntityCountPerSpawningSetResult
		{
			public List<SpawningSetState> spawningSetStates;
			public SpawningSetState globalSpawningSetState;
		}

		public EntityCountPerSpawningSetResult CountItems(
			List<SpawningSet> spawningSets,
			List<SpawningConstraint> globalSpawningSet,
			Matrix<Entity> items)
		{
			spawningSetStates.EnsureAmount(spawningSets.Count);
			assignableEntitiesCount = 0;
			for(int i = 0; i < spawningSets.Count; i++)
			{
				var setState = spawningSetStates[i];
				var set = spawningSets[i];
				setState.Reset();
				for(int j = 0; j < set.entries.Count; j++)
				{
					setState.countPerSpawningSetEntry.Add(0);
				}
				for(int j = 0; j < set.entries.Count; j++)
				{
					var entry = set.entries[j];
					// If two entries share an entityConfig, the later index wins.
					setState.entryIndexForDefinitionConfiguration[entry.entityConfig] = j;
					if(entry.min > 0)
					{
						setState.minStillToFulfill += entry.min;
					}
				}
			}

			if(globalSpawningSet != null)
			{
				globalSpawningSetState.Reset();
				for(int j = 0; j < globalSpawningSet.Count; j++)
				{
					globalSpawningSetState.countPerSpawningSetEntry.Add(0);
				}
				for(int j = 0; j < globalSpawningSet.Count; j++)
				{
					var entry = globalSpawningSet[j];
					globalSpawningSetState.entryIndexForDefinitionConfiguration[entry.entityConfig] = j;
					if(entry.min > 0)
					{
						globalSpawningSetState.minStillToFulfill += entry.min;
					}
				}
			}

			foreach(var e in items)
			{
				if(e != null)
				{
					var key = e.definition + e.configuration;
					if(e.needsSmartAssignment)
					{
						// Open entities are reset to Random before any counting or matching uses
						// them.
						e.color = EntityColor.Random;
						assignableEntitiesCount++;
					}
					else
					{
						int index;
						if(e.spawnedByIsValid)
						{
							// spawnedBy is used as an index into the per-set states, so it must be
							// a valid set index here.
							var setState = spawningSetStates[e.spawnedBy];
							if(setState.entryIndexForDefinitionConfiguration.TryGetValue(key, out index))
							{
								setState.countPerSpawningSetEntry[index]++;
								var pickedEntry = spawningSets[e.spawnedBy].entries[index];
								if(pickedEntry.min > 0)
								{
									setState.minStillToFulfill--;
								}
							}
						}
						if(globalSpawningSet != null 
							&& globalSpawningSetState.entryIndexForDefinitionConfiguration.TryGetValue(key, out index))
						{
							globalSpawningSetState.countPerSpawningSetEntry[index]++;
							var pickedEntry = globalSpawningSet[index];
							if(pickedEntry.min > 0)
							{
								globalSpawningSetState.minStillToFulfill--;
							}
						}
					}
				}
			}

			return new EntityCountPerSpawningSetResult
			{
				spawningSetStates = spawningSetStates,
				globalSpawningSetState = globalSpawningSetState
			};
		}

		void UpdateSpawningStates(int itemCount, SpawningSetState state, SpawningSet.Entry pickedEntry)
		{
			// pickedEntry.index must be the entry's position in its set. itemCount is -1 when
			// backtracking undoes a pick, which also restores the level's totalLeftToSpawn.
			state.countPerSpawningSetEntry[pickedEntry.index] += itemCount;
			if(pickedEntry.min > 0)
			{
				state.minStillToFulfill -= itemCount;
			}

			var globalConstraintIndex = round.currentLevel.GetGlobalSpawningContraintsIndex(
				pickedEntry.definition,
				pickedEntry.configuration);
			if(globalConstraintIndex != -1)
			{
				globalSpawningSetState.countPerSpawningSetEntry[globalConstraintIndex] += itemCount;
				var entry = round.currentLevel.globalSpawningConstraints[globalConstraintIndex];
				entry.totalLeftToSpawn -= itemCount;
				if(entry.min > 0)
				{
					globalSpawningSetState.minStillToFulfill -= itemCount;
				}

				// Written back into the level's list so the reduced totalLeftToSpawn is kept
				// there.
				round.currentLevel.globalSpawningConstraints[globalConstraintIndex] = entry;
			}

			assignableEntitiesCount -= itemCount;
		}

		void FillWithWeightedEntries(
			List<SpawningSet.Entry> entries,
			int assignAmount,
			SpawningSetState state,
			SpawningSet set,
			string definition/* null for all */)
		{
			// Iterates in reverse, so candidates are added in reverse entry order.
			for(int i = set.entries.Count - 1; i >= 0; i--)
			{
				var entry = set.entries[i];
				// only against one definition or all if no definition provided
				if(definition == null || entry.definition == definition)
				{
					if(!events.ShouldEntryNotSpawn(entry))
					{
						var countLastTime = state.countPerSpawningSetEntry[i];
						var countNextTime = countLastTime + assignAmount;
						// max for this spawning set entry already reached
						if(countNextTime > entry.max
							&& entry.max > -1)
						{
							entry.weight = 0;
						}
						// if we are within the min - set weight heavy
						// also set weight heavy if we have enough moves, but we reached the point 
						// that we are one entry short before at the last spawn step (orbs)
						else
						{
							// Forced when this pick still fits within min: count 1, assign 1, min
							// 2 gives 2 <= 2. It is also forced when min isn't met and the slack
							// is too small: 4 assignable minus 2 still owed is 2 <= 3 assigned.
							if(countNextTime <= entry.min 
								|| (entry.min > countLastTime
								&& assignableEntitiesCount - state.minStillToFulfill <= assignAmount))
							{
								entry.weight = int.MaxValue;
							}
						}
						var spawningSetConstraintIndex
							= round.currentLevel.GetGlobalSpawningContraintsIndex(
								entry.definition,
								entry.configuration);
						// Global constraints override the per-set weight. Unlike the per-set
						// check, their max compares the current count with >=.
						if(spawningSetConstraintIndex != -1)
						{
							var spawningSetConstraint = globalSpawningConstraints[spawningSetConstraintIndex];
							var currentSpawningSetConstraintCount
								= globalSpawningSetState.countPerSpawningSetEntry[spawningSetConstraintIndex];
							if(spawningSetConstraint.HasAlreadySpawnedTotal)
							{
								entry.weight = 0;
							}
							else
							{
								// max for this spawning set entry already reached
								if(currentSpawningSetConstraintCount >= spawningSetConstraint.max
									&& spawningSetConstraint.max > -1)
								{
									entry.weight = 0;
								}
								else
								{
									// not reached min yet
									if(currentSpawningSetConstraintCount < spawningSetConstraint.min)
									{
										entry.weight = int.MaxValue;
									}
								}
							}
						}
						// Zero-weight entries are dropped, so an empty list means nothing may
						// spawn.
						if(entry.weight != 0)
						{
							entries.Add(entry);
						}
					}
				}
			} // for
		}

		/// <summary>
		/// Assigns a weighted random spawning set entry to each open position in turn and
		/// backtracks when a position can't be assigned without breaking the rules.
		/// </summary>
		bool BacktrackingSearch(int index, Matrix<Entity> items, bool enforceRules = true)
		{
			if(index >= openPositions.Count)
			{
				return true;
			}
			var position = openPositions[index];
			var e = items[position.x, position.y];
			var candidates = ListPool<SpawningSet.Entry>.Create();
			var set = spawningSets[e.spawnedBy];
			FillWithWeightedEntries(
				candidates,
				1,
				spawningSetStates[e.spawnedBy],
				set,
				e.lookupDefinitionForSmartAssignment ?? e.definition);

			// if our set could not provide a candidate try default spawning set if entity was spawned by some other set
			if(candidates.Count == 0 && e.spawnedBy != 0)
			{
				TrySwitchToDefaultSpawningSet(candidates, e);
			}

			if (candidates.Count == 0)
			{
				Log.Error("SmartAssignment needs to assign something to " + e + ", but can't find it in the spawning set. This could be by caused an invalid spawning set or missing lookupDefinitionForSmartAssignment");
			}

			// Saved so every rejected candidate can be undone before the next one is tried.
			var definition = e.definition;
			var configuration = e.configuration;
			var type = e.type;

			// Once the shared limit is exceeded, every level fails at once and the whole search
			// unwinds with false.
			while(candidates.Count > 0 
				&& backtrackingIterations++ < BacktrackingThreshold)
			{
				var pickedEntry = SpawningSet.PickSpawningSetEntry(candidates);
				AssignEntity(
					e,
					pickedEntry.definition,
					pickedEntry.configuration,
					items,
					position);

				// Without rules every candidate is accepted. With rules and no match prevention,
				// it is accepted as well.
				var allow = !enforceRules;
				if(enforceRules)
				{
					Match match = null;
					if(preventMatches)
					{
						match = findMatches.FindMatchAtPosition(position, items, true, true);
					}

					if(match == null)
					{
						allow = true;
					}
				}
				if(allow)
				{
					// Counted before recursing and undone on failure, so the counts always reflect
					// the current partial assignment.
					UpdateSpawningStates(
						1,
						spawningSetStates[e.spawnedBy],
						pickedEntry);

					if(BacktrackingSearch(
						index + 1,
						items, 
						enforceRules))
					{
						return true;
					}

					UpdateSpawningStates(
						-1,
						spawningSetStates[e.spawnedBy],
						pickedEntry);
				}

				candidates.Remove(pickedEntry);

				// if this round consumed all our candidates then we must check if default spawning set can provide suitable candidates
				if(!enforceRules && candidates.Count == 0 && e.spawnedBy != 0)
				{
					TrySwitchToDefaultSpawningSet(candidates, e);
				}
				// reset optimized state
				e.type = type;
				e.color = EntityColor.Random;
				// opposed to SpriteIndex we need to reset this to
				// default so it considers assigning another definition in the next try
				e.definition = definition;
				e.configuration = configuration;
			}
			ListPool<SpawningSet.Entry>.Release(candidates);
			return false;
		}

		void TrySwitchToDefaultSpawningSet(
			List<SpawningSet.Entry> entries,
			Entity e)
		{
			// Switching changes e.spawnedBy permanently, even if set 0 yields no candidates.
			var definition = e.lookupDefinitionForSmartAssignment ?? e.definition;
			if(definition == null
				|| spawningSets[0].entries.Any(entry => entry.definition == definition))
			{
				e.spawnedBy = 0;
				FillWithWeightedEntries(
					entries,
					1,
					spawningSetStates[0],
					spawningSets[0],
					definition);
			}
		}

		void AssignEntity(
			Entity e, 
			string definition, 
			string configuration, 
			Matrix<Entity> items,
			IntVector2 pos)
		{
			e.configuration = configuration;
			// if e has no type yet we need to assign type & definition
			if(e.type == null)
			{
				// it's a possibility that in our optimization there might be indices for other definitions
				// so we must always cleanup and prepare unless the definitions match
				if(e.definition != null && e.definition != definition)
				{
					PrepareForSmartAssignment(e, pos);
					e.configuration = configuration;
				}
				e.definition = definition;

				events.InitItem(e);
			}
			// otherwise definition is equal so we can just switch types via color
			else
			{
				// int.Parse throws for a non-numeric configuration. An empty configuration gives
				// index 0, and the color always equals the sprite index.
				e.spriteIndex = string.IsNullOrEmpty(configuration) ? 0 : int.Parse(configuration);
				e.color = (EntityColor)e.spriteIndex;
			}
			// Clearing this removes the entity from later open-position scans.
			e.needsSmartAssignment = false;
		}

		public static void PrepareForSmartAssignment(Entity e, IntVector2 pos)
		{
			// Reset wipes the entity. Its spawn time, set, position, move and trickled flag are
			// kept, and a moving entity is re-registered with the move system.
			var time = e.timeAddedToEntities;
			var spawnedBy = e.spawnedBy;
			var position = e.position;
			var move = e.move;
			var flagTrickled = e.trickled;
			e.Reset();
			TricklingSystem.PrepareItem(e, pos, spawnedBy);
			e.timeAddedToEntities = time;
			e.position = position;
			e.move = move;
			e.trickled = flagTrickled;
			if(move.active)
			{
				MoveSystem.instance.movingEntities.Ensure(e);
			}
		}
	}
}
