using UnityEngine;
using DG.Tweening;

namespace PuzzleCore.switchcraft
{
    /// <summary>
    /// Objective view that also shows a checkmark after the matching objective has been reached. 
    /// Based on the default ObjectiveView.
    /// </summary>
    public class ObjectiveViewWithCheckmark : ObjectiveView
    {
        public GameObject checkmark;

        public override void Init(Objective objective)
        {
            base.Init(objective);
            checkmark.gameObject.SetActive(false);
        }

        /// <summary>
        /// Checks if objective is reached - if so, show checkmark and hide the amount label.
        /// </summary>
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (amount == 0 && !checkmark.activeSelf)
            {
                checkmark.SetActive(true);
                checkmark.transform.DOPunchScale(Vector3.one * 0.9f, 0.2f, 10, 1.0f);
                amountLabel.gameObject.SetActive(false);
            }
        }
    }
}
