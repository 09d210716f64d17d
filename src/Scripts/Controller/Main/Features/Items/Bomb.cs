/*
 * Two interchangeable bomb features for the puzzle board, DoubleBomb and PushingBomb, each turning
 * qualifying matches into bomb items and blasting the cells in a radius-keyed offset table around
 * the bomb. Both follow the same path: OnProcessMatch picks a radius, Create places and
 * initializes the entity, OnTap previews the blast area, and OnTrigger leads to Explode, which
 * hits every occupied offset cell and plays the explosion sound. They differ only in how a
 * hit-point trigger is handled. DoubleBomb blasts its surroundings at once and again 1.2 seconds
 * later. PushingBomb first flies to a free cell away from the triggering bomb and explodes on
 * landing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace PuzzleCore
{
	public class DoubleBomb : Feature
	{
		[Inject]
		private Pool pool;
		[Inject]
		private Grid grid;
		[Inject]
		private HitEntity hitEntity;
		[Inject]
		private Explosions explosions;
		[Inject]
		private ViewFactory viewFactory;
		[Inject]
		private Sounds sounds;
		[Inject]
		private BoardView boardView;

		private readonly AssetProxy<GameObject> indicateEffectPrefab;

		/// <summary>
		/// Offsets per radius, never including the centre (0,0); the bomb's own cell is handled
		/// separately through self-destruction. Radius 1 is the 4 orthogonal neighbours, 2 the 8
		/// cells of a 3x3 square, 3 a 5x5 square without corners (20), 4 a rounded diamond of 36
		/// and 5 one of 68. Only keys 1 to 5 exist, so any other radius throws KeyNotFoundException
		/// when indexed.
		/// </summary>
		private readonly Dictionary<int, IntVector2[]> bombPatterns = new Dictionary<int, IntVector2[]>
		{
			{ 1, new[]
				{
					new IntVector2(0, -1), new IntVector2(-1, 0), new IntVector2(1, 0),
					new IntVector2(0, 1)
				}
			},
			{ 2, new[]
				{
					new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1),
					new IntVector2(-1, 0), new IntVector2(1, 0),
					new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1)
				}
			},
			{ 3, new[]
				{
					new IntVector2(-1, -2), new IntVector2(0, -2), new IntVector2(1, -2),
					new IntVector2(-2, -1), new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1), new IntVector2(2, -1),
					new IntVector2(-2, 0), new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(2, 0),
					new IntVector2(-2, 1), new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1), new IntVector2(2, 1),
					new IntVector2(-1, 2), new IntVector2(0, 2), new IntVector2(1, 2)
				}
			},
			{ 4, new[]
				{
					new IntVector2(-1, -3), new IntVector2(0, -3), new IntVector2(1, -3),
					new IntVector2(-2, -2), new IntVector2(-1, -2), new IntVector2(0, -2), new IntVector2(1, -2), new IntVector2(2, -2),
					new IntVector2(-3, -1), new IntVector2(-2, -1), new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1), new IntVector2(2, -1), new IntVector2(3, -1),
					new IntVector2(-3, 0), new IntVector2(-2, 0), new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(2, 0), new IntVector2(3, 0),
					new IntVector2(-3, 1), new IntVector2(-2, 1), new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1), new IntVector2(2, 1), new IntVector2(3, 1),
					new IntVector2(-2, 2), new IntVector2(-1, 2), new IntVector2(0, 2), new IntVector2(1, 2), new IntVector2(2, 2),
					new IntVector2(-1, 3), new IntVector2(0, 3), new IntVector2(1, 3)
				}
			},
			{ 5, new[]
				{
					new IntVector2(-2, -4), new IntVector2(-1, -4), new IntVector2(0, -4), new IntVector2(1, -4), new IntVector2(2, -4),
					new IntVector2(-3, -3), new IntVector2(-2, -3), new IntVector2(-1, -3), new IntVector2(0, -3), new IntVector2(1, -3), new IntVector2(2, -3), new IntVector2(3, -3),
					new IntVector2(-4, -2), new IntVector2(-3, -2), new IntVector2(-2, -2), new IntVector2(-1, -2), new IntVector2(0, -2), new IntVector2(1, -2), new IntVector2(2, -2), new IntVector2(3, -2), new IntVector2(4, -2),
					new IntVector2(-4, -1), new IntVector2(-3, -1), new IntVector2(-2, -1), new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1), new IntVector2(2, -1), new IntVector2(3, -1), new IntVector2(4, -1),
					new IntVector2(-4, 0), new IntVector2(-3, 0), new IntVector2(-2, 0), new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(2, 0), new IntVector2(3, 0), new IntVector2(4, 0),
					new IntVector2(-4, 1), new IntVector2(-3, 1), new IntVector2(-2, 1), new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1), new IntVector2(2, 1), new IntVector2(3, 1), new IntVector2(4, 1),
					new IntVector2(-4, 2), new IntVector2(-3, 2), new IntVector2(-2, 2), new IntVector2(-1, 2), new IntVector2(0, 2), new IntVector2(1, 2), new IntVector2(2, 2), new IntVector2(3, 2), new IntVector2(4, 2),
					new IntVector2(-3, 3), new IntVector2(-2, 3), new IntVector2(-1, 3), new IntVector2(0, 3), new IntVector2(1, 3), new IntVector2(2, 3), new IntVector2(3, 3),
					new IntVector2(-2, 4), new IntVector2(-1, 4), new IntVector2(0, 4), new IntVector2(1, 4), new IntVector2(2, 4)
				}
			}
		};

		private const float scaleTime = 0.6f;
		/// <summary>
		/// Upper bound for the level-editor brush loop, matching the largest key in bombPatterns.
		/// </summary>
		private const int maxRadius = 5;
		private const float maxScale = 2.5f;

		public DoubleBomb()
		{
			// The indicator prefab is resolved lazily, so construction does not force the asset to
			// load before the first tap.
			indicateEffectPrefab = AssetLoader.LoadLater("FX/IndicateEffect", ".prefab");
		}

		/// <summary>
		/// Level-defined items with definition "b" become bombs, and the radius comes from the
		/// entity's parsed configuration.
		/// </summary>
		public void OnInitItem(Entity e)
		{
			if (e.definition == "b")
			{
				Init(e.ParseConfiguration(), e);
			}
		}

		/// <summary>
		/// Returns true when the match produced a bomb. The block case is checked first, so a short
		/// match containing blocks always yields radius 2, even if the line rule would also apply.
		/// </summary>
		public bool OnProcessMatch(Match match)
		{
			if (match.blockCount > 0 && match.totalLineLength < 5)
			{
				Create(match.activeEntity.gridPosition, 2);
				return true;
			}

			if (match.entitiesInLines >= 4)
			{
				// 4 entities in lines give radius 1, 5 give min(5,3)=3, 6 give 4, and 7 or more
				// are capped at 5 by the table size. Radius 2 is reached only through the block
				// case above.
				int radius = match.entitiesInLines == 4 ? 1 : Math.Min(bombPatterns.Count, match.entitiesInLines - 2);
				Create(match.activeEntity.gridPosition, radius);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Registers the entity in the grid at pos before Init. Then Init runs before
		/// viewFactory.Create, so the prefab name "Bomb"+radius and the radius are set when the
		/// view is built. move.target is set to pos so the bomb counts as resting on that cell.
		/// </summary>
		public Entity Create(IntVector2 pos, int radius)
		{
			Entity newBombEntity = pool.CreateEntity();
			newBombEntity.layer = Layer.Item;
			newBombEntity.move.target = pos;
			newBombEntity.position = pos;
			grid.SetItem(pos, newBombEntity);

			Init(radius, newBombEntity);

			viewFactory.Create(newBombEntity);
			return newBombEntity;
		}

		/// <summary>
		/// Shared setup for generated and level-placed bombs. destructable stays false, so ordinary
		/// hits do not remove the bomb; only Explode with self-destruction makes it destructable.
		/// </summary>
		private void Init(int radius, Entity e)
		{
			e.type = "Bomb";
			e.prefab = "Bomb" + radius;
			e.swappable = true;
			e.trickling = true;
			e.triggerBySwapping = true;
			e.triggerByDoubleTapping = true;
			e.triggerByHitting = true;
			e.destructable = false;
			e.bomb.radius = radius;
		}

		/// <summary>
		/// A radius of 0 means the entity is not a bomb, and false is returned. A hit-point trigger
		/// blasts the surroundings without removing the bomb, re-enables trickling, then after 1.2
		/// seconds blasts again with self-destruction, so neighbours are hit twice. Every other
		/// trigger type explodes once with self-destruction.
		/// </summary>
		public bool OnTrigger(Entity subject, TriggerType type, HitContext context)
		{
			if (subject.bomb.radius > 0)
			{
				subject.interactable = false;
				if (type == TriggerType.Hitpoint)
				{
					Explode(subject, false, context);
					subject.trickling = true;
					subject.After(1.2f, _ => Explode(subject, true, context));
				}
				else
				{
					Explode(subject, true, context);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// With selfDestruct, the bomb is given one hit point and made destructable so the
		/// following explosion call removes it, using a fresh HitContext rather than the caller's.
		/// Each offset cell is then resolved through GetLowestEntityIfValid, and empty or invalid
		/// cells are skipped.
		/// </summary>
		public void Explode(Entity subject, bool selfDestruct, HitContext context)
		{
			if (selfDestruct)
			{
				subject.hitpoints = 1;
				subject.destructable = true;
				explosions.Explode(subject, false, 1, 0.4f, new HitContext());
			}
			IntVector2[] values = bombPatterns[subject.bomb.radius];
			foreach (IntVector2 v in values)
			{
				Entity field = grid.GetLowestEntityIfValid(subject.gridPosition + v);
				if (field != null)
				{
					// Bombs caught in the blast have trickling cleared before they are hit.
					if (field.bomb.radius > 0)
					{
						field.trickling = false;
					}
					explosions.Explode(field, false, 1, 0.4f, context);
				}
			}
			sounds.explosion.Play();
		}

		/// <summary>
		/// Shows one indicator per blast cell that lies on the board and has no blocking field.
		/// Nothing is shown while the bomb is still moving.
		/// </summary>
		public void OnTap(Entity subject)
		{
			if (subject.bomb.radius > 0 && !subject.move.active)
			{
				IntVector2[] values = bombPatterns[subject.bomb.radius];
				foreach (IntVector2 v in values)
				{
					IntVector2 position = subject.gridPosition + v;
					if (grid.IsValidPosition(position))
					{
						Entity field = grid.GetField(position);
						if (field == null || !field.blocking)
						{
							Obj.CreateGameObject(indicateEffectPrefab, boardView, position);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds one "Bomb" brush group with brush ids "b1" to "b5". Prefabs without a
		/// SpriteRenderer are skipped, and the first sprite found becomes the group icon, which
		/// stays null if none has one.
		/// </summary>
		public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
		{
			List<ABrush> group = new List<ABrush>();
			Sprite firstSprite = null;

			for (int i = 1; i <= maxRadius; i++)
			{
				GameObject prefab = AssetLoader.Load<GameObject>("Entities/Bomb" + i, ".prefab");
				SpriteRenderer spriteRenderer = prefab.GetComponent<SpriteRenderer>();
				if (spriteRenderer != null)
				{
					group.Add(new SimpleBrush(Layer.Item, "Bomb", "b" + i, string.Empty, spriteRenderer.sprite));
					if (firstSprite == null)
					{
						firstSprite = spriteRenderer.sprite;
					}
				}
			}

			brushGroups.Add(new BrushGroup("Bomb", firstSprite, group));
		}
	}

	/// <summary>
	/// Same creation, preview and editor behaviour as DoubleBomb. A hit from a match instead
	/// launches the bomb to a scored free cell and detonates it on landing.
	/// </summary>
	public class PushingBomb : Feature
	{
		[Inject]
		private Pool pool;
		[Inject]
		private Grid grid;
		[Inject]
		private HitEntity hitEntity;
		[Inject]
		private Explosions explosions;
		[Inject]
		private ViewFactory viewFactory;
		[Inject]
		private Sounds sounds;
		[Inject]
		private BoardView boardView;

		private const float pushDuration = 0.75f;
		private const float maxScale = 2.5f;

		private readonly AssetProxy<GameObject> indicateEffectPrefab;

		private readonly Dictionary<int, IntVector2[]> bombPatterns = new Dictionary<int, IntVector2[]>
		{
			{ 1, new[]
				{
					new IntVector2(0, -1), new IntVector2(-1, 0), new IntVector2(1, 0),
					new IntVector2(0, 1)
				}
			},
			{ 2, new[]
				{
					new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1),
					new IntVector2(-1, 0), new IntVector2(1, 0),
					new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1)
				}
			},
			{ 3, new[]
				{
					new IntVector2(-1, -2), new IntVector2(0, -2), new IntVector2(1, -2),
					new IntVector2(-2, -1), new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1), new IntVector2(2, -1),
					new IntVector2(-2, 0), new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(2, 0),
					new IntVector2(-2, 1), new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1), new IntVector2(2, 1),
					new IntVector2(-1, 2), new IntVector2(0, 2), new IntVector2(1, 2)
				}
			},
			{ 4, new[]
				{
					new IntVector2(-1, -3), new IntVector2(0, -3), new IntVector2(1, -3),
					new IntVector2(-2, -2), new IntVector2(-1, -2), new IntVector2(0, -2), new IntVector2(1, -2), new IntVector2(2, -2),
					new IntVector2(-3, -1), new IntVector2(-2, -1), new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1), new IntVector2(2, -1), new IntVector2(3, -1),
					new IntVector2(-3, 0), new IntVector2(-2, 0), new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(2, 0), new IntVector2(3, 0),
					new IntVector2(-3, 1), new IntVector2(-2, 1), new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1), new IntVector2(2, 1), new IntVector2(3, 1),
					new IntVector2(-2, 2), new IntVector2(-1, 2), new IntVector2(0, 2), new IntVector2(1, 2), new IntVector2(2, 2),
					new IntVector2(-1, 3), new IntVector2(0, 3), new IntVector2(1, 3)
				}
			},
			{ 5, new[]
				{
					new IntVector2(-2, -4), new IntVector2(-1, -4), new IntVector2(0, -4), new IntVector2(1, -4), new IntVector2(2, -4),
					new IntVector2(-3, -3), new IntVector2(-2, -3), new IntVector2(-1, -3), new IntVector2(0, -3), new IntVector2(1, -3), new IntVector2(2, -3), new IntVector2(3, -3),
					new IntVector2(-4, -2), new IntVector2(-3, -2), new IntVector2(-2, -2), new IntVector2(-1, -2), new IntVector2(0, -2), new IntVector2(1, -2), new IntVector2(2, -2), new IntVector2(3, -2), new IntVector2(4, -2),
					new IntVector2(-4, -1), new IntVector2(-3, -1), new IntVector2(-2, -1), new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1), new IntVector2(2, -1), new IntVector2(3, -1), new IntVector2(4, -1),
					new IntVector2(-4, 0), new IntVector2(-3, 0), new IntVector2(-2, 0), new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(2, 0), new IntVector2(3, 0), new IntVector2(4, 0),
					new IntVector2(-4, 1), new IntVector2(-3, 1), new IntVector2(-2, 1), new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1), new IntVector2(2, 1), new IntVector2(3, 1), new IntVector2(4, 1),
					new IntVector2(-4, 2), new IntVector2(-3, 2), new IntVector2(-2, 2), new IntVector2(-1, 2), new IntVector2(0, 2), new IntVector2(1, 2), new IntVector2(2, 2), new IntVector2(3, 2), new IntVector2(4, 2),
					new IntVector2(-3, 3), new IntVector2(-2, 3), new IntVector2(-1, 3), new IntVector2(0, 3), new IntVector2(1, 3), new IntVector2(2, 3), new IntVector2(3, 3),
					new IntVector2(-2, 4), new IntVector2(-1, 4), new IntVector2(0, 4), new IntVector2(1, 4), new IntVector2(2, 4)
				}
			}
		};

		public PushingBomb()
		{
			indicateEffectPrefab = AssetLoader.LoadLater("FX/IndicateEffect", ".prefab");
		}

		public void OnInitItem(Entity e)
		{
			if (e.definition == "b")
			{
				Init(e.ParseConfiguration(), e);
			}
		}

		/// <summary>
		/// Identical radius rules to DoubleBomb: a short match with blocks gives 2, 4 in lines
		/// gives 1, and 5 or more gives the count minus 2, capped at 5.
		/// </summary>
		public bool OnProcessMatch(Match match)
		{
			if (match.blockCount > 0 && match.totalLineLength < 5)
			{
				Create(match.activeEntity.gridPosition, 2);
				return true;
			}

			if (match.entitiesInLines >= 4)
			{
				int radius = match.entitiesInLines == 4 ? 1 : Math.Min(bombPatterns.Count, match.entitiesInLines - 2);
				Create(match.activeEntity.gridPosition, radius);

				return true;
			}

			return false;
		}

		public Entity Create(IntVector2 pos, int radius)
		{
			Entity newBombEntity = pool.CreateEntity();
			newBombEntity.layer = Layer.Item;
			newBombEntity.move.target = pos;
			newBombEntity.position = pos;
			grid.SetItem(pos, newBombEntity);

			Init(radius, newBombEntity);

			viewFactory.Create(newBombEntity);
			return newBombEntity;
		}

		private void Init(int radius, Entity e)
		{
			e.type = "Bomb";
			e.prefab = "Bomb" + radius;
			e.swappable = true;
			e.trickling = true;
			e.triggerBySwapping = true;
			e.triggerByDoubleTapping = true;
			e.triggerByHitting = true;
			e.destructable = false;
			e.bomb.radius = radius;
		}

		/// <summary>
		/// Both interactable and trickling are cleared first, so the bomb stays in place while it
		/// is pushed or exploding. A hit-point trigger without a match explodes in place, like
		/// every other trigger type.
		/// </summary>
		public bool OnTrigger(Entity subject, TriggerType type, HitContext context)
		{
			if (subject.bomb.radius == 0)
				return false;

			subject.interactable = false;
			subject.trickling = false;
			if (type == TriggerType.Hitpoint && context.match != null)
			{
				// The push direction runs from the match's active entity to this bomb. The target
				// distance is the current distance plus that entity's bomb radius, so a bigger
				// blast pushes further.
				Vector2 pos = context.match.activeEntity.position;
				Vector2 dir = subject.position - pos;
				float curDist = dir.magnitude;
				float maxDist = dir.magnitude + context.match.activeEntity.bomb.radius;
				IntVector2 selectedPos = new IntVector2();
				float maxValue = float.NegativeInfinity;
				for (int i = 0; i < grid.size.x; i++)
				{
					for (int j = 0; j < grid.size.y; j++)
					{
						// Every board cell is scanned. Cells are rejected if a blocking field or
						// cover is there, if an item there is not a possible spawn position, or if
						// any bomb's move target already is that cell. The last rule also excludes
						// resting bombs, since Create sets move.target to the bomb's own cell.
						IntVector2 p = new IntVector2(i, j);
						Entity field = grid.GetField(p);
						Entity item = grid.GetItem(p);
						Entity cover = grid.GetCover(p);
						if (field != null && field.blocking)
						{
							continue;
						}
						if (item != null && !item.possibleSpawnPosition)
						{
							continue;
						}
						if (cover != null && cover.blocking)
						{
							continue;
						}
						if (pool.entities.Any(e => e.move.target == p && e.bomb.radius > 0))
						{
							continue;
						}

						float angle = Vector2.Angle(dir, (p - pos));
						float dist = Vector2.Distance(pos, p);
						// Only cells strictly farther from the blast origin than the bomb's
						// current cell qualify, so the bomb never moves toward the explosion.
						if (dist <= curDist)
						{
							continue;
						}
						// Each cell of distance error costs 20 points against one point per degree
						// of alignment. Example: the bomb is 2 away and the active radius is 3, so
						// maxDist is 5. A cell straight ahead at distance 5 scores 180, one at
						// distance 4 scores 160, and one at distance 5 but 30 degrees off scores
						// 150.
						float value = 20 * -Mathf.Abs(maxDist - dist) + (180 - angle);
						if (value > maxValue)
						{
							maxValue = value;
							selectedPos = p;
						}
					}
				}

				// Any item already at the landing cell is hit once before the bomb moves in.
				Entity entity = grid.GetItem(selectedPos);
				if (entity != null)
				{
					hitEntity.HitPosition(entity, 1);
				}
				subject.Move(selectedPos, pushDuration);
				SpriteRenderer spriteRenderer = subject.view.GetComponent<SpriteRenderer>();
				// The bomb is drawn on the "Flying" sorting layer during the flight. The view
				// scales up to 2.5 and turns 180 degrees in the first half, then returns to scale
				// 1 and completes 360 degrees in the second half.
				spriteRenderer.sortingLayerName = "Flying";
				subject.view.transform.DOScale(maxScale, pushDuration / 2).SetEase(Ease.OutSine);
				subject.view.transform.DOLocalRotate(new Vector3(0, 0, 180), pushDuration / 2).SetEase(Ease.Linear);
				subject.After(pushDuration / 2, _ =>
				{
					subject.view.transform.DOScale(1, pushDuration / 2).SetEase(Ease.InSine);
					subject.view.transform.DOLocalRotate(new Vector3(0, 0, 360), pushDuration / 2).SetEase(Ease.Linear);
				});
				subject.After(pushDuration, _ =>
				{
					spriteRenderer.sortingLayerName = "Items";
					// On landing, the sorting layer goes back to "Items" and the bomb explodes
					// with a new chain-reaction match whose active entity is this bomb. Pushing
					// bombs it hits are therefore pushed away from here, by this bomb's radius.
					Explode(subject, new HitContext { match = new Match { type = Match.Type.ChainReaction, activeEntity = subject } });
				});
			}
			else
			{
				Explode(subject, context);
			}
			return true;
		}

		/// <summary>
		/// Always self-destructs. The bomb gets one hit point and is made destructable, then is
		/// exploded with a fresh context, and each occupied offset cell is hit with the caller's
		/// context.
		/// </summary>
		public void Explode(Entity subject, HitContext context)
		{
			subject.hitpoints = 1;
			subject.destructable = true;
			explosions.Explode(subject, false, 1, 0.4f, new HitContext());
			IntVector2[] values = bombPatterns[subject.bomb.radius];
			foreach (IntVector2 v in values)
			{
				Entity field = grid.GetLowestEntityIfValid(subject.gridPosition + v);
				if (field != null)
				{
					if (field.bomb.radius > 0)
					{
						field.trickling = false;
					}

					explosions.Explode(field, false, 1, 0.4f, context);
				}
			}
			sounds.explosion.Play();
		}

		/// <summary>
		/// Previews the blast cells that lie on the board and have no blocking field, and does
		/// nothing while the bomb is moving.
		/// </summary>
		public void OnTap(Entity subject)
		{
			if (subject.bomb.radius > 0 && !subject.move.active)
			{
				IntVector2[] values = bombPatterns[subject.bomb.radius];
				foreach (IntVector2 v in values)
				{
					IntVector2 position = subject.gridPosition + v;
					if (grid.IsValidPosition(position))
					{
						Entity field = grid.GetField(position);
						if (field == null || !field.blocking)
						{
							Obj.CreateGameObject(indicateEffectPrefab, boardView, position);
						}
					}
				}
			}
		}

		/// <summary>
		/// Registers brushes "b1" to "b5" under one "Bomb" group, using the first sprite found as
		/// its icon.
		/// </summary>
		public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
		{
			List<ABrush> group = new List<ABrush>();
			Sprite firstSprite = null;

			for (int i = 1; i <= 5; i++)
			{
				GameObject prefab = AssetLoader.Load<GameObject>("Entities/Bomb" + i, ".prefab");
				SpriteRenderer spriteRenderer = prefab.GetComponent<SpriteRenderer>();
				if (spriteRenderer != null)
				{
					group.Add(new SimpleBrush(Layer.Item, "Bomb", "b" + i, string.Empty, spriteRenderer.sprite));
					if (firstSprite == null)
					{
						firstSprite = spriteRenderer.sprite;
					}
				}
			}

			brushGroups.Add(new BrushGroup("Bomb", firstSprite, group));
		}
	}
}
