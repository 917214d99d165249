using System.IO;
using System.Net.Sockets;
using WebSockets.Common;

namespace BriroZa.ozis
{
    /// <summary>
    /// The IS service: runs ISProgram and relays its events.
    /// </summary>
    class OZISWebSocketService : OZDummyWebSocketService
    {
        public OZISWebSocketService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger)
            : base(stream, tcpClient, header, logger, "ISProgram")
        {
        }
    }
}
