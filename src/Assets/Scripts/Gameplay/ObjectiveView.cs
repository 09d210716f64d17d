/*
 * Shows an objective's sprite and remaining amount, refreshing the label when the visual amount
 * changes. A scale pulse from a curve plays on request.
 */
using System;
using PuzzleCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveView : View
{
	public Objective Objective { get; private set; }

	public Image image;

	public TextMeshProUGUI amountLabel;

	public AnimationCurve collectAnimationCurve;

	private float animateTillTime;

	protected int amount = -1;

	public virtual void Init(Objective objective)
	{
		Objective = objective;
		base.transform.localScale = Vector3.one;
		image.sprite = objective.GetSprite();
	}

	public void AnimateObjective()
	{
		if (collectAnimationCurve != null)
		{
			// The pulse ends at the current time plus the curve's length, so a new request during
			// a pulse restarts the timing.
			animateTillTime = Engine.time + collectAnimationCurve.GetTotalTime();
		}
	}

	private void Update()
	{
		if (animateTillTime > Engine.time)
		{
			// The remaining time is used as the curve time, so the curve plays from its end back
			// to 0. For a 0.5 s curve, 0.1 s in, it is sampled at 0.4. The scale keeps its last
			// value afterwards.
			float time = animateTillTime - Engine.time;
			image.transform.localScale = Vector3.one * collectAnimationCurve.Evaluate(time);
		}
	}

	protected virtual void FixedUpdate()
	{
		if (Objective != null && amount != Objective.NeededAmountVisual)
		{
			amount = Objective.NeededAmountVisual;
			// Negative amounts show as 0, while the raw value is stored for the change check.
			amountLabel.text = Math.Max(Objective.NeededAmountVisual, 0).ToString();
		}
	}
}
