// Stand-in for Unity's JsonUtility with Unity's rules: public and [SerializeField] instance fields,
// nested [Serializable] types, arrays and List<T>, enums as numbers; properties, dictionaries and
// Nullable<T> are skipped, and fields missing from the text keep their values.
// A UnityEngine.Object field reads a Resources path (the settings assets name their sub-assets so).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>
    /// Writing walks the fields from Cloner.SerializedFields that pass IsSerializableType, and
    /// WriteValue recurses into lists and nested objects. Reading parses a root JsonObject and has
    /// ReadObject set the fields that are present in place, with ReadValue recursing. Nested
    /// objects already held by a field are filled rather than replaced. Object references go to the
    /// internal caller's resolver, or to Resources.Load when that is null.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var node = WriteObject(obj);
            return node.ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var instance = Activator.CreateInstance(type, true);
            return ReadObject(Parse(json), instance, null);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            ReadObject(Parse(json), objectToOverwrite, null);
        }

        internal static JsonObject Parse(string json)
        {
            var node = JsonNode.Parse(json);
            if (node is JsonObject obj) return obj;
            throw new ArgumentException("JSON parse error: the document root must be an object.");
        }

        private static JsonObject WriteObject(object obj)
        {
            var result = new JsonObject();
            foreach (var field in Cloner.SerializedFields(obj.GetType()))
                if (IsSerializableType(field.FieldType)) result[field.Name] = WriteValue(field.GetValue(obj), field.FieldType);
            return result;
        }

        private static JsonNode WriteValue(object value, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type)) return new JsonObject { ["instanceID"] = value is Object o && o ? o.GetHashCode() : 0 };
            if (type == typeof(string)) return JsonValue.Create((string)value ?? "");
            if (type.IsEnum) return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type == typeof(bool)) return JsonValue.Create((bool)value);
            if (type == typeof(float)) return JsonValue.Create((float)value);
            if (type == typeof(double)) return JsonValue.Create((double)value);
            if (type == typeof(ulong)) return JsonValue.Create((ulong)value);
            if (type.IsPrimitive) return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            var elementType = ElementType(type);
            if (elementType != null)
            {
                var array = new JsonArray();
                if (value != null) foreach (var item in (IEnumerable)value) array.Add(WriteValue(item, elementType));
                return array;
            }
            // A null nested object is written as a fresh default instance, as in Unity. There is
            // no depth limit here, unlike Unity, which stops nesting at ten levels and logs a
            // warning.
            return WriteObject(value ?? Activator.CreateInstance(type, true));
        }

        internal static object ReadObject(JsonObject json, object instance, Func<string, Type, Object> resolveReference)
        {
            foreach (var field in Cloner.SerializedFields(instance.GetType()))
            {
                if (!IsSerializableType(field.FieldType) || !json.TryGetPropertyValue(field.Name, out var node)) continue;
                field.SetValue(instance, ReadValue(node, field.FieldType, field.GetValue(instance), resolveReference));
            }
            return instance;
        }

        private static object ReadValue(JsonNode node, Type type, object current, Func<string, Type, Object> resolveReference)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (node is JsonValue reference && reference.TryGetValue(out string path))
                    return resolveReference != null ? resolveReference(path, type) : Resources.Load(path, type);
                return current;
            }
            if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
            if (type.IsEnum) return Enum.ToObject(type, ReadNumber(node, typeof(long)));
            if (type.IsPrimitive) return ReadNumber(node, type);
            var elementType = ElementType(type);
            if (elementType != null)
            {
                var items = new List<object>();
                foreach (var item in node.AsArray()) items.Add(ReadValue(item, elementType, null, resolveReference));
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            return ReadObject(node.AsObject(), current ?? Activator.CreateInstance(type, true), resolveReference);
        }

        private static object ReadNumber(JsonNode node, Type type)
        {
            var element = node.GetValue<JsonElement>();
            if (element.ValueKind == JsonValueKind.True || element.ValueKind == JsonValueKind.False) return Convert.ChangeType(element.GetBoolean(), type, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return element.GetDouble() != 0;
            if (type == typeof(float) || type == typeof(double)) return Convert.ChangeType(element.GetDouble(), type, CultureInfo.InvariantCulture);
            if (type == typeof(ulong)) return element.GetUInt64();
            return Convert.ChangeType(element.GetInt64(), type, CultureInfo.InvariantCulture);
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetArrayRank() == 1 ? type.GetElementType() : null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
            return null;
        }

        private static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)) return false;
            var elementType = ElementType(type);
            if (elementType != null) return ElementType(elementType) == null && IsSerializableType(elementType);
            return !type.IsGenericTypeDefinition && !type.IsAbstract && !type.IsInterface && type.IsSerializable
                   && !typeof(Delegate).IsAssignableFrom(type) && !typeof(IDictionary).IsAssignableFrom(type);
        }
    }
}
