/*
 * Turns matches into area bombs of radius 1 to 5 and sets them off. OnProcessMatch picks a radius
 * from the shape of the match. Create then places a new entity on the grid, and Init gives it the
 * bomb flags and a prefab name built from the radius; items loaded with definition b get the same
 * Init. When a bomb is triggered, Explode blasts the bomb itself and each entity at the offsets
 * stored for its radius. A tap shows indicator effects over those cells, and the level editor gets
 * one brush per bomb prefab.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
	public class Bomb : Feature
	{
		#region Dependencies
		[Inject]
		Pool pool;

		[Inject]
		Grid grid;

		[Inject]
		HitEntity hitEntity;

		[Inject]
		Explosions explosions;

		[Inject]
		ViewFactory viewFactory;

		[Inject]
		Sounds sounds;

		[Inject]
		BoardView boardView;

		[Inject]
		Events events;
		#endregion

		/// <summary>
		/// Indicator effect that OnTap instantiates on each cell a bomb would reach.
		/// </summary>
		readonly AssetProxy<GameObject> indicateEffectPrefab;
		/// <summary>
		/// Offsets from the bomb's cell, keyed by radius 1 to 5; none is (0,0), because Explode
		/// hits the bomb itself separately. Radius 1 is the 4 orthogonal neighbours, 2 the 8
		/// surrounding cells, 3 a 5x5 square without its corners (20 cells), 4 has 36 cells and 5
		/// has 68.
		/// </summary>
		readonly Dictionary<int, IntVector2[]> bombPatterns;
		/// <summary>
		/// Last indicator created by OnTap; while it is not null, further taps show nothing.
		/// </summary>
		GameObject activeIndicateEffect;

		public Bomb()
		{
			indicateEffectPrefab = AssetLoader.LoadLater("FX/IndicateEffect");

			bombPatterns = new Dictionary<int, IntVector2[]>();

			bombPatterns.Add(1, new[]{
				new IntVector2(0, -1), new IntVector2(-1, 0),
				new IntVector2(1, 0), new IntVector2(0, 1)
			});

			bombPatterns.Add(2, new[]{
				new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1),
				new IntVector2(-1, 0), new IntVector2(1, 0),
				new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1)
			});

			bombPatterns.Add(3, new[]{
				new IntVector2(-1, -2), new IntVector2(0, -2), new IntVector2(1, -2),
				new IntVector2(-2, -1), new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1), new IntVector2(2, -1),
				new IntVector2(-2, 0), new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(2, 0),
				new IntVector2(-2, 1), new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1), new IntVector2(2, 1),
				new IntVector2(-1, 2), new IntVector2(0, 2), new IntVector2(1, 2)
			});

			bombPatterns.Add(4, new[]{
				new IntVector2(-1, -3), new IntVector2(0, -3), new IntVector2(1, -3),
				new IntVector2(-2, -2), new IntVector2(-1, -2), new IntVector2(0, -2), new IntVector2(1, -2), new IntVector2(2, -2),
				new IntVector2(-3, -1), new IntVector2(-2, -1), new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1), new IntVector2(2, -1), new IntVector2(3, -1),
				new IntVector2(-3, 0), new IntVector2(-2, 0), new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(2, 0), new IntVector2(3, 0),
				new IntVector2(-3, 1), new IntVector2(-2, 1), new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1), new IntVector2(2, 1), new IntVector2(3, 1),
				new IntVector2(-2, 2), new IntVector2(-1, 2), new IntVector2(0, 2), new IntVector2(1, 2), new IntVector2(2, 2),
				new IntVector2(-1, 3), new IntVector2(0, 3), new IntVector2(1, 3)
			});

			#region 5
			bombPatterns.Add(5, new[]{
				new IntVector2(-2, -4), new IntVector2(-1, -4), new IntVector2(0, -4), new IntVector2(1, -4), new IntVector2(2, -4),
				new IntVector2(-3, -3), new IntVector2(-2, -3), new IntVector2(-1, -3), new IntVector2(0, -3), new IntVector2(1, -3), new IntVector2(2, -3), new IntVector2(3, -3),
				new IntVector2(-4, -2), new IntVector2(-3, -2), new IntVector2(-2, -2), new IntVector2(-1, -2), new IntVector2(0, -2), new IntVector2(1, -2), new IntVector2(2, -2), new IntVector2(3, -2), new IntVector2(4, -2),
				new IntVector2(-4, -1), new IntVector2(-3, -1), new IntVector2(-2, -1), new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1), new IntVector2(2, -1), new IntVector2(3, -1), new IntVector2(4, -1),
				new IntVector2(-4, 0), new IntVector2(-3, 0), new IntVector2(-2, 0), new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(2, 0), new IntVector2(3, 0), new IntVector2(4, 0),
				new IntVector2(-4, 1), new IntVector2(-3, 1), new IntVector2(-2, 1), new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1), new IntVector2(2, 1), new IntVector2(3, 1), new IntVector2(4, 1),
				new IntVector2(-4, 2), new IntVector2(-3, 2), new IntVector2(-2, 2), new IntVector2(-1, 2), new IntVector2(0, 2), new IntVector2(1, 2), new IntVector2(2, 2), new IntVector2(3, 2), new IntVector2(4, 2),
				new IntVector2(-3, 3), new IntVector2(-2, 3), new IntVector2(-1, 3), new IntVector2(0, 3), new IntVector2(1, 3), new IntVector2(2, 3), new IntVector2(3, 3),
				new IntVector2(-2, 4), new IntVector2(-1, 4), new IntVector2(0, 4), new IntVector2(1, 4), new IntVector2(2, 4)
			});
			#endregion
		}

		public void OnRegisterAssetProxiesToPreload()
		{
			// One preload entry per pattern, so the five patterns register Bomb1 to Bomb5, the
			// same names Init builds from the radius.
			for (var i = 0; i < bombPatterns.Count; ++i)
			{
				AssetLoader.RegisterEntityViewAssetProxy("Bomb" + (i + 1));
			}
		}

		public void OnInitItem(Entity e)
		{
			if (e.definition == "b")
			{
				// Create stores the radius as text in configuration, and that text is what gets
				// parsed back here.
				Init(e, e.ParseConfiguration());
			}
		}

		[Default(false)]
		public bool OnProcessMatch(Match match)
		{
			// A match that includes a block and whose lines total under 5 makes a radius-2 bomb;
			// this check runs first, so it wins over the line-count rule below.
			if (match.blockCount > 0 && match.totalLineLength < 5)
			{
				Create(match.activeEntity.gridPosition, 2);

				return true;
			}

			if (match.entitiesInLines >= 4)
			{
				// Four entities in lines give radius 1; more give the count minus 2, capped at the
				// number of patterns so the lookup in Explode finds a key: 5 gives 3, 6 gives 4,
				// and 7 or more give 5.
				var radius = match.entitiesInLines == 4 ? 1 : System.Math.Min(bombPatterns.Count, match.entitiesInLines - 2);

				Create(match.activeEntity.gridPosition, radius);

				return true;
			}

			return false;
		}

		public Entity Create(IntVector2 pos, int radius)
		{
			var entity = pool.CreateEntity();
			entity.definition = "b";
			entity.configuration = radius.ToString();
			entity.layer = Layer.Item;
			entity.move.target = pos;
			entity.position = pos;

			// The entity goes onto the grid before Init runs and before its view is built.
			grid.SetItem(pos, entity);
			Init(entity, radius);
			viewFactory.Create(entity);

			return entity;
		}

		void Init(Entity e, int radius)
		{
			e.type = "Bomb";
			// Same name scheme as the preloaded Bomb1 to Bomb5 assets.
			e.prefab = "Bomb" + radius;

			e.swappable = true;
			e.trickling = true;
			e.triggerBySwapping = true;
			e.triggerByDoubleTapping = true;
			e.triggerByHitting = true;
			// A resting bomb is not destructable; Explode turns this on just before blowing it up.
			e.destructable = false;

			e.bomb.radius = radius;
		}

		public bool OnTrigger(Entity subject, TriggerType type, HitContext context)
		{
			// A radius of 0 is not handled here, so false leaves the trigger to other features.
			if (subject.bomb.radius > 0)
			{
				Explode(subject, context);
				return true;
			}

			return false;
		}

		public void Explode(Entity subject, HitContext context)
		{
			// Marks this bomb as the cause of every hit below, then makes it killable with one hit
			// so that its own explosion removes it.
			context.triggeredBy = subject;
			subject.hitpoints = 1;
			subject.destructable = true;

			explosions.Explode(subject, false, 1, 0.4f, context);

			var pattern = bombPatterns[subject.bomb.radius];
			foreach (var p in pattern)
			{
				// Each offset is added to the bomb's cell; cells where this returns null are
				// skipped.
				var e = grid.GetLowestEntityIfValid(subject.gridPosition + p);
				if (e != null)
				{
					if (e.bomb.radius > 0)
					{
						// Another bomb caught in the blast has trickling turned off before it is
						// exploded.
						e.trickling = false;
					}

					explosions.Explode(e, false, 1, 0.4f, context);
				}
			}

			sounds.explosion.Play();
		}

		public virtual bool OnCheckForValidTriggerBySwapping(Entity triggeredEntity)
		{
			// A swap counts as a valid trigger only when the other entity is also a bomb.
			return triggeredEntity.type == "Bomb";
		}

		public void OnTap(Entity subject)
		{
			// Acts only on a placed bomb that is not moving, and only while no indicator is up.
			if (subject.bomb.radius > 0 && !subject.move.active && activeIndicateEffect == null)
			{
				var pattern = bombPatterns[subject.bomb.radius];

				foreach (var p in pattern)
				{
					var pos = subject.gridPosition + p;

					if (grid.IsValidPosition(pos))
					{
						var field = grid.GetField(pos);

						// Cells with a blocking field get no indicator; a missing field counts as
						// open.
						if (field == null || !field.blocking)
						{
							activeIndicateEffect = indicateEffectPrefab
								.CreateGameObject(boardView, pos);
						}
					}
				}
			}
		}

		public void OnLevelEditorInitBrushes( List<BrushGroup> brushGroups)
		{
			var brushes = new List<ABrush>();
			Sprite sprite = null;

			// Bomb prefabs are numbered 1 to 5 to match the pattern radii; a prefab without a
			// SpriteRenderer gets no brush.
			for (var i = 1; i <= 5; ++i)
			{
				var prefab = AssetLoader.Load<GameObject>("Entities/Bomb" + i);
				var bomb = prefab.GetComponent<SpriteRenderer>();
				if (bomb != null)
				{
					brushes.Add(new SimpleBrush(Layer.Item, "Bomb", "b" + i, string.Empty, bomb.sprite));
					
					// The first sprite found becomes the group's icon; it stays null if no prefab
					// has one.
					if (sprite == null)
					{
						sprite = bomb.sprite;
					}
				}
			}

			brushGroups.Add(new BrushGroup("Bomb", sprite, brushes));
		}
	}
}
