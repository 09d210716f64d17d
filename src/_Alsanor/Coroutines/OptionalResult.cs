using System;

namespace Alsanor.Coroutines
{
    public struct OptionalResult
    {
        public static OptionalResult None => default;

        public static OptionalResult<T> Create<T>(T value) => new OptionalResult<T>(value);
    }

    public struct OptionalResult<T>
    {
        readonly T _value;

        public OptionalResult(T value)
        {
            _value = value;
            HasValue = true;
        }

        public static OptionalResult<T> None => default;

        public bool HasValue { get; }
        public T Value => HasValue ? _value : throw new InvalidOperationException("OptionalResult<" + typeof(T).Name + "> has no value");
        public T ValueOrDefault => _value;

        public static implicit operator OptionalResult<T>(T value) => new OptionalResult<T>(value);
        public static implicit operator OptionalResult<T>(OptionalResult none) => default;
    }
}
