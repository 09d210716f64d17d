using System;
using UnityEngine.Events;

namespace PuzzleCore
{
    /// <summary>A set of mutually exclusive features of a level, offered as a choice in the level editor.</summary>
    public class DynamicFeatureGroup
    {
        public string name;
        public string[] options;
        public UnityAction<int> setValue;
        public Func<int> getValue;
    }
}
