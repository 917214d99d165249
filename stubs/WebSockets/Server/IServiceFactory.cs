// Replacement for the WebSockets library's service factory interface (stub; the library is not on NuGet).
namespace WebSockets.Server
{
    /// <summary>
    /// Chooses the service that answers a connection.
    /// </summary>
    public interface IServiceFactory
    {
        IService CreateInstance(ConnectionDetails connectionDetails);
    }
}
