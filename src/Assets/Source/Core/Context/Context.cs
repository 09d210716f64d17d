/*
 * Clears the injector's local registrations when this component is destroyed; ClearAll resets the
 * static services, dropping updatables immediately instead of queueing them.
 */
using UnityEngine;

namespace PuzzleCore
{
    public class Context : MonoBehaviour
    {
        void OnDestroy()
        {
            Injector.ClearLocals();
        }

        public static void ClearAll()
        {
            Injector.ClearAll();

            Pools.Clear();

            Obj.Clear();

            EngineCoroutines.Clear();

            UpdateManager.ClearUpdatables(true);
        }
    }
}
