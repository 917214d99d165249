// Replacement for the System.Net.Json library's parser (stub; the library is not on NuGet).
// Parsing is handed on to Newtonsoft.Json.
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Net.Json
{
    /// <summary>
    /// Parses JSON text: an object becomes a JsonObjectCollection, any other value a
    /// JsonStringValue with its text.
    /// </summary>
    public class JsonTextParser
    {
        public JsonObject Parse(string text)
        {
            return Convert(null, JToken.Parse(text));
        }

        private static JsonObject Convert(string name, JToken token)
        {
            JObject jsonObject = token as JObject;
            if (jsonObject == null)
            {
                JValue value = token as JValue;
                return new JsonStringValue(name, value != null ? System.Convert.ToString(value.Value, CultureInfo.InvariantCulture) : token.ToString(Formatting.None));
            }

            JsonObjectCollection collection = new JsonObjectCollection { Name = name };
            foreach (JProperty property in jsonObject.Properties())
            {
                collection.Add(Convert(property.Name, property.Value));
            }
            return collection;
        }
    }
}
