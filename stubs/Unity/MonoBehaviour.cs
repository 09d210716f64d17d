// Stand-in for UnityEngine.MonoBehaviour: the script base class. The player loop (UnityEngine.StandIn.PlayerLoop)
// calls its messages (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy,
// OnApplicationPause, OnPostRender) by name, as Unity does, and runs its coroutines and Invoke calls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal enum LifecycleMethod
    {
        Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy,
        OnApplicationPause, OnPostRender, Count
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly ConcurrentDictionary<Type, MethodInfo[]> messageCache = new ConcurrentDictionary<Type, MethodInfo[]>();

        internal bool awoken;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static MethodInfo[] Messages(Type type) => messageCache.GetOrAdd(type, t =>
        {
            var methods = new MethodInfo[(int)LifecycleMethod.Count];
            for (int i = 0; i < methods.Length; i++)
            {
                string name = ((LifecycleMethod)i).ToString();
                for (var c = t; c != null && c != typeof(MonoBehaviour); c = c.BaseType)
                {
                    var m = c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod);
                    if (m != null) { methods[i] = m; break; }
                }
            }
            return methods;
        });

        internal bool Has(LifecycleMethod m) => Messages(GetType())[(int)m] != null;

        /// <summary>Sends a message; an exception is logged, as Unity logs it, and the loop goes on.</summary>
        internal void Call(LifecycleMethod which, object arg = null)
        {
            var m = Messages(GetType())[(int)which];
            if (m == null) return;
            try
            {
                var result = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (which == LifecycleMethod.Start && result is IEnumerator routine) StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, this);
            }
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!", this);
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Resume();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines.ToList()) co.Stop();
            coroutines.Clear();
        }

        // ---- Invoke ----

        public void Invoke(string methodName, float time) =>
            StandIn.PlayerLoop.ScheduleInvoke(this, methodName, Time.time + time);



        internal void InvokeNow(string methodName)
        {
            var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.", this);
                return;
            }
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
        }

    }
}
