using System.IO;
using System.Net.Json;
using System.Net.Sockets;
using WebSockets.Common;

namespace BriroZa
{
    /// <summary>
    /// Base of the IS, AV and EL services: starts the program that the setting names, and hands
    /// the page what the program reports to OZDummyMsgWnd.
    /// </summary>
    abstract class OZDummyWebSocketService : OZJsonWebSocketService
    {
        // The setting that names the program
        private readonly string _programSetting;

        protected OZDummyWebSocketService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger, string programSetting)
            : base(stream, tcpClient, header, logger)
        {
            _programSetting = programSetting;
        }

        protected override string OnCommand(string command, string key)
        {
            OZDummyMsgWnd msgWnd = MainWindow.m_DummyMsgWnd;
            switch (command)
            {
                case "run":
                    // The window has no title to be found by, so the program gets its handle, and
                    // the key that it puts in its events as their owner
                    msgWnd.AddViewerEventMap(key);
                    StartProgram(_programSetting, msgWnd.Handle + " " + key);
                    return Ok;

                case "event":
                    return ToJson(msgWnd.GetEvent(key));

                case "viewer":
                    return new JsonObjectCollection
                    {
                        new JsonStringValue("processid", msgWnd.GetViewerProcessID().ToString()),
                        new JsonStringValue("handle", msgWnd.GetViewerHandle().ToString())
                    }.ToString();

                case "close":
                    msgWnd.RemoveEvent(key);
                    return Ok;

                default:
                    throw UnknownCommand(command);
            }
        }
    }
}
