// Replacement for the WebSockets library's parameter kinds (stub; the library is not on NuGet).
namespace WebSockets.Common
{
    /// <summary>
    /// The kind of connection that posted a parameter.
    /// </summary>
    public enum ConnectionDetailType
    {
        HttpPost
    }
}
