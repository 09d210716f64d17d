/*
 * Wraps a body enumerator and a result function. The non-generic Current passes the body's waits
 * on to whoever steps it, while the generic Current and IRoutine.Result call the function at each
 * read. Actions given to WhenDone run once, when the body first reports its end.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Alsanor.Coroutines
{
    /// <summary>A routine that yields the waits of its body and whose result (IEnumerator&lt;T&gt;.Current) is
    /// worked out apart from them.</summary>
    internal sealed class Routine<T> : IEnumerator<T>, IRoutine
    {
        readonly IEnumerator _body;
        readonly Func<T> _result;
        Action _whenDone;
        bool _done;

        public Routine(IEnumerator body, Func<T> result)
        {
            _body = body;
            _result = result;
        }

        /// <summary>
        /// This is evaluated on every read, so it can give an unfinished value before the body
        /// ends.
        /// </summary>
        public T Current { get { return _result(); } }
        object IEnumerator.Current { get { return _body.Current; } }
        object IRoutine.Result { get { return _result(); } }

        public bool MoveNext()
        {
            if (_body.MoveNext()) return true;
            // _done keeps the actions from running again if MoveNext is called after the end.
            if (!_done)
            {
                _done = true;
                _whenDone?.Invoke();
            }
            return false;
        }

        public void WhenDone(Action action)
        {
            // An action added after the end runs immediately instead of being lost.
            if (_done) action();
            else _whenDone += action;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }
        public void Dispose() { }
    }
}
