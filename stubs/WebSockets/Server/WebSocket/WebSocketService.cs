// Replacement for the WebSockets library's WebSocket service (stub; the library is not on NuGet).
// Framing is handed on to System.Net.WebSockets.WebSocketProtocol.
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using WebSockets.Common;
using WebSockets.Server.Http;

namespace WebSockets.Server.WebSocket
{
    /// <summary>
    /// Does the handshake of a WebSocket connection and then reads messages until the client
    /// closes, handing each text message to OnTextFrame.
    /// </summary>
    public class WebSocketService : IService
    {
        private readonly Stream _stream;
        private readonly string _header;
        private readonly IWebSocketLogger _logger;
        private System.Net.WebSockets.WebSocket _webSocket;

        public WebSocketService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger)
        {
            _stream = stream;
            _header = header;
            _logger = logger;
        }

        public void Respond()
        {
            string key = Regex.Match(_header, @"^Sec-WebSocket-Key:\s*(\S+)", RegexOptions.IgnoreCase | RegexOptions.Multiline).Groups[1].Value;
            string accept;
            using (SHA1 sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            }
            HttpHelper.WriteHttpHeader("HTTP/1.1 101 Switching Protocols\r\nConnection: Upgrade\r\nUpgrade: websocket\r\nSec-WebSocket-Accept: " + accept, _stream);

            _webSocket = WebSocketProtocol.CreateFromStream(_stream, true, null, TimeSpan.FromSeconds(30));
            byte[] buffer = new byte[8192];
            MemoryStream message = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult result = _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        OnTextFrame(Encoding.UTF8.GetString(message.ToArray()));
                    }
                    message.SetLength(0);
                }
            }
        }

        protected virtual void OnTextFrame(string text)
        {
        }

        protected void Send(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            _webSocket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        public void Dispose()
        {
            if (_webSocket != null)
            {
                _webSocket.Dispose();
            }
        }
    }
}
