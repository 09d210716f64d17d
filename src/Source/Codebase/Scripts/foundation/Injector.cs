using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

// In namespace alsanor, not alsanor.spiritbubbles.*: files of alsanor.* namespaces that import both PuzzleCore and
// the framework find this Injector through their enclosing namespace before either import.
namespace alsanor
{
    /// <summary>The framework's injector: instances bound by type, [Inject] fields (of the object and of its base
    /// classes) filled from them, a child falling back to its parent. A bound value is injected itself once, when
    /// its context starts or when it is first resolved.</summary>
    public class Injector
    {
        static readonly ConcurrentDictionary<Type, FieldInfo[]> injectFields = new ConcurrentDictionary<Type, FieldInfo[]>();

        readonly Injector _parent;
        readonly Dictionary<Type, object> _bindings = new Dictionary<Type, object>();
        readonly HashSet<object> _injected = new HashSet<object>(ReferenceEqualityComparer.Instance);

        public Injector(Injector parent = null)
        {
            _parent = parent;
            Bind(this);
        }

        public static T Get<T>()
        {
            return global::PuzzleCore.Injector.Get<T>();
        }

        public void Bind<T>(T instance)
        {
            Bind(typeof(T), instance);
        }

        internal void Bind(Type type, object instance)
        {
            _bindings[type] = instance;
        }

        public T GetInstance<T>()
        {
            return Resolve(typeof(T)) is T value ? value : default;
        }

        public void Inject(object target)
        {
            foreach (var field in InjectFields(target.GetType()))
                field.SetValue(target, Resolve(field.FieldType));
        }

        internal void InjectBindings()
        {
            foreach (var value in _bindings.Values.ToList()) InjectOnce(value);
        }

        public void Release()
        {
            _bindings.Clear();
            _injected.Clear();
        }

        object Resolve(Type type)
        {
            if (!_bindings.TryGetValue(type, out var value)) return _parent?.Resolve(type);
            InjectOnce(value);
            return value;
        }

        void InjectOnce(object value)
        {
            if (value != null && _injected.Add(value)) Inject(value);
        }

        static FieldInfo[] InjectFields(Type type)
        {
            return injectFields.GetOrAdd(type, t =>
            {
                var fields = new List<FieldInfo>();
                for (var c = t; c != null && c != typeof(object); c = c.BaseType)
                    fields.AddRange(c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => f.IsDefined(typeof(spiritbubbles.Inject), false)));
                return fields.ToArray();
            });
        }
    }
}
