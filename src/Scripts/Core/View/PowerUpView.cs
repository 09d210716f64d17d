/*
 * Shows or hides the power-up charge bar. Charging scales its fill horizontally to the charge and
 * remembers where the last charge came from.
 */
using UnityEngine;

namespace PuzzleCore
{
    /// <summary>The power-up's charge bar: shown for levels with a power-up, filled as it charges.</summary>
    public class PowerUpView : View
    {
        public RectTransform fill;

        public float charge { get; private set; }
        public Vector3 lastChargeSource { get; private set; }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Charge(float progress, Vector3 sourcePosition)
        {
            // Clamping keeps the bar in range: progress 1.3 gives a full bar of 1, and −0.2 gives
            // an empty one.
            charge = Mathf.Clamp01(progress);
            lastChargeSource = sourcePosition;
            if (fill != null)
            {
                fill.localScale = new Vector3(charge, 1f, 1f);
            }
        }
    }
}
