/*
 * Shows the round's displayed move count, writing the label only when the value changes. It also
 * turns the label's position into board-camera world space so objects can fly to it.
 */
using DG.Tweening;
using PuzzleCore;
using TMPro;
using UnityEngine;

[RegisterAs(typeof(IMovesView))]
public class MovesView : View, IMovesView
{
	[Inject]
	protected BoardView boardView;

	[Inject]
	protected Round round;

	public TextMeshProUGUI movesValue;

	/// <summary>
	/// Starting at -1 makes the first FixedUpdate write the label, unless the count is itself -1.
	/// </summary>
	private int moves = -1;

	public virtual void Init()
	{
	}

	protected virtual void FixedUpdate()
	{
		int movesDisplay = round.movesDisplay;
		if (moves != movesDisplay)
		{
			movesValue.text = movesDisplay.ToString();
			moves = movesDisplay;
		}
	}

	public Vector3 GetBoardPosition()
	{
		// The label position goes to screen space through its canvas camera, then to world space
		// through the board camera, with a screen z of 0.
		Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(movesValue.canvas.worldCamera, movesValue.transform.position);
		return boardView.boardCamera.ScreenToWorldPoint(screenPoint);
	}

	public RectTransform GetRectTransform()
	{
		return (RectTransform)base.transform;
	}

	public void FlyToMovesValue(GameObject target, float duration, bool destroyAfter = true)
	{
		// The target point is computed once, so the tween does not follow the label if it moves
		// later.
		Tweener tweener = target.transform.DOMove(GetBoardPosition(), duration);
		if (destroyAfter)
		{
			tweener.OnComplete(delegate
			{
				Object.Destroy(target);
			});
		}
	}
}
