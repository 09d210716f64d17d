/*
 * Rebuilds a list of objective views from a list of objectives. It destroys the views made on the
 * previous call, then clones a prefab once per objective under this game object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using PuzzleCore;

namespace alsanor.switchcraft.hub
{
	public class ObjectiveListView : MonoBehaviour
	{
		public ObjectiveView objectivePrefab;

		private List<ObjectiveView> objectiveViews = new List<ObjectiveView>();

		public GameObject ObjectivesContainer
		{
			get { return gameObject; }
		}

		public void CreateObjectives(List<Objective> objectives)
		{
			foreach (var objectiveView in objectiveViews)
			{
				Destroy(objectiveView.gameObject);
			}

			objectiveViews.Clear();

			// The template is active only while cloning. It is hidden again afterwards so the
			// template itself does not show.
			objectivePrefab.gameObject.SetActive(true);
			foreach (var item in objectives)
			{
				ObjectiveView objectiveView = PuzzleCore.Obj.Create<ObjectiveView>(objectivePrefab, ObjectivesContainer);
				objectiveView.Init(item);
				objectiveViews.Add(objectiveView);
			}
			objectivePrefab.gameObject.SetActive(false);
		}
	}
}
