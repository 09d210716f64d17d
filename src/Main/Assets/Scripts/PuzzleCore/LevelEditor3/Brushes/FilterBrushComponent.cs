using System.Linq;

namespace PuzzleCore {
	/**
	 * Change level with level editor canvas
	 */
	public class FilterBrushComponent : ABrushComponent {
		public FilterRule	   filterRule;

		public
		FilterBrushComponent(FilterRule filterRule) : base(filterRule.layer)
		{
			this.filterRule = filterRule;
		}

		/*
		 * RETURNS	true	Paint result in an entity change.  When there is no
		 *					change, return false to allow other brush components
		 *					to get a change to paint their stuff.
		 */
		public  override
		bool	Paint(IntVector2 gridPosition)
		{
			Entity boardEntity = grid.GetEntityIfValid((int) layer, gridPosition);
			bool filterPass = boardEntity == null && this.filterRule.replaceWith != null;
			filterPass = filterPass || !EntityTypeMatchesFilterRule(boardEntity);
			if (filterPass) {
				ReplaceEntity(gridPosition, this.filterRule.replaceWith);
			}
			return filterPass;
		}

		private
		bool EntityTypeMatchesFilterRule(Entity e)
		{
			if (filterRule.filterType == FilterRule.Type.IsEmpty) {
				return e != null;
			}

			var positive = this.filterRule.filterType == FilterRule.Type.Allowed;
			var listTypes = this.filterRule.entityTypes;
			return e != null && listTypes.Contains(e.type) == positive;
		}
	}
}
