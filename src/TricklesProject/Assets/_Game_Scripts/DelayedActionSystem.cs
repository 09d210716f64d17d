/*
 * Runs callbacks once Engine.time reaches their due time, from two sources: a system-wide list
 * filled by After, and the delayedActions list on each entity in the injected pool. Update must be
 * called repeatedly; each call fires due entity actions first, passing them their entity, and then
 * the due global actions. A due action is removed from its list before it runs, and an exception
 * it throws is logged through Log.Exception without stopping the rest. HasScheduledAction reports
 * whether anything is still waiting in either place.
 */
using System;
using System.Collections.Generic;

namespace PuzzleCore
{
    public class DelayedActionSystem : Controller
    {
        [Inject] private Pool pool;

        private List<DelayedAction> delayedActions = new List<DelayedAction>();

        public void After(float delay, Action action)
        {
            // The due time is absolute: with Engine.time at 10 and a delay of 0.5, the action
            // fires on the first Update at or after 10.5; a zero or negative delay fires on the
            // next Update.
            delayedActions.Add(new DelayedAction() {time = Engine.time + delay, action = action});
        }

        public void Clear()
        {
            delayedActions.Clear();
        }

        public void Update()
        {
            foreach (var entity in pool)
            {
                if (entity.delayedActions != null)
                {
                    for (var j = 0; j < entity.delayedActions.Count; j++)
                    {
                        var action = entity.delayedActions[j];
                        if (Engine.time >= action.time)
                        {
                            // Removing the action first and stepping j back keeps the index on the
                            // element that slides into slot j; with actions due at 1 and 2 and the
                            // time at 3, both fire in one pass, and a throwing action is not
                            // retried.
                            entity.delayedActions.RemoveAt(j);
                            j--;
                            try
                            {
                                action.action(entity);
                            }
                            catch (Exception e)
                            {
                                Log.Exception(e);
                            }
                        }
                    }
                }
            }

            // Count is re-read on every pass, so an action that After adds from inside a callback
            // is appended and, if it is already due, runs in this same Update.
            for (int i = 0; i < delayedActions.Count; i++)
            {
                var delayedAction = delayedActions[i];
                if (Engine.time >= delayedAction.time)
                {
                    delayedActions.RemoveAt(i);
                    i--;
                    try
                    {
                        delayedAction.action();
                    }
                    catch (Exception e)
                    {
                        Log.Exception(e);
                    }
                }
            }
        }

        public bool HasScheduledAction
        {
            get { return delayedActions.Count > 0 || AnyEntityHasDelayedAction(); }
        }

        private bool AnyEntityHasDelayedAction()
        {
            for (int i = 0; i < pool.entities.Count; i++)
            {
                if (!pool.entities[i].delayedActions.IsNullOrEmptyCollection())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
