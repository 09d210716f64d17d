/*
 * Creates GameObjects for entities and effects under the board view's entities container, and
 * passes board-level view work on to the BoardView. Most public methods first check isHeadless,
 * meaning no BoardView was injected, and then do nothing or return null, so the core runs without
 * views. Entity prefabs load from "Entities/" plus the entity's prefab name, or its type when that
 * is null. A new view gets its entity, sprite index and hitpoints before Create attaches it to the
 * entity and announces it through events.
 */
using UnityEngine;

namespace PuzzleCore
{
    /// <summary>Creates the views of entities ("Entities/&lt;prefab or type&gt;") and effects on the board view.
    /// Without a board view in the scene the core runs headless: no views are made.</summary>
    public class ViewFactory : Controller
    {
        [Inject] protected BoardView boardView;
        [Inject] protected Events events;

        public bool isHeadless
        {
            get { return boardView == null; }
        }

        public void Create(Entity e)
        {
            // An entity without a type gets no view.
            if (isHeadless || e.type == null)
            {
                return;
            }
            var view = Instantiate(e);
            if (view == null)
            {
                // A missing prefab has already logged a warning; e.view is left unchanged.
                return;
            }
            e.view = view;
            // Puts the new view on the entity's current position before listeners hear of it.
            view.UpdateView();
            events.EntityViewCreated(e, view);
        }

        /// <summary>A view of the entity at its position that the entity does not own (e.g. to fly it away).</summary>
        public EntityView CreateIndependentView(Entity e)
        {
            if (isHeadless)
            {
                return null;
            }
            // Not assigned to e.view, so the entity keeps its own view and the caller owns this
            // one.
            var view = Instantiate(e);
            if (view != null)
            {
                view.transform.localPosition = e.position;
            }
            return view;
        }

        EntityView Instantiate(Entity e)
        {
            var prefab = AssetLoader.Load<EntityView>("Entities/" + (e.prefab ?? e.type), ".prefab", false);
            if (prefab == null)
            {
                Log.Warning("No view for " + e);
                return null;
            }
            // Placed at the entity's position in the entities container's local space.
            var view = Obj.Create(prefab, boardView.entitiesContainer, e.position);
            view.entity = e;
            UpdateSprite(e, view);
            return view;
        }

        public void UpdateSprite(Entity e)
        {
            if (e.view != null)
            {
                UpdateSprite(e, e.view);
            }
        }

        void UpdateSprite(Entity e, EntityView view)
        {
            // The sprite is set only when the SpriteView has a renderer.
            var spriteView = view.GetComponentInChildren<SpriteView>();
            if (spriteView != null && spriteView.spriteRenderer != null)
            {
                spriteView.SetSprite(e.spriteIndex);
            }
            var hitpointsView = view.GetComponentInChildren<IHitpointsView>();
            if (hitpointsView != null)
            {
                // Shows the entity's current hitpoints, so a refreshed view matches them after a
                // hit.
                hitpointsView.SetHitpoints(e.hitpoints);
            }
        }

        public virtual void CreateBoardView(IntVector2 size, Grid grid)
        {
            if (isHeadless)
            {
                return;
            }
            events.UpdateBoardBackgrounds(size, grid);
            boardView.FocusCameraOnBoard();
        }

        /// <summary>Shows the effect at the entity: on its view if <paramref name="onView"/>, else at its board position.</summary>
        public GameObject ShowFxAtEntity(AssetProxy<GameObject> fx, Entity e, bool onView = false)
        {
            if (isHeadless)
            {
                return null;
            }
            // With onView, the effect is parented to the entity's view at its origin and so
            // follows the view; without a view it falls back to the board position.
            if (onView && e.view != null)
            {
                return Obj.CreateGameObject(AssetLoader.Load(fx, false), e.view.gameObject, Vector3.zero);
            }
            return ShowFxAtPosition(fx, e.position);
        }

        public GameObject ShowFxAtPosition(AssetProxy<GameObject> fx, Vector3 position)
        {
            // Effects go into the same container as the entity views, at board coordinates.
            return isHeadless ? null : Obj.CreateGameObject(AssetLoader.Load(fx, false), boardView.entitiesContainer, position);
        }

        public void UpdateSpriteLayerVisibility(int sortingLayerId, GameObject root)
        {
            if (!isHeadless)
            {
                boardView.UpdateSpriteLayerVisibility(sortingLayerId, root);
            }
        }

        public void UpdateSpriteLayerVisibilityToOriginalValues(GameObject root = null)
        {
            if (!isHeadless)
            {
                boardView.UpdateSortingLayerVisibilityToOriginalValues(root);
            }
        }

        public void Clear()
        {
            if (!isHeadless)
            {
                boardView.Clear();
            }
        }
    }
}
