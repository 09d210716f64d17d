using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace alsanor.switchcraft
{
    public static class ButtonExtensions
    {
        static readonly ConditionalWeakTable<Button, Dictionary<Action, UnityAction>> listeners = new ConditionalWeakTable<Button, Dictionary<Action, UnityAction>>();

        /// <summary>Calls action on a click; with a cooldown, clicks within that many seconds of the last one
        /// are ignored. Added again for the same action, it replaces the listener it added before.</summary>
        public static void AddClickListener(this Button button, Action action, float cooldown = 0f)
        {
            float nextClickTime = float.MinValue;
            var added = listeners.GetOrCreateValue(button);
            if (added.TryGetValue(action, out var old)) button.onClick.RemoveListener(old);
            button.onClick.AddListener(added[action] = () =>
            {
                if (Time.realtimeSinceStartup < nextClickTime) return;
                nextClickTime = Time.realtimeSinceStartup + cooldown;
                AudioService.PlayButtonSound(button.gameObject);
                action();
            });
        }

        public static void AddClickListener(this Toggle toggle, Action<bool> action)
        {
            toggle.onValueChanged.AddListener(isOn => action(isOn));
        }
    }
}
