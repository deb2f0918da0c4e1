// Stand-in for the SimpleJSON library's JSONNode, JSONArray and JSONObject: read-only nodes over
// a parsed document; the parsing itself is handed to System.Text.Json.
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    /// <summary>
    /// Wraps each value of a document parsed by System.Text.Json in a node that can only be read,
    /// unlike SimpleJSON, whose nodes can also be set through their indexers and extended.
    /// </summary>
    public class JSONNode
    {
        protected readonly JsonElement _element;

        internal JSONNode(JsonElement element)
        {
            _element = element;
        }

        public static JSONNode Parse(string aJSON)
        {
            using (JsonDocument document = JsonDocument.Parse(aJSON))
            {
                return Wrap(document.RootElement.Clone());
            }
        }

        private static JSONNode Wrap(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    return new JSONObject(element);
                case JsonValueKind.Array:
                    return new JSONArray(element);
                default:
                    return new JSONNode(element);
            }
        }

        /// <summary>
        /// A missing key gives an empty node, which reads as 0.
        /// </summary>
        public JSONNode this[string aKey] =>
            _element.ValueKind == JsonValueKind.Object && _element.TryGetProperty(aKey, out JsonElement value) ? Wrap(value) : new JSONNode(default);

        public JSONNode this[int aIndex] => Wrap(_element[aIndex]);

        public int Count
        {
            get
            {
                switch (_element.ValueKind)
                {
                    case JsonValueKind.Array:
                        return _element.GetArrayLength();
                    case JsonValueKind.Object:
                        int count = 0;
                        foreach (JsonProperty property in _element.EnumerateObject())
                        {
                            count++;
                        }
                        return count;
                    default:
                        return 0;
                }
            }
        }

        public JSONArray AsArray => this as JSONArray;

        public JSONObject AsObject => this as JSONObject;

        public int AsInt
        {
            get
            {
                switch (_element.ValueKind)
                {
                    case JsonValueKind.Number:
                        return (int)_element.GetDouble();
                    case JsonValueKind.String:
                        double.TryParse(_element.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double number);
                        return (int)number;
                    default:
                        return 0;
                }
            }
        }
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonElement element) : base(element) { }
    }

    public class JSONObject : JSONNode
    {
        internal JSONObject(JsonElement element) : base(element) { }
    }
}
