/*
 * Recomputes the sprite's sorting order every frame from a reference transform's local position,
 * so that cells lower and further right draw on top.
 */
using UnityEngine;

namespace PuzzleCore
{
	[RequireComponent(typeof(SpriteRenderer))]
	public class GridBasedSortingOrder : MonoBehaviour
	{
		[SerializeField]
		private Transform referenceTransform;

		private SpriteRenderer spriteRenderer;

		private int sortingOrderAtStart;

		private void Awake()
		{
			spriteRenderer = GetComponentInChildren<SpriteRenderer>();
			sortingOrderAtStart = spriteRenderer.sortingOrder;
		}

		private void Update()
		{
			Vector3 localPosition = referenceTransform.localPosition;
			// Example: a start order of 10 at local position (3, 2) gives 10 - 2 + 3 = 11. The
			// casts truncate toward zero.
			spriteRenderer.sortingOrder = sortingOrderAtStart + -1 * (int)localPosition.y + (int)localPosition.x;
		}
	}
}
