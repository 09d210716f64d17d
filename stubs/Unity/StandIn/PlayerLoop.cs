// Part of the Unity stand-in, in a namespace of its own: the player loop that Unity runs and that here a host or
// a test advances frame by frame. One frame: time, input, pending scene loads, Start, FixedUpdate, Update, Invoke
// calls and coroutines, LateUpdate, tweens, cameras' OnPostRender, end-of-frame coroutines, then the objects
// destroyed during the frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class PlayerLoop
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object target, float at)> destroys = new List<(Object, float)>();
        static readonly List<(MonoBehaviour target, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly Queue<(AsyncOperation op, Action run)> operations = new Queue<(AsyncOperation, Action)>();

        /// <summary>Runs after LateUpdate each frame (the tween engine hooks in here).</summary>
        internal static event Action lateTick;

        /// <summary>Resets the whole engine: no objects, one empty scene, no declared scenes, time zero. Hosts and tests
        /// start here.</summary>
        public static void Reset()
        {
            SceneManager.Reset();
            Scenes.Reset();
            Prefabs.Reset();
            Object.ForgetAll();
            coroutines.Clear();
            destroys.Clear();
            invokes.Clear();
            operations.Clear();
            DG.Tweening.Core.TweenManager.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reload();
        }

        /// <summary>Advances the game by one frame of the given length in seconds.</summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.NextFrame();

            while (operations.Count > 0)
            {
                var (op, run) = operations.Dequeue();
                run();
                op.Complete();
            }

            var behaviours = Live().ToList();
            for (int guard = 0; guard < 10; guard++)
            {
                var toStart = behaviours.Where(b => !b.started && b.awoken && b.isActiveAndEnabled).ToList();
                if (toStart.Count == 0) break;
                foreach (var b in toStart)
                    if (!b.started && b.isActiveAndEnabled)
                    {
                        b.started = true;
                        b.Call(LifecycleMethod.Start);
                    }
                behaviours = Live().ToList();
            }
            var running = behaviours.Where(b => b.started).ToList();

            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Send(running, LifecycleMethod.FixedUpdate);
            }
            Send(running, LifecycleMethod.Update);

            foreach (var call in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(call);
                if (call.target) call.target.InvokeNow(call.method);
            }
            foreach (var co in coroutines.ToList())
                if (co.Ready(false)) co.Resume();

            Send(running, LifecycleMethod.LateUpdate);
            lateTick?.Invoke();
            foreach (var b in running)
                if (b.isActiveAndEnabled && b.Has(LifecycleMethod.OnPostRender) && b.GetComponent<Camera>() is Camera c && c.isActiveAndEnabled)
                    b.Call(LifecycleMethod.OnPostRender);

            foreach (var co in coroutines.ToList())
                if (co.Ready(true)) co.Resume();

            foreach (var d in destroys.Where(d => d.at <= Time.time).ToList())
            {
                destroys.Remove(d);
                Object.DestroyImmediate(d.target);
            }
        }

        /// <summary>Runs frames of the given length until the given seconds of game time have passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0; t < seconds; t += deltaTime) Frame(deltaTime);
        }

        /// <summary>The player goes to the background (true) or comes back (false): OnApplicationPause.</summary>
        public static void Pause(bool paused)
        {
            foreach (var b in Live().ToList()) if (b.isActiveAndEnabled) b.Call(LifecycleMethod.OnApplicationPause, paused);
        }

        static IEnumerable<MonoBehaviour> Live() =>
            GameObject.Live().SelectMany(g => g.components.OfType<MonoBehaviour>());

        static void Send(List<MonoBehaviour> behaviours, LifecycleMethod message)
        {
            foreach (var b in behaviours)
                if (b.isActiveAndEnabled && b.Has(message)) b.Call(message);
        }

        internal static void Enqueue(AsyncOperation op, Action run) => operations.Enqueue((op, run));

        internal static void ScheduleDestroy(Object target, float at) => destroys.Add((target, at));

        internal static void ScheduleInvoke(MonoBehaviour target, string method, float at) => invokes.Add((target, method, at));
    }
}
