using System.Collections;
using UnityEngine;

namespace PuzzleCore
{
    public static class EngineCoroutineExtensions
    {
        /// <summary>Runs the routine as an engine coroutine that stops when the owner is destroyed.</summary>
        public static IEnumerator StartEngineCoroutine(this Object owner, IEnumerator routine)
        {
            return EngineCoroutines.Start(routine, owner);
        }
    }
}
