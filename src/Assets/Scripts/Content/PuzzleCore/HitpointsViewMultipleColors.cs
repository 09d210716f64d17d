/*
 * Picks hit-point sprites from one array that is split into equal blocks, one per configured
 * color. The requested index is shifted into the block of the set color.
 */
using UnityEngine;

namespace PuzzleCore
{
	public class HitpointsViewMultipleColors : HitpointsView
	{
		[Inject]
		private Configuration configuration;

		private EntityColor color;

		protected override void Awake()
		{
			base.Awake();
			// Injection fills configuration, which AdjustIndex needs.
			Injector.Inject(this);
		}

		public void SetEntityColor(EntityColor color)
		{
			this.color = color;
		}

		public override Sprite GetSprite(int index)
		{
			return base.GetSprite(AdjustIndex(index));
		}

		private int AdjustIndex(int index)
		{
			int colorCount = configuration.core.colors.Length;
			// With 12 sprites and 3 colors, color 2 and index 1 give 1 + 1 * 4 = 5, because color
			// value 1 maps to the first block.
			return index + ((int)color - 1) * (sprites.Length / colorCount);
		}
	}
}
