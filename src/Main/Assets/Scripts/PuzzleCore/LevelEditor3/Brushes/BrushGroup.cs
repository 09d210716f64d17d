/*
 * Groups brushes under a name and sprite, with an index that cycles through them. It also gives
 * List<BrushGroup> extensions that build a group from an entity prefab. The builder loads the
 * prefab and makes one SimpleBrush for each non-null sprite when its SpriteView has more than one
 * sprite; otherwise it makes a single brush from its SpriteRenderer. It then appends an optional
 * extra brush and adds the group to the list. The BrushGroup constructor appends a clear brush
 * last, by default one built from the group itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
	public
	class BrushGroup {
		public readonly string		name;
		public readonly Sprite		sprite;
		public readonly List<ABrush> brushes;
		public 			int			index;

		public
		BrushGroup(string name, Sprite sprite, List<ABrush> brushes, ABrush clearBrush = null)
		{
			this.name = name;
			this.sprite = sprite;
			this.brushes = brushes;

			// The group is passed after brushes is assigned, and the clear brush joins only if it
			// holds at least one component.
			ABrush brushGroupClearBrush = clearBrush ?? new BrushGroupClearBrush(this);
			if(brushGroupClearBrush.brushComponents.Count > 0) {
				this.brushes.Add(brushGroupClearBrush);
			}
		}

		/// <summary>
		/// Wraps the single brush in a new list, so the clear brush can still be appended.
		/// </summary>
		public BrushGroup(string name, Sprite sprite, ABrush brush)
			: this(name, sprite, new List<ABrush>{brush}, null)
		{
		}

		public
		ABrush	CurrentBrush {
			// Null when the list is null or empty; otherwise the brush at the current index.
			get { return brushes.IsNullOrEmptyCollection() ? null : brushes[index]; }
		}

		public
		void	MovePrevious()
		{
			MoveDelta(-1);
		}

		public
		void	MoveNext()
		{
			MoveDelta(1);
		}

		public
		void	MoveToFirst()
		{
			index = 0;
		}

		public
		void	MoveToLast()
		{
			index = brushes.Count-1;
		}

		public
		void 	MoveDelta(int delta)
		{
			// Wraps around: with 3 brushes, index 0 moved by -1 becomes 2, and index 2 moved by +1
			// becomes 0.
			index += delta;
			if (index < 0) {
				index = brushes.Count - 1;
			}
			else if (index >= brushes.Count) {
				index = 0;
			}
		}
	}

	public static class BrushGroupListExtensions
	{
		public static
		BrushGroup AddSimpleBrushGroup( this List<BrushGroup> brushGroups
									  , Layer				 entityLayer
									  , string				 type
									  , string				 definition
									  , params FilterRule[]  filters)
		{
			return AddSimpleBrushGroup(brushGroups, entityLayer, type, definition, false, filters);
		}

		public static
		BrushGroup AddSimpleBrushGroup( this List<BrushGroup> brushGroups
									  , Layer				 entityLayer
									  , string				 type
									  , string				 definition
									  , ABrush				 additionalBrush
									  , params FilterRule[]  filters)
		{
			return AddSimpleBrushGroup(brushGroups, entityLayer, type, definition, false, additionalBrush, filters);
		}

		public static
		BrushGroup AddSimpleBrushGroup( this List<BrushGroup> brushGroups
									  , Layer				  entityLayer
									  , string				  type
									  , string				  definition
									  , bool				  spawnable
									  , params FilterRule[]   filters )
		{
			return AddSimpleBrushGroup(brushGroups, entityLayer, type, definition, spawnable, null, filters);
		}

		public static
		BrushGroup AddSimpleBrushGroup( this List<BrushGroup> brushGroups
									  , Layer				  entityLayer
									  , string				  type
									  , string				  definition
									  , bool				  spawnable
									  , ABrush				  additionalBrush
									  , params FilterRule[]   filters )
		{
			var brushes = new List<ABrush>();
			EntityView entity = AssetLoader.Load<EntityView>("Entities/"+type);
			Sprite sprite = null;
			var spriteView = entity.GetComponent<SpriteView>();
			// A SpriteView with only one sprite falls through to the SpriteRenderer path; the loop
			// index becomes the configuration, so sprite i paints configuration "i".
			if (spriteView != null && spriteView.sprites.Length > 1) {
				for (int i = 0; i < spriteView.sprites.Length; ++i) {
					Sprite spr = spriteView.sprites[i];
					if (spr != null) {
						brushes.Add(new SimpleBrush(entityLayer, type, definition, i.ToString(), spr, spawnable, filters));
					}
				}

				// The group icon is sprite 0, or sprite 1 when slot 0 is null.
				sprite = spriteView.sprites[0] ?? spriteView.sprites[1];
			}
			else {
				var spriteRenderer = entity.GetComponent<SpriteRenderer>();
				if (spriteRenderer != null) {
					// An empty configuration means the brush paints the bare definition.
					brushes.Add(new SimpleBrush(entityLayer, type, definition, string.Empty, spriteRenderer.sprite, spawnable, filters));
					sprite = spriteRenderer.sprite;
				}
			}

			if (additionalBrush != null) {
				brushes.Add(additionalBrush);
			}

			// The group is named after the prefab type, and its sprite stays null if neither
			// sprite component was found.
			var group = new BrushGroup(type, sprite, brushes);
			brushGroups.Add(group);
			return group;
		}
	}
}
