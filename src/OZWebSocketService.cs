using System;
using System.IO;
using System.Net.Json;
using System.Net.Sockets;
using WebSockets.Common;

namespace BriroZa.ozrv
{
    /// <summary>
    /// The runtime viewer service: starts the viewer with the parameters that the page posted, and
    /// hands the page what the viewer reports to OZRVMsgWnd.
    /// </summary>
    class OZWebSocketService : OZJsonWebSocketService
    {
        public OZWebSocketService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger)
            : base(stream, tcpClient, header, logger)
        {
        }

        protected override string OnCommand(string command, string key)
        {
            OZRVMsgWnd msgWnd = MainWindow.m_RVMsgWnd;
            switch (command)
            {
                case "run":
                    // The parameters posted under the key go to the viewer in a file, which the
                    // window deletes when the viewer reports its handle
                    string param = _logger.GetParam(ConnectionDetailType.HttpPost, key);
                    if (string.IsNullOrEmpty(param))
                    {
                        throw new Exception("No parameters posted for " + key);
                    }
                    string paramPath = Path.GetTempFileName();
                    File.WriteAllText(paramPath, param);
                    msgWnd.AddViewerEventMap(key);
                    StartProgram("RVProgram", "\"" + paramPath + "\"");
                    return Ok;

                case "event":
                    // A viewer that reported its handle since the last event belongs to this key
                    if (msgWnd.GetViewerHandle() != IntPtr.Zero)
                    {
                        msgWnd.AddViewerID(key, msgWnd.GetViewerHandle().ToString());
                        msgWnd.ClearViewerHandle();
                    }
                    return ToJson(msgWnd.GetEvent(key));

                case "result":
                    string result = msgWnd.GetFunctionReturnValue(key);
                    return string.IsNullOrEmpty(result) ? "{}" : result;

                case "printer":
                    JsonObjectCollection printer = new JsonObjectCollection { new JsonStringValue("printerinfo", msgWnd.GetPrinterInfo()) };
                    msgWnd.ClearPrinterInfo();
                    return printer.ToString();

                case "viewers":
                    return ToJson(msgWnd.GetViewerMap());

                case "close":
                    msgWnd.RemoveEvent(key);
                    msgWnd.RemoveViewerID(key);
                    return Ok;

                default:
                    throw UnknownCommand(command);
            }
        }
    }
}
