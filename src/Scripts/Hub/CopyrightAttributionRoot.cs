using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using TMPro;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    public class CopyrightAttributionRoot : AnimatedModalSceneRoot
    {
        public Button closeButton;

        [Inject]
        protected CommandFactory _commandFactory;
        
        public CopyrightAttributionRoot() : base() { }

        public override void OnPostConstruct()
        {
            base.OnPostConstruct();

            closeButton.AddClickListener(Dismiss);
        }
    }

}
