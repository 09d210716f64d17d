using System;
using System.Collections.Generic;

namespace Alsanor.Signals
{
    /// <summary>Listeners are called in the order they were added, each once; a listener removed during a
    /// dispatch is not called any more, even by that dispatch.</summary>
    public abstract class SignalBase<TListener> where TListener : Delegate
    {
        readonly List<TListener> _listeners = new List<TListener>();

        public void AddListener(TListener listener)
        {
            if (!_listeners.Contains(listener)) _listeners.Add(listener);
        }

        public void RemoveListener(TListener listener)
        {
            _listeners.Remove(listener);
        }

        protected void Dispatch(Action<TListener> call)
        {
            foreach (var listener in _listeners.ToArray())
                if (_listeners.Contains(listener)) call(listener);
        }
    }

    public class Signal : SignalBase<Action>
    {
        public void Dispatch()
        {
            Dispatch(l => l());
        }
    }

    public class Signal<T> : SignalBase<Action<T>>
    {
        public void Dispatch(T value)
        {
            Dispatch(l => l(value));
        }
    }

    public class Signal<T1, T2> : SignalBase<Action<T1, T2>>
    {
        public void Dispatch(T1 value1, T2 value2)
        {
            Dispatch(l => l(value1, value2));
        }
    }
}
