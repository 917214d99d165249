/*
 * Keeps per-connection text parameters in memory and writes timestamped trace lines to a
 * per-session log file in the temp directory. Parameters are grouped by connection detail type and
 * then by id, and every access locks the shared map. Reading a parameter returns it and removes
 * it, so each value is consumed once. Each log call points the process-wide Trace listeners at
 * this instance's file writer before writing and flushing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using WebSockets.Common;

namespace BriroZa
{
    internal class WebSocketLogger : IWebSocketLogger
    {

        /// <summary>
        /// Maps each ConnectionDetailType to a Dictionary of id to accumulated text; it also serves
        /// as the lock object for all parameter methods.
        /// </summary>
        private Hashtable m_eventMap = new Hashtable();
        public TextWriterTraceListener m_traceListener;
        public WebSocketLogger()
        {
            // Naming the file after the session id, e.g. briroza_1.log for session 1, keeps
            // sessions apart; File.CreateText replaces any existing file of that name.
            int sessionId = Process.GetCurrentProcess().SessionId;
            string fileName = string.Format("briroza_{0}.log", sessionId);
            m_traceListener = new TextWriterTraceListener(File.CreateText(Path.GetTempPath() + fileName));
        }
        /// <summary>
        /// Appends rather than replaces, so AddParam(t, "a", "x") followed by AddParam(t, "a", "y")
        /// leaves "xy" under "a".
        /// </summary>
        public void AddParam(ConnectionDetailType type, string id, string strParam)
        {
            lock (m_eventMap)
            {
                Dictionary<string, string> dictionary;
                if (m_eventMap.ContainsKey(type))
                {
                    dictionary = (Dictionary<string, string>)m_eventMap[type];
                    if (dictionary.ContainsKey(id))
                    {
                        dictionary[id] += strParam;
                    }
                    else
                    {
                        dictionary.Add(id, strParam);
                    }
                }
                else
                {
                    dictionary = new Dictionary<string, string>();
                    dictionary.Add(id, strParam);
                    m_eventMap.Add(type, dictionary);
                }
            }
        }

        /// <summary>
        /// Returns string.Empty when either the type or the id is absent, so callers cannot tell a
        /// missing entry from an empty one.
        /// </summary>
        public string GetParam(ConnectionDetailType type, string id)
        {
            lock (m_eventMap)
            {
                if (m_eventMap.ContainsKey(type))
                {
                    Dictionary<string, string> dictionary = (Dictionary<string, string>)m_eventMap[type];
                    if (dictionary.ContainsKey(id))
                    {
                        string result = dictionary[id];
                        // Removing on read means a second GetParam for the same id returns
                        // string.Empty until AddParam is called again.
                        dictionary.Remove(id);
                        return result;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Only clears an existing entry; an unknown type or id is left absent rather than created.
        /// </summary>
        public void ResetParam(ConnectionDetailType type, string id)
        {
            lock (m_eventMap)
            {
                if (m_eventMap.ContainsKey(type))
                {
                    Dictionary<string, string> dictionary = (Dictionary<string, string>)m_eventMap[type];
                    if (dictionary.ContainsKey(id))
                    {
                        dictionary[id] = string.Empty;
                    }
                }
            }
        }

        public void Information(Type type, string format, params object[] args)
        {
            // Prefixes the format with local time as year-month-day
            // hours:minutes:seconds:milliseconds.
            format = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + " :  " + format;
            lock (m_traceListener)
            {
                // Trace.Listeners is process-wide, so this removes every other registered listener
                // and leaves output going only to this file.
                Trace.Listeners.Clear();    // clears all existing trace listeners
                Trace.Listeners.Add(m_traceListener);           // set desired trace listener
                Trace.TraceInformation(format, args);
                Trace.Flush();              // flush output
            }
        }

        public void Warning(Type type, string format, params object[] args)
        {
            format = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + " :  " + format;
            lock (m_traceListener)
            {
                Trace.Listeners.Clear();    // clears all existing trace listeners
                Trace.Listeners.Add(m_traceListener);           // set desired trace listener
                Trace.TraceWarning(format, args);
                Trace.Flush();              // flush output
            }
        }

        public void Error(Type type, string format, params object[] args)
        {
            format = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + " :  " + format;
            lock (m_traceListener)
            {
                Trace.Listeners.Clear();    // clears all existing trace listeners
                Trace.Listeners.Add(m_traceListener);           // set desired trace listener
                Trace.TraceError(format, args);
                Trace.Flush();              // flush output
            }
        }

        public void Error(Type type, Exception exception)
        {
            // Passing the message as an argument rather than as the format keeps braces in it from
            // being read as placeholders; only the message is written, not the stack trace.
            Error(type, "{0}", new object[] { exception.Message });
        }
    }
}
