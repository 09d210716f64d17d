/*
 * Base for brush components that each edit one layer of a level cell. The constructor fills the
 * injected services, and subclasses implement Paint, usually by calling ReplaceEntity.
 * ReplaceEntity removes every pooled entity on this layer at the cell and destroys their views. It
 * then creates the new entity through InitLevel and builds its view. Last, it raises one
 * replacement event for each entity it removed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore {
	/**
	 * Change level with level editor canvas
	 */
	public abstract class ABrushComponent {
		[Inject]
		protected Grid     grid;
		[Inject]
		protected Pool     pool;
		[Inject]
		protected InitLevel     initLevel;
		[Inject]
		protected Events   events;
		[Inject]
		protected ViewFactory   viewFactory;
		public    Layer    layer;
		public int layerIdForFadeSortingLayers;
		public bool spawnable;

		protected
		ABrushComponent(Layer layer, bool spawnable = false)
		{
			Injector.Inject(this);
			this.layer = layer;
			// The fade sorting layer id starts as the layer's numeric value, and a subclass may
			// override it, as the hidden shape clear brush does with -1.
			this.layerIdForFadeSortingLayers = (int) layer;
			this.spawnable = spawnable;
		}

		public abstract bool Paint(IntVector2 gridPosition);

		public void ReplaceEntity(IntVector2 gridPosition, string definitionPlusConfiguration)
		{
			var entitiesToRemove = pool.entities
				.FindAll(e => e.gridPosition == gridPosition && e.layer == layer);

			foreach (var entity in entitiesToRemove) {
				pool.DestroyEntity(entity);

				if (entity.view != null) {
					Obj.Destroy(entity.view.gameObject);
				}
			}

			// A null string fails the is-string test, so passing null only clears the cell and
			// creates no entity.
			Entity newEntity =
				definitionPlusConfiguration is string
				? initLevel.CreateEntity(layer, gridPosition.x, gridPosition.y, definitionPlusConfiguration)
				: null;

			if (newEntity != null) {
				viewFactory.Create(newEntity);
			}

			// Events fire only after the new view exists, and newEntity may be null; if the cell
			// was already empty on this layer, no event fires.
			foreach (var entity in entitiesToRemove) {
				events.LevelEditorEntityReplaced(entity, newEntity);
			}
		}

		protected
		bool IsSameEntity(IntVector2 gridPosition, string def)
		{
			var entities = GetEntities(gridPosition);
			// True when every entity on this cell and layer matches def; an empty cell also counts
			// as a match, since 0 equals 0.
			return entities.Count == entities.FindAll(e => MatchesDefinition(e, def)).Count;
		}

		protected
		List<Entity> GetEntities(IntVector2 gridPosition)
		{
			return pool.entities.FindAll(e => e.gridPosition == gridPosition && e.layer == layer);
		}

		protected
		bool MatchesDefinition(Entity e, string defStr)
		{
			string def = InitLevel.GetDefinition(defStr);
			string config = InitLevel.GetConfiguration(defStr);
			// An entity with a null configuration matches a configuration string of "0".
			return e.definition == def && (e.configuration == config || e.configuration == null && config == "0");
		}
	}
}
