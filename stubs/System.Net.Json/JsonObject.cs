// Replacement for the System.Net.Json library's JSON value (stub; the library is not on NuGet).
namespace System.Net.Json
{
    /// <summary>
    /// A named JSON value. ToString gives the value as JSON text; the name is written by the
    /// collection that holds it.
    /// </summary>
    public abstract class JsonObject
    {
        public string Name { get; set; }

        public abstract object GetValue();
    }
}
