/*
 * Declares an empty property attribute that works only as a marker.
 */
using UnityEngine;

namespace PuzzleCore
{
    public class SortingLayerAttribute : PropertyAttribute { }
}
