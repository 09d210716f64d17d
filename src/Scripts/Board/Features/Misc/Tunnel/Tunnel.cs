/*
 * Tunnels are portal fields defined by "N": blocking, not hitable, not trickling, and both
 * entrance and exit. At level start, each tunnel's portal is linked to itself, so an entity enters
 * and leaves through the same cell. The editor brush sets filter rules for the item and cover
 * layers.
 */
namespace PuzzleCore
{
    public class Tunnel : Portal
    {
        public override void OnInitField(Entity e)
        {
            if (e.definition == "N")
            {
				e.type = "Tunnel";
				e.hitable = false;
				e.trickling = false;
                e.blocking = true;
				e.portal.isEntrance = e.portal.isExit = true;
            }
        }

	    public override void OnLevelInitialized()
	    {
		    for (var x = 0; x < grid.size.x; x++)
		    {
			    for (var y = 1; y < grid.size.y; y++)
			    {
					var field = grid.GetField(x, y);
				    if (field != null && field.type == "Tunnel")
				    {
					    field.portal.other = field;
				    }
			    }
		    }
	    }

		#region LevelEditor

		public override void OnLevelEditorInitBrushes(System.Collections.Generic.List<BrushGroup> brushGroups)
		{
            brushGroups.AddSimpleBrushGroup(Layer.Field, "Tunnel", "N", FilterRule.Create(Layer.Item), FilterRule.Create(Layer.Cover));
		}

		#endregion
	}
}
