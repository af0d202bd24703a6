// A small replacement of SimpleJSON over System.Text.Json.Nodes, written for this project: only what the game's scripts use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        static readonly JsonDocumentOptions Options = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip,
        };

        /// <summary>
        /// Parses text into a node. Null, empty or unparsable text gives the missing node, which
        /// compares equal to null and can still be indexed (giving missing again).
        /// </summary>
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return JSONNode.Missing;
            try
            {
                return JSONNode.Wrap(JsonNode.Parse(text, null, Options));
            }
            catch (Exception e) when (e is JsonException || e is ArgumentException || e is InvalidOperationException)
            {
                return JSONNode.Missing;
            }
        }
    }

    /// <summary>
    /// A read-only view of one JSON value. A missing key or index, and JSON null, read as the
    /// "missing" node: == null is true, and it reads as "" / 0 / 0f / false.
    /// </summary>
    public sealed class JSONNode
    {
        internal static readonly JSONNode Missing = new JSONNode(null);
        static readonly JsonSerializerOptions TextOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly JsonNode node;

        JSONNode(JsonNode node) { this.node = node; }

        internal static JSONNode Wrap(JsonNode node) => node == null ? Missing : new JSONNode(node);

        bool IsMissing => node == null;

        public JSONNode this[string key]
        {
            get
            {
                if (key != null && node is JsonObject obj)
                {
                    try
                    {
                        if (obj.TryGetPropertyValue(key, out JsonNode child))
                            return Wrap(child);
                    }
                    catch (Exception) { } // e.g. an object with duplicate keys
                }
                return Missing;
            }
        }

        /// <summary>The element of an array, or the value of an object's i-th property.</summary>
        public JSONNode this[int index]
        {
            get
            {
                try
                {
                    if (node is JsonArray arr && index >= 0 && index < arr.Count)
                        return Wrap(arr[index]);
                    if (node is JsonObject obj && index >= 0 && index < obj.Count)
                        return Wrap(obj.GetAt(index).Value);
                }
                catch (Exception) { }
                return Missing;
            }
        }

        /// <summary>An object's keys in order; none otherwise.</summary>
        public IEnumerable<string> Keys => node is JsonObject obj ? obj.Select(p => p.Key).ToList() : new List<string>();

        /// <summary>Size of an array or object; 0 otherwise.</summary>
        public int Count
        {
            get
            {
                try
                {
                    if (node is JsonArray arr) return arr.Count;
                    if (node is JsonObject obj) return obj.Count;
                }
                catch (Exception) { }
                return 0;
            }
        }

        /// <summary>
        /// A string's text, a number's text as written, "true"/"false", "" when missing or null;
        /// an object or array gives its JSON text.
        /// </summary>
        public string Value
        {
            get
            {
                switch (node)
                {
                    case null:
                        return "";
                    case JsonValue v:
                        switch (v.GetValueKind())
                        {
                            case JsonValueKind.String: return v.GetValue<string>();
                            case JsonValueKind.True: return "true";
                            case JsonValueKind.False: return "false";
                            case JsonValueKind.Null: return "";
                            default: return v.ToJsonString();
                        }
                    default:
                        return node.ToJsonString(TextOptions);
                }
            }
        }

        bool TryNumber(out double d)
        {
            d = 0;
            if (node is JsonValue v)
            {
                JsonValueKind kind = v.GetValueKind();
                if (kind == JsonValueKind.True) { d = 1; return true; }
                if (kind == JsonValueKind.False) { d = 0; return true; }
                if (kind == JsonValueKind.Number || kind == JsonValueKind.String)
                    return double.TryParse(Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            }
            return false;
        }

        /// <summary>Numbers, numeric strings and booleans; fractions are truncated (2.5 gives 2); else 0.</summary>
        public int AsInt
        {
            get
            {
                if (!(node is JsonValue)) return 0;
                if (int.TryParse(Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                    return i;
                if (!TryNumber(out double d) || double.IsNaN(d)) return 0;
                if (d >= int.MaxValue) return int.MaxValue;
                if (d <= int.MinValue) return int.MinValue;
                return (int)d;
            }
        }

        public float AsFloat => TryNumber(out double d) ? (float)d : 0f;

        /// <summary>True for true, non-zero numbers, and strings "true" (any case) or non-zero numbers such as "1".</summary>
        public bool AsBool
        {
            get
            {
                if (node is JsonValue v && v.GetValueKind() == JsonValueKind.String
                    && bool.TryParse(Value.Trim(), out bool b))
                    return b;
                return TryNumber(out double d) && d != 0;
            }
        }

        public static implicit operator string(JSONNode n) => n is null ? null : n.Value;
        public static implicit operator int(JSONNode n) => n is null ? 0 : n.AsInt;
        public static implicit operator float(JSONNode n) => n is null ? 0f : n.AsFloat;
        public static implicit operator bool(JSONNode n) => n is not null && n.AsBool;

        public override string ToString() => Value;

        /// <summary>
        /// Equal to null when missing or JSON null; otherwise equal only to a node over the same value.
        /// </summary>
        public static bool operator ==(JSONNode a, object b)
        {
            if (a is null)
                return b == null || (b is JSONNode nb && nb.IsMissing);
            return a.Equals(b);
        }

        public static bool operator !=(JSONNode a, object b) => !(a == b);

        public override bool Equals(object obj)
        {
            if (obj == null) return IsMissing;
            if (obj is JSONNode other) return IsMissing ? other.IsMissing : ReferenceEquals(node, other.node);
            return false;
        }

        public override int GetHashCode() => node == null ? 0 : node.GetHashCode();
    }
}
