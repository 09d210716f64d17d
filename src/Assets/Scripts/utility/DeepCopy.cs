/*
 * Copies an object by serializing it to JSON and back with JsonUtility, so only the fields
 * JsonUtility serializes are copied.
 */
using System;
using UnityEngine;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft
{
    public static class DeepCopy
    {
        public static T WithJson<T>(this T original) where T : class
        {
            T result = null;
            try
            {
                var serialized = JsonUtility.ToJson(original);
                result = JsonUtility.FromJson<T>(serialized);
            }
            catch(Exception ex)
            {
                // Failures are logged and null is returned.
                SBDebug.LogError(ex, "Can't copy object " + original);
            }
            return result;
        }
    }
}
