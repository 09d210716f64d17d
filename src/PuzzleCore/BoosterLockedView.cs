/*
 * Booster view for a locked booster. It puts the unlock level in a label that starts transparent
 * and plays an info animation when the booster is tapped while still locked.
 */
using TMPro;
using UnityEngine;
using PuzzleCore;

public class BoosterLockedView : BoosterView
{
	public TextMeshProUGUI lockedInfoLabel;

	public Animation lockedInfoAnimation;

	public override void Init(Booster booster)
	{
		base.Init(booster);
		lockedInfoLabel.text = string.Format("Unlocks at level {0}", booster.unlocksAtLevel);
		lockedInfoLabel.alpha = 0f;
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		// The animation is not restarted while it is already playing.
		if (!booster.unlocked && !lockedInfoAnimation.isPlaying)
		{
			lockedInfoAnimation.Play();
		}
	}
}
