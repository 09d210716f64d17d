/*
 * The objective list view: setup, an objective's view position, and a matching-objective
 * animation.
 */
using UnityEngine;

namespace PuzzleCore
{
    public interface IObjectiveListView
    {
        void Init();
        Vector3 GetPositionOfObjectiveView(Objective objective);
        void AnimateMatchingObjective(Objective objective);
    }
}
