/*
 * Update advances a list of routine wrappers, and each wrapper runs nested enumerators as a stack
 * within one step. After yielding a WaitForSeconds, a routine waits until Engine.time reaches its
 * end; after any other yield it waits for a later Update.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PuzzleCore
{
    /// <summary>Coroutines that run on the engine's clock (<see cref="Engine.time"/>), stepped once per engine frame
    /// after the core. A coroutine runs at once up to its first yield. The handle returned can be yielded (by an
    /// engine or a Unity coroutine) to wait for its end.</summary>
    public static class EngineCoroutines
    {
        /// <summary>
        /// The live routines; Update drops the finished ones after each pass.
        /// </summary>
        static readonly List<Routine> routines = new List<Routine>();
        /// <summary>
        /// The first float instance field of WaitForSeconds, public or not, read to get its
        /// duration; if there is none, every wait lasts zero seconds.
        /// </summary>
        static readonly FieldInfo waitSeconds = FindWaitSeconds();
        /// <summary>
        /// Counts Update calls; a routine stepped in frame N does not step again before frame N+1.
        /// </summary>
        static int frame;

        public static IEnumerator StartCoroutine(IEnumerator routine)
        {
            return Start(routine, null);
        }

        /// <summary>
        /// Steps once at once, so code before the first yield runs before Start returns; a null
        /// owner means no owner check.
        /// </summary>
        internal static IEnumerator Start(IEnumerator routine, Object owner)
        {
            var r = new Routine(routine, owner);
            routines.Add(r);
            r.Step();
            return r;
        }

        public static void Update()
        {
            frame++;
            // Loops over a copy, so routines started during a step join the list without
            // disturbing the loop; Start has already stepped them and they wait for the next
            // Update.
            foreach (var routine in routines.ToArray())
            {
                // Both gates must pass: a WaitForSeconds(2) yielded at Engine.time 5 sets resumeAt
                // to 7, so the routine is skipped until time reaches 7.
                if (!routine.finished && frame >= routine.resumeFrame && Engine.time >= routine.resumeAt)
                {
                    routine.Step();
                }
            }
            // Also drops routines ended by a destroyed owner in this pass.
            routines.RemoveAll(r => r.finished);
        }

        public static void StopAll()
        {
            // Marks each routine finished before clearing, so a handle still being yielded on
            // reports the end instead of waiting forever.
            foreach (var routine in routines) routine.finished = true;
            routines.Clear();
        }

        public static void Clear()
        {
            StopAll();
        }

        static FieldInfo FindWaitSeconds()
        {
            foreach (var field in typeof(WaitForSeconds).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                if (field.FieldType == typeof(float)) return field;
            return null;
        }

        class Routine : IEnumerator
        {
            /// <summary>
            /// Enumerators being run, innermost on top; when a nested one ends, the step goes back
            /// to its parent.
            /// </summary>
            readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            readonly Object owner;
            readonly bool hasOwner;
            public bool finished;
            public float resumeAt;
            public int resumeFrame;

            public Routine(IEnumerator routine, Object owner)
            {
                stack.Push(routine);
                this.owner = owner;
                // Recorded here because Unity's == null is also true for a destroyed Object; this
                // tells "no owner" apart from "owner destroyed".
                hasOwner = !ReferenceEquals(owner, null);
            }

            public void Step()
            {
                // Whatever the step ends on, the routine cannot run again in this frame.
                resumeFrame = frame + 1;
                // Cleared so that only a new WaitForSeconds sets a time gate.
                resumeAt = 0f;
                while (!finished && stack.Count > 0)
                {
                    // A destroyed owner ends the routine: the break falls through to finished =
                    // true.
                    if (hasOwner && owner == null)
                    {
                        break;
                    }
                    var top = stack.Peek();
                    // An exhausted enumerator is popped and its parent continues in the same step,
                    // with no frame of delay.
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    var current = top.Current;
                    var wait = current as WaitForSeconds;
                    if (wait != null)
                    {
                        // For example, at Engine.time 3 with a 1.5 second wait, resumeAt is 4.5.
                        resumeAt = Engine.time + (waitSeconds != null ? (float)waitSeconds.GetValue(wait) : 0f);
                        return;
                    }
                    var nested = current as IEnumerator;
                    // Another routine's handle is pushed too, and since its MoveNext stays true
                    // until that routine ends, this one waits a frame at a time; a routine
                    // yielding its own handle is treated like null.
                    if (nested != null && nested != this)
                    {
                        stack.Push(nested);
                        continue;
                    }
                    // Null and any other yielded value only wait for the frame gate.
                    return;
                }
                // Reached when the stack is empty or the owner is gone.
                finished = true;
            }

            public bool MoveNext()
            {
                // Lets the handle be yielded: true, with Current null, until the routine finishes.
                return !finished;
            }

            public object Current { get { return null; } }

            public void Reset()
            {
            }
        }
    }
}
