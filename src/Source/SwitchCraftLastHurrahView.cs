/*
 * Extends the last-hurrah view so a win message flashes after the base initialization finishes. It
 * also flies coin effects from board positions to the coins panel. Init chains FlashWonMessage
 * after the base Init. SpawnCoinAndFlyToCoinsPanel is a coroutine that converts both end points,
 * spawns the effect on the canvas, tweens it along a curve, then refreshes the panel and destroys
 * the effect.
 */
using alsanor.switchcraft.application;
using Alsanor.Coroutines;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using alsanor.spiritbubbles;


namespace PuzzleCore.switchcraft
{
	public class SwitchCraftLastHurrahView : LastHurrahView
	{
		[Inject]
		protected CoinsPanel _coinsPanel;

		[SerializeField]
		protected GameObject _flashWonMessage;

		public override IEnumerator Init(LastHurrah lastHurrah)
		{
			return base.Init(lastHurrah).ContinueWith(() => FlashWonMessage());
		}

		private IEnumerator FlashWonMessage()
		{
			_flashWonMessage.SetActive(true);

			Animation animation = _flashWonMessage.GetComponent<Animation>();
			// Waits for the Animation to stop playing. Without one, a fixed half-second pause is
			// used instead.
			if (animation != null)
			{
				while (animation.isPlaying)
					yield return null;
			}
			else
			{
				//no animation found. So just wait 0.5 secs
				yield return new WaitForSeconds(0.5f);
			}

			_flashWonMessage.SetActive(false);
		}

		/// <summary>
		/// Spawns coin FX at 'position' and flies it to coins icon on top of the screen.
		/// </summary>
		public IEnumerator SpawnCoinAndFlyToCoinsPanel(Vector2 position, GameObject coinTemplate, float timePerUnit)
		{
			// Switched off before the flight. The panel is refreshed explicitly once the coin
			// arrives.
			_coinsPanel.SetAutoUpdate(false);

			Vector3 to = _coinsPanel.coinsImage.rectTransform.PositionToWorldSpace();
			Vector3 from = canvasView.canvas.WorldToCanvasWorldSpace(position, boardView.boardCamera);

			var fx = Obj.CreateGameObject(coinTemplate, canvasView.canvas.gameObject).transform;
			fx.gameObject.SetLayerRecursively(LayerMask.NameToLayer("UIParticles"));
			foreach (var renderer in fx.GetComponentsInChildren<Renderer>())
			{
				SortingLayerConstants.MoveToFlyingLayer(renderer);
			}
			fx.position = from;

			// move along a curved path
			var center = (to + from) / 2;
			// The path bends through a waypoint one unit off the midpoint, perpendicular to the
			// line between the end points. For example, from (0,0) to (4,0): the center is (2,0),
			// the direction (2,0), the perpendicular (0,1) and the waypoint (2,1).
			var direction = center - from;
			var perpendicular = new Vector3(-direction.y, direction.x).normalized;
			var waypoint = center + perpendicular;
			// Duration scales with straight-line distance, e.g. 4 units at 0.25 per unit gives 1
			// second.
			var duration = Vector3.Distance(from, to) * timePerUnit;
			var tween = fx.DOPath(new[] {waypoint, to}, duration, PathType.CatmullRom);
			while (tween.IsPlaying())
			{
				// The time scale is reapplied every frame, so changes to spawningSpeedFactor take
				// effect during the flight.
				tween.timeScale = lastHurrah.spawningSpeedFactor;
				yield return null;
			}

			_coinsPanel.Refresh();
			Obj.Destroy(fx.gameObject);
		}
	}
}
