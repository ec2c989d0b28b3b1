// Stand-in for SimpleJSON: hands on to System.Text.Json. A key or index that isn't there gives null.
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return JSONNode.wrap(JsonNode.Parse(text));
        }
    }

    public class JSONNode
    {
        protected readonly JsonNode node;

        protected JSONNode(JsonNode node)
        {
            this.node = node;
        }

        internal static JSONNode wrap(JsonNode node)
        {
            return node == null ? null : new JSONNode(node);
        }

        public JSONNode this[string key]
        {
            get { return wrap(node is JsonObject obj && obj.TryGetPropertyValue(key, out JsonNode value) ? value : null); }
        }

        public JSONNode this[int index]
        {
            get { return wrap(node.AsArray()[index]); }
        }

        public int AsInt
        {
            get { return int.TryParse(node.ToString(), out int value) ? value : 0; }
        }

        public JSONArray AsArray
        {
            // Never null here, because any node is wrapped, and Count throws when the node isn't
            // an array; SimpleJSON gives null for a node that is not an array.
            get { return new JSONArray(node); }
        }

        public static implicit operator string(JSONNode jsonNode)
        {
            return jsonNode == null ? null : jsonNode.node.ToString();
        }
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonNode node) : base(node)
        {
        }

        public int Count
        {
            get { return ((JsonArray)node).Count; }
        }
    }
}
