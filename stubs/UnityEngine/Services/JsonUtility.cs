// Stand-in for UnityEngine.JsonUtility: Unity's serialization rules (public or [SerializeField] fields of [Serializable] types, by declared type) on Newtonsoft.Json.
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private const int MaxDepth = 10;
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
            using (JsonTextWriter w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                WriteObject(w, obj, obj.GetType(), 0);
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return ReadObject(Parse(json), type, Create(type), 0);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            ReadObject(Parse(json), objectToOverwrite.GetType(), objectToOverwrite, 0);
        }

        private static JToken Parse(string json)
        {
            using JsonTextReader r = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            try
            {
                return JToken.ReadFrom(r);
            }
            catch (JsonReaderException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        private static bool IsLeaf(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);

        private static bool IsUnityObject(Type t) => typeof(Object).IsAssignableFrom(t);

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        private static bool IsCollection(Type t) => t.IsArray || IsList(t);

        private static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        private static bool IsCustom(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract
            && !typeof(Delegate).IsAssignableFrom(t) && !t.ContainsGenericParameters && !(t.Namespace ?? "").StartsWith("System");

        private static bool IsElement(Type t) => !IsCollection(t) && (IsLeaf(t) || IsUnityObject(t) || IsCustom(t));

        private static bool IsSerializable(Type t) => t.IsArray ? t.GetArrayRank() == 1 && IsElement(t.GetElementType()) : IsList(t) ? IsElement(ElementType(t)) : IsElement(t);

        // Serialized fields of the declaring class chain, base first; the engine's own classes add none.
        private static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && !(IsUnityObject(t) && t.Assembly == typeof(Object).Assembly); t = t.BaseType)
                    chain.Insert(0, t);
                List<FieldInfo> fields = new List<FieldInfo>();
                HashSet<string> names = new HashSet<string>();
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType) && names.Add(f.Name))
                            fields.Add(f);
                return fieldCache[type] = fields.ToArray();
            }
        }

        private static object Create(Type type)
        {
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        private static void WriteObject(JsonWriter w, object obj, Type type, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(type))
            {
                if (depth >= MaxDepth && !IsLeaf(f.FieldType) && !IsUnityObject(f.FieldType)) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth);
            }
            w.WriteEndObject();
        }

        private static void WriteValue(JsonWriter w, object value, Type type, int depth)
        {
            if (type == typeof(string)) w.WriteValue((string)value ?? "");
            else if (type.IsEnum) w.WriteValue(Convert.ChangeType(value, Enum.GetUnderlyingType(type)));
            else if (type.IsPrimitive) w.WriteValue(value);
            else if (IsUnityObject(type))
            {
                w.WriteStartObject();
                w.WritePropertyName("instanceID");
                w.WriteValue(value is Object o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (IsCollection(type))
            {
                Type et = ElementType(type);
                w.WriteStartArray();
                if (value != null)
                    foreach (object item in (IList)value) WriteValue(w, item, et, depth);
                w.WriteEndArray();
            }
            else WriteObject(w, value ?? Create(type), type, depth + 1);
        }

        private static object ReadObject(JToken token, Type type, object target, int depth)
        {
            if (token is JObject jo)
            {
                foreach (FieldInfo f in Fields(type))
                {
                    JToken t = jo[f.Name] ?? FormerToken(f, jo);
                    if (t != null) f.SetValue(target, ReadValue(t, f.FieldType, f.GetValue(target), depth));
                }
            }
            FillNulls(target, type, depth);
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return target;
        }

        private static JToken FormerToken(FieldInfo f, JObject jo)
        {
            foreach (FormerlySerializedAsAttribute a in f.GetCustomAttributes<FormerlySerializedAsAttribute>())
                if (jo[a.oldName] != null) return jo[a.oldName];
            return null;
        }

        private static object ReadValue(JToken token, Type type, object existing, int depth)
        {
            // A JSON string in an object-reference field goes to Engine.FindAsset with the field
            // type, where Unity's JsonUtility does no lookup by name; when FindAsset is unset or
            // finds nothing, the field keeps its current value.
            if (IsUnityObject(type) && token.Type == JTokenType.String) return Engine.FindAsset?.Invoke(type, (string)token) ?? existing;
            if (IsUnityObject(type) || token.Type == JTokenType.Null) return existing;
            if (IsLeaf(type)) return token.ToObject(type);
            if (IsCollection(type))
            {
                Type et = ElementType(type);
                if (!(token is JArray arr) || (IsUnityObject(et) && arr.Any(t => t.Type != JTokenType.String))) return existing;
                IList list = type.IsArray ? Array.CreateInstance(et, arr.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < arr.Count; i++)
                {
                    object item = ReadValue(arr[i], et, IsLeaf(et) || IsUnityObject(et) ? null : Create(et), depth);
                    if (type.IsArray) list[i] = item;
                    else list.Add(item);
                }
                return list;
            }
            return token is JObject ? ReadObject(token, type, existing ?? Create(type), depth + 1) : existing;
        }

        // As in Unity, serialized arrays, lists and nested objects are never null once read.
        private static void FillNulls(object target, Type type, int depth)
        {
            if (depth >= MaxDepth) return;
            foreach (FieldInfo f in Fields(type))
            {
                if (IsLeaf(f.FieldType) || IsUnityObject(f.FieldType) || f.GetValue(target) != null) continue;
                object created = Create(f.FieldType);
                if (!IsCollection(f.FieldType)) FillNulls(created, f.FieldType, depth + 1);
                f.SetValue(target, created);
            }
        }
    }
}
