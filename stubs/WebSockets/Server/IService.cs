// Replacement for the WebSockets library's service interface (stub; the library is not on NuGet).
using System;

namespace WebSockets.Server
{
    /// <summary>
    /// Answers one connection.
    /// </summary>
    public interface IService : IDisposable
    {
        void Respond();
    }
}
