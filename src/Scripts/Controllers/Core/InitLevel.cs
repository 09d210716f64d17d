/*
 * Builds a level from its field, item and cover strings into pool entities and a grid. It then
 * sets up the round and, unless only data is wanted, runs smart assignment, loads assets and
 * creates all views. The order matters: entities exist before the grid is initialized, and the
 * grid holds items before spawn sources are assigned.
 */
using System.Collections;
using UnityEngine;

namespace PuzzleCore
{
	using System.Linq;

	public class InitLevel : Controller
	{
		[Inject] private Pool pool;
		[Inject] private Grid grid;
		[Inject] private Round round;
		[Inject] private Events events;

		[Inject] private SmartAssignment smartAssignment;
		[Inject] private ViewFactory viewFactory;

		[Inject] private IObjectiveListView objectiveListView;
		[Inject] private IBoosterListView boosterListView;
		[Inject] private IMovesView movesView;
		[Inject] private MoveSystem moveSystem;
		[Inject] private LevelEditor levelEditor;
		[Inject] private ReshuffleSystem reshuffleSystem;
		[Inject] private Spawner spawner;
		[Inject] private InitTricklingAreas initTricklingAreas;

		/// <summary>
		/// A moveCount of -1 means the level's own move count is used. When dataOnly is true, the
		/// coroutine ends before any assignment, asset loading or view creation.
		/// </summary>
		public IEnumerator Initialize(Level level, int moveCount = -1, bool dataOnly = false)
		{
			round.currentLevel = level;
			round.SetupRound(moveCount != -1 ? moveCount : level.moves);
			viewFactory.Clear();
			CreateEntitiesAndTricklingAreas(level);
			AssignSpawnedByToInitialItems();

			grid.Update();
			events.LevelInitialized();

			if (!dataOnly)
			{
				if(!levelEditor.inEditMode)
				{
					// Skipped in edit mode, where entities are also flagged as not needing smart
					// assignment.
					smartAssignment.Assign(grid.items, true, false);
				}

				yield return events.LoadAssets();

				grid.Update();
				foreach (Entity entity in pool)
				{
					viewFactory.Create(entity);
				}

				viewFactory.CreateBoardView(level.size, grid);
			}
		}

		public void InitUI()
		{
			if(!viewFactory.isHeadless)
			{

				objectiveListView.Init();
				boosterListView.Init();

				movesView.Init();
			}
		}

		public void CreateEntitiesAndTricklingAreas(Level level)
		{
			CreateEntities(level);
			initTricklingAreas.Initialize();
		}

		private void CreateEntities(Level level)
		{
			round.currentLevel = level;
			level.Init();
			events.features = level.features;
			// The array index is cast to Layer when each entity is created, so this order must
			// match Layer's values.
			string[][] layers = { level.fields, level.items, level.covers };
			IntVector2 size = level.size;

			pool.Clear();
			Group<Entity>.ClearAll();
			Entity.ResetId();
			createEntity = null;

			for (int y = 0; y < size.y; y++)
			{
				for (int layer = 0; layer < layers.Length; layer++)
				{
					string[] layerLevelData = layers[layer];
					// A layer is skipped whole if it is null or its row count differs from size.y.
					if (layerLevelData != null && layerLevelData.Length == size.y)
					{
						// Rows are stored top first: with size.y 5, y 0 reads string 4.
						string line = layerLevelData[((size.y - y) - 1)];
						string[] positionInfos = line != null ? line.Split('|') : Array<string>.Empty;

						for (int x = 0; x < size.x; x++)
						{
							// Cells missing from a short row get an empty string.
							CreateEntity((Layer)layer, x, y, x < positionInfos.Length ? positionInfos[x].Trim() : string.Empty);
						}
					}
				}
			}

			grid.Initialize(size);
			level.InitColors(grid);
		}

		/// <summary>
		/// "A_b_c" gives "A", "Ab" gives "A", and "" gives null.
		/// </summary>
		public static string GetDefinition(string configString)
		{
			if (configString.Contains("_"))
			{
				return configString.Split('_').FirstOrDefault();
			}

			return !string.IsNullOrEmpty(configString) && configString.Length > 0 ? configString.Substring(0, 1) : null;
		}

		/// <summary>
		/// "A_b" gives "b", "Ab" gives "b", and "A" gives null. With more than two underscore
		/// parts, this rejoins a SubArray of them, starting at index 1, with "_".
		/// </summary>
		public static string GetConfiguration(string configString)
		{
			if (configString.Contains("_"))
			{
				string[] splittedValues = configString.Split('_');
				return splittedValues.Length > 2 ? string.Join("_", splittedValues.SubArray(1, splittedValues.Length - 1)) : splittedValues[1];
			}

			return !string.IsNullOrEmpty(configString) && configString.Length > 1 ? configString.Substring(1) : null;
		}

		/// <summary>
		/// A scratch entity that is reused when an init handler leaves its type null. It is reset
		/// in CreateEntities.
		/// </summary>
		private Entity createEntity;
		public Entity CreateEntity(Layer layer, int x, int y, string configString)
		{
			Entity e = createEntity ?? (createEntity = pool.CreateEntity(false));
			e.layer = layer;
			e.position = new Vector2(x, y);
			e.move.target = new IntVector2(x, y);
			e.definition = GetDefinition(configString);
			e.configuration = GetConfiguration(configString);

			if (layer == Layer.Field)
			{
				events.InitField(e);
			}
			else if (layer == Layer.Item)
			{
				events.InitItem(e);
			}
			else if (layer == Layer.Cover)
			{
				events.InitCover(e);
			}

			// Untyped cells aren't pooled, and the scratch entity is kept for the next call.
			if (e.type == null) return null;

			if(levelEditor.inEditMode)
			{
				e.needsSmartAssignment = false;
			}

			pool.Add(e);
			createEntity = null;
			return e;
		}

		public void AssignSpawnedByToInitialItems()
		{
			for (int x = 0; x < grid.size.x; x++)
			{
				for (int y = grid.size.y - 1; y >= 0; y--)
				{
					var item = grid.items[x, y];
					if (item == null)
						continue;
					spawner.AssignSpawnedBy(item);
				}
			}
		}
	}
}
