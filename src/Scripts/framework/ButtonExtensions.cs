using System;
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft
{
    public static class ButtonExtensions
    {
        /// <summary>Calls action on a click; with a cooldown, clicks within that many seconds of the last one
        /// are ignored.</summary>
        public static void AddClickListener(this Button button, Action action, float cooldown = 0f)
        {
            float nextClickTime = float.MinValue;
            button.onClick.AddListener(() =>
            {
                if (Time.realtimeSinceStartup < nextClickTime) return;
                nextClickTime = Time.realtimeSinceStartup + cooldown;
                AudioService.PlayButtonSound(button.gameObject);
                action();
            });
        }

        public static void AddClickListener(this Toggle toggle, Action<bool> action) =>
            toggle.onValueChanged.AddListener(isOn => action(isOn));
    }
}
