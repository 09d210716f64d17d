using System;

namespace PuzzleCore
{
	public
	class FilterRule {
		public		Layer	   layer;
		public		Type	   filterType;
		public		string[]   entityTypes;
		/**
		 * <summary>
		 * If OK, then replace what is at this layer with an entity of this existing definition name.
		 * example:	If level editor selection is "BadOyster"
		 *				then rule = FilterRule(Layer.Item, "BadOyster_0");
		 *				When user click on an empty space on layer Item, an "BadOyster_0" entity is created at this spot.
		 * </summary>
		 */
		public		string  replaceWith;

		public
		FilterRule(Layer layer, string replaceWith, Type filterType = Type.Allowed, params string[] entityTypes)
		{
			this.layer = layer;
			this.filterType = filterType;
			this.entityTypes = entityTypes;
			this.replaceWith = replaceWith;
		}

		// Alternate constructor... more clear because you can tell what the method does.
		public static
		FilterRule Create(Layer layer, string replaceWith = null, Type filterType = Type.Allowed, params string[] entityTypes)
		{
			return new FilterRule(layer, replaceWith, filterType, entityTypes);
		}

		/*
		 * FilterType.Allowed   : User is able to paint only things that are in the entityTypes list.
		 * FilterType.NotAllowed: User is able to paint only NOT things that are in the entityTypes list.
		 */
		public enum Type { Allowed
						 , NotAllowed
						 , IsEmpty
						 }
	}
}
