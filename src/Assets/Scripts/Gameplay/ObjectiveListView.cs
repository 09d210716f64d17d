/*
 * Builds one view per round objective from a template and finds or animates the views tied to a
 * given objective by reference. CreateObjectives destroys the earlier views first, so calling it
 * again rebuilds the list.
 */
using System.Collections.Generic;
using PuzzleCore;
using UnityEngine;

[RegisterAs(typeof(IObjectiveListView))]
public class ObjectiveListView : View, IObjectiveListView
{
	[Inject]
	protected Round round;

	public ObjectiveView objectivePrefab;

	private List<ObjectiveView> objectiveViews = new List<ObjectiveView>();

	public GameObject ObjectivesContainer
	{
		get
		{
			return base.gameObject;
		}
	}

	public virtual void Init()
	{
		CreateObjectives(round.objectiveProgress);
	}

	public void CreateObjectives(List<Objective> objectives)
	{
		foreach (ObjectiveView objectiveView in objectiveViews)
		{
			Object.Destroy(objectiveView.gameObject);
		}
		objectiveViews.Clear();
		// The template is active only while copies are made from it, then hidden again.
		objectivePrefab.gameObject.SetActive(true);
		foreach (Objective objective in objectives)
		{
			ObjectiveView objectiveView = Obj.Create(objectivePrefab, ObjectivesContainer);
			objectiveView.Init(objective);
			objectiveViews.Add(objectiveView);
		}
		objectivePrefab.gameObject.SetActive(false);
	}

	public Vector3 GetPositionOfObjectiveView(Objective objective)
	{
		for (int i = 0; i < objectiveViews.Count; i++)
		{
			// Objectives match by reference, and the first matching view wins.
			if (objectiveViews[i].Objective == objective)
			{
				return objectiveViews[i].image.transform.position;
			}
		}
		// An objective with no view gives the origin.
		return Vector3.zero;
	}

	public void AnimateMatchingObjective(Objective objective)
	{
		for (int i = 0; i < objectiveViews.Count; i++)
		{
			if (objectiveViews[i].Objective == objective)
			{
				// All views of the objective animate, not just the first one.
				objectiveViews[i].AnimateObjective();
			}
		}
	}
}
