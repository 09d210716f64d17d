/*
 * Handles a pushed item. The whole grid is searched for the cell nearest the item's position with
 * no blocking field or cover and no flying entity, whose item is absent or marked as a possible
 * spawn position. The item then flies there over 0.75 s with a grow-and-spin animation. On
 * arrival, a hittable, destructible item at that cell is hit; any other item there is pushed in
 * turn with the same match.
 */
using UnityEngine;
using DG.Tweening;

namespace PuzzleCore
{
	public class PushEntityAway : Feature
	{
		[Inject] private Grid grid;
		[Inject] private HitEntity hitEntity;
		const float pushDuration = 0.75f;
		const float maxScale = 2.5f;

		public void OnPushItem(Entity subject, Match match)
		{
			IntVector2 bestPosition;
			Vector2 position = subject.position;
			bestPosition = new IntVector2();
			float bestDistance = 1000f;
			for(int x = 0; x < grid.size.x; x++)
			{
				for(int y = 0; y < grid.size.y; y++)
				{
					IntVector2 gridPos = new IntVector2(x,y);
					Entity fieldEntity = grid.GetField(gridPos);
					Entity itemEntity = grid.GetItem(gridPos);
					Entity coverEntity = grid.GetCover(gridPos);
					Entity flyingEntity = grid.GetFlying(gridPos);
					if(fieldEntity == null || !fieldEntity.blocking)
					{
						if(itemEntity == null || itemEntity.possibleSpawnPosition)
						{
							if(coverEntity == null || !coverEntity.blocking)
							{
								if(flyingEntity == null)
								{	
									var distance = Vector2.Distance(position, (Vector2)gridPos);
									// Strict less-than keeps the first cell found at the best
									// distance, and x is the outer loop. So if (1,2) and (2,1)
									// tie, (1,2) wins.
									if(distance < bestDistance)
									{
										bestDistance = distance;
										bestPosition = gridPos;
									}
								}
							}
						}
					}
				}
			}
			subject.Move(bestPosition, pushDuration);
			grid.SetEntityLayer(subject, Layer.Flying);
			SpriteRenderer outlineRenderer = null;
			if(subject.view != null)
			{
				outlineRenderer = subject.view.GetComponent<SpriteRenderer>();
				// The sprite draws on the "Flying" sorting layer during the flight and goes back
				// to "Items" on landing.
				outlineRenderer.sortingLayerName = "Flying";
				// During the first half the view grows to 2.5x and turns to 180 degrees. During
				// the second half it returns to scale 1 and 360 degrees, making one full turn.
				subject.view.transform.DOScale(maxScale, pushDuration / 2f).SetEase(Ease.OutSine);
				subject.view.transform.DOLocalRotate(new Vector3(0,0,180), pushDuration / 2f, RotateMode.Fast).SetEase(Ease.Linear);
				subject.After(pushDuration / 2f, e =>
				{
					subject.view.transform.DOScale(1f, pushDuration / 2f).SetEase(Ease.InSine);
					subject.view.transform.DOLocalRotate(new Vector3(0,0,360), pushDuration / 2f, RotateMode.Fast).SetEase(Ease.Linear);
				});
			}
			subject.After(pushDuration, e =>
			{
				if(outlineRenderer != null)
				{
					outlineRenderer.sortingLayerName = "Items";
				}
				// The destination is checked only after landing, so whatever occupies it at that
				// moment is hit or pushed on.
				Entity hitItem = grid.GetItem(bestPosition);
				if(hitItem != null)
				{
					if(hitItem.canBeHit && hitItem.destructable)
					{
						var hitContext = new HitContext { match = match };
						hitEntity.Hit(hitItem, 1, ref hitContext);
					}
					else
					{
						//recursive pushing if item is pushable
						OnPushItem(hitItem, match);
					}
				}
				grid.SetEntityLayer(subject, Layer.Item);
			});
		}
	}
}
