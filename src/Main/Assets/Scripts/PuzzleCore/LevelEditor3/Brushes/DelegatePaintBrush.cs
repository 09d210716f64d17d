/*
 * Turns a caller-supplied function into a brush with a single component on the given layer.
 * Painting a cell returns whatever that function returns for the grid position.
 */
using System;
using UnityEngine;

namespace PuzzleCore {

	public class DelegatePaintBrush : ABrush {

		public DelegatePaintBrush(string name, Sprite sprite, Layer layer, Func<IntVector2, bool> paintFunc) : base(name, sprite) {
			brushComponents.Add(new DelegatePaintBrushComponent(layer, paintFunc));
		}

		public class DelegatePaintBrushComponent : ABrushComponent {

			private Func<IntVector2, bool> paintFunc;

			public DelegatePaintBrushComponent(Layer layer, Func<IntVector2, bool> paintFunc) : base(layer) {
				this.paintFunc = paintFunc;
			}

			public override bool Paint(IntVector2 gridPosition) {
				return paintFunc(gridPosition);
			}
		}
	}
}
