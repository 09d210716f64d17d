/*
 * Starts coroutines for code that is not a MonoBehaviour, as BaseAsyncCommand does.
 */
using System.Collections;
using UnityEngine;

namespace alsanor.spiritbubbles
{
    public interface ICoroutineRunner
    {
        Coroutine StartRoutine(IEnumerator routine);
    }
}
