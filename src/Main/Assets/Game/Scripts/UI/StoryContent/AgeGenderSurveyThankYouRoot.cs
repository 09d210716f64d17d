/*
 * A modal whose only control, the close button, dismisses it.
 */
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;


namespace alsanor.switchcraft.hub
{
	public class AgeGenderSurveyThankYouRoot : AnimatedModalSceneRoot
	{
		public Button closeButton;

		public override void OnPostConstruct()
		{
			base.OnPostConstruct();

			closeButton.AddClickListener(() => Dismiss());
		}
	}

}
