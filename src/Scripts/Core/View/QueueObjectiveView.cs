/*
 * Tracks the queue objective's items in two parallel lists, the item and its completed flag at the
 * same index, plus a count of completed queues. SetQueue replaces both lists, CompleteItem flags
 * one index, and CompleteQueue only adds to the count. Init stores the animation config and shows
 * the object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
    /// <summary>Shows the queue of items the queue objective asks for, marking each delivered one.</summary>
    public class QueueObjectiveView : MonoBehaviour
    {
        public readonly List<Entity> items = new List<Entity>();
        public readonly List<bool> completed = new List<bool>();
        public int completedQueues { get; private set; }

        QueueObjectiveAnimationConfig config;

        public void Init(QueueObjectiveAnimationConfig animationConfig)
        {
            config = animationConfig;
            gameObject.SetActive(true);
        }

        public void SetQueue(List<QueueObjective.QueueItemData> queue)
        {
            // Clearing both lists first keeps them aligned; completedQueues is not reset here.
            ClearAll();
            foreach (var item in queue)
            {
                items.Add(item.entity);
                completed.Add(false);
            }
        }

        public void CompleteItem(int index, Entity entity, AssetProxy<FlyUpView> flyUpView)
        {
            // An index outside the list is ignored rather than throwing.
            if (index >= 0 && index < completed.Count)
            {
                completed[index] = true;
            }
        }

        public void CompleteQueue(Objective objective)
        {
            completedQueues++;
        }

        public void ClearAll()
        {
            items.Clear();
            completed.Clear();
        }
    }
}
