using System;
using System.Collections;
using System.Collections.Generic;

namespace Alsanor.Coroutines
{
    /// <summary>Steps a routine and the routines it yields, nested, itself, and hands on only the waits
    /// (null, WaitForSeconds, AsyncOperation, Coroutine...) to whoever steps it. Its result is the last value the
    /// outermost routine yielded. With a handler, an exception the handler accepts ends the flow quietly.</summary>
    internal sealed class Flow : IEnumerator, IRoutine
    {
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        readonly Func<Exception, bool> _handler;
        Action _whenDone;
        bool _done;

        public Flow(IEnumerator routine, Func<Exception, bool> handler = null)
        {
            _stack.Push(routine);
            _handler = handler;
        }

        public object Current { get; private set; }
        public object Result { get; private set; }
        public bool Failed { get; private set; }

        public bool MoveNext()
        {
            try
            {
                if (Step()) return true;
            }
            catch (Exception e)
            {
                if (_handler == null || !_handler(e)) throw;
                Failed = true;
                _stack.Clear();
                Current = null;
            }
            if (!_done)
            {
                _done = true;
                _whenDone?.Invoke();
            }
            return false;
        }

        public void WhenDone(Action action)
        {
            if (_done) action();
            else _whenDone += action;
        }

        bool Step()
        {
            while (_stack.Count > 0)
            {
                var top = _stack.Peek();
                bool outermost = _stack.Count == 1;
                if (!top.MoveNext())
                {
                    if (outermost && top is IRoutine finished) Result = finished.Result;
                    _stack.Pop();
                    continue;
                }
                var value = top.Current;
                if (outermost) Result = top is IRoutine routine ? routine.Result : value;
                if (value is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                Current = value;
                return true;
            }
            Current = null;
            return false;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }
    }
}
