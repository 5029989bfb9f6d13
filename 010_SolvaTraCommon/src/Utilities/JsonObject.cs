using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// A JSON object read from a REST response, with forgiving typed reads.
    /// </summary>
    public class JsonObject
    {
        private readonly JObject _data;

        public JsonObject(JObject data)
        {
            _data = data ?? new JObject();
        }

        public JToken this[string key]
        {
            get { return _data[key]; }
        }

        /// <summary>
        /// Reads one JSON object. Text before the first '{' (such as the "throw ...;" guard some
        /// servers put in front of JSON) is skipped; an empty body gives null.
        /// </summary>
        public static JsonObject Deserialize(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                string text = reader.ReadToEnd();
                int start = text.IndexOf('{');
                if (start < 0)
                {
                    return null;
                }

                using (var jsonReader = new JsonTextReader(new StringReader(text.Substring(start))) { DateParseHandling = DateParseHandling.None })
                {
                    return new JsonObject(JObject.Load(jsonReader));
                }
            }
        }

        /// <summary>
        /// The number under key, or defaultValue when it is missing, null or not a number.
        /// </summary>
        public long TryGetLong(string key, long defaultValue = 0)
        {
            JToken token = _data[key];
            long value;
            if (token == null || token.Type == JTokenType.Null || !long.TryParse(token.ToString(), out value))
            {
                return defaultValue;
            }

            return value;
        }

        /// <summary>
        /// The text under key; a missing or null value gives null, or an empty string when
        /// emptyIfMissing is set.
        /// </summary>
        public string TryGetString(string key, bool emptyIfMissing = false)
        {
            JToken token = _data[key];
            if (token == null || token.Type == JTokenType.Null)
            {
                return emptyIfMissing ? string.Empty : null;
            }

            return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
        }

        public override string ToString()
        {
            return _data.ToString(Formatting.None);
        }
    }
}
