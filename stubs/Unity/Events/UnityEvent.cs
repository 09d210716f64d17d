// Stand-in for UnityEngine.Events' UnityEventBase, UnityEvent and UnityEvent<T0>: listeners added at run time and
// invoked in order. Invoke works on a copy of the listener list, so a listener may add or remove listeners while
// the event runs; an exception in a listener goes to the caller, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] readonly List<Delegate> calls = new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call != null) calls.Add(call);
        }

        protected void RemoveCall(Delegate call) => calls.RemoveAll(c => c.Equals(call));

        protected Delegate[] Calls() => calls.ToArray();

        public void RemoveAllListeners() => calls.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (UnityAction call in Calls()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls()) call(arg0);
        }
    }
}
