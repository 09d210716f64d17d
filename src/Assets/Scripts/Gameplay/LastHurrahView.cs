/*
 * Drives the final bonus phase. It reports screen taps through a callback and flies a spawn effect
 * from the moves display to a target along a curved path. The flight speed follows the phase's
 * spawning speed factor. Init stores the phase object that AnimateSupergemSpawn reads every frame,
 * so Init must come first.
 */
using System;
using System.Collections;
using DG.Tweening;
using PuzzleCore;
using UnityEngine;

public class LastHurrahView : View
{
	[Inject]
	protected IMovesView movesView;

	[Inject]
	protected BoardView boardView;

	[Inject]
	protected CanvasView canvasView;

	protected LastHurrah lastHurrah;

	public Action onScreenTapped;

	protected AssetProxy<GameObject> spawnFx = AssetLoader.LoadLater<GameObject>("FX/fx_lasthurrah_spawn", ".prefab");

	public virtual IEnumerator Init(LastHurrah lastHurrah)
	{
		this.lastHurrah = lastHurrah;
		yield break;
	}

	private void Update()
	{
		int i = 0;
		for (int count = TouchInput.touches.Count; i < count; i++)
		{
			// At most one callback fires per frame, for the first ended touch found.
			if (TouchInput.touches[i].phase == TouchPhase.Ended && onScreenTapped != null)
			{
				onScreenTapped();
				break;
			}
		}
	}

	public virtual IEnumerator AnimateSupergemSpawn(Vector3 to, float timePerUnit)
	{
		Vector3 from = movesView.GetRectTransform().PositionToWorldSpace();
		to = canvasView.canvas.WorldToCanvasWorldSpace(to, boardView.boardCamera);
		Transform fx = Obj.CreateGameObject(spawnFx, canvasView.canvas.gameObject).transform;
		// The effect is moved to the UIParticles layer, and each of its renderers to the flying
		// sorting layer.
		fx.gameObject.SetLayerRecursively(LayerMask.NameToLayer("UIParticles"));
		foreach (Renderer fxRenderer in fx.GetComponentsInChildren<Renderer>())
		{
			SortingLayerConstants.MoveToFlyingLayer(fxRenderer);
		}
		fx.position = from;
		Vector3 center = (to + from) / 2f;
		Vector3 direction = center - from;
		// This vector is perpendicular to the start-to-midpoint vector and has length one, so the
		// waypoint sits one unit off the midpoint. For a start at (0,0) and a target at (4,0), the
		// midpoint is (2,0), the perpendicular is (0,-1) and the waypoint is (2,-1).
		Vector3 normalized = new Vector3(direction.y, 0f - direction.x).normalized;
		Vector3 waypoint = center + normalized;
		// Duration grows with straight-line distance: 4 units at 0.1 per unit take 0.4 s before
		// the speed factor applies.
		float duration = Vector3.Distance(from, to) * timePerUnit;
		Tween tween = fx.DOPath(new Vector3[2] { waypoint, to }, duration, PathType.CatmullRom, PathMode.Full3D, 10);
		while (tween.IsPlaying())
		{
			// The time scale is set again every frame, so changes to the factor take effect during
			// the flight.
			tween.timeScale = lastHurrah.spawningSpeedFactor;
			yield return null;
		}
		UnityEngine.Object.Destroy(fx.gameObject);
	}

	public IEnumerator Finish()
	{
		yield break;
	}
}
