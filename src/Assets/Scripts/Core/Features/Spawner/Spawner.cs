/*
 * Turns "s" field cells into spawner entities and serves them both during play and in the level
 * editor. At field init, a cell's configuration is parsed into a set id and a direction, which
 * become its SpawningComponent. After the level initializes, a spawning set stays flagged active
 * only if some spawner on the grid uses it. During play, spawners hand out queued entities, play
 * spawn effects and tag spawned items with their set. In the editor, it builds one brush per
 * spawning set, writes spawners back as "s<id><dir>", validates sets, and adds a row of spawners
 * when a level has none.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PuzzleCore
{
	public class Spawner : Feature 
	{
		[Inject] private LevelEditorViewConfig levelEditorViewConfig;
		[Inject] private BoardView boardView;
		[Inject] private Pool pool;
		[Inject] private Round round;
		[Inject] private Grid grid;
        [Inject] private SpawningDistances spawningDistances;
		[Inject] private Events events;
		[Inject] private Configuration configuration;
        [Inject] private InitLevel initLevel;

		public const string SPAWNER_BRUSH_GROUP_NAME = "Spawner BrushGroup";

		/// <summary>
		/// Created in OnLevelEditorInitBrushes. UpdateBrushGroup dereferences it, so brushes must
		/// be initialized before spawning sets change.
		/// </summary>
		protected BrushGroup brushGroup;
		
		#region Init Fields and Items

		/// <summary>
		/// Only fields with definition "s" become spawners; any other definition is left as it is.
		/// </summary>
		public virtual void OnInitField(Entity e)
		{
			if (e.definition == "s")
			{
				ConfigureEntity(e);
			}
		}

		public void OnLevelInitialized()
		{	
		    UpdateSpawningSetActiveState(round.currentLevel.spawningSets, grid.fields);
		}

		/// <summary>
		/// Resets every set to inactive, then reactivates each set a spawner points at. The spawner
		/// id is used as a list position, not matched against set.id, so ids must lie within
		/// spawningSets. Null cells are skipped because IsSpawner returns false for null.
		/// </summary>
		void UpdateSpawningSetActiveState(List<SpawningSet> spawningSets, Entity[,] fields)
		{
			foreach (var set in spawningSets)
			{
				set.active = false;
			}

			foreach (Entity e in fields)
			{
				if (e.IsSpawner())
				{
					spawningSets[e.spawning.id].active = true;
				}
			}
		}

		public void ConfigureEntity(Entity e)
		{
			var configs = e.SplitConfiguration();
			// A missing or unparsable id becomes 0, and a missing or unknown direction letter
			// gives Down. For example, configs {"3","l"} gives id 3 facing Left.
			int id = ParseId(configs);
			Direction direction = ParseDirection(configs);

			e.type = "Spawner";
			e.spawning = new SpawningComponent { id = id, direction = direction };
			e.hitable = false;
			e.blocking = true;
			e.blockWater = true;

			// The sprite index falls back to 0 unless the level has a visual for this id. Only the
			// first matching visual is used, and a null spawnerVisuals list counts as none.
			// effectIndex is left unchanged when no visual matches.
			e.spriteIndex = 0;

			var spawnerVisual = round.currentLevel.spawnerVisuals?.FirstOrDefault(v => v.spawningId == e.spawning.id);

			if (spawnerVisual != null)
			{
				e.spriteIndex = spawnerVisual.spawnerVisualIndex;
				e.effectIndex = spawnerVisual.spawnerEffectIndex;
			}
		}

		#endregion

        #region Start Spawning / Spawn Dequeue

		/// <summary>
		/// Hands the spawner's queue to PopFirst; non-spawner entities yield null.
		/// </summary>
		public Entity OnSpawnDequeue(Entity entity)
        {
            if (entity.IsSpawner())
            {
				return entity.spawning.queue.PopFirst();
            }

            return null;
        }

        public void OnStartSpawning(Entity spawnerEntity)
        {
			// With the flag on, every pooled spawner facing the trigger's direction plays its
			// effect, the trigger included; otherwise only the trigger does.
			if (configuration.core.animations.spawner.showEffectOnAllSpawnersOfSameDirection)
			{
				foreach (Entity e in pool.entities)
				{
					if (e.IsSpawner() && e.spawning.direction == spawnerEntity.spawning.direction)
					{
						PlaySpawnFx(e);
					}
				}
			}
			else
			{
				PlaySpawnFx(spawnerEntity);
			}			
        }

		/// <summary>
		/// Nothing happens when the spawner has no view or the view has no FxSpawnerEffect.
		/// </summary>
		void PlaySpawnFx(Entity spawner)
		{
			if (spawner.view != null)
			{
				FxSpawnerEffect fx = spawner.view.GetComponent<FxSpawnerEffect>();
				if (fx != null)
				{
					fx.Animate();
				}
			}
		}

		#endregion

		#region Assign SpawningSets

		public void AssignSpawnedBy(Entity item)
		{
            // Reads the spawner recorded for the item's cell in the spawning-distance table, or
            // uses set 0 if none is recorded. SetSpawnedBy then falls back to the level default
            // when that set has no entry matching the item.
            var sInfo = spawningDistances.infos[item.gridPosition.x, item.gridPosition.y];
            var spawningSetId = (sInfo.spawner != null) ? sInfo.spawner.spawning.id : 0;

            item.SetSpawnedBy(spawningSetId, round.currentLevel);
		}

		#endregion

		#region View

        public void OnEntityViewCreated(Entity e, EntityView view)
        {
            RotateViewFromDirection(e, view);
        }

        #endregion

        #region Validate Level

        public virtual void OnValidateLevel(Level level, Grid gridOfLevel, LevelValidationResult result)
        {    
			// Active flags are recomputed from the grid being validated first, so the unused-set
			// warning reflects that grid. A set can both warn and error.
			UpdateSpawningSetActiveState(level.spawningSets, gridOfLevel.fields);

        	foreach (var spawningSet in level.spawningSets)
            {
				if (!spawningSet.active)
                {
					result.Warn(string.Format("SpawningSet {0} is not used by any spawner.", spawningSet.id));
                }
				if(spawningSet.entries.Count == 0)
				{
				    result.Error(string.Format("SpawningSet {0} has no entries.", spawningSet.id));
				}
            }

            // All() is true on an empty list, so an empty default set also fails this check.
            if(level.defaultSpawningSet.entries.All(e => e.definition != "o"))
            {
                result.Error("The default spawning set for this level doesn't contain a Gem Entry.");
            }
        }

        #endregion

        #region Level Editor

		[Priority(-80)]
		public virtual void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
		{
			var sprite = levelEditorViewConfig.spawnerPrefab.GetComponentInChildren<SpriteRenderer>().sprite;
			brushGroup = new BrushGroup(SPAWNER_BRUSH_GROUP_NAME, sprite, new List<ABrush>());
			brushGroups.Add(brushGroup);
		}

        public virtual void OnLevelEditorSpawningSetsChanged(List<SpawningSet> spawningSets)
        {
			UpdateBrushGroup(spawningSets, "Spawner", "s");
        }

		/// <summary>
		/// Rebuilds the brushes from scratch: one SpawnerBrush per set in list order, a rotate
		/// brush only when DirectionalTrickling is present, and the clear brush last.
		/// </summary>
		protected void UpdateBrushGroup(List<SpawningSet> spawningSets, string type, string definition)
		{
			brushGroup.brushes.Clear();
			for (int i = 0; i < spawningSets.Count; i++)
			{
				brushGroup.brushes.Add(new SpawnerBrush(spawningSets[i].id, brushGroup));
			}

			if (events.Has<DirectionalTrickling>())
			{
				brushGroup.brushes.Add(new RotateSpawnerBrush("Rotate Spawner", levelEditorViewConfig.rotate));
			}

			brushGroup.brushes.Add(new BrushGroupClearBrush(brushGroup));
			brushGroup.MoveDelta(0);
		}

		/// <summary>
		/// Expects e.spawning to be set already. The old view is destroyed and replaced with a new
		/// prefab instance labelled with the set id. The id itself is the sprite index, unlike
		/// ConfigureEntity, which takes it from the spawner visuals.
		/// </summary>
		public virtual void OnLevelEditorInitField(Entity e)
		{
			if (e.definition == "s")
			{
				if (e.view)
                {
                    Obj.Destroy(e.view);
                }

				e.spriteIndex = e.spawning.id;

				e.view = Obj.Create<EntityView>(levelEditorViewConfig.spawnerPrefab, boardView, e.position);
				TMPro.TextMeshPro textMesh = e.view.GetComponentInChildren<TMPro.TextMeshPro>();
				if (textMesh)
				{
					textMesh.text = e.spawning.id.ToString();
				}
				e.view.entity = e;

                SpriteView spriteView = e.view.GetComponent<SpriteView>();
				if (spriteView != null)
				{
					spriteView.SetSprite(e.spriteIndex);
				}

                RotateViewFromDirection(e, e.view);
			}
		}

        /// <summary>
        /// For example, id 2 facing Left gives "s2:l". For non-spawners it returns false and leaves
        /// serialized unchanged.
        /// </summary>
        public virtual bool OnLevelEditorSerializeEntity(Entity e, ref string serialized)
        {
            if (e.IsSpawner())
            {
                serialized = "s" + e.spawning.id + DirectionToString(e.spawning.direction);
                return true;
            }

            return false;
        }

        public void RotateViewFromDirection(Entity e, EntityView view)
        {
            if (e.IsSpawner())
            {
                // Down maps to 0 degrees, Right to 90, Up to 180 and Left to 270. Any other
                // direction keeps 0.
                float rotationZ = 0;

                switch (e.spawning.direction)
                {
                    case Direction.Down:
						rotationZ = 0;
                        break;

                    case Direction.Left:
						rotationZ = 270;
                        break;

                    case Direction.Right:
						rotationZ = 90;
                        break;

                    case Direction.Up:
						rotationZ = 180;
                        break;
                }

                view.RotateView(rotationZ);
            }
        }

		/// <summary>
		/// These letters match the ones ParseDirection accepts, with a leading colon. An unknown
		/// direction gives an empty suffix.
		/// </summary>
		public static string DirectionToString(Direction dir)
		{
			switch (dir)
			{
				case Direction.Down:
					return ":d";
				case Direction.Up:
					return ":u";
				case Direction.Right:
					return ":r";
				case Direction.Left:
					return ":l";
				default:
					return string.Empty;
			}
		}

		private int ParseId(string[] configs)
		{
			int id = 0;
			if (configs != null && configs.Length > 0)
			{
				// TryParse leaves 0 on failure and Max clamps negatives, so "abc" and "-4" both
				// give 0.
				int.TryParse(configs[0], out id);
				id = Mathf.Max(0, id);
			}

			return id;
		}

		private Direction ParseDirection(string[] configs)
		{
			Direction direction = Direction.Down;
			if (configs != null && configs.Length > 1)
			{
				switch (configs[1])
				{
					case "d":
						return Direction.Down;
					case "u":
						return Direction.Up;
					case "r":
						return Direction.Right;
					case "l":
						return Direction.Left;
				}
			}

			return direction;
		}

		#endregion

		/// <summary>
		/// Runs only when no pooled entity has a SpawningComponent. Each column without a blocking
		/// field gets a spawner at row originalGridSize.y. The grid grows by one row only for the
		/// first such column, because afterwards the size no longer equals the original. For
		/// example, an 8x9 grid with no blocking fields becomes 8x10 with spawners along row 9.
		/// </summary>
		public void OnLevelEditorSerializeLevel(Level level)
		{
			IntVector2 originalGridSize = grid.size;
			if(pool.entities.All(a => a.spawning == null))
			{
				for (int i = 0; i < grid.size.x; i++)
				{
					bool hasBlockingField = false;
					int yPos = grid.size.y;
					// The pre-decrement scans rows size.y-1 down to 1; row 0 is never checked.
					while (!hasBlockingField && --yPos > 0)
					{
						Entity field = grid.GetField(i, yPos);
						hasBlockingField = field != null && field.blocking;
					}

					if (!hasBlockingField)
					{
						if (grid.size.y == originalGridSize.y)
						{
                            // Add 1 more row 
							grid.Initialize(new IntVector2(grid.size.x, grid.size.y + 1));

						}
						initLevel.CreateEntity(Layer.Field, i, originalGridSize.y, "s");
					}
				}

				grid.Update();
			}	
		}

		/// <summary>
		/// Paints an "s" field whose configuration is the set id, plus a direction suffix when the
		/// neighbours determine one.
		/// </summary>
		public class SpawnerBrush : SimpleBrush
		{
			[Inject] private LevelEditorViewConfig levelEditorViewConfig;

			private string setId;

			public SpawnerBrush(int setId, BrushGroup brushGroup)
				: base(Layer.Field, "Spawner", "s", setId.ToString(), (Sprite)null,
					FilterRule.Create(Layer.Item, null, FilterRule.Type.Allowed, new string[0]),
					FilterRule.Create(Layer.Cover, null, FilterRule.Type.Allowed, new string[0]))
			{
				this.setId = setId.ToString();

				// The icon is the prefab's sprite at index setId when that exists, otherwise the
				// group's sprite.
				EntityView spawnerPrefab = levelEditorViewConfig.spawnerPrefab;
				if (spawnerPrefab != null)
				{
					SpriteView spriteView = spawnerPrefab.GetComponent<SpriteView>();
					if (spriteView != null && setId < spriteView.sprites.Length)
					{
						sprite = spriteView.sprites[setId];
					}
					else
					{
						sprite = brushGroup.sprite;
					}
				}
				else
				{
					sprite = brushGroup.sprite;
				}
			}

			public override bool Paint(IntVector2 gridPosition)
			{
				// Each open neighbour, checked left, up (y+1), right, then down, clears the
				// direction if one is already chosen and otherwise takes its own. One open
				// neighbour gives its direction and two give none. Three give the last of the
				// three, so left, up and right open gives Right.
				Direction? trickleDirection = null;

				if (WouldBeAbleToTrickleTo(gridPosition.NewWithDeltaX(-1)))
				{
					trickleDirection = trickleDirection.HasValue ? (Direction?)null : Direction.Left;
				}
				if (WouldBeAbleToTrickleTo(gridPosition.NewWithDeltaY(1)))
				{
					trickleDirection = trickleDirection.HasValue ? (Direction?)null : Direction.Up;
				}
				if (WouldBeAbleToTrickleTo(gridPosition.NewWithDeltaX(1)))
				{
					trickleDirection = trickleDirection.HasValue ? (Direction?)null : Direction.Right;
				}
				if (WouldBeAbleToTrickleTo(gridPosition.NewWithDeltaY(-1)))
				{
					trickleDirection = trickleDirection.HasValue ? (Direction?)null : Direction.Down;
				}

				string spawnerConfiguration = setId;
				if (trickleDirection.HasValue)
				{
					spawnerConfiguration = setId + DirectionToString(trickleDirection.Value);
				}

				((BrushComponent)brushComponents[0]).configuration = spawnerConfiguration;
				// The configuration was written into the first brush component just before this
				// call, so the painted entity receives it.
				return base.Paint(gridPosition);
			}

			/// <summary>
			/// Off-grid cells count as closed. Otherwise the first pooled entity at the cell must
			/// be a non-empty field and not a spawner.
			/// </summary>
			private bool WouldBeAbleToTrickleTo(IntVector2 gridPosition)
			{
				if (grid.IsValidPosition(gridPosition))
				{
					Entity field = pool.entities.Find(e => e.gridPosition == gridPosition);
					return !field.IsEmptyField() && !field.IsSpawner();
				}

				return false;
			}
		}

		public class RotateSpawnerBrush : ABrush
		{
			public RotateSpawnerBrush(string name, Sprite sprite) : base(name, sprite)
			{
				brushComponents.Add(new RotateSpawnerBrushComponent());
			}

			public class RotateSpawnerBrushComponent : BrushComponent
			{
				public RotateSpawnerBrushComponent() : base(Layer.Field, "s", DirectionToString(Direction.Down), false)
				{
				}

				public override bool Paint(IntVector2 gridPosition)
				{
					return RotateIfSpawner(gridPosition);
				}

				/// <summary>
				/// Cycles a spawner Down, Left, Up, Right, Down, keeping its id, by setting the
				/// configuration before base.Paint. Cells that hold no spawner are not painted.
				/// </summary>
				private bool RotateIfSpawner(IntVector2 gridPosition)
				{
					Entity field = grid.fields[gridPosition.x, gridPosition.y];
					if (field.IsSpawner())
					{
						Direction newDirection;
						switch (field.spawning.direction)
						{
							case Direction.Down:
								newDirection = Direction.Left;
								break;
							case Direction.Up:
								newDirection = Direction.Right;
								break;
							case Direction.Left:
								newDirection = Direction.Up;
								break;
							default:
								newDirection = Direction.Down;
								break;
						}

						configuration = field.spawning.id + DirectionToString(newDirection);
						return base.Paint(gridPosition);
					}

					return false;
				}
			}
		}
	}
}
