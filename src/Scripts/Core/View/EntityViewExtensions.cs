namespace PuzzleCore
{
    public static class EntityViewExtensions
    {
        public static bool HasView(this Entity e)
        {
            return e != null && e.view != null;
        }

        public static void DestroyViewIfExisting(this Entity e)
        {
            if (e.view != null)
            {
                e.view.Destroy();
            }
            e.view = null;
        }

        /// <summary>Plays the view's creation clip; a missing view (headless) plays nothing.</summary>
        public static void PlayCreationEffectIfPossible(this EntityView view)
        {
            if (view != null)
            {
                view.PlayAnimation(EntityView.CreationAnimation, true);
            }
        }

        public static void PlayAnimationIfPossible(this Entity e, string name)
        {
            if (e.HasView())
            {
                e.view.PlayAnimation(name);
            }
        }

        /// <summary>Marks a targeted entity by its highlight clip, for the given time at most.</summary>
        public static void Highlight(this Entity e, float duration)
        {
            if (e.HasView() && e.view.PlayAnimation(EntityView.HighlightAnimation, true) > duration)
            {
                e.view.StartEngineCoroutine(StopHighlightAfter(e.view, duration));
            }
        }

        static System.Collections.IEnumerator StopHighlightAfter(EntityView view, float duration)
        {
            yield return new UnityEngine.WaitForSeconds(duration);
            view.StopAnimation(EntityView.HighlightAnimation);
        }

        /// <summary>Ends the highlight; at once, or else by letting its clip run out.</summary>
        public static void DisableHighlight(this Entity e, bool immediately)
        {
            if (immediately && e.HasView())
            {
                e.view.StopAnimation(EntityView.HighlightAnimation);
            }
        }
    }
}
