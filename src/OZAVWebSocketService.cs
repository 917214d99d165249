using System.IO;
using System.Net.Sockets;
using WebSockets.Common;

namespace BriroZa.ozav
{
    /// <summary>
    /// The AV service: runs AVProgram and relays its events.
    /// </summary>
    class OZAVWebSocketService : OZDummyWebSocketService
    {
        public OZAVWebSocketService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger)
            : base(stream, tcpClient, header, logger, "AVProgram")
        {
        }
    }
}
