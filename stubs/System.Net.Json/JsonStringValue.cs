// Replacement for the System.Net.Json library's string value (stub; the library is not on NuGet).
using Newtonsoft.Json;

namespace System.Net.Json
{
    /// <summary>
    /// A named JSON string.
    /// </summary>
    public class JsonStringValue : JsonObject
    {
        private readonly string _value;

        public JsonStringValue(string name, string value)
        {
            Name = name;
            _value = value;
        }

        public override object GetValue()
        {
            return _value;
        }

        public override string ToString()
        {
            return JsonConvert.ToString(_value);
        }
    }
}
