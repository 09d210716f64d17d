/*
 * Survey modal that asks for the player's gender and age bracket. Opening it tracks
 * "open_feedback". Cancel and the back button dismiss with Result.Cancel. Submit stores the
 * selected enum values in progress, saves, tracks "send_feedback" and dismisses with
 * Result.Submit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;


namespace alsanor.switchcraft.hub
{
	public class AgeGenderSurveyRoot : AnimatedModalSceneRoot<AgeGenderSurveyRoot.Result>
	{
		public enum Result
		{
			Cancel,
			Submit
		}

		[Inject] protected UserDataModel _userDataModel;

		[Inject] protected CommandFactory _commandFactory;

		[Inject] protected ITrackingService _trackingService;

		public List<Toggle> genderToggles;
		public List<Toggle> ageGapToggles;

		public Button cancelButon;
		public Button submitButton;

		private const string TYPE_FOR_TRACKING = "age_gender";

		public override void OnPostConstruct()
		{
			base.OnPostConstruct();

			cancelButon.AddClickListener(delegate { Dismiss(Result.Cancel); });
			submitButton.AddClickListener(delegate
			{
				SaveResults();
				Dismiss(Result.Submit);
			});

			//Tracking
			Dictionary<string, object> Properties = new Dictionary<string, object>
			{
				{"param", TYPE_FOR_TRACKING}
			};
			_trackingService.TrackGenericEvent("open_feedback", Properties);
		}

		/// <summary>
		/// Back is handled as Cancel, and returning true marks it as consumed.
		/// </summary>
		protected override bool HandleBackButton()
		{
			Dismiss(Result.Cancel);
			return true;
		}

		private void SaveResults()
		{
			//Gender
			TrackingConstants.Template.Gender selectedGender = TrackingConstants.Template.Gender.Undefined;
			// Toggle i maps to enum value i + 1 in GetValues order, so the first value is never
			// chosen by a toggle. If several toggles are on, the last one wins; if none is on, the
			// value stays Undefined.
			for (int i = 0; i < genderToggles.Count; i++)
			{
				if (genderToggles[i].isOn)
				{
					selectedGender = EnumUtils.GetValues<TrackingConstants.Template.Gender>()[i + 1];
				}
			}

			//Age Gap
			TrackingConstants.Template.AgeGap selectedAge = TrackingConstants.Template.AgeGap.Undefined;
			// Uses the same index mapping as gender: age toggle 0 selects the second AgeGap value.
			for (int i = 0; i < ageGapToggles.Count; i++)
			{
				if (ageGapToggles[i].isOn)
				{
					selectedAge = EnumUtils.GetValues<TrackingConstants.Template.AgeGap>()[i + 1];
				}
			}

			_userDataModel.progress.gender = selectedGender;
			_userDataModel.progress.ageGap = selectedAge;
			_commandFactory.Get<SaveUserDataCommand>().Execute();

			//Tracking
			Dictionary<string, object> Properties = new Dictionary<string, object>
			{
				{"param", TYPE_FOR_TRACKING}
			};
			_trackingService.TrackGenericEvent("send_feedback", Properties);
		}
	}

}
