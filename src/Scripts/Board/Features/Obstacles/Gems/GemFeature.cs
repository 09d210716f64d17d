/*
 * Sets up "o" items as plain gems that can be matched, swapped, reshuffled, spawned, trickled and
 * targeted by color removal. Configure is static and public, so other code can reuse it on
 * entities built outside OnInitItem. The configuration string gives both the sprite index and the
 * color. A Random color sets needsSmartAssignment. The editor offers one brush per gem sprite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
	public static class EntityGemExtensions
	{
		public static bool IsGem(this Entity e)
		{
			return e != null && e.type == "Gem";
		}

		/// <summary>
		/// Null-safe because IsGem(e) runs before the color is read.
		/// </summary>
		public static bool IsGem(this Entity e, EntityColor color)
		{
			return e.IsGem() && e.color == color;
		}

		public static bool HasColor(this Entity e, EntityColor color)
		{
			return e != null && e.color == color;
		}

		public static bool HasValidColor(this Entity e)
		{
			return e != null && e.color != EntityColor.None && e.color != EntityColor.Random;
		}
	}

	public class Gem : Feature
	{
		public void OnInitItem(Entity e)
		{
			if (e.definition == "o")
			{
				Configure(e);
			}
		}

		public static void Configure(Entity e)
		{
			e.type = "Gem";
			e.matchable = true;
			e.swappable = true;
			e.reshuffle.allowed = true;
			e.trickling = true;
			e.possibleSpawnPosition = true;
			// The parsed index is reused as the color by a direct enum cast, so sprite order must
			// follow the EntityColor values.
			e.spriteIndex = e.ParseConfiguration();
			e.color = (EntityColor)e.spriteIndex;
			e.colorRemover.targetable = true;
			e.needsSmartAssignment = e.color == EntityColor.Random;
		}

		#region LevelEditor

		[Inject]
		private LevelEditorViewConfig levelEditorViewConfig;

		[Priority(-40)]
		public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
		{
			var brushes = new List<ABrush>();
			var sprites = levelEditorViewConfig.gemSpriteView.sprites;
			for (var i = 0; i < sprites.Length; ++i)
			{
				// Brush 0 is not spawnable; every other sprite index makes a spawnable brush.
				brushes.Add(CreateBrush("Gem", "o", i, sprites[i], i > 0));
			}

			var brushGroup = new BrushGroup("Gem BrushGroup", levelEditorViewConfig.gemBrushGroupSprite, brushes);
			brushGroups.Add(brushGroup);
		}

		public static SimpleBrush CreateBrush(string type, string definition, int color, Sprite sprite,
			bool spawnable = false)
		{
			// Color 0 writes an empty configuration string, and any other index writes its decimal
			// number, e.g. 3 becomes "3".
			return new SimpleBrush(Layer.Item, type, definition, color != 0 ? color.ToString() : string.Empty, sprite,
                spawnable, GetGemFilterRules());
		}

		/// <summary>
		/// Allows gems only over the listed field types and under the listed cover types.
		/// </summary>
		public static FilterRule[] GetGemFilterRules()
		{
			return new[]
			{
				FilterRule.Create(Layer.Field, null, FilterRule.Type.Allowed, new[] { "BackgroundField", "HeatField", "WaterOutlet", "Water", "SpreadingField", "SpreadingFieldTarget" }),
				FilterRule.Create(Layer.Cover, null, FilterRule.Type.Allowed, new[] { "Ice", "Chain", "DirtWithItem", "ClimbingGemSpawner" })
			};
		}
		#endregion
	}
}
