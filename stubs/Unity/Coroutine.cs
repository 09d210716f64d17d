// Stand-in for Unity's coroutines: Coroutine, YieldInstruction and the waits (WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation). A coroutine runs at once up
// to its first yield; nested IEnumerators run inside it; the player loop resumes it when its wait is over. One that
// waits on a coroutine that gets stopped (or whose object is destroyed) waits for ever, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly List<Coroutine> waiters = new List<Coroutine>();
        object waitingOn;
        float resumeAt;
        int resumeFrame;
        bool atEndOfFrame;
        internal bool finished;
        bool stopped;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
            StandIn.PlayerLoop.coroutines.Add(this);
        }

        /// <summary>Whether the wait it yielded is over, in the given phase of the frame.</summary>
        internal bool Ready(bool endOfFrame)
        {
            if (finished) return false;
            if (atEndOfFrame) return endOfFrame;
            if (Time.frameCount < resumeFrame) return false;
            if (endOfFrame) return false;
            switch (waitingOn)
            {
                case Coroutine c: return c.finished && !c.stopped;
                case AsyncOperation op: return op.isDone;
                default: return Time.time >= resumeAt;
            }
        }

        internal void Resume()
        {
            waitingOn = null;
            atEndOfFrame = false;
            resumeAt = 0;
            resumeFrame = Time.frameCount + 1;
            while (!finished && stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, owner);
                    Finish();
                    return;
                }
                if (finished) return;
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        resumeAt = Time.time + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        atEndOfFrame = true;
                        return;
                    case Coroutine c:
                        if (c.finished && !c.stopped) continue;
                        waitingOn = c;
                        c.waiters.Add(this);
                        return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        waitingOn = op;
                        return;
                    default:
                        return;   // null and anything else: the next frame
                }
            }
            Finish();
        }

        void Finish()
        {
            finished = true;
            StandIn.PlayerLoop.coroutines.Remove(this);
            owner.coroutines.Remove(this);
            foreach (var waiter in waiters.ToArray())
                if (!waiter.finished && waiter.waitingOn == this) waiter.Resume();
        }

        internal void Stop()
        {
            if (finished) return;
            finished = stopped = true;
            StandIn.PlayerLoop.coroutines.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1;
                return false;
            }
        }
    }

    /// <summary>
    /// Unity's AsyncOperation also has progress, priority and allowSceneActivation. Here only
    /// isDone and completed exist, and an operation is done only when Complete is called.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
