// Stand-in for DOTween's engine (DG.Tweening: DOTween, Tween, Tweener, Sequence and their settings; DG.Tweening.Core:
// the tween manager). Tweens run in the player loop (UnityEngine.StandIn.PlayerLoop, after LateUpdate) on game time,
// or on unscaled time after SetUpdate(true). Safe mode as in DOTween: a tween whose target was destroyed is killed,
// and an error in a callback is logged as a warning.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// DOTween also has LoopType.Incremental, which this stub lacks.
    /// </summary>
    public enum LoopType { Restart, Yoyo }

    /// <summary>
    /// Fast is the only mode here; DOTween also has FastBeyond360, WorldAxisAdd and LocalAxisAdd.
    /// </summary>
    public enum RotateMode { Fast }

    public abstract class Tween
    {
        public float timeScale = 1f;
        internal Object target;
        internal Sequence parent;
        internal float duration, delay, position;
        internal int loops = 1, loop;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal bool autoKill = true, independentUpdate, isRelative, active = true, started, complete;
        internal TweenCallback onComplete;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal bool TargetGone => !ReferenceEquals(target, null) && !target;

        public bool IsPlaying() => active && !complete;

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) Complete();
            active = false;
            TweenManager.Remove(this);
            OnKill();
        }

        /// <summary>Sends the tween to its end; withCallbacks: a sequence also runs the callbacks it passes.</summary>
        public void Complete(bool withCallbacks = false)
        {
            if (!active || parent != null || loops < 0) return;
            delay = 0;
            Goto(FullDuration, withCallbacks);
        }

        public CustomYieldInstruction WaitForCompletion() => new TweenWait(this);

        internal void Advance(float dt)
        {
            if (TargetGone)
            {
                Kill();
                return;
            }
            if (delay > 0)
            {
                delay -= dt;
                if (delay > 0) return;
                dt = -delay;
                delay = 0;
            }
            Goto(position + dt, true);
        }

        /// <summary>Moves the tween to the given time past its delay, loops included.</summary>
        internal void Goto(float to, bool callbacks)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            position = Math.Max(0, Math.Min(to, FullDuration));
            bool end = loops >= 0 && position >= FullDuration - 1e-5f;
            int at = end ? Math.Max(loops - 1, 0) : duration > 0 ? (int)(position / duration) : 0;
            for (; loop < at && active; loop++)
            {
                Apply(loop, duration, callbacks);
                if (loopType == LoopType.Restart) Apply(loop + 1, 0, callbacks);
            }
            loop = at;
            if (!active) return;
            Apply(at, end ? duration : position - at * duration, callbacks);
            if (!end)
                complete = false;
            else if (!complete && active)
            {
                complete = true;
                Call(onComplete);
                if (autoKill && parent == null) Kill();
            }
        }

        void Apply(int n, float time, bool callbacks) =>
            Evaluate(loopType == LoopType.Yoyo && n % 2 == 1 ? duration - time : time, callbacks);

        internal abstract void Startup();
        internal abstract void Evaluate(float time, bool callbacks);
        internal virtual void OnKill() { }

        internal static void Call(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void SetFrom();
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();
        float last = -1;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) => Insert(duration, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            TweenManager.Remove(t);
            t.parent = this;
            atPosition += t.delay;
            t.delay = 0;
            if (t.loops < 0) t.loops = 1;
            duration = Math.Max(duration, atPosition + t.FullDuration);
            return Add(atPosition, t, null);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            duration = Math.Max(duration, atPosition);
            return Add(atPosition, null, callback);
        }

        Sequence Add(float at, Tween t, TweenCallback callback)
        {
            int i = items.FindIndex(item => item.at > at);
            items.Insert(i < 0 ? items.Count : i, (at, t, callback));
            return this;
        }

        internal override void Startup() { }

        internal override void Evaluate(float time, bool callbacks)
        {
            if (duration > 0 && time > 0 && time < duration)
                time = EaseManager.Evaluate(ease, null, time, duration, overshoot, 0) * duration;
            if (time >= last)
            {
                for (int i = 0; i < items.Count && active; i++)
                {
                    var (at, t, callback) = items[i];
                    if (t == null)
                    {
                        if (callbacks && last < at && at <= time) Call(callback);
                    }
                    else if (at <= time && t.active && !t.complete) Move(t, time - at, callbacks);
                }
                last = time;
            }
            else
            {
                for (int i = items.Count - 1; i >= 0 && active; i--)
                {
                    var (at, t, _) = items[i];
                    if (t != null && t.active && t.started && t.position > 0 && time - at < t.FullDuration)
                        Move(t, Math.Max(0, time - at), callbacks);
                }
                last = time > 0 ? time : -1;
            }
        }

        static void Move(Tween t, float time, bool callbacks)
        {
            if (t.TargetGone) t.active = false;
            else t.Goto(time, callbacks);
        }

        internal override void OnKill()
        {
            foreach (var item in items) item.tween?.Kill();
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => TweenManager.Add(new Sequence());

        public static int KillAll(bool complete = false) => TweenManager.KillAll(complete);

        // The entries the shortcuts are written over: a tween of a value from its getter's to endValue.
        internal static Tweener To(Object target, Func<float> getter, Action<float> setter, float endValue, float duration) =>
            To(target, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);

        internal static Tweener To(Object target, Func<int> getter, Action<int> setter, int endValue, float duration) =>
            To(target, getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t), (a, b) => a + b);

        internal static Tweener To(Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) =>
            To(target, getter, setter, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b);

        internal static Tweener To(Object target, Func<Color> getter, Action<Color> setter, Color endValue, float duration) =>
            To(target, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);

        /// <summary>Tweens only the alpha of a colour, as the DOFade shortcuts do.</summary>
        internal static Tweener ToAlpha(Object target, Func<Color> getter, Action<Color> setter, float endValue, float duration) =>
            To(target, () => getter().a, a =>
            {
                var c = getter();
                c.a = a;
                setter(c);
            }, endValue, duration);

        internal static Tweener To<T>(Object target, Func<T> getter, Action<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add) =>
            TweenManager.Add(new TweenerCore<T>(target, getter, setter, endValue, duration, lerp, add));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease, float overshoot = 1.70158f) where T : Tween
        {
            t.ease = ease;
            t.overshoot = overshoot;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        /// <summary>loops -1: forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            t.isRelative = isRelative;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        /// <summary>Recycling is DOTween's pooling; here tweens are never reused.</summary>
        public static T SetRecyclable<T>(this T t, bool recyclable) where T : Tween => t;

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.independentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>Plays from the given value to the current one: the target takes the given value at once.</summary>
        public static T From<T>(this T t) where T : Tweener
        {
            t.SetFrom();
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}

namespace DG.Tweening.Core
{
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        /// <summary>
        /// Hooking the late tick makes tweens step after LateUpdate; DOTween's default update type,
        /// UpdateType.Normal, steps them during Update.
        /// </summary>
        static TweenManager() { UnityEngine.StandIn.PlayerLoop.lateTick += Update; }

        internal static T Add<T>(T t) where T : Tween
        {
            tweens.Add(t);
            return t;
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        internal static int KillAll(bool complete)
        {
            var all = tweens.ToArray();
            foreach (var t in all) t.Kill(complete);
            return all.Length;
        }

        internal static void Reset()
        {
            foreach (var t in tweens) t.active = false;
            tweens.Clear();
        }

        static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                float dt = (t.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime) * t.timeScale;
                if (t.active && Math.Abs(dt) > 1e-7f) t.Advance(dt);
            }
        }
    }

    /// <summary>A tween of one value between a start (read at startup) and an end.</summary>
    internal class TweenerCore<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> add;
        internal T start, end;
        bool startSet;

        internal TweenerCore(Object target, Func<T> getter, Action<T> setter, T end, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            this.lerp = lerp;
            this.add = add;
        }

        internal override void Startup()
        {
            if (startSet) return;
            start = getter();
            if (isRelative && add != null) end = add(start, end);
        }

        internal override void SetFrom()
        {
            var current = getter();
            start = isRelative && add != null ? add(current, end) : end;
            end = current;
            startSet = true;
            setter(start);
        }

        internal override void Evaluate(float time, bool callbacks) =>
            setter(time >= duration ? end : time <= 0 ? start : Value(time));

        internal virtual T Value(float time) => lerp(start, end, EaseManager.Evaluate(ease, null, time, duration, overshoot, 0));
    }

    /// <summary>DOTween's punch: out to punch and back, each swing smaller, ending where it started.</summary>
    internal sealed class PunchTweener : TweenerCore<Vector3>
    {
        readonly Vector3[] tos;
        readonly float[] durations;

        internal PunchTweener(Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 punch, float duration,
            int vibrato, float elasticity) : base(target, getter, setter, Vector3.zero, duration, null, null)
        {
            elasticity = Mathf.Clamp01(elasticity);
            float strength = punch.magnitude;
            int n = Math.Max(2, (int)(vibrato * duration));
            float decay = strength / n, sum = 0;
            tos = new Vector3[n];
            durations = new float[n];
            for (int i = 0; i < n; i++)
            {
                durations[i] = duration * (i + 1) / n;
                sum += durations[i];
                if (i == n - 1) break;
                tos[i] = i == 0 ? punch : i % 2 != 0 ? -punch.normalized * (strength * elasticity) : punch.normalized * strength;
                strength -= decay;
            }
            for (int i = 0; i < n; i++) durations[i] *= duration / sum;
        }

        internal override void Startup()
        {
            base.Startup();
            end = start;
        }

        internal override Vector3 Value(float time)
        {
            var from = start;
            for (int i = 0; ; i++)
            {
                if (time <= durations[i] || i == tos.Length - 1)
                    return Vector3.LerpUnclamped(from, start + tos[i], EaseManager.Evaluate(ease, null, time, durations[i], overshoot, 0));
                time -= durations[i];
                from = start + tos[i];
            }
        }
    }

    internal sealed class TweenWait : CustomYieldInstruction
    {
        readonly Tween tween;
        internal TweenWait(Tween tween) { this.tween = tween; }
        public override bool keepWaiting => tween.active && !tween.complete;
    }
}
