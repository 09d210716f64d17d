/*
 * A tap on an interactable entity that is not moving collects all orthogonally connected entities
 * of the same colour. A group of three or more hits each member and its neighbours and plays a tap
 * sound. The group set is reused across taps and cleared when the level ends; tapCount restarts
 * when a level is initialised.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
	class Tapper : Feature
	{
		[Inject] Grid grid;
		[Inject] Round round;
		[Inject] BoardView boardView;
		[Inject] Events events;
		[Inject] ExecuteMoveController executeMove;
		[Inject] ArrivingSystem arrivingSystem;
		[Inject] HitEntity hitEntity;
		[Inject] Sounds sounds;
		[Inject] LevelEditor levelEditor;
		int tapCount;
		HashSet<Entity> group = new HashSet<Entity>();

		public void OnLevelEnded() {
			group.Clear();
		}

		public void OnLevelInitialized() {
			tapCount = 0;
		}

		public void OnProcessInput() {
			// Taps count only while playing with moves left, or at any time in the editor scene.
			if (round.playing && (round.movesLeft > 0 || levelEditor.runningInEditorScene)) {
				foreach(var touch in TouchInput.touches) {
					Vector3 touchPointOnBoardView =
                        boardView.boardCamera.ScreenToWorldPoint(touch.position);
					// The screen point is converted to world space by the board camera, then to
					// board-local space for the grid lookup.
					Vector3 localPoint = boardView.transform.InverseTransformPoint(touchPointOnBoardView);
					if (touch.phase == TouchPhase.Began) {
						var entity = grid.GetItem(localPoint);
						if (entity != null && entity.canInteract && !entity.move.active) {
							group.Clear();
							CollectItemsOfColor(entity.gridPosition, entity.color, group);
							// For example, an L of three same-coloured entities qualifies, while a
							// pair does nothing; tapCount rises only on a qualifying tap.
							if (group.Count >= 3) {
								foreach(var member in group) {
									hitEntity.HitPositionAndNeighbors(member);
								}
								sounds.PlayTapSound(tapCount++);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Depth-first flood fill: the set both collects members and stops revisits, the bounds
		/// checks keep positions inside the grid, and recursion depth can reach the group size.
		/// </summary>
		public void CollectItemsOfColor(IntVector2 pos, EntityColor color, HashSet<Entity> items) {
			var entity = grid.GetItem(pos);
			if (entity != null && entity.color == color && !items.Contains(entity)) {
				items.Add(entity);
				if (pos.x > 0) {
					CollectItemsOfColor(pos + new IntVector2(-1, 0), color, items);
				}
				if (pos.x < grid.size.x - 1) {
					CollectItemsOfColor(pos + new IntVector2(1, 0), color, items);
				}
				if (pos.y > 0) {
					CollectItemsOfColor(pos + new IntVector2(0, -1), color, items);
				}
				if (pos.y < grid.size.y - 1) {
					CollectItemsOfColor(pos + new IntVector2(0, 1), color, items);
				}
			}
		}
	}
}
