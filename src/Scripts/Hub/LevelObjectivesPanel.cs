/*
 * A thin panel that passes a list of level objectives straight to its assigned ObjectiveListView,
 * which builds the objective entries.
 */
using System.Collections.Generic;
using PuzzleCore;
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft.hub
{
    public class LevelObjectivesPanel : MonoBehaviour
    {
        public ObjectiveListView objectiveListView;
        
        public void Configure(List<Objective> objectives)
        {
            objectiveListView.CreateObjectives(objectives);
        }
    }

}
