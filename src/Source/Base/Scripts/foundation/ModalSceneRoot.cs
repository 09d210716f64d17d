using System.Collections;
using UnityEngine;

namespace alsanor.spiritbubbles.foundation
{
    /// <summary>The root of a dialog scene that ShowModalDialogCommand opens, suspends while another dialog is
    /// on top of it, resumes and closes. The dialog ends when it is dismissed with a user action. While on top
    /// it handles the back button.</summary>
    public abstract class ModalSceneRoot<TUserAction> : SceneRoot, IModalSceneRoot, IBackButtonHandler
    {
        /// <summary>Camera depth of the first dialog: above the dark background (99), below later dialogs.</summary>
        const float DialogCameraDepth = 100f;

        [Inject]
        protected IBlockInputEngine _blockInputEngine;

        public TUserAction userAction;

        bool _isDismissed;
        TUserAction _userActionOnResume;

        public virtual bool RequiresDarkBackground { get { return true; } }

        public bool ShouldDismissOnResume { get; private set; }

        public Coroutine Open()
        {
            if (!_isDismissed) BackButtonHandler.PushBackButtonHandler(this);
            return StartCoroutine(OpenRoutine());
        }

        public Coroutine Close()
        {
            BackButtonHandler.PopBackButtonHandler(this);
            return StartCoroutine(CloseRoutine());
        }

        public Coroutine Suspend()
        {
            BackButtonHandler.PopBackButtonHandler(this);
            return StartCoroutine(SuspendRoutine());
        }

        public Coroutine Resume()
        {
            if (!_isDismissed) BackButtonHandler.PushBackButtonHandler(this);
            return StartCoroutine(ResumeRoutine());
        }

        /// <summary>Ends a suspended dialog with the action DismissOnResume gave, instead of resuming it.</summary>
        public void ResumeAndDismiss()
        {
            Dismiss(_userActionOnResume);
        }

        public Coroutine WaitForInput()
        {
            return StartCoroutine(WaitUntilDismissed());
        }

        public void Dismiss(TUserAction action)
        {
            if (_isDismissed) return;
            userAction = action;
            _isDismissed = true;
            BackButtonHandler.PopBackButtonHandler(this);
        }

        /// <summary>The dialog is to end with this action when the dialog above it closes.</summary>
        public void DismissOnResume(TUserAction action)
        {
            _userActionOnResume = action;
            ShouldDismissOnResume = true;
        }

        public bool IsDismissed()
        {
            return _isDismissed;
        }

        /// <summary>Orders the dialog among the open ones (0 is the lowest). A dialog over the dark background
        /// draws its cameras above it; one without it keeps the camera depth its scene gives it.</summary>
        public void SetZIndex(int zIndex)
        {
            if (!RequiresDarkBackground) return;
            foreach (var dialogCamera in GetComponentsInChildren<Camera>(true)) dialogCamera.depth = DialogCameraDepth + zIndex;
        }

        protected virtual IEnumerator OpenRoutine()
        {
            yield break;
        }

        protected virtual IEnumerator CloseRoutine()
        {
            yield break;
        }

        protected virtual IEnumerator SuspendRoutine()
        {
            yield break;
        }

        protected virtual IEnumerator ResumeRoutine()
        {
            yield break;
        }

        /// <summary>The back button while the dialog is on top; true if it handled it.</summary>
        protected virtual bool HandleBackButton()
        {
            return false;
        }

        void IBackButtonHandler.OnBackButton()
        {
            HandleBackButton();
        }

        IEnumerator WaitUntilDismissed()
        {
            while (!_isDismissed) yield return null;
        }
    }
}
