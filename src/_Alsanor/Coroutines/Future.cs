/*
 * Marks when a started routine is over, with its error, and for Future<T> its result. Yielded from
 * a Unity coroutine it works as an enumerator whose MoveNext returns true until it is completed,
 * so the engine checks it once per frame. Wait and Await also rethrow the error. Only code in this
 * assembly can complete or fail it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace Alsanor.Coroutines
{
    /// <summary>The outcome of a started routine. Yielded from a coroutine, it waits until the routine is over.</summary>
    public class Future : IEnumerator, PuzzleCore.IPromise
    {
        public bool IsCompleted { get; private set; }
        internal Exception Error { get; private set; }

        public static Future<T> FromResult<T>(T result)
        {
            var future = new Future<T>();
            future.Complete(result);
            return future;
        }

        /// <summary>
        /// The base type keeps no result; Future&lt;T&gt; overrides this to store it.
        /// </summary>
        internal virtual void Complete(object result)
        {
            IsCompleted = true;
        }

        internal void Fail(Exception error)
        {
            Error = error;
            IsCompleted = true;
        }

        internal IEnumerator Wait()
        {
            while (!IsCompleted) yield return null;
            // ExceptionDispatchInfo rethrows with the original stack trace rather than one that
            // starts here.
            if (Error != null) ExceptionDispatchInfo.Capture(Error).Throw();
        }

        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext()
        {
            return !IsCompleted;
        }
        void IEnumerator.Reset() { }
    }

    public class Future<T> : Future
    {
        public T Result { get; private set; }

        internal override void Complete(object result)
        {
            // A result of another type, or null, becomes default(T).
            Result = result is T value ? value : default;
            base.Complete(result);
        }

        /// <summary>Waits for the routine and has its result, or throws its exception.</summary>
        public IEnumerator<T> Await()
        {
            // The result is read through the lambda, so it reflects Result after Wait has
            // finished.
            return new Routine<T>(Wait(), () => Result);
        }
    }
}
