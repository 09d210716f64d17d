/*
 * Defines string constants naming the heated-field and cooked-gem objective types.
 */
using UnityEngine;

namespace PuzzleCore
{
    public class ObjectiveType
    {
        public const string HeatFieldHeated = "HeatFieldHeated";
        public const string CookedGem = "CookedGem";
    }
}
