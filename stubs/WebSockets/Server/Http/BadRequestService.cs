// Replacement for the WebSockets library's bad request service (stub; the library is not on NuGet).
using System.IO;
using WebSockets.Common;

namespace WebSockets.Server.Http
{
    /// <summary>
    /// Answers a request that no other service takes with 400.
    /// </summary>
    public class BadRequestService : IService
    {
        private readonly Stream _stream;
        private readonly string _header;
        private readonly IWebSocketLogger _logger;

        public BadRequestService(Stream stream, string header, IWebSocketLogger logger)
        {
            _stream = stream;
            _header = header;
            _logger = logger;
        }

        public void Respond()
        {
            _logger.Warning(GetType(), "Bad request: {0}", _header.Split('\r')[0]);
            HttpHelper.WriteHttpHeader("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close", _stream);
        }

        public void Dispose()
        {
        }
    }
}
