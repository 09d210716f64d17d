/*
 * At round start, activates each of the user's active boosters in index order, keeping
 * round.playing false until all finish.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace PuzzleCore
{
	public class PreGameBoostersController : Controller
	{
		[Inject] private Events events;
		[Inject] private Round round;
		[Inject] private User user;

		public void Start()
		{
			EngineCoroutines.StartCoroutine(DoStart());
		}

		private IEnumerator DoStart() {
			round.playing = false;
			
			foreach (Booster booster in user.state.boosters.OrderBy(t => t.index)) {
				if (booster.IsActive()) {
					// Waiting on each activation runs them one after another.
					yield return events.ActivatePreGameBooster(booster);
				}
			}
			
			round.playing = true;
		}
	}
}
