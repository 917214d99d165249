using System.IO;
using System.Net.Sockets;
using WebSockets.Common;

namespace BriroZa.ozel
{
    /// <summary>
    /// The EL service: runs ELProgram and relays its events.
    /// </summary>
    class OZELWebSocketService : OZDummyWebSocketService
    {
        public OZELWebSocketService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger)
            : base(stream, tcpClient, header, logger, "ELProgram")
        {
        }
    }
}
