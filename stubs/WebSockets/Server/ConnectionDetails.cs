// Replacement for the WebSockets library's connection details (stub; the library is not on NuGet).
using System.IO;
using System.Net.Sockets;

namespace WebSockets.Server
{
    /// <summary>
    /// A connection as the server read it: its stream, its client and its request header.
    /// </summary>
    public class ConnectionDetails
    {
        public Stream Stream { get; private set; }
        public TcpClient TcpClient { get; private set; }
        public ConnectionType ConnectionType { get; private set; }
        public string Path { get; private set; }
        public string Header { get; private set; }

        public ConnectionDetails(Stream stream, TcpClient tcpClient, string path, ConnectionType connectionType, string header)
        {
            Stream = stream;
            TcpClient = tcpClient;
            Path = path;
            ConnectionType = connectionType;
            Header = header;
        }
    }
}
