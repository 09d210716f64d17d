/*
 * Starts any IEnumerator as an IPromise through the Alsanor.Coroutines Start extension.
 */
using System.Collections;
using Alsanor.Coroutines;

namespace PuzzleCore
{
    public static class CoroutineExtensions
    {
        public static IPromise RunCoroutine(this IEnumerator routine)
        {
            return routine.Start();
        }
    }
}
