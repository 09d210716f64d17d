/*
 * A View that holds a Canvas reference assigned in the Inspector.
 */
using UnityEngine;

namespace PuzzleCore
{
    public class CanvasView : View
    {
        [SerializeField]
        public Canvas canvas;
    }
}
