using System.IO;
using System.Net.Sockets;
using WebSockets.Common;
using WebSockets.Server.Http;

namespace BriroZa.ozad
{
    /// <summary>
    /// Serves the AD service pages: the path without its prefix, from the web root.
    /// </summary>
    class OZADHttpService : HttpService
    {
        public OZADHttpService(Stream stream, TcpClient tcpClient, string path, int prefixLength, string webRoot, IWebSocketLogger logger)
            : base(stream, path.Substring(prefixLength), webRoot, logger)
        {
        }
    }
}
