// Replacement for the WebSockets library's logger interface (stub; the library is not on NuGet).
using System;

namespace WebSockets.Common
{
    /// <summary>
    /// Logs what the server does, and keeps the parameters that clients post.
    /// </summary>
    public interface IWebSocketLogger
    {
        void AddParam(ConnectionDetailType type, string id, string strParam);
        string GetParam(ConnectionDetailType type, string id);
        void ResetParam(ConnectionDetailType type, string id);
        void Information(Type type, string format, params object[] args);
        void Warning(Type type, string format, params object[] args);
        void Error(Type type, string format, params object[] args);
        void Error(Type type, Exception exception);
    }
}
