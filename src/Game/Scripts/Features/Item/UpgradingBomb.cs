/*
 * Runs bombs whose radius selects a fixed blast shape. Bombs come from big enough matches or from
 * level items marked "b". A hitpoint trigger plays a grow-and-spin animation and may raise the
 * radius by one. Any other trigger explodes the bomb and every valid cell in its shape. Tapping
 * previews that shape, and the editor gets one brush for each radius.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PuzzleCore {
	public class UpgradingBomb : Feature {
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
		readonly AssetProxy<GameObject> indicateEffectPrefab;
		readonly AssetProxy<GameObject> upgradeEffectPrefab;
		/// <summary>
		/// Maps each radius from 1 to 5 to its cell offsets from the bomb. No shape includes (0,0),
		/// because Explode hits the bomb itself separately. Radius 1 has 4 cells, 2 has 8, 3 has
		/// 20, 4 has 36 and 5 has 68.
		/// </summary>
		readonly Dictionary<int, IntVector2[]> bombPatterns;

		const float scaleTime = 0.60f;
		const int   maxRadius = 5;
		const float maxScale  = 2.5f;

		public UpgradingBomb() {
			indicateEffectPrefab = AssetLoader.LoadLater("FX/IndicateEffect",  ".prefab");
			upgradeEffectPrefab  = AssetLoader.LoadLater("FX/fx_bomb_upgrade", ".prefab");

			bombPatterns = new Dictionary<int, IntVector2[]>
			{
				{
					1, new[]
					{
						new IntVector2(0, -1),
						new IntVector2(-1, 0), new IntVector2(1, 0),
						new IntVector2(0,  1)
					}
				},
				{
					2, new[]
					{
						new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1),
						new IntVector2(-1, 0), new IntVector2(1, 0),
						new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1)
					}
				},
				{
					3, new[]
					{
						new IntVector2(-1, -2), new IntVector2(0, -2), new IntVector2(1, -2),
						new IntVector2(-2, -1), new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1), new IntVector2(2, -1),
						new IntVector2(-2, 0), new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(2, 0),
						new IntVector2(-2, 1), new IntVector2(-1, 1), new IntVector2(0, 1), new IntVector2(1, 1), new IntVector2(2, 1),
						new IntVector2(-1, 2), new IntVector2(0, 2),  new IntVector2(1, 2)
					}
				},
				{
					4, new[]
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
				{
					5, new[]
					{
						new IntVector2(-2, -4), new IntVector2(-1, -4), new IntVector2(0, -4), new IntVector2(1, -4), new IntVector2(2, -4),
						new IntVector2(-3, -3), new IntVector2(-2, -3), new IntVector2(-1, -3), new IntVector2(0, -3), new IntVector2(1, -3), new IntVector2(2, -3), new IntVector2(3, -3),
						new IntVector2(-4, -2), new IntVector2(-3, -2), new IntVector2(-2, -2), new IntVector2(-1, -2), new IntVector2(0, -2) , new IntVector2(1, -2), new IntVector2(2, -2), new IntVector2(3, -2), new IntVector2(4, -2),
						new IntVector2(-4, -1), new IntVector2(-3, -1), new IntVector2(-2, -1), new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1), new IntVector2(2, -1), new IntVector2(3, -1), new IntVector2(4, -1),
						new IntVector2(-4, 0), new IntVector2(-3, 0), new IntVector2(-2, 0), new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(2, 0), new IntVector2(3, 0), new IntVector2(4, 0),
						new IntVector2(-4, 1), new IntVector2(-3, 1), new IntVector2(-2, 1), new IntVector2(-1, 1), new IntVector2(0, 1) , new IntVector2(1, 1), new IntVector2(2, 1), new IntVector2(3, 1), new IntVector2(4, 1),
						new IntVector2(-4, 2), new IntVector2(-3, 2), new IntVector2(-2, 2), new IntVector2(-1, 2), new IntVector2(0, 2), new IntVector2(1, 2), new IntVector2(2, 2), new IntVector2(3, 2), new IntVector2(4, 2),
						new IntVector2(-3, 3), new IntVector2(-2, 3), new IntVector2(-1, 3), new IntVector2(0, 3), new IntVector2(1, 3), new IntVector2(2, 3), new IntVector2(3, 3),
						new IntVector2(-2, 4), new IntVector2(-1, 4), new IntVector2(0, 4), new IntVector2(1, 4), new IntVector2(2, 4)
					}
				}
			};
		}

		/// <summary>
		/// Only items defined as "b" become bombs here. Their radius comes from the parsed
		/// configuration.
		/// </summary>
		public void OnInitItem(Entity e) {
			if (e.definition == "b") {
				Init(e.ParseConfiguration(), e);
			}
		}

		/// <summary>
		/// A match with blocks and a total line length under 5 gives a radius 2 bomb. Otherwise a
		/// match of n line entities gives radius 1 for n = 4 and Min(5, n - 2) above that, so 5
		/// gives 3, 6 gives 4 and 7 or more give 5. This keeps every radius a key of bombPatterns.
		/// </summary>
		public bool OnProcessMatch(Match match) {
			if (match.blockCount > 0 && match.totalLineLength < 5) {
				Create(match.activeEntity.gridPosition, 2);
				return true;
			}
			if (match.entitiesInLines >= 4) {
				int r = match.entitiesInLines == 4 ? 1 : Math.Min(bombPatterns.Count, match.entitiesInLines - 2);
				Create(match.activeEntity.gridPosition, r);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The move target and the position are both set to pos, so the bomb appears in place. Init
		/// runs before viewFactory.Create, so the type, prefab name and radius are already set when
		/// the view is built.
		/// </summary>
		public Entity Create(IntVector2 pos, int radius) {
			var bomb = pool.CreateEntity();
			bomb.layer = Layer.Item;
			bomb.move.target = pos;
			bomb.position = (Vector2) pos;
			grid.SetItem(pos, bomb);
			Init(radius, bomb);
			viewFactory.Create(bomb);
			return bomb;
		}

		/// <summary>
		/// Sets destructable to false so the bomb survives ordinary hits. Explode switches it back
		/// on before the bomb is destroyed.
		/// </summary>
		void Init(int radius, Entity e) {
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
		/// Only entities with a positive radius are handled. Returning false leaves other entities
		/// to other handlers.
		/// </summary>
		public bool OnTrigger(Entity subject, TriggerType type, HitContext context) {
			if (subject.bomb.radius > 0) {
				if (type == TriggerType.Hitpoint) {
					subject.interactable = false;
					subject.trickling = false;
					var sr = subject.view.GetComponent<SpriteRenderer>();
					sr.sortingLayerName = "Flying";
					// Over scaleTime the view grows to maxScale and turns to 180 degrees, on the
					// "Flying" sorting layer.
					subject.view.transform.DOScale(maxScale, scaleTime).SetEase(Ease.OutSine);
					subject.view.transform.DOLocalRotate(new Vector3(0, 0, 180), scaleTime).SetEase(Ease.Linear);
					subject.After(scaleTime, e => {
						// The upgrade needs a radius below maxRadius and a match whose active
						// entity has a radius at least as large. Example: a radius 2 bomb hit from
						// a radius 3 bomb's match becomes radius 3, while a radius 4 bomb hit from
						// that match stays radius 4.
						if (subject.bomb.radius < maxRadius && context.match != null && context.match.activeEntity != null && subject.bomb.radius <= context.match.activeEntity.bomb.radius) {
							Obj.Destroy(subject.view);
							subject.bomb.radius++;
							// The old view is destroyed and the next radius prefab is built at the
							// same position. It starts at maxScale and 180 degrees, so the
							// animation continues without a jump.
							subject.view = Obj.Create<EntityView>(AssetLoader.Load<EntityView>("Entities/Bomb" + subject.bomb.radius, ".prefab"), boardView.gameObject, subject.position);
							subject.view.entity = subject;
							Obj.CreateGameObject(upgradeEffectPrefab, subject.view.gameObject);
							// This reassigns the captured sr, so the later 1.20 s callback resets
							// the layer on the new view's renderer and not on the destroyed one.
							sr   = subject.view.GetComponent<SpriteRenderer>();
							sr.sortingLayerName = "Flying";
							subject.view.transform.localScale = Vector3.one * maxScale;
							subject.view.transform.localRotation = Quaternion.Euler(0, 0, 180);
						}
						// Shrinks back to scale 1 and finishes a full turn at 360 degrees, whether
						// or not the bomb was upgraded.
						subject.view.transform.DOScale(1, scaleTime).SetEase(Ease.InSine);
						subject.view.transform.DOLocalRotate(new Vector3(0, 0, 360), scaleTime).SetEase(Ease.Linear);
					});
					// The 1.20 s delay is two scaleTime phases. After it the bomb is interactable
					// again, not triggered, and has 1 hitpoint.
					subject.After(1.20f, e => {
						sr.sortingLayerName = "Items";
						subject.interactable = true;
						subject.trickling = true;
						subject.triggered = false;
						subject.hitpoints = 1;
					});
				}
				else {
					Explode(subject, context);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The bomb itself is exploded with a fresh HitContext. Cells in its shape get the caller's
		/// context instead.
		/// </summary>
		public void Explode(Entity subject, HitContext context) {
			subject.hitpoints = 1;
			subject.destructable = true;
			explosions.Explode(subject, false, 1, 0.4f, new HitContext());
			var bombPattern = bombPatterns[subject.bomb.radius];
			foreach (var p in bombPattern) {
				var entity = grid.GetLowestEntityIfValid(subject.gridPosition + p);
				if (entity != null) {
					// A bomb caught in the blast has its trickling turned off.
					if (entity.bomb.radius > 0) {
						entity.trickling = false;
					}
					explosions.Explode(entity, false, 1, 0.4f, context);
				}
			}
			// The sound plays once per explosion, not once per cell hit.
			sounds.explosion.Play();
		}

		public void OnTap(Entity subject) {
			// A moving bomb shows no preview.
			if (subject.bomb.radius > 0 && !subject.move.active) {
				var bombPattern = bombPatterns[subject.bomb.radius];
				foreach (var p in bombPattern) {
					var pos = subject.gridPosition + p;
					if (grid.IsValidPosition(pos)) {
						var field = grid.GetField(pos);
						// The indicator appears on valid cells whose field is missing or not
						// blocking.
						if (field == null || !field.blocking) {
							Obj.CreateGameObject(indicateEffectPrefab, boardView.gameObject, pos);
						}
					}
				}

			}
		}

		public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups) {
			var brushes = new List<ABrush>();
			Sprite groupSprite = null;
			// Builds one brush for each radius from 1 to maxRadius. Prefabs without a
			// SpriteRenderer are skipped. The group icon is the first sprite found, and stays null
			// if none are found.
			for (var i = 1; i <= maxRadius; i++) {
				var view = AssetLoader.Load<GameObject>("Entities/Bomb" + i, ".prefab");
				var sr   = view.GetComponent<SpriteRenderer>();
				if (sr != null) {
					brushes.Add(new SimpleBrush(Layer.Item, "Bomb", "b" + i, string.Empty, sr.sprite));
					if (groupSprite == null) {
						groupSprite = sr.sprite;
					}
				}
			}
			brushGroups.Add(new BrushGroup("Bomb", groupSprite, brushes));
		}
	}
}
