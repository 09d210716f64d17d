/*
 * Holds a value that may be absent. The struct's default has HasValue false, so default, and both
 * None properties, mean "no value". The non-generic None converts implicitly to any
 * OptionalResult<T>, so a method can return OptionalResult.None or a plain T.
 */
using System;

namespace Alsanor.Coroutines
{
    public struct OptionalResult
    {
        public static OptionalResult None { get { return default; } }

        public static OptionalResult<T> Create<T>(T value)
        {
            return new OptionalResult<T>(value);
        }
    }

    public struct OptionalResult<T>
    {
        readonly T _value;

        public OptionalResult(T value)
        {
            _value = value;
            HasValue = true;
        }

        public static OptionalResult<T> None { get { return default; } }

        public bool HasValue { get; }
        /// <summary>
        /// Reading Value with no value throws; ValueOrDefault gives default(T) instead.
        /// </summary>
        public T Value { get { return HasValue ? _value : throw new InvalidOperationException("OptionalResult<" + typeof(T).Name + "> has no value"); } }
        public T ValueOrDefault { get { return _value; } }

        public static implicit operator OptionalResult<T>(T value)
        {
            return new OptionalResult<T>(value);
        }
        public static implicit operator OptionalResult<T>(OptionalResult none)
        {
            // The argument is ignored, because every non-generic OptionalResult stands for "no
            // value".
            return default;
        }
    }
}
