using System.Collections.Generic;

namespace alsanor.spiritbubbles.foundation
{
    /// <summary>A stack of handlers; the back button goes to the one on top (a destroyed one is skipped).</summary>
    public class BackButtonHandler
    {
        public static BackButtonHandler Instance { get; } = new BackButtonHandler();

        readonly List<IBackButtonHandler> _handlers = new List<IBackButtonHandler>();

        public static void PushBackButtonHandler(IBackButtonHandler handler)
        {
            PopBackButtonHandler(handler);
            Instance._handlers.Add(handler);
        }

        public static void PopBackButtonHandler(IBackButtonHandler handler) =>
            Instance._handlers.RemoveAll(h => ReferenceEquals(h, handler));

        public void HandleBackButtonPressed()
        {
            _handlers.RemoveAll(h => h is UnityEngine.Object o && !o);
            if (_handlers.Count > 0) _handlers[_handlers.Count - 1].OnBackButton();
        }
    }
}
