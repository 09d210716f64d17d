using System.Collections.Generic;
using UnityEngine;

namespace alsanor.spiritbubbles.foundation
{
    /// <summary>A stack of handlers; the back button goes to the one on top (a destroyed one is skipped). The device's
    /// back button (Escape) is read each frame once a handler was pushed.</summary>
    public class BackButtonHandler
    {
        public static BackButtonHandler Instance { get; } = new BackButtonHandler();

        readonly List<IBackButtonHandler> _handlers = new List<IBackButtonHandler>();
        Listener _listener;

        public static void PushBackButtonHandler(IBackButtonHandler handler)
        {
            PopBackButtonHandler(handler);
            Instance._handlers.Add(handler);
            if (!Instance._listener)
            {
                var go = new GameObject("BackButtonHandler");
                Object.DontDestroyOnLoad(go);
                Instance._listener = go.AddComponent<Listener>();
            }
        }

        public static void PopBackButtonHandler(IBackButtonHandler handler)
        {
            Instance._handlers.RemoveAll(h => ReferenceEquals(h, handler));
        }

        public void HandleBackButtonPressed()
        {
            _handlers.RemoveAll(h => h is Object o && !o);
            if (_handlers.Count > 0) _handlers[_handlers.Count - 1].OnBackButton();
        }

        class Listener : MonoBehaviour
        {
            void Update()
            {
                if (Input.GetKeyDown(KeyCode.Escape)) Instance.HandleBackButtonPressed();
            }
        }
    }
}
