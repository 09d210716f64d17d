/*
 * Holds a sprite list for a child renderer. While enabled, the view registers with the shared
 * board view as updatable. OnUpdate sets the sorting order from position, so sprites lower or
 * further right draw above.
 */
using UnityEngine;

namespace PuzzleCore
{
	public class SpriteView : MonoBehaviour, IUpdatableView
	{
		private const int PositionFactor = 1000;

		public int sortingOrderOffset;

		public Sprite[] sprites;

		public SpriteRenderer spriteRenderer;

		private Transform cachedTransform;

		private BoardView _boardView;

		protected BoardView boardView
		{
			get
			{
				return BoardView.Instance;
			}
		}

		protected virtual void Awake()
		{
			cachedTransform = base.transform;
			spriteRenderer = GetComponentInChildren<SpriteRenderer>();
		}

		private void OnEnable()
		{
			boardView.AddUpdatableView(this);
		}

		private void OnDisable()
		{
			boardView.RemoveUpdatableView(this);
		}

		public virtual Sprite GetSprite(int index)
		{
			// With an empty array the clamp range is invalid, so the length check returns null
			// instead.
			index = Mathf.Clamp(index, 0, sprites.Length - 1);
			if (sprites.Length > 0)
			{
				return sprites[index];
			}
			return null;
		}

		public virtual void SetSprite(int index)
		{
			spriteRenderer.sprite = GetSprite(index);
		}

		public int GetCurrentSpriteIndex()
		{
			for (int i = 0; i < sprites.Length; i++)
			{
				if (spriteRenderer.sprite == sprites[i])
				{
					return i;
				}
			}
			// -1 means the shown sprite is not in the list.
			return -1;
		}

		public Sprite GetCurrentSprite()
		{
			return (!(spriteRenderer != null)) ? null : spriteRenderer.sprite;
		}

		public void OnUpdate()
		{
			Vector3 position = cachedTransform.position;
			// For position (2.5, 1.25), the order is -1250 + 2 * 1000 = 750 plus the offset. x is
			// cut to an integer before scaling, so it shifts the order only in steps of 1000,
			// while y counts every thousandth.
			spriteRenderer.sortingOrder = (int)((0f - position.y) * PositionFactor) + (int)position.x * PositionFactor + sortingOrderOffset;
		}
	}
}
