using UnityEngine;

namespace PuzzleCore
{
    /// <summary>How an explosion pushes the entity views around it: how far, and for how long.</summary>
    public class FxDisplacementData : MonoBehaviour
    {
        public float strength = 0.15f;
        public float duration = 0.25f;
    }
}
