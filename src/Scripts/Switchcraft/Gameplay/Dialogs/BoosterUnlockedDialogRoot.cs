/*
 * Modal dialog shown when a booster unlocks. It fills a description label and an icon, and
 * dismisses itself from the close button. Configure reads the description from the injected config
 * service by booster type, so it must run after injection.
 */
using PuzzleCore;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft.gameplay{
    public class BoosterUnlockedDialogRoot :  AnimatedModalSceneRoot {
        public Button closeButton;
        public TMPro.TextMeshProUGUI descriptionLabel;
        public Image boosterIcon;
        
        [Inject] protected CommandFactory _commandFactory;
        [Inject] protected UserDataModel _userDataModel;
        [Inject] protected IConfigService _configService;
        
        public override void OnPostConstruct() {
            base.OnPostConstruct();
            closeButton.AddClickListener( () => Dismiss() );
        }

        public void Configure(Booster booster) {
            BoostersConfig boostersConfig = _configService.GetConfig<BoostersConfig>();
            BoostersConfig.BoostersConfigItem boosterConfig = boostersConfig.GetBooster(booster.type);
            // Called with no arguments, string.Format only collapses doubled braces in the
            // description. A single unmatched brace in the config text makes it throw.
            descriptionLabel.text = string.Format(boosterConfig.description);
            boosterIcon.sprite = booster.GetSprite();
        }
    }
}
