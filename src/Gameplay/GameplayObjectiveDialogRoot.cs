/*
 * Timed objectives banner. Configure fills objectiveView with the objectives for the given level
 * and starts a coroutine that dismisses the dialog after DISPLAY_TIME + TRANSITION_TIME.
 * HandleAwake starts it fully transparent.
 */
using System.Collections;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using PuzzleCore;

namespace alsanor.switchcraft.gameplay
{
	public class GameplayObjectiveDialogRoot : AnimatedModalSceneRoot
	{
		public const float DISPLAY_TIME = 1.2f;
		public const float TRANSITION_TIME = 0.5f;
		
		private const float POSITION_OFFSET = 500f;

		public ObjectiveListView objectiveView;

		[Inject]
		protected CommandFactory _commandFactory;

		public override bool RequiresDarkBackground => false;

		/// <summary>
		/// The back button does not dismiss this dialog. It only closes through its own timer.
		/// </summary>
		protected override bool HandleBackButton()
		{
			return false;
		}

		protected override void HandleAwake()
		{
			base.HandleAwake();
			// Starts invisible so nothing shows before the open sequence fades it in.
			this.canvasGroup.alpha = 0.0f;
		}

		public void Configure(int currentLevel)
		{
			List<Objective> objectives = _commandFactory.Get<GetLevelObjectivesCommand>().Execute(currentLevel);
			objectiveView.CreateObjectives(objectives);
			StartCoroutine(SelfDissmissRoutine());
		}

		IEnumerator SelfDissmissRoutine()
		{
			// 1.2 + 0.5 = 1.7 seconds, counted from the Configure call.
			yield return new WaitForSeconds(DISPLAY_TIME + TRANSITION_TIME);
			Dismiss();
		}

		protected override Sequence CreateOpenSequence()
		{
			// From() starts the panel 500 units lower and moves it back to its placed Y. At the
			// same time it fades from 0 to 1 over 0.5 s. SetUpdate(true) keeps the tween
			// independent of time scale.
			return DOTween.Sequence().SetRecyclable(true).SetAutoKill(true).SetUpdate(true)
				.Insert(0.0f, this.canvasGroup.DOFade(1.0f, TRANSITION_TIME).SetEase(Ease.InOutQuint))
				.Insert(0.0f, this.canvasGroup.transform.DOLocalMoveY(-POSITION_OFFSET, TRANSITION_TIME).From().SetEase(Ease.InOutQuint));
		}

		protected override Sequence CreateCloseSequence()
		{
			// Fades out while moving to local Y = 500, an absolute target rather than an offset
			// from the current position.
			return DOTween.Sequence().SetRecyclable(true).SetAutoKill(true).SetUpdate(true)
				.Insert(0.0f, this.canvasGroup.DOFade(0.0f, TRANSITION_TIME).SetEase(Ease.InOutQuint))
				.Insert(0.0f, this.canvasGroup.transform.DOLocalMoveY(POSITION_OFFSET, TRANSITION_TIME).SetEase(Ease.InOutQuint));
		}
	}
}
