/*
 * Holds fixed integers for the board's draw layers and extension methods that write them to
 * Renderer.sortingLayerID. Each EntityView overload applies its Renderer counterpart to every
 * renderer under the view.
 */
using UnityEngine;

namespace PuzzleCore
{
    public static class SortingLayerConstants
    {
        /// <summary>
        /// The values rise from back to front in steps of 100. ItemShadows at 450 sits between
        /// Fields and Items, and further layers can be placed in the gaps.
        /// </summary>
        public const int PuzzleCore_Background = 100;
        public const int PuzzleCore_BoardBackground = 200;
        public const int PuzzleCore_BehindFields = 300;
        public const int PuzzleCore_Fields = 400;
        public const int PuzzleCore_ItemShadows = 450;
        public const int PuzzleCore_Items = 500;
        public const int PuzzleCore_Covers = 600;
        public const int PuzzleCore_Effects = 700;
        public const int PuzzleCore_Flying = 800;
        public const int PuzzleCore_Tutorial = 900;
        public const int PuzzleCore_AbsoluteFront = 1000;

        /// <summary>
        /// GetComponentsInChildren with true also returns renderers on inactive objects and on the
        /// view's own GameObject. Objects that are hidden at this moment get the layer too.
        /// </summary>
        public static void MoveToPuzzleCoreBackgroundLayer(this EntityView view)
        {
            var renderers = view.GetComponentsInChildren<Renderer>(true);
            foreach(var renderer in renderers)
            {
                renderer.MoveToPuzzleCoreBackgroundLayer();
            }
        }

        /// <summary>
        /// Each EntityView overload that follows repeats this pattern with a different Renderer
        /// method. Renderers added to the view afterward are not updated.
        /// </summary>
        public static void MoveToBoardBackgroundLayer(this EntityView view)
        {
            var renderers = view.GetComponentsInChildren<Renderer>(true);
            foreach(var renderer in renderers)
            {
                renderer.MoveToBoardBackgroundLayer();
            }
        }

        public static void MoveToBehindFieldsLayer(this EntityView view)
        {
            var renderers = view.GetComponentsInChildren<Renderer>(true);
            foreach(var renderer in renderers)
            {
                renderer.MoveToBehindFieldsLayer();
            }
        }

        public static void MoveToFieldsLayer(this EntityView view)
        {
            var renderers = view.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                renderer.MoveToFieldsLayer();
            }
        }

        public static void MoveToItemShadowsLayer(this EntityView view)
        {
            var renderers = view.GetComponentsInChildren<Renderer>(true);
            foreach(var renderer in renderers)
            {
                renderer.MoveToItemShadowsLayer();
            }
        }

        public static void MoveToItemsLayer(this EntityView view)
        {
            var renderers = view.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                renderer.MoveToItemsLayer();
            }
        }

        public static void MoveToCoversLayer(this EntityView view)
        {
            var renderers = view.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                renderer.MoveToCoversLayer();
            }
        }

        public static void MoveToEffectsLayer(this EntityView view)
        {
            var renderers = view.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                renderer.MoveToEffectsLayer();
            }
        }

        public static void MoveToFlyingLayer(this EntityView view)
        {
            var renderers = view.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                renderer.MoveToFlyingLayer();
            }
        }

        public static void MoveToTutorialLayer(this EntityView view)
        {
            var renderers = view.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                renderer.MoveToTutorialLayer();
            }
        }

        public static void MoveToAbsoluteFrontLayer(this EntityView view)
        {
            var renderers = view.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                renderer.MoveToAbsoluteFrontLayer();
            }
        }

        /// <summary>
        /// These constants are written directly as sortingLayerID, which Unity treats as a sorting
        /// layer's unique ID. They are not used as sortingOrder values.
        /// </summary>
        public static void MoveToPuzzleCoreBackgroundLayer(this Renderer renderer)
        {
            renderer.sortingLayerID = PuzzleCore_Background;
        }

        public static void MoveToBoardBackgroundLayer(this Renderer renderer)
        {
            renderer.sortingLayerID = PuzzleCore_BoardBackground;
        }

        public static void MoveToBehindFieldsLayer(this Renderer renderer)
        {
            renderer.sortingLayerID = PuzzleCore_BehindFields;
        }

        public static void MoveToFieldsLayer(this Renderer renderer)
        {
            renderer.sortingLayerID = PuzzleCore_Fields;
        }

        /// <summary>
        /// Shadows share the same 450 value whether they are moved one by one or through an
        /// EntityView.
        /// </summary>
        public static void MoveToItemShadowsLayer(this Renderer renderer)
        {
            renderer.sortingLayerID = PuzzleCore_ItemShadows;
        }

        public static void MoveToItemsLayer(this Renderer renderer)
        {
            renderer.sortingLayerID = PuzzleCore_Items;
        }

        public static void MoveToCoversLayer(this Renderer renderer)
        {
            renderer.sortingLayerID = PuzzleCore_Covers;
        }

        public static void MoveToEffectsLayer(this Renderer renderer)
        {
            renderer.sortingLayerID = PuzzleCore_Effects;
        }

        public static void MoveToFlyingLayer(this Renderer renderer)
        {
            renderer.sortingLayerID = PuzzleCore_Flying;
        }

        public static void MoveToTutorialLayer(this Renderer renderer)
        {
            renderer.sortingLayerID = PuzzleCore_Tutorial;
        }

        public static void MoveToAbsoluteFrontLayer(this Renderer renderer)
        {
            renderer.sortingLayerID = PuzzleCore_AbsoluteFront;
        }
    }
}
