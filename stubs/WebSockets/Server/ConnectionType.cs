// Replacement for the WebSockets library's connection kinds (stub; the library is not on NuGet).
namespace WebSockets.Server
{
    /// <summary>
    /// What a client asked for in its request header.
    /// </summary>
    public enum ConnectionType
    {
        WebSocket,
        HttpGet,
        HttpPost,
        Unknown
    }
}
