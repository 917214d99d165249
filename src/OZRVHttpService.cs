using System.IO;
using System.Net.Sockets;
using WebSockets.Common;
using WebSockets.Server.Http;

namespace BriroZa.ozrv
{
    /// <summary>
    /// Serves the runtime service pages: the path without its prefix, from the web root.
    /// </summary>
    class OZRVHttpService : HttpService
    {
        public OZRVHttpService(Stream stream, TcpClient tcpClient, string path, int prefixLength, string webRoot, IWebSocketLogger logger)
            : base(stream, path.Substring(prefixLength), webRoot, logger)
        {
        }
    }
}
