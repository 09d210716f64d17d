using UnityEngine;

namespace alsanor.spiritbubbles.foundation
{
    /// <summary>What the dialog stack needs of a dialog, whatever its user action type.</summary>
    public interface IModalSceneRoot
    {
        bool RequiresDarkBackground { get; }
        bool ShouldDismissOnResume { get; }
        Coroutine Suspend();
        Coroutine Resume();
        void ResumeAndDismiss();
    }
}
