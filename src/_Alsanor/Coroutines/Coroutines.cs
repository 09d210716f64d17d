using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Alsanor.Coroutines
{
    /// <summary>Routines (IEnumerators) that run nested inside Unity coroutines, chained by their results. The
    /// result of an IEnumerator&lt;T&gt; is the last T it yields. Start runs a routine on a hidden runner object.</summary>
    public static class Coroutines
    {
        sealed class Host : MonoBehaviour { }

        static Host _host;

        static Host Runner
        {
            get
            {
                if (!_host)
                {
                    var go = new GameObject("Coroutines");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    _host = go.AddComponent<Host>();
                }
                return _host;
            }
        }

        /// <summary>Starts the routine at once (up to its first wait); an exception it does not handle is logged
        /// and fails the future.</summary>
        public static Future Start(this IEnumerator routine)
        {
            return Run(routine, new Future());
        }

        public static Future<T> Start<T>(this IEnumerator<T> routine)
        {
            return (Future<T>)Run(routine, new Future<T>());
        }

        static Future Run(IEnumerator routine, Future future)
        {
            var flow = new Flow(routine, e =>
            {
                Debug.LogException(e);
                future.Fail(e);
                return true;
            });
            Runner.StartCoroutine(Complete(flow, future));
            return future;
        }

        static IEnumerator Complete(Flow flow, Future future)
        {
            yield return flow;
            if (!flow.Failed) future.Complete(flow.Result);
        }

        public static IEnumerator<T> Yield<T>(T value)
        {
            yield return value;
        }

        public static IEnumerator Empty()
        {
            yield break;
        }

        /// <summary>Starts a routine for every item, all at once, and waits until they are all over.</summary>
        public static IEnumerator StartAllAndAwait<T>(IEnumerable<T> items, Func<T, IEnumerator> start)
        {
            var futures = items.Select(item => start(item).Start()).ToList();
            while (futures.Any(f => !f.IsCompleted)) yield return null;
            var failed = futures.FirstOrDefault(f => f.Error != null);
            if (failed != null) ExceptionDispatchInfo.Capture(failed.Error).Throw();
        }

        public static IEnumerator Catch(this IEnumerator routine, Action<Exception> handler)
        {
            return new Flow(routine, e =>
            {
                handler(e);
                return true;
            });
        }

        /// <summary>An exception of the given type ends the routine with the handler's result.</summary>
        public static IEnumerator<T> Catch<T, TException>(this IEnumerator<T> routine, Func<TException, T> handler)
            where TException : Exception
        {
            T caught = default;
            var flow = new Flow(routine, e =>
            {
                if (!(e is TException exception)) return false;
                caught = handler(exception);
                return true;
            });
            return new Routine<T>(flow, () => flow.Failed ? caught : As<T>(flow.Result));
        }

        public static IEnumerator ContinueWith(this IEnumerator routine, Action next)
        {
            return Map<object>(routine, _ =>
            {
                next();
                return null;
            });
        }

        public static IEnumerator ContinueWith(this IEnumerator routine, Func<IEnumerator> next)
        {
            return Bind<object>(routine, _ => next());
        }

        public static IEnumerator<R> ContinueWith<R>(this IEnumerator routine, Func<IEnumerator<R>> next)
        {
            return Bind<R>(routine, _ => next());
        }

        public static IEnumerator ContinueWith<T>(this IEnumerator<T> routine, Action<T> next)
        {
            return Map<object>(routine, result =>
            {
                next(As<T>(result));
                return null;
            });
        }

        public static IEnumerator ContinueWith<T>(this IEnumerator<T> routine, Func<T, IEnumerator> next)
        {
            return Bind<object>(routine, result => next(As<T>(result)));
        }

        public static IEnumerator<R> ContinueWith<T, R>(this IEnumerator<T> routine, Func<T, R> next)
        {
            return Map(routine, result => next(As<T>(result)));
        }

        public static IEnumerator<R> ContinueWith<T, R>(this IEnumerator<T> routine, Func<T, IEnumerator<R>> next)
        {
            return Bind<R>(routine, result => next(As<T>(result)));
        }

        /// <summary>Calls done once the routine is over. A routine of this library takes the action itself (and
        /// is returned); another is wrapped.</summary>
        public static IEnumerator OnComplete(this IEnumerator routine, Action done)
        {
            if (!(routine is IRoutine own)) return ContinueWith(routine, done);
            own.WhenDone(done);
            return routine;
        }

        /// <summary>Calls done with the result once the routine is over; the result stays the same.</summary>
        public static IEnumerator<T> OnComplete<T>(this IEnumerator<T> routine, Action<T> done)
        {
            if (!(routine is IRoutine own))
                return Map(routine, result =>
                {
                    var value = As<T>(result);
                    done(value);
                    return value;
                });
            own.WhenDone(() => done(As<T>(own.Result)));
            return routine;
        }

        static T As<T>(object result)
        {
            return result is T value ? value : default;
        }

        /// <summary>Runs the routine, then maps its result.</summary>
        static IEnumerator<R> Map<R>(IEnumerator routine, Func<object, R> map)
        {
            R result = default;
            return new Routine<R>(Body(), () => result);

            IEnumerator Body()
            {
                var first = new Flow(routine);
                yield return first;
                result = map(first.Result);
            }
        }

        /// <summary>Runs the routine, then the routine that next makes of its result, whose result is the result.</summary>
        static IEnumerator<R> Bind<R>(IEnumerator routine, Func<object, IEnumerator> next)
        {
            Flow second = null;
            return new Routine<R>(Body(), () => second == null ? default : As<R>(second.Result));

            IEnumerator Body()
            {
                var first = new Flow(routine);
                yield return first;
                var then = next(first.Result);
                if (then == null) yield break;
                second = new Flow(then);
                yield return second;
            }
        }
    }
}
