// Stand-in for Unity's JsonUtility: public and [SerializeField] fields of primitives, strings, enums, arrays, lists,
// [Serializable] classes and structs, and the engine's vector and color structs, to and from JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>
    /// Turns an object's serializable fields into a JSON object tree and back by reflection,
    /// walking base classes and recursing into lists, arrays and nested classes.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
            => obj == null ? "" : ToNode(obj, 0).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // A MonoBehaviour or ScriptableObject type is simply created and filled here, whereas
            // Unity's FromJson throws for those and requires FromJsonOverwrite.
            var obj = New(type);
            Fill(obj, JsonNode.Parse(json).AsObject());
            return obj;
        }

        static object New(Type t) => t.IsValueType || t.GetConstructor(Type.EmptyTypes) == null ? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t);

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (var tt = t; tt != null && tt != typeof(object) && tt != typeof(Object); tt = tt.BaseType)
                foreach (var f in tt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Supported(f.FieldType))
                        yield return f;
        }
        static bool Supported(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Supported(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Supported(t.GetGenericArguments()[0]);
            // Fields that hold engine objects are left out of the JSON here, whereas Unity writes
            // them as an instanceID entry.
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType;
        }

        static JsonNode ToNode(object v, int depth)
        {
            switch (v)
            {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case Enum e: return JsonValue.Create(Convert.ToInt64(e));
            }
            var t = v.GetType();
            if (t.IsPrimitive) return JsonValue.Create(Convert.ToDecimal(v, CultureInfo.InvariantCulture));
            if (v is IList list)
            {
                var arr = new JsonArray();
                foreach (var e in list) arr.Add(ToNode(e, depth + 1));
                return arr;
            }
            var o = new JsonObject();
            if (depth > 10) return o;
            foreach (var f in Fields(t)) o[f.Name] = ToNode(f.GetValue(v), depth + 1);
            return o;
        }

        static void Fill(object target, JsonObject node)
        {
            foreach (var f in Fields(target.GetType()))
                if (node.TryGetPropertyValue(f.Name, out var child)) f.SetValue(target, FromNode(child, f.FieldType));
        }
        static object FromNode(JsonNode n, Type t)
        {
            if (n == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return n.GetValue<string>();
            if (t.IsEnum) return Enum.ToObject(t, n.GetValue<long>());
            if (t == typeof(bool)) return n.GetValue<bool>();
            if (t.IsPrimitive) return Convert.ChangeType(n.GetValue<double>(), t, CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                var src = n.AsArray();
                var a = Array.CreateInstance(t.GetElementType(), src.Count);
                for (int i = 0; i < src.Count; i++) a.SetValue(FromNode(src[i], t.GetElementType()), i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in n.AsArray()) l.Add(FromNode(e, t.GetGenericArguments()[0]));
                return l;
            }
            var obj = New(t);
            Fill(obj, n.AsObject());
            return obj;
        }
    }
}
