// Stand-in for UnityEngine.JsonUtility and ISerializationCallbackReceiver, handed on to Newtonsoft.Json with
// Unity's rules: the fields Unity serializes (public or [SerializeField], of serializable types; no properties,
// no dictionaries), enums as numbers, missing keys leave a field as it was, and the serialization callbacks.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                new List<MemberInfo>(Serialization.SerializedFields(objectType));

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                var element = p.PropertyType.IsArray ? p.PropertyType.GetElementType() : p.PropertyType;
                if (typeof(Component).IsAssignableFrom(element) || element == typeof(GameObject))
                {
                    // On reading, such a field takes a prefab looked up by its path string.
                    if (element == p.PropertyType) p.Converter = new PrefabReference();
                    else p.ItemConverter = new PrefabReference();
                    // Fields that point to components or GameObjects are left out of the output in
                    // this stub, where Unity writes them as an object holding an instance ID.
                    p.ShouldSerialize = _ => false;
                }
                else if (typeof(Object).IsAssignableFrom(p.PropertyType)) p.Ignored = true;
                if (!p.PropertyType.IsValueType) p.ValueProvider = new NullAsEmpty(p.ValueProvider, p.PropertyType);
                return p;
            }

            /// <summary>Unity writes a null string as "", a null array or list as [] and a null serializable class
            /// as a default instance.</summary>
            sealed class NullAsEmpty : IValueProvider
            {
                readonly IValueProvider inner;
                readonly Type type;
                public NullAsEmpty(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
                public object GetValue(object target) => inner.GetValue(target) ?? (type == typeof(string) ? ""
                    : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type, true));
                public void SetValue(object target, object value) => inner.SetValue(target, value);
            }

            /// <summary>A prefab named by its path in the host's prefab table; anything else leaves the field as it was.</summary>
            sealed class PrefabReference : JsonConverter
            {
                public override bool CanConvert(Type objectType) => true;
                public override bool CanWrite => false;
                public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

                public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
                {
                    if (reader.TokenType != JsonToken.String)
                    {
                        reader.Skip();
                        return existingValue;
                    }
                    var prefab = StandIn.Prefabs.Load((string)reader.Value);
                    return objectType == typeof(GameObject) ? prefab : prefab?.GetComponent(objectType);
                }
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            NullValueHandling = NullValueHandling.Include,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var s = JsonSerializer.Create(settings);
            var writer = new System.IO.StringWriter();
            using (var json = new JsonTextWriter(writer) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                s.Serialize(json, obj);
            return writer.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var target = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            try
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }
}
