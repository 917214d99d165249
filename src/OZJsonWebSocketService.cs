using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Json;
using System.Net.Sockets;
using WebSockets.Common;
using WebSockets.Server.WebSocket;

namespace BriroZa
{
    /// <summary>
    /// Base of the services' WebSocket connections: each text message is one JSON object
    /// {"command": "...", "key": "..."}, answered with one JSON object. A failure is answered with
    /// {"error": "..."} and the connection stays open.
    /// </summary>
    abstract class OZJsonWebSocketService : WebSocketService
    {
        // The reply to a command that succeeded and returns nothing.
        protected static readonly string Ok = new JsonObjectCollection { new JsonStringValue("result", "ok") }.ToString();

        // The logger used to produce log output.
        protected readonly IWebSocketLogger _logger;

        protected OZJsonWebSocketService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger)
            : base(stream, tcpClient, header, logger)
        {
            _logger = logger;
        }

        protected override void OnTextFrame(string text)
        {
            string reply;
            try
            {
                JsonObjectCollection message = (JsonObjectCollection)new JsonTextParser().Parse(text);
                JsonObject command = message["command"];
                JsonObject key = message["key"];
                if (key == null)
                {
                    throw new Exception("The message has no key.");
                }
                reply = OnCommand(command == null ? null : (string)command.GetValue(), (string)key.GetValue());
            }
            catch (Exception ex)
            {
                _logger.Error(GetType(), ex);
                reply = new JsonObjectCollection { new JsonStringValue("error", ex.Message) }.ToString();
            }
            Send(reply);
        }

        /// <summary>
        /// Carries out one command for a key.
        /// </summary>
        /// <returns>The reply as JSON text.</returns>
        protected abstract string OnCommand(string command, string key);

        /// <summary>
        /// The reply to an unknown command.
        /// </summary>
        protected static Exception UnknownCommand(string command)
        {
            return new Exception("Unknown command: " + command);
        }

        /// <summary>
        /// Starts the program that the setting names.
        /// </summary>
        protected void StartProgram(string setting, string arguments)
        {
            string program = ConfigurationManager.AppSettings[setting];
            _logger.Information(GetType(), "Starting {0} {1}", program, arguments);
            Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
        }

        /// <summary>
        /// A map of keys to handles as a JSON object, read under its lock.
        /// </summary>
        protected static string ToJson(Dictionary<string, string> map)
        {
            JsonObjectCollection reply = new JsonObjectCollection();
            lock (map)
            {
                foreach (KeyValuePair<string, string> entry in map)
                {
                    reply.Add(new JsonStringValue(entry.Key, entry.Value));
                }
            }
            return reply.ToString();
        }

        /// <summary>
        /// An event object as JSON text, or {} when there is none.
        /// </summary>
        protected static string ToJson(object eventObject)
        {
            return eventObject == null ? "{}" : eventObject.ToString();
        }
    }
}
