/*
 * Keeps a static registry of IUpdatable objects and calls each one's Update once per
 * UpdateManager.Update call. Additions and removals wait in two pending lists and are applied at
 * the start of the next Update, removals before additions, so the active list never changes while
 * it is being iterated.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
    public class UpdateManager
    {
        static List<IUpdatable> updatables = new List<IUpdatable>();
        static List<IUpdatable> updatablesToRemove = new List<IUpdatable>();
        static List<IUpdatable> updatablesToAdd = new List<IUpdatable>();

        public static void Update()
        {
            if (updatablesToRemove.Count > 0)
            {
                for (int i = 0; i < updatablesToRemove.Count; i++)
                {
                    updatables.Remove(updatablesToRemove[i]);
                }
                updatablesToRemove.Clear();
            }

            if (updatablesToAdd.Count > 0)
            {
                for (int i = 0; i < updatablesToAdd.Count; i++)
                {
                    updatables.Add(updatablesToAdd[i]);
                }
                updatablesToAdd.Clear();
            }

            for (int i = 0; i < updatables.Count; i++)
            {
                updatables[i].Update();
            }
        }

        public static void AddUpdatable(IUpdatable updatable)
        {
            updatablesToAdd.Add(updatable);
            // Cancelling a pending removal lets the latest call win: removing and then re-adding
            // an object before the next Update leaves it active.
            updatablesToRemove.Remove(updatable);
        }

        public static void RemoveUpdatable(IUpdatable updatable)
        {
            updatablesToRemove.Add(updatable);
            updatablesToAdd.Remove(updatable);
        }

        public static void ClearUpdatables(bool immediately)
        {
            if(immediately)
            {
                // Only the active list is cleared; objects still queued for addition join it on
                // the next Update.
                updatables.Clear();
            }
            else
            {
                updatablesToRemove.AddRange(updatables);
            }
        }
    }
}
