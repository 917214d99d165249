using System.IO;
using System.Net.Sockets;
using WebSockets.Common;
using WebSockets.Server.Http;

namespace BriroZa.ozis
{
    /// <summary>
    /// Serves the IS service pages: the path without its prefix, from the web root.
    /// </summary>
    class OZISHttpService : HttpService
    {
        public OZISHttpService(Stream stream, TcpClient tcpClient, string path, int prefixLength, string webRoot, IWebSocketLogger logger)
            : base(stream, path.Substring(prefixLength), webRoot, logger)
        {
        }
    }
}
