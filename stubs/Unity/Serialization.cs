// Part of the Unity stand-in: Unity's serialization rules (which fields it keeps), shared by Instantiate,
// JsonUtility and the filling of fields that a scene or prefab would have wired.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        /// <summary>Instance fields Unity serializes: public or [SerializeField], not [NonSerialized], not
        /// readonly, of a serializable type; base classes included, up to UnityEngine.Object.</summary>
        public static FieldInfo[] SerializedFields(Type type) => fieldCache.GetOrAdd(type, t =>
        {
            var fields = new List<FieldInfo>();
            var chain = new List<Type>();
            for (var c = t; c != null && c != typeof(object) && c != typeof(Object); c = c.BaseType) chain.Insert(0, c);
            foreach (var c in chain)
                foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (IsSerializableFieldType(f.FieldType)) fields.Add(f);
                }
            return fields.ToArray();
        });

        public static bool IsSerializableFieldType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElementType(t.GetGenericArguments()[0]);
            return IsElementType(t);
        }

        static bool IsElementType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            return IsSerializableType(t);
        }

        /// <summary>A [Serializable] class or struct of the game or of the engine (not a framework type such as
        /// Dictionary or DateTime, which Unity leaves out).</summary>
        public static bool IsSerializableType(Type t) =>
            !t.IsAbstract && !t.IsInterface && !t.IsGenericTypeDefinition && !t.IsArray && !t.IsPrimitive
            && (t.Namespace == null || !t.Namespace.StartsWith("System"))
            && (t.Attributes & TypeAttributes.Serializable) != 0
            && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
    }
}
