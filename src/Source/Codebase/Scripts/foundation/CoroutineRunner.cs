using System.Collections;
using UnityEngine;

namespace alsanor.spiritbubbles
{
    /// <summary>Runs coroutines for objects that are not behaviours; they end with its game object.</summary>
    public class CoroutineRunner : MonoBehaviour, ICoroutineRunner
    {
        public Coroutine StartRoutine(IEnumerator routine)
        {
            return StartCoroutine(routine);
        }
    }
}
