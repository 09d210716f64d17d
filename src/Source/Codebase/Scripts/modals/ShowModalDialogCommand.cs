/*
 * Shows one modal dialog scene and keeps the coroutine alive until the dialog is dismissed and
 * unloaded, then exposes the chosen action. It loads the shared backdrop once, loads the dialog
 * scene and pushes it on the shared stack. It then opens the dialog and waits for input, and
 * afterwards pops, closes and unloads it. Input is locked while opening and again while closing.
 * Pushing suspends the previous top dialog, popping resumes the new top, and the backdrop follows
 * whether the top dialog needs darkness.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using alsanor.spiritbubbles.city;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.spiritbubbles.application
{
    public class ShowModalDialogCommand<TDialogRoot> : ShowModalDialogCommand<TDialogRoot, DefaultModalUserAction>
        where TDialogRoot : ModalSceneRoot<DefaultModalUserAction>
    {
    }

    public class ShowModalDialogCommand<TDialogRoot, TUserAction> : BaseAsyncCommand
        where TDialogRoot : ModalSceneRoot<TUserAction>
    {
        [Inject]
        protected IBlockInputEngine _blockInputEngine;

        [Inject]
        protected ModalDialogModel _modalDialogModel;

        [Inject]
        protected ContextModel _contextModel;

        public TUserAction UserAction { get; private set; }

        /// <summary>
        /// Returns null without starting anything when the current context is invalid, so
        /// UserAction keeps its default; a caller yielding that null only waits one frame.
        /// </summary>
        public Coroutine ExecuteAsync(Func<TDialogRoot, Coroutine> beforeShowCallback = null, Func<TDialogRoot, Coroutine> beforeDismissCallback = null)
        {
            if (!_contextModel.IsCurrentContextValid())
            {
                SBDebug.LogError("ShowModalDialogCommand when Context is invalid: " + GetType().Name);

                return null;
            }

            return StartCoroutine(WaitForDismissRoutine(beforeShowCallback, beforeDismissCallback));
        }

        IEnumerator WaitForDismissRoutine(Func<TDialogRoot, Coroutine> beforeShowCallback = null, Func<TDialogRoot, Coroutine> beforeDismissCallback = null)
        {
            var modalName = typeof(TDialogRoot).Name;
            var breadcrumb = "Show Modal: " + modalName;
            SBDebug.AddBreadcrumb(breadcrumb);
            var openBlockToken = _blockInputEngine.LockInput(breadcrumb);

            // The backdrop is loaded only for the first dialog and is reused afterwards, because
            // the model keeps it.
            if (!_modalDialogModel.backgroundRoot)
            {
                var loadBackgroundCommand = _commandFactory.Get<LoadSceneAdditiveCommand<ModalDialogBackgroundRoot>>();
                yield return loadBackgroundCommand.ExecuteAsync();

                _modalDialogModel.backgroundRoot = loadBackgroundCommand.LoadedSceneRoot;
                _modalDialogModel.backgroundRoot.Initialize();
            }

            var loadSceneCommand = _commandFactory.Get<LoadSceneAdditiveCommand<TDialogRoot>>();
            yield return loadSceneCommand.ExecuteAsync();
            var root = loadSceneCommand.LoadedSceneRoot;
            var scene = loadSceneCommand.LoadedScene;

            var dialogItem = AddDialogToStack(root);

            if (beforeShowCallback != null)
            {
                var beforeShowRoutine = beforeShowCallback(root);

                if (beforeShowRoutine != null)
                {
                    yield return beforeShowRoutine;
                }
            }

            yield return root.Open();
            // Input is released once the open animation ends, so the user can act while the dialog
            // waits.
            _blockInputEngine.UnlockInput(openBlockToken);

            // If the dialog is already dismissed by this point, the wait is skipped.
            if (!root.IsDismissed())
            {
                yield return root.WaitForInput();
            }

            UserAction = root.userAction;

            if (beforeDismissCallback != null)
            {
                var beforeDismissRoutine = beforeDismissCallback(root);

                if (beforeDismissRoutine != null)
                {
                    yield return beforeDismissRoutine;
                }
            }

            var closeBlockToken = _blockInputEngine.LockInput("close " + breadcrumb);

            // Popping happens before the close animation, so the dialog underneath is resumed and
            // the backdrop updated before this one animates out.
            RemoveDialogFromStack(dialogItem);

            // Dialogs flagged to dismiss on resume skip their close animation and are only
            // unloaded.
            if (!root.ShouldDismissOnResume)
            {
                yield return root.Close();
            }

            yield return SceneManager.UnloadSceneAsync(scene);
            _blockInputEngine.UnlockInput(closeBlockToken);
        }

        private ModalDialogItem AddDialogToStack(TDialogRoot root)
        {
            if (_modalDialogModel.dialogStack.Count > 0)
            {
                _modalDialogModel.dialogStack[_modalDialogModel.dialogStack.Count - 1].root.Suspend();
            }

            var dialogItem = new ModalDialogItem
            {
                root = root,
                zIndex = _modalDialogModel.TopDialog == null ? 0 : _modalDialogModel.TopDialog.zIndex + 1,
                name = root.GetType().Name,
            };
            _modalDialogModel.dialogStack.Add(dialogItem);

            root.SetZIndex(dialogItem.zIndex);

            _modalDialogModel.backgroundRoot.SetVisible(root.RequiresDarkBackground);

            return dialogItem;
        }

        private void RemoveDialogFromStack(ModalDialogItem item)
        {
            _modalDialogModel.dialogStack.Remove(item);

            if (_modalDialogModel.dialogStack.Count > 0)
            {
                var topDialog = _modalDialogModel.dialogStack[_modalDialogModel.dialogStack.Count - 1];

                // A dialog marked to dismiss on resume is resumed and dismissed at once, and the
                // backdrop is left as it is. Otherwise the backdrop is set for that dialog and it
                // resumes.
                if (topDialog.root.ShouldDismissOnResume)
                {
                    topDialog.root.ResumeAndDismiss();
                }
                else
                {
                    _modalDialogModel.backgroundRoot.SetVisible(topDialog.root.RequiresDarkBackground);
                    topDialog.root.Resume();
                }
            }
            else
            {
                _modalDialogModel.backgroundRoot.SetVisible(false);
            }
        }
    }
}
