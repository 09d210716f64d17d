/*
 * Holds a hidden shape's id, covered grid positions and view, and derives the corners of the box
 * bounding those positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore {
    /// <summary>A hidden shape: the background fields it covers and its view.</summary>
    public class HiddenShapeModel {
        public readonly int id;
        public readonly List<IntVector2> hiddenPositions = new List<IntVector2>();
        public bool randomPositionInGameplay;
        public GameObject view;

        public HiddenShapeModel(int id) {
            this.id = id;
        }

        public IntVector2 BottomLeft {
            get {
                // Starts at int.MaxValue so any position lowers it; e.g. positions (2,5) and (4,3)
                // give BottomLeft (2,3) and TopRight (4,5).
                var result = new IntVector2(int.MaxValue, int.MaxValue);
                foreach (var p in hiddenPositions) result = new IntVector2(Mathf.Min(result.x, p.x), Mathf.Min(result.y, p.y));
                return result;
            }
        }

        public IntVector2 TopRight {
            get {
                // With no positions the corners keep their extremes, so BottomLeft lies above and
                // right of TopRight.
                var result = new IntVector2(int.MinValue, int.MinValue);
                foreach (var p in hiddenPositions) result = new IntVector2(Mathf.Max(result.x, p.x), Mathf.Max(result.y, p.y));
                return result;
            }
        }
    }
}
