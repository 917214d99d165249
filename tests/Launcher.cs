using System;
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace BriroZa.Tests
{
    /// <summary>
    /// The requests that a page makes to the program that runs in this process (ProgramCollection).
    /// </summary>
    static class Launcher
    {
        /// <summary>
        /// The one logger that the program made: a second one cannot open the log file.
        /// </summary>
        internal static WebSocketLogger Logger
        {
            get { return (WebSocketLogger)typeof(OZRVMsgWnd).GetField("_logger", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MainWindow.m_RVMsgWnd); }
        }

        internal static readonly int Port = Convert.ToInt32(ConfigurationManager.AppSettings["Port"]);

        /// <summary>
        /// Sends a raw HTTP request and returns the whole response.
        /// </summary>
        internal static string Request(int port, string request)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(request);
                client.GetStream().Write(bytes, 0, bytes.Length);
                return new StreamReader(client.GetStream(), Encoding.UTF8).ReadToEnd();
            }
        }

        /// <summary>
        /// Posts the parameters of a key, as a page does before it runs the viewer.
        /// </summary>
        internal static string Post(string key, string body)
        {
            return Request(Port, "POST /" + key + " HTTP/1.1\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body);
        }

        /// <summary>
        /// A WebSocket message: a command for a key.
        /// </summary>
        internal static string Command(string command, string key)
        {
            return "{\"command\":\"" + command + "\",\"key\":\"" + key + "\"}";
        }

        /// <summary>
        /// Sends the messages one by one on one WebSocket connection to the path, and returns the
        /// reply to each.
        /// </summary>
        internal static string[] Ask(string path, params string[] messages)
        {
            using (ClientWebSocket socket = new ClientWebSocket())
            {
                socket.ConnectAsync(new Uri("ws://127.0.0.1:" + Port + path), CancellationToken.None).Wait();
                string[] replies = new string[messages.Length];
                byte[] buffer = new byte[65536];
                for (int i = 0; i < messages.Length; i++)
                {
                    socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(messages[i])), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                    WebSocketReceiveResult result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    replies[i] = Encoding.UTF8.GetString(buffer, 0, result.Count);
                }
                socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
                return replies;
            }
        }

        /// <summary>
        /// Waits for the viewer stand-in to log a text, and returns its log.
        /// </summary>
        internal static string ViewerLogWith(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "viewer.log");
            for (int i = 0; i < 100; i++)
            {
                string log = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
                if (log.Contains(text))
                {
                    return log;
                }
                Thread.Sleep(100);
            }
            return null;
        }
    }
}
