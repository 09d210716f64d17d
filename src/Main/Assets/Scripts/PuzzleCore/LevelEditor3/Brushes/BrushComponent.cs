/*
 * Paints one fixed entity by joining definition and configuration into a single string for
 * ReplaceEntity. Paint always reports a change.
 */
namespace PuzzleCore {
	/**
	 * Change level with level editor canvas
	 */
	public class BrushComponent : ABrushComponent {
		public string definition;
		public string configuration;

		public BrushComponent(Layer layer, string definition, string configuration, bool spawnable = false)
			: base(layer, spawnable)
		{
			this.definition = definition;
			this.configuration = configuration;
		}

		public override bool Paint(IntVector2 gridPosition)
		{
			ReplaceEntity(gridPosition, DefinitionPlusConfiguration);
			return true;
		}

		public string DefinitionPlusConfiguration
		{
			// A null configuration adds nothing, so definition "x" yields "x".
			get { return definition+(configuration ?? string.Empty); }
		}

		public override string ToString()
		{
			return DefinitionPlusConfiguration;
		}
	}
}
