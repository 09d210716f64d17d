/*
 * Turns "P" field cells into paired portals, sends trickling items from an entrance to its linked
 * exit, and supplies the level-editor tools for placing them. Portals with odd ids are entrances
 * and those with even ids are exits. Once a level loads they are sorted by id and linked in pairs
 * through portal.other. The trickle hooks read that link to rewrite destinations and origins. A
 * temporary "PortalDisappearingItem" copy shows the item leaving, and OnEntityArrived removes it.
 * In the editor, the nested PortalBrush paints numbered pairs, and a line on each exit's view
 * points to its entrance while a portal brush group is selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace PuzzleCore
{
	public class Portal : Feature
	{
		[Inject]
		protected Grid grid;

		[Inject]
		protected Pool pool;

		[Inject]
		protected Configuration configuration;

		const string Entrance = "Entrance";
		const string Exit = "Exit";

		/// <summary>
		/// One string serves as the brush group name, the entity type of portal fields and the
		/// prefix of the prefab name.
		/// </summary>
		const string PORTAL_BRUSH_GROUP = "Portal";

		public virtual void OnInitField(Entity e)
		{
			// Only fields defined as "P" become portals; the numeric configuration becomes the
			// portal id and decides the role, so id 3 is an entrance and id 4 is an exit.
			if (e.definition == "P")
			{
				e.type = PORTAL_BRUSH_GROUP;
				e.portal.id = e.ParseConfiguration();
				e.hitable = false;
				e.destructable = false;
				e.blocking = true;
				e.portal.isEntrance = IsPortalEntrance(e.portal.id);
				e.portal.isExit = IsPortalExit(e.portal.id);
				// Yields "PortalEntrance" or "PortalExit".
				e.prefab = PORTAL_BRUSH_GROUP + (e.portal.isEntrance ? Entrance : Exit);
			}
		}

		public virtual void OnLevelInitialized()
		{
			// Pairs are formed by position in id order, so ids 1,2,3,4 give pairs (1,2) and (3,4);
			// with an odd count the last portal stays unlinked.
			var portals = grid.fields.Flatten().Where(IsPortal).OrderBy(f => f.portal.id).ToArray();

			for (var i = 1; i < portals.Length; i += 2)
			{
				var entrance = portals[i - 1];
				var exit = portals[i];

				entrance.portal.other = exit;
				exit.portal.other = entrance;
			}
		}

		[Default(false)]
		public bool OnComputeDeviatingTricklingDestination(ref IntVector2 position, IntVector2 trickleDirection)
		{
			var entity = grid.GetField(position);
			if (IsEntrance(entity))
			{
				// The item continues one step past the exit in the same direction, e.g. exit at
				// (5,0) with direction (0,1) gives (5,1).
				position = entity.portal.other.gridPosition + trickleDirection;
				// Raises the event again for the new position so that any further deviation there
				// is applied to the rewritten position as well.
				events.ComputeDeviatingTricklingDestination(ref position, trickleDirection);
				return true;
			}

			return false;
		}

		[Default(false)]
		public bool OnComputeDeviatingTricklingOrigin(ref Entity field)
		{
			if (IsExit(field))
			{
				// Swaps an exit for its linked entrance, so the caller treats the entrance as
				// where items feeding this exit come from.
				field = field.portal.other;
				return true;
			}

			return false;
		}

		[Default(false)]
		public bool OnDeviatedTrickling(Entity e, Vector2 origin)
		{
			var entity = grid.GetField(e.gridPosition);

			if (IsExit(entity))
			{
				// The item itself now sits on the exit; the copy created here shows it leaving
				// from its origin toward the linked entrance.
				CreateDisappearingItem(e, origin, entity.portal.other.gridPosition);
				return true;
			}

			return false;
		}

		public void OnEntityArrived(Entity e)
		{
			// Only the temporary copies made by CreateDisappearingItem are removed on arrival; the
			// view is destroyed first, then the entity goes back to the pool.
			if (e.type == "PortalDisappearingItem")
			{
				if (e.view)
				{
					e.view.DestroyView();
				}
				pool.DestroyEntity(e);
			}
		}

		private void CreateDisappearingItem(Entity e, Vector2 from, IntVector2 to)
		{
			var item = pool.CreateEntity();
			item.type = "PortalDisappearingItem";
			item.layer = Layer.Item;

			item.position = from;
			item.move.time = e.move.time;
			item.move.speed = e.move.speed;
			item.move.origin = e.move.origin;

			// Only a single cell is moved toward the target: each axis is reduced to its sign, so
			// a difference of (0,3) becomes the step (0,1).
			var dir = to - item.gridPosition;
			to = item.gridPosition + new IntVector2(Math.Sign(dir.x), Math.Sign(dir.y));
			item.Trickle(to, configuration.core.animations.moveSystem.useAcceleration);

			if (e.view)
			{
				// Clones the original item's view so the copy looks identical while it moves.
				item.view = Obj.Create<EntityView>(e.view, boardView);
				item.view.entity = item;
				item.view.UpdateView();
			}
		}

		private static bool IsPortal(Entity field)
		{
			// Ids start at 1, so an id of zero or below marks a field that is not a portal.
			return field != null && field.portal.id > 0;
		}

		private static bool IsEntrance(Entity field)
		{
			return field != null && field.portal.isEntrance;
		}

		private static bool IsExit(Entity field)
		{
			return field != null && field.portal.isExit;
		}

		private static bool IsPortalEntrance(int id)
		{
			return id > 0 && id % 2 == 1;
		}

		private static bool IsPortalExit(int id)
		{
			return id > 0 && id % 2 == 0;
		}

		#region LevelEditor

		[Inject]
		private LevelEditorViewConfig levelEditorViewConfig;

		[Inject]
		private BrushGroupPanel brushGroupPanel;

		[Inject]
		private BoardView boardView;

		[Inject]
		private LevelEditor levelEditor;

		[Inject]
		private Events events;

		/// <summary>
		/// Sorting layer of grid layer 0, used for the lines that link portal pairs.
		/// </summary>
		private int SortingLayerId => brushGroupPanel.GetSortingLayerIdForGridLayer(0);

		private bool IsUsingPortalBrush => brushGroupPanel.brushGroup != null && brushGroupPanel.brushGroup.brushes.Any(b => b is PortalBrush);

		public virtual void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
		{
			var portalBrushes = new List<ABrush>();
			var entrance = levelEditorViewConfig.portalEntrance.GetComponent<SpriteRenderer>();
			var exit = levelEditorViewConfig.portalExit.GetComponent<SpriteRenderer>();

			// Creates Grid.maxSize.x entrance/exit pairs with ids 2i+1 and 2i+2, e.g. i = 2 gives
			// ids 5 and 6.
			for (var i = 0; i < Grid.maxSize.x; ++i)
			{
				portalBrushes.Add(new PortalBrush(i * 2 + 1, entrance.sprite, entrance.color, levelEditorViewConfig.portalEntrance));
				portalBrushes.Add(new PortalBrush(i * 2 + 2, exit.sprite, exit.color, levelEditorViewConfig.portalExit));
			}

			brushGroups.Add(new BrushGroup(PORTAL_BRUSH_GROUP, levelEditorViewConfig.portalBrushGroupSprite, portalBrushes));
		}

		public void OnLevelEditorBrushGroupSelected(BrushGroup brushGroup)
		{
			if (!levelEditor.inEditMode) return;

			var showLineRenderers = IsUsingPortalBrush;

			var exitPortals = pool.entities
				.Where(e => IsPortal(e) && IsExit(e) && e.view);

			// Each exit view carries its link line as the first LineRenderer among its children,
			// inactive ones included.
			var exitLineRenderers = exitPortals.Select(e => e.view.GetComponentsInChildren<LineRenderer>(true)[0]);

			foreach (var exitLineRenderer in exitLineRenderers)
			{
				exitLineRenderer.gameObject.SetActive(showLineRenderers);
			}
		}


		public void OnLevelEditorInitField(Entity field)
		{
			if (IsPortal(field))
			{
				var id = field.ParseConfiguration();
				var isPortalEntrance = IsPortalEntrance(field.portal.id);
				// Pair number shown on the view: id 5 gives (5-1)/2+1 = 3 and id 6 gives (6-2)/2+1
				// = 3, so both halves of a pair show the same label.
				var num = (id - (isPortalEntrance ? 1 : 2)) / 2 + 1;

				var prefab = isPortalEntrance ? levelEditorViewConfig.portalEntrance : levelEditorViewConfig.portalExit;
				field.view = Obj.Create<EntityView>(prefab, boardView, field.position);
				field.view.GetComponentInChildren<TextMeshPro>().text = num.ToString();
				field.view.entity = field;

				// The partner id is one below for an exit and one above for an entrance; the link
				// is drawn only once both halves are in the pool.
				var entrance = isPortalEntrance ? field : pool.entities.Find(f => IsPortal(f) && f.portal.id == field.portal.id - 1);
				var exit = !isPortalEntrance ? field : pool.entities.Find(f => IsPortal(f) && f.portal.id == field.portal.id + 1);

				if (entrance != null && exit != null)
				{
					AssignPortalOtherAndDrawLine(entrance, exit);
				}
			}
		}

		public virtual void OnLevelEditorLevelInitialized()
		{
			if (!Injector.Get<LevelEditor>().inEditMode) return;

			var portals = grid.fields.Flatten().Where(IsPortal).OrderBy(f => f.portal.id).ToArray();

			for (var i = 1; i < portals.Length; i += 2)
			{
				AssignPortalOtherAndDrawLine(portals[i - 1], portals[i]);
			}
		}

		public void OnLevelEditorEntityReplaced(Entity old, Entity newEntity)
		{
			// The partner is deleted only if it still links back to this portal and is still in
			// the pool. The event that DeletePortal raises reaches this handler again for the
			// partner.
			if (IsPortal(old) && old.portal.other != null && old.portal.other.portal.other == old && pool.entities.Contains(old.portal.other))
			{
				DeletePortal(old.portal.other, pool, events);
			}
		}

		#endregion



		private static void DeletePortal(Entity portal, Pool pool, Events events)
		{
			pool.DestroyEntity(portal);
			if (portal.view != null)
			{
				Obj.Destroy(portal.view.gameObject);
			}
			// Reports the removal as a replacement with nothing so that other features react to
			// it.
			events.LevelEditorEntityReplaced(portal, null);
		}

		private void AssignPortalOtherAndDrawLine(Entity entrance, Entity exit)
		{
			entrance.portal.other = exit;
			exit.portal.other = entrance;

			// The line is drawn in the exit view's local space, starting from the offset to the
			// entrance in grid units.
			var lineRenderer = exit.view.GetComponentsInChildren<LineRenderer>(true)[0];

			PortalBrush.ComputeLineRendererPositions(lineRenderer, entrance.gridPosition - exit.gridPosition);

			BackgroundLineRenderer(lineRenderer, SortingLayerId, entrance.portal.id);

			// The line is visible only while a portal brush group is selected, the same rule
			// OnLevelEditorBrushGroupSelected applies.
			lineRenderer.gameObject.SetActive(IsUsingPortalBrush);
		}

		/// <summary>
		/// Cached from the first line styled and shared by all later calls, so every pair is
		/// darkened from the same base color.
		/// </summary>
		private static Color? backgroundColor;

		public static void BackgroundLineRenderer(LineRenderer lineRenderer, int sortingLayer, int portalId)
		{
			lineRenderer.sortingLayerID = sortingLayer;
			// Puts the line at the top of its sorting layer.
			lineRenderer.sortingOrder = int.MaxValue;

			if (!backgroundColor.HasValue)
			{
				var color = lineRenderer.startColor;
				color.r -= 0.2f;
				color.g -= 0.2f;
				color.b -= 0.2f;
				backgroundColor = color;
			}

			var portalColor = backgroundColor.Value;
			// Higher ids are drawn darker: from a base of 0.8 per channel, id 3 gives 0.8 - 0.1 =
			// 0.7.
			portalColor.r -= portalId / 30f;
			portalColor.g -= portalId / 30f;
			portalColor.b -= portalId / 30f;

			lineRenderer.startColor = lineRenderer.endColor = portalColor;
		}

		#region LevelEditor

		public class PortalBrush : ABrush
		{
			[Inject]
			private BoardView boardView;

			[Inject]
			private Brushes brushes;

			[Inject]
			private BrushGroupPanel brushGroupPanel;

			/// <summary>
			/// The portal id this brush paints, also written as the configuration of the painted
			/// field.
			/// </summary>
			int index;

			public PortalBrush(int index, Sprite sprite, Color color, EntityView view) : base(PORTAL_BRUSH_GROUP, sprite)
			{
				var isPortalEntrance = Portal.IsPortalEntrance(index);
				var num = (index - (isPortalEntrance ? 1 : 2)) / 2 + 1;

				this.name += (isPortalEntrance ? Entrance : Exit) + " " + num;
				this.index = index;

				this.color = color;
				// The preview is a hidden copy of the editor prefab under the board, labelled with
				// the same pair number as the brush name.
				previewObject = Obj.CreateGameObject(view.gameObject, boardView.gameObject);
				previewObject.GetComponentInChildren<TextMeshPro>().text = num.ToString();
				previewObject.SetActive(false);

				brushComponents.Add(new BrushComponent(Layer.Field, "P", index.ToString(), false));
				brushComponents.Add(new FilterBrushComponent(FilterRule.Create(Layer.Cover)));
				brushComponents.Add(new FilterBrushComponent(FilterRule.Create(Layer.Item)));
			}

			public override bool Paint(IntVector2 gridPosition)
			{
				if (base.Paint(gridPosition))
				{
					// Keeps each id unique on the board by removing earlier portals with the same
					// id that sit on other cells.
					DeleteOtherPortalsOfSameConfiguration(index.ToString(), gridPosition);

					// Moves to the next brush, so painting entrance 1 selects exit 1 next.
					brushGroupPanel.brushGroup.MoveNext();
					brushGroupPanel.UpdateBrush();

					if (index % 2 == 1)
					{
						var entrance = GetPortalsOfSameConfiguration(index.ToString()).FirstOrDefault();
						// After an entrance is placed, the coroutine runs on its view to draw a
						// live line to the exit brush's preview, and it stops if that view is
						// destroyed.
						entrance.view.StartCoroutine(UpdateLineRendererPositions(brushGroupPanel.brushGroup.CurrentBrush.previewObject));
					}

					return true;
				}

				return false;
			}


			IEnumerator UpdateLineRendererPositions(GameObject previewObject)
			{
				var entrance = GetPortalsOfSameConfiguration(index.ToString()).FirstOrDefault();
				if (entrance != null)
				{
					// Moves the preview sprites and line to the sorting layer of grid layer 2 so
					// they draw over the board.
					var coverLayerId = brushGroupPanel.GetSortingLayerIdForGridLayer(2);
					previewObject.GetComponentsInChildren<SpriteRenderer>(true)
						.ForEach(sr => sr.sortingLayerID = coverLayerId);
					var lineRenderer = previewObject.GetComponentsInChildren<LineRenderer>(true)[0];
					lineRenderer.sortingLayerID = coverLayerId;
					var exitPos = (Vector2) entrance.gridPosition;
					var exitBrush = brushGroupPanel.brushGroup.CurrentBrush;

					// Runs once per frame until the entrance view is gone, the brush group is
					// cleared or a different brush is selected.
					while (entrance.view &&
					       brushGroupPanel.brushGroup != null &&
					       brushGroupPanel.brushGroup.CurrentBrush == exitBrush)
					{
						// Takes the preview's cell from the line renderer's position relative to
						// the board; the line is recomputed only when the preview is visible and
						// that cell has changed.
						var newExitPos = (Vector2)(IntVector2)boardView.transform.InverseTransformPoint(lineRenderer.transform.position);
						if (previewObject.activeSelf && exitPos != newExitPos)
						{
							exitPos = newExitPos;
							PortalBrush.ComputeLineRendererPositions(lineRenderer, entrance.gridPosition - (IntVector2)exitPos);
							lineRenderer.gameObject.SetActive(true);
						}

						yield return null;
					}
				}
			}

			public static void ComputeLineRendererPositions(LineRenderer lineRenderer, Vector2 pos)
			{
				lineRenderer.positionCount = 6;
				lineRenderer.useWorldSpace = false;

				// Decided before pos.y is shifted, from the raw offset to the entrance.
				var above = pos.y < 0;

				pos.y -= 0.5f;

				// The first two points sit half a cell and three quarters of a cell below the
				// entrance.
				lineRenderer.SetPosition(0, pos);

				pos.y -= 0.25f;

				lineRenderer.SetPosition(1, pos);

				var signDX = -Math.Sign(pos.x);

				// When the entrance is in the same column and pos.y was negative, the line turns
				// aside to x = 0.5.
				if (signDX == 0 && above)
				{
					// straight line
					pos.x = 0.5f;
					lineRenderer.SetPosition(2, pos);

					// finish
					pos.y = 0.75f;
					lineRenderer.SetPosition(3, pos);
				}
				else
				{
					// Otherwise it shifts half a cell away from the entrance toward the exit:
					// offset (2,-3) gives points (2,-3.5), (2,-3.75), (1.5,-3.75), (0.5,0.75),
					// (0,0.75), (0,0.5).
					pos.x += 0.5f * signDX;

					lineRenderer.SetPosition(2, pos);

					// finish
					pos.y = 0.75f;
					pos.x = 0.5f * -signDX;

					lineRenderer.SetPosition(3, pos);
				}

				// The last two points sit three quarters of a cell and then half a cell above the
				// exit.
				pos.x = 0;

				lineRenderer.SetPosition(4, pos);

				pos.y = 0.5f;

				lineRenderer.SetPosition(5, pos);
			}

			private IEnumerable<Entity> GetPortalsOfSameConfiguration(string indexAsString)
			{
				return pool.entities.Where(f => IsPortal(f) && f.configuration == indexAsString);
			}

			private void DeleteOtherPortalsOfSameConfiguration(string indexAsString, IntVector2 gridPosition)
			{
				// Copied to a list first because DeletePortal removes entities from the pool that
				// the lazy query is reading.
				var otherPortals = GetPortalsOfSameConfiguration(indexAsString).Where(p => p.gridPosition != gridPosition).ToList();

				foreach (var portal in otherPortals)
				{
					DeletePortal(portal, pool, events);
				}
			}
		}

		#endregion
	}
}
