/*
 * Counts bomb triggers that come within half a second of the previous one and shows a "Boom! xN"
 * text over each bomb in the chain.
 */
using UnityEngine;

namespace PuzzleCore {
	public class DoubleExplosionOverlay : Feature {
		AssetProxy<GameObject> prefab = AssetLoader.LoadLater<GameObject>("FX/OverlayText", ".prefab");
		float lastExplosionTime;
		int amount = 1;


		public bool OnTrigger(Entity triggeredEntity, TriggerType type) {
			if (triggeredEntity.bomb.radius > 0) {
				// Bombs at 1.0 s and 1.3 s show "x2". A third bomb at 2.0 s is past 1.8 s, so the
				// count resets to 1 and no text is shown.
				if (Engine.time <= lastExplosionTime + 0.5f) {
					amount++;
					var go = Object.Instantiate(prefab.asset);
					go.transform.position = triggeredEntity.view.transform.position;
					go.GetComponent<OverlayTextView>().Show($"Boom! x{amount}");
				}
				else {
					amount = 1;
				}
				lastExplosionTime = Engine.time;
				return true;
			}
			return false;
		}
	}
}
