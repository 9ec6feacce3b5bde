// Stand-in for Silverlight's System.Json (JsonValue, JsonObject, JsonArray, JsonPrimitive), a thin layer over System.Text.Json.Nodes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using Nodes = System.Text.Json.Nodes;

namespace System.Json
{
    public abstract class JsonValue : IEnumerable
    {
        static readonly JsonSerializerOptions writeOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        internal readonly Nodes.JsonNode Node;
        internal JsonValue(Nodes.JsonNode node) { Node = node; }

        public static JsonValue Parse(string jsonString)
        {
            if (jsonString == null) throw new ArgumentNullException(nameof(jsonString));
            return Wrap(Nodes.JsonNode.Parse(jsonString));
        }

        internal static JsonValue Wrap(Nodes.JsonNode node)
        {
            if (node == null) return null;
            if (node is Nodes.JsonObject) return new JsonObject(node);
            if (node is Nodes.JsonArray) return new JsonArray(node);
            return new JsonPrimitive(node);
        }

        public virtual JsonValue this[string key] { get { throw new InvalidOperationException(); } }

        public override string ToString() { return Node.ToJsonString(writeOptions); }

        IEnumerator IEnumerable.GetEnumerator() { return Items().GetEnumerator(); }

        internal virtual IEnumerable Items() { throw new InvalidOperationException(); }
    }

    public class JsonObject : JsonValue, IEnumerable<KeyValuePair<string, JsonValue>>
    {
        internal JsonObject(Nodes.JsonNode node) : base(node) { }
        Nodes.JsonObject Obj { get { return (Nodes.JsonObject)Node; } }
        public override JsonValue this[string key]
        {
            get { if (!Obj.TryGetPropertyValue(key, out var v)) throw new KeyNotFoundException(key); return Wrap(v); }
        }
        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator()
        {
            foreach (var p in Obj) yield return new KeyValuePair<string, JsonValue>(p.Key, Wrap(p.Value));
        }
        internal override IEnumerable Items() { using (var e = GetEnumerator()) while (e.MoveNext()) yield return e.Current; }
    }

    public class JsonArray : JsonValue, IEnumerable<JsonValue>
    {
        internal JsonArray(Nodes.JsonNode node) : base(node) { }
        Nodes.JsonArray Arr { get { return (Nodes.JsonArray)Node; } }
        public IEnumerator<JsonValue> GetEnumerator() { foreach (var n in Arr) yield return Wrap(n); }
        internal override IEnumerable Items() { using (var e = GetEnumerator()) while (e.MoveNext()) yield return e.Current; }
    }

    public class JsonPrimitive : JsonValue
    {
        internal JsonPrimitive(Nodes.JsonNode node) : base(node) { }
    }
}
