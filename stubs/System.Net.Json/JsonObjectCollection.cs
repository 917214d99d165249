// Replacement for the System.Net.Json library's JSON object (stub; the library is not on NuGet).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace System.Net.Json
{
    /// <summary>
    /// A JSON object: its members in the order they were added.
    /// </summary>
    public class JsonObjectCollection : JsonObject, IEnumerable<JsonObject>
    {
        private readonly List<JsonObject> _members = new List<JsonObject>();

        public void Add(JsonObject member)
        {
            _members.Add(member);
        }

        /// <summary>
        /// The member with the name, or null when there is none.
        /// </summary>
        public JsonObject this[string name]
        {
            get { return _members.FirstOrDefault(member => member.Name == name); }
        }

        public override object GetValue()
        {
            return _members;
        }

        public override string ToString()
        {
            return "{" + string.Join(",", _members.Select(member => JsonConvert.ToString(member.Name) + ":" + member)) + "}";
        }

        public IEnumerator<JsonObject> GetEnumerator()
        {
            return _members.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
