/*
 * Answers the AD page's JSON commands from the handle records of the shared window in
 * MainWindow.m_ADMsgWnd. Any other command, or none, throws, and the base class sends the
 * exception's message back as an error reply.
 */
using System.IO;
using System.Net.Json;
using System.Net.Sockets;
using WebSockets.Common;

namespace BriroZa.ozad
{
    /// <summary>
    /// The AD service: hands the page the handles that the AD programs register with OZADMsgWnd.
    /// </summary>
    class OZADWebSocketService : OZJsonWebSocketService
    {
        public OZADWebSocketService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger)
            : base(stream, tcpClient, header, logger)
        {
        }

        protected override string OnCommand(string command, string key)
        {
            OZADMsgWnd msgWnd = MainWindow.m_ADMsgWnd;
            switch (command)
            {
                case "ad":
                    // The single member holds whatever GetAdID returns for the key, written as a
                    // JSON string.
                    return new JsonObjectCollection { new JsonStringValue("handle", msgWnd.GetAdID(key)) }.ToString();

                case "ads":
                    return ToJson(msgWnd.GetAdMap());

                case "remove":
                    msgWnd.RemoveAdID(key);
                    return Ok;

                default:
                    throw UnknownCommand(command);
            }
        }
    }
}
