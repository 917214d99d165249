// Replacement for the WebSockets library's server (stub; the library is not on NuGet).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using WebSockets.Common;
using WebSockets.Server.Http;

namespace WebSockets.Server
{
    /// <summary>
    /// Listens on 127.0.0.1 and hands each connection, on its own thread, to the service that the
    /// factory chooses from the request header.
    /// </summary>
    public class WebServer : IDisposable
    {
        private readonly IServiceFactory _serviceFactory;
        private readonly IWebSocketLogger _logger;
        private TcpListener _listener;

        public WebServer(IServiceFactory serviceFactory, IWebSocketLogger logger)
        {
            _serviceFactory = serviceFactory;
            _logger = logger;
        }

        public void Listen(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _logger.Information(GetType(), "Server started listening on 127.0.0.1:{0}", port);
            new Thread(AcceptConnections) { IsBackground = true }.Start();
        }

        private void AcceptConnections()
        {
            try
            {
                while (true)
                {
                    TcpClient tcpClient = _listener.AcceptTcpClient();
                    new Thread(() => HandleConnection(tcpClient)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped
            }
            catch (ObjectDisposedException)
            {
                // The listener was stopped
            }
        }

        private void HandleConnection(TcpClient tcpClient)
        {
            try
            {
                using (tcpClient)
                {
                    Stream stream = tcpClient.GetStream();
                    string header = HttpHelper.ReadHttpHeader(stream);
                    Match requestLine = Regex.Match(header, @"^(\S+) (\S+)");
                    string method = requestLine.Groups[1].Value;
                    ConnectionType connectionType = ConnectionType.Unknown;
                    if (method == "GET")
                    {
                        bool upgrade = Regex.IsMatch(header, @"^Upgrade:\s*websocket\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        connectionType = upgrade ? ConnectionType.WebSocket : ConnectionType.HttpGet;
                    }
                    else if (method == "POST")
                    {
                        Match contentLength = Regex.Match(header, @"^Content-Length:\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        stream = new HttpBodyStream(stream, contentLength.Success ? long.Parse(contentLength.Groups[1].Value) : 0);
                        connectionType = ConnectionType.HttpPost;
                    }

                    ConnectionDetails connectionDetails = new ConnectionDetails(stream, tcpClient, requestLine.Groups[2].Value, connectionType, header);
                    using (IService service = _serviceFactory.CreateInstance(connectionDetails))
                    {
                        service.Respond();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(GetType(), ex);
            }
        }

        public void Dispose()
        {
            if (_listener != null)
            {
                _listener.Stop();
            }
        }
    }
}
