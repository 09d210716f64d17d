/*
 * Builds a clear brush for a brush group. Its name is "Clear " plus the group name with
 * "Brushgroup" removed. Its single filter component works on the layer of the first BrushComponent
 * found among the group's brushes. The filter passes for an empty cell or for an entity whose type
 * is one of the group's brush names or the trimmed group name, and it hands ReplaceEntity a null
 * replacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PuzzleCore
{
	public class BrushGroupClearBrush : ABrush
	{
		private readonly BrushGroup brushGroup;
		/// <summary>
		/// The match ignores case and the first group is greedy, so only the last "Brushgroup" is
		/// cut. For example, "WallsBrushGroup" becomes "Walls".
		/// </summary>
		private static readonly Regex BRUSHGROUP_REGEX = new Regex("(?i)(.*)(Brushgroup)(.*)");

		public
		BrushGroupClearBrush(BrushGroup brushGroup) : base("Clear " + GetBrushGroupNameWithoutBrushGroup(brushGroup.name), brushGroup.sprite)
		{
			isClearBrush = true;
			this.brushGroup = brushGroup;
			TrySetClearComponent();
		}

		private static
		string	GetBrushGroupNameWithoutBrushGroup(string brushGroupName)
		{
			var match = BRUSHGROUP_REGEX.Match(brushGroupName);

			if (match.Success) {
				var before = match.Groups[1].Value;
				var after = match.Groups[3].Value;
				return before + after;
			}

			return brushGroupName;
		}

		private
		void TrySetClearComponent()
		{
			// The constructor and each Paint call this, so the filter is built once a
			// BrushComponent exists.
			if(this.brushComponents.Count == 0) {
				var brushComponent = this.brushGroup.brushes.SelectMany(b => b.brushComponents).FirstOrDefault(c => c is BrushComponent);
				if(brushComponent != null) {
					var filterBrushes = new List<string>();
					this.brushGroup.brushes.ForEach(b => filterBrushes.Add(b.name.Trim()));
					var brushGroupName = GetBrushGroupNameWithoutBrushGroup(this.brushGroup.name).Trim();
					filterBrushes.Add(brushGroupName);

					var clearComponent = new FilterBrushComponent(FilterRule.Create(brushComponent.layer, null, FilterRule.Type.NotAllowed, filterBrushes.ToArray()));
					clearComponent.layerIdForFadeSortingLayers = brushComponent.layerIdForFadeSortingLayers;
					this.brushComponents.Add(clearComponent);
				}
			}
		}

		public override bool Paint(IntVector2 gridPosition)
		{
			// This retries the build in case the group had no BrushComponent when the brush was
			// constructed.
			TrySetClearComponent();
			return base.Paint(gridPosition);
		}
	}
}
