// Stand-in for SimpleJSON, written from its callers: a small node tree, with the JSON text read and written by System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        private static readonly JsonDocumentOptions options = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip
        };

        // Throws ArgumentNullException or JsonException when the text is not JSON.
        public static JSONNode Parse(string text)
        {
            using (JsonDocument document = JsonDocument.Parse(text, options))
            {
                return FromElement(document.RootElement);
            }
        }

        private static JSONNode FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    {
                        JSONClass result = new JSONClass();
                        foreach (JsonProperty property in element.EnumerateObject())
                        {
                            result[property.Name] = FromElement(property.Value);
                        }
                        return result;
                    }

                case JsonValueKind.Array:
                    {
                        JSONArray result = new JSONArray();
                        foreach (JsonElement item in element.EnumerateArray())
                        {
                            result[-1] = FromElement(item);
                        }
                        return result;
                    }

                case JsonValueKind.String:
                    return new JSONValue(JSONValue.Kind.String, element.GetString());

                case JsonValueKind.Number:
                    return new JSONValue(JSONValue.Kind.Number, element.GetRawText());

                case JsonValueKind.True:
                    return new JSONValue(JSONValue.Kind.Bool, "true");

                case JsonValueKind.False:
                    return new JSONValue(JSONValue.Kind.Bool, "false");

                default:
                    return new JSONValue(JSONValue.Kind.Null, null);
            }
        }
    }

    public abstract class JSONNode
    {
        // A missing key or index reads as a node that equals null; assigning through it adds it to its parent.
        public virtual JSONNode this[string key]
        {
            get { return new JSONLazyCreator(node => this[key] = node); }
            // On a node that is not an object this throws, and the int indexer below does the same
            // for non-arrays, whereas SimpleJSON's base indexer setters ignore the assignment.
            set { throw new InvalidOperationException("Not a JSON object: " + ToString()); }
        }

        // Index -1 (or any index outside the array) appends on assignment.
        public virtual JSONNode this[int index]
        {
            get { return new JSONLazyCreator(node => this[index] = node); }
            set { throw new InvalidOperationException("Not a JSON array: " + ToString()); }
        }

        // The text of a string, number or boolean; null for a JSON null or a missing node; "" for an object or array.
        public virtual string Value
        {
            get { return ""; }
        }

        // True for a JSON null and for a missing key or index.
        public virtual bool IsNull
        {
            get { return false; }
        }

        public int AsInt
        {
            get
            {
                string text = Value;
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result))
                {
                    return result;
                }
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                {
                    return (int)number;
                }
                return 0;
            }
            set
            {
                SetValue(JSONValue.Kind.Number, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        public bool AsBool
        {
            get
            {
                string text = Value;
                if (bool.TryParse(text, out bool result))
                {
                    return result;
                }
                // SimpleJSON treats any non-empty text that is not a boolean as true, so "0" and
                // "abc" read true there; here a number reads true only when it is non-zero, and
                // other text reads false.
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                {
                    return number != 0;
                }
                return false;
            }
            set
            {
                SetValue(JSONValue.Kind.Bool, value ? "true" : "false");
            }
        }

        // This node if it is an array, else a new empty array that belongs to no tree.
        public virtual JSONArray AsArray
        {
            // SimpleJSON's AsArray gives null for a node that is not an array, where this stub
            // gives a new empty array.
            get { return new JSONArray(); }
        }

        // This node if it is an object, else a new empty object that belongs to no tree.
        public virtual JSONClass AsObject
        {
            // SimpleJSON's AsObject gives null for a node that is not an object, where this stub
            // gives a new empty object.
            get { return new JSONClass(); }
        }

        internal virtual void SetValue(JSONValue.Kind kind, string text)
        {
            // Setting AsInt or AsBool on an object or array throws here, whereas SimpleJSON routes
            // these setters through Value, whose base setter ignores the value.
            throw new InvalidOperationException("Cannot set a value on a JSON object or array.");
        }

        internal abstract void WriteTo(Utf8JsonWriter writer);

        // The node as compact JSON text.
        public override string ToString()
        {
            JsonWriterOptions options = new JsonWriterOptions
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
                {
                    WriteTo(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static implicit operator JSONNode(string text)
        {
            return new JSONValue(text == null ? JSONValue.Kind.Null : JSONValue.Kind.String, text);
        }

        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : node.Value;
        }

        // A JSON null and a missing node equal null; other nodes are equal only to themselves.
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            bool aIsNull = a is null || a.IsNull;
            bool bIsNull = b is null || (b is JSONNode node && node.IsNull);
            return aIsNull && bIsNull;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, JSONNode> values = new Dictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get
            {
                if (values.TryGetValue(key, out JSONNode node))
                {
                    return node;
                }
                return base[key];
            }
            set
            {
                if (!values.ContainsKey(key))
                {
                    keys.Add(key);
                }
                values[key] = value ?? new JSONValue(JSONValue.Kind.Null, null);
            }
        }

        public override JSONClass AsObject
        {
            get { return this; }
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            foreach (string key in keys)
            {
                yield return new KeyValuePair<string, JSONNode>(key, values[key]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (string key in keys)
            {
                writer.WritePropertyName(key);
                values[key].WriteTo(writer);
            }
            writer.WriteEndObject();
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get
            {
                if (index >= 0 && index < items.Count)
                {
                    return items[index];
                }
                return base[index];
            }
            set
            {
                JSONNode node = value ?? new JSONValue(JSONValue.Kind.Null, null);
                if (index >= 0 && index < items.Count)
                {
                    items[index] = node;
                }
                else
                {
                    items.Add(node);
                }
            }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public override JSONArray AsArray
        {
            get { return this; }
        }

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JSONNode item in items)
            {
                item.WriteTo(writer);
            }
            writer.WriteEndArray();
        }
    }

    // A string, number, boolean or null.
    internal class JSONValue : JSONNode
    {
        internal enum Kind
        {
            String,
            Number,
            Bool,
            Null
        }

        private Kind kind;
        private string text;

        internal JSONValue(Kind kind, string text)
        {
            this.kind = kind;
            this.text = text;
        }

        public override string Value
        {
            get { return text; }
        }

        public override bool IsNull
        {
            get { return kind == Kind.Null; }
        }

        internal override void SetValue(Kind kind, string text)
        {
            this.kind = kind;
            this.text = text;
        }

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            switch (kind)
            {
                case Kind.String:
                    writer.WriteStringValue(text);
                    break;

                case Kind.Number:
                    writer.WriteRawValue(text);
                    break;

                case Kind.Bool:
                    writer.WriteBooleanValue(text == "true");
                    break;

                default:
                    writer.WriteNullValue();
                    break;
            }
        }
    }

    // What a missing key or index reads as: it equals null, and the first assignment through it
    // (a value, a key or an index) creates the node and adds it to the parent.
    internal class JSONLazyCreator : JSONNode
    {
        private readonly Action<JSONNode> attach;
        private JSONNode created;

        internal JSONLazyCreator(Action<JSONNode> attach)
        {
            this.attach = attach;
        }

        public override JSONNode this[string key]
        {
            get { return created != null ? created[key] : base[key]; }
            set { Create(() => new JSONClass())[key] = value; }
        }

        public override JSONNode this[int index]
        {
            get { return created != null ? created[index] : base[index]; }
            set { Create(() => new JSONArray())[index] = value; }
        }

        public override string Value
        {
            get { return created != null ? created.Value : null; }
        }

        public override bool IsNull
        {
            get { return created == null || created.IsNull; }
        }

        public override JSONArray AsArray
        {
            // For a missing key or index, SimpleJSON's lazy creator creates the array or object
            // (AsObject below too) and attaches it to the parent; this stub returns a detached
            // empty one, so items added to it never reach the tree.
            get { return created != null ? created.AsArray : base.AsArray; }
        }

        public override JSONClass AsObject
        {
            get { return created != null ? created.AsObject : base.AsObject; }
        }

        internal override void SetValue(JSONValue.Kind kind, string text)
        {
            Create(() => new JSONValue(kind, text)).SetValue(kind, text);
        }

        private JSONNode Create(Func<JSONNode> make)
        {
            if (created == null)
            {
                created = make();
                attach(created);
            }
            return created;
        }

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            if (created != null)
            {
                created.WriteTo(writer);
            }
            else
            {
                writer.WriteNullValue();
            }
        }
    }
}
