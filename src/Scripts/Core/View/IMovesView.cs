/*
 * The moves display: setup, its board position and RectTransform, and flying objects to its value.
 */
using UnityEngine;

namespace PuzzleCore
{
    public interface IMovesView
    {
        void Init();
        Vector3 GetBoardPosition();
        RectTransform GetRectTransform();
        void FlyToMovesValue(GameObject target, float duration, bool destroyAfter = true);
    }
}
