/*
 * Brush that paints one definition and configuration on a layer, then adds one filter component
 * for each rule given. Its name is the name, a space, then the configuration. Create loads the
 * entity prefab of that name to pick a sprite: the first non-null SpriteView sprite, or else the
 * SpriteRenderer sprite.
 */
using UnityEngine;
using System.Linq;

namespace PuzzleCore {
	public class SimpleBrush : ABrush {
		public
		SimpleBrush(Layer entityLayer, string name, string definition, string configuration, Sprite sprite, params FilterRule[] filters)
			: this(entityLayer, name, definition, configuration, sprite, false, filters)
		{
		}

		public
		SimpleBrush(Layer entityLayer, string name, string definition, string configuration, Sprite sprite, bool spawnable, params FilterRule[] filters)
			: base(name+" "+configuration, sprite)
		{
			this.brushComponents.Add(new BrushComponent(entityLayer, definition, configuration, spawnable));
			if (filters != null) {
				foreach (var rule in filters) {
					this.brushComponents.Add(new FilterBrushComponent(rule));
				}
			}
		}

		public static
		SimpleBrush Create(Layer entityLayer, string name, string definition, string configuration, params FilterRule[] filters)
		{
			EntityView view = AssetLoader.Load<EntityView>("Entities/"+name);
			// Logs and returns null when the prefab is missing, so callers must handle a null
			// brush.
			if (view == null) {
				Log.ErrorFormat("Could not load {0}", "Entities/"+name);
				return null;
			}
			Sprite sprite = null;
			var spriteView = view.GetComponent<SpriteView>();
			if (spriteView != null) {
				sprite = spriteView.sprites.First(s => s != null);
			}
			else {
				var spriteRenderer = view.GetComponent<SpriteRenderer>();
				if (spriteRenderer != null) {
					sprite = spriteRenderer.sprite;
				}
			}
			return new SimpleBrush(entityLayer, name, definition, configuration, sprite, filters);
		}

		public static
		SimpleBrush CreateSimpleItem(string name, string definition)
		{
			// Item brush with no configuration, filtered by the rules from Gem.GetGemFilterRules.
			return Create(Layer.Item, name, definition, null, Gem.GetGemFilterRules());
		}
	}
}
