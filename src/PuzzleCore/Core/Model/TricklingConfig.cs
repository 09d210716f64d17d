/*
 * Serializable level setting that holds the trickling mode; both Unity serialization callbacks do
 * nothing.
 */
using UnityEngine;

namespace PuzzleCore
{
    [System.Serializable]
    public class TricklingConfig : ISerializationCallbackReceiver
    {
        public TricklingMode tricklingMode;
        
        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
        }
    }
}
