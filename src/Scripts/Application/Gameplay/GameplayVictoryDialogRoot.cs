/*
 * Fills a modal victory dialog with level and reward figures; the continue button dismisses it.
 * Hard-level visuals and the bonus label appear only when wasLevelHard is true, and the bonus
 * label is written only in that case.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.gameplay
{
    public class GameplayVictoryDialogRoot : AnimatedModalSceneRoot
    {
        public TextMeshProUGUI levelLabel;
        public GameObject hardLevelBackground;
        public GameObject hardLevelIndicator2;
        public Button continueButton;
        public TextMeshProUGUI storyCurrencyRewardLabel;
        public TextMeshProUGUI coinsRewardLabel;
        public GameObject bonusContainer;
        public TextMeshProUGUI bonusLabel;

        public override void OnPostConstruct()
        {
            base.OnPostConstruct();

            continueButton.AddClickListener(Dismiss);
        }

        public void Configure(int level, int storyCurrencyReward, int coinsReward, int coinsRewardHardBonus, int coinsByLastHurrah, bool wasLevelHard)
        {
            levelLabel.text = $"Level {level}";
            
            storyCurrencyRewardLabel.text = $"{storyCurrencyReward}";
            // The coin label shows the base reward plus the last-hurrah coins, so 50 and 20
            // display "70". The hard bonus is shown separately as "+N" and is not included in this
            // sum.
            coinsRewardLabel.text = $"{coinsReward + coinsByLastHurrah}";

            bonusContainer.SetActive(wasLevelHard);
            hardLevelBackground.SetActive(wasLevelHard);
            hardLevelIndicator2.SetActive(wasLevelHard);

            if (wasLevelHard)
            {
                bonusLabel.text = $"+{coinsRewardHardBonus}";
            }
        }
    }
}
