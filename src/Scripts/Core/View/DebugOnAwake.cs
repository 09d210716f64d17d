/*
 * A component that writes a log message when its object's Awake runs.
 */
using UnityEngine;

namespace PuzzleCore
{
    public class DebugOnAwake : MonoBehaviour
    {
        void Awake()
        {
            Debug.Log("Was loaded here!");
        }
    }
}
