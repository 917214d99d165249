/*
 * Receives data that another process sends to this hidden window through WM_COPYDATA and holds it
 * until callers poll for it. WndProc reads the tag in dwData to pick how the payload is decoded: a
 * process ID and parameter file path, printer info, a viewer window handle, events in two layouts,
 * JSON function results, or an exit notice. Events go into a queue per key in m_eventMap and are
 * taken out one at a time with GetEvent. Function results go into m_funcMap and are taken out with
 * GetFunctionReturnValue. Length-prefixed payloads are read with readInt and readString, which
 * expect big-endian integers and big-endian UTF-16 text.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.IO;
using System.Net.Json;
using System.Text;
using System;
using WebSockets.Common;

namespace BriroZa
{
    /// <summary>
    /// Minimized form whose window handle is the target that sending processes pass to SendMessage;
    /// its message loop runs WndProc, and other threads read the maps it fills under locks.
    /// </summary>
    public class OZRVMsgWnd : Form
    {
        /// <summary>
        /// Managed copy of the Win32 COPYDATASTRUCT that WM_COPYDATA's lParam points to; dwData is
        /// the tag that WndProc switches on, and cbData gives the byte count at lpData.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public System.IntPtr dwData;    // 가짜 인수
            public int cbData;       // 크기
            public System.IntPtr lpData;    // 데이터
        }

        /// <summary>
        /// Win32 message ID of WM_COPYDATA; no other message is handled here.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;

        #region Definitions for SETCOPYSTRUCT
        // SetCopyStruct에서 사용하는 인수들
        private const short CCDEVICENAME = 1024;
        #endregion Definitions for SETCOPYSTRUCT

        /// <summary>
        /// Event key to a Queue of JsonObjectCollection events; written in WndProc on the message
        /// thread and read by GetEvent, so every access locks the table.
        /// </summary>
        private System.Collections.Hashtable m_eventMap = new System.Collections.Hashtable();

        /// <summary>
        /// Event key to the raw JSON string of a function result (tag 1001); each entry is removed
        /// when it is read.
        /// </summary>
        private System.Collections.Hashtable m_funcMap = new System.Collections.Hashtable();
        /// <summary>
        /// Process ID string to viewer handle string, kept by AddViewerID and RemoveViewerID.
        /// </summary>
        private Dictionary<string, string> m_viewerMap = new Dictionary<string, string>();

        /// <summary>
        /// Viewer window handle, set from tag 101 and cleared to zero by ClearViewerHandle.
        /// </summary>
        private System.IntPtr m_wndViewerHandle = System.IntPtr.Zero;

        /// <summary>
        /// Path of a parameter file received with tag 501; SetViewerHandle deletes it and then
        /// empties this field.
        /// </summary>
        private string m_strParamPath = "";

        /// <summary>
        /// Printer info text received with tag 502.
        /// </summary>
        private string m_strPrinterInfo = "";

        /// <summary>
        /// Process ID received with tag 501.
        /// </summary>
        public int m_dwProcessID;

        /// <summary>
        /// Fixed layout that the sender writes for tags 1 and 200: one command, twenty parameters
        /// and the event key. Each field is an inline buffer of 1024 characters (CCDEVICENAME), so
        /// the sender must use exactly this layout and character set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct COPYSTRVU_
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string command;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param3;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param4;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param5;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param6;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param7;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param8;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param9;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param10;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param11;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param12;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param13;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param14;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param15;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param16;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param17;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param18;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param19;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string param20;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string strEventKey;
        }

        /* Asynchronous Edition: Logger */
        IWebSocketLogger _logger;

        /// <summary>
        /// Must be called before GetEvent or SetViewerHandle, because both write to _logger with no
        /// null check.
        /// </summary>
        public void setLogger(IWebSocketLogger logger)
        {
            this._logger = logger;
        }
        /* Asynchronous Edition: Logger */
        /*
         * Designer에서 자동으로 생성해주는 Component
         */
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Disposes the components.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads four bytes as a big-endian signed 32-bit integer, advancing the stream by four.
        /// </summary>
        public int readInt(MemoryStream stream)
        {
            byte[] buf = new byte[4];

            stream.Read(buf, 0, 4);

            // Example: bytes 00 00 01 2C give 0x12C = 300; FF FF FF FF gives -1.
            return (((buf[0] & 0xff) << 24) + ((buf[1] & 0xff) << 16) + ((buf[2] & 0xff) << 8) + (buf[3] & 0xff));
        }

        /// <summary>
        /// Reads a string written as a big-endian char count followed by two bytes per char, high
        /// byte first.
        /// </summary>
        public string readString(MemoryStream stream)
        {
            int numberOfChars;
            byte[] bytearray;

            numberOfChars = readInt(stream) ;

            // A count of -1 marks a null string, which is returned as the literal text "<NULL>"
            // and not as null.
            if (numberOfChars == -1)
                return "<NULL>";
            if (numberOfChars < -1)
                throw (new Exception( "A malformed string has been read in a data input stream."));
            // Rejects a count larger than the number of whole chars left in the stream, so the
            // buffer allocation cannot exceed what remains.
            if (numberOfChars > (stream.Length - stream.Position) / 2)
                throw (new Exception( "A malformed string has been read in a data input stream."));

            // Example: bytes 00 00 00 02 00 41 00 42 give a count of 2, then the pairs 00 41 and
            // 00 42 give "AB".
            bytearray = new byte[numberOfChars * 2];
            stream.Read(bytearray, 0, numberOfChars * 2);

            int ch1;
            int ch2;

            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < numberOfChars; i++)
            {
                ch1 = bytearray[(i * 2) + 0] & 0xff;
                ch2 = bytearray[(i * 2) + 1] & 0xff;
                if ((ch1 | ch2) < 0)
                    throw (new Exception( "A malformed string has been read in a data input stream."));
                // Joins the pair high byte first, so 0xAC 0x00 becomes U+AC00.
                strBuilder.Append((char)((ch1 << 8) + (ch2 << 0)));
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Takes the stored result for the key and removes it, so a second call returns "" until
        /// WndProc stores another result with tag 1001.
        /// </summary>
        public string GetFunctionReturnValue(string strViewerHandle)
        {
            string strFunctionResult = "";
            lock (m_funcMap)
            {
                if (m_funcMap.ContainsKey(strViewerHandle) == true)
                {
                    strFunctionResult = (string)m_funcMap[strViewerHandle];
                    // Removing the entry lets WndProc accept a new result for this key, because it
                    // ignores results for keys that already have one.
                    m_funcMap.Remove(strViewerHandle);
                }
                else
                {
                    strFunctionResult = "";
                }
            }

            return strFunctionResult;
        }

        /// <summary>
        /// Creates an empty queue for the key if none exists; an existing queue and its pending
        /// events are kept.
        /// </summary>
        public void AddViewerEventMap(string strViewerHandle)
        {
            System.Collections.Queue refQueue;

            lock (m_eventMap)
            {
                if (m_eventMap.ContainsKey(strViewerHandle) == false)
                {
                    refQueue = new System.Collections.Queue();
                    m_eventMap.Add(strViewerHandle, refQueue);
                }
            }
        }

        /// <summary>
        /// Returns the oldest pending event for the key, or null when its queue is empty.
        /// </summary>
        public Object GetEvent(string strViewerHandle)
        {
            System.Collections.Queue refQueue;
            Object refEvent;

            lock (m_eventMap)
            {
                // A key with no queue, never added or already removed by RemoveEvent or an
                // OZExitCommandEx message, makes this throw rather than return null.
                if (m_eventMap.ContainsKey(strViewerHandle) == true)
                {
                    refQueue = (System.Collections.Queue)m_eventMap[strViewerHandle];
                    if (refQueue.Count > 0)
                    {
                        _logger.Information(this.GetType(), "!!!!!!!!event queue pop!!!!!!!!!!!!!!!!!1");
                        refEvent = refQueue.Dequeue();
                    }
                    else
                        refEvent = null;
                }
                else
                    throw new Exception("error");
            }

            return refEvent;
        }

        /// <summary>
        /// Drops the key's queue along with any events not yet read; GetEvent for that key throws
        /// afterward.
        /// </summary>
        public void RemoveEvent(string strViewerHandle)
        {
            lock (m_eventMap)
            {
                m_eventMap.Remove(strViewerHandle);
            }
        }

        public int GetViewerProcessID()
        {
            return m_dwProcessID;
        }
        /// Viewer의 윈도우 Handle을 리턴
        /// ㄴWinForm은 Control.Handle로 구할 수 있음
        /// ㄴMFC는 CWnd::m_hWnd로 구할 수 있음
        public System.IntPtr GetViewerHandle()
        {
            return m_wndViewerHandle;
        }
        /// Viewer의 윈도우 Handle을 설정함
        public void SetViewerHandle(System.IntPtr wndViewer)
        {
            // Logs whether a zero handle is being set; a zero handle is still stored.
            if (wndViewer == System.IntPtr.Zero)
            {
                _logger.Information(this.GetType(), "SetViewer Handle is null");
            }
            else
            {
                _logger.Information(this.GetType(), "SetViewer Handle");
            }
            m_wndViewerHandle = wndViewer;
            
            // The parameter file path from tag 501 is used once: setting a handle deletes the file
            // if allowed, then clears the path either way.
            if (!string.IsNullOrEmpty(m_strParamPath))
            {
                // Only a file directly in the temp folder, where the service writes the parameters, is deleted
                if (File.Exists(m_strParamPath) && string.Equals(Path.GetDirectoryName(Path.GetFullPath(m_strParamPath)), Path.GetFullPath(Path.GetTempPath()).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                {
                    // GetTempPath ends with a separator while GetDirectoryName does not, which is
                    // why TrimEnd is applied before the comparison. A file in a subfolder of temp
                    // has a longer directory, so it fails the comparison and is kept.
                    File.Delete(m_strParamPath);
                    _logger.Information(this.GetType(), "Parma File Delete!!!");
                }
                else
                {
                    _logger.Information(this.GetType(), "Not Found Param File!!!");
                }

                m_strParamPath = string.Empty;
            }
        }

        /// <summary>
        /// Resets only the handle; the viewer map and event queues are not changed.
        /// </summary>
        public void ClearViewerHandle()
        {
            m_wndViewerHandle = System.IntPtr.Zero;
        }

        /// <summary>
        /// Plain setter that WndProc calls for tag 502.
        /// </summary>
        public void SetPrinterInfo(string strInfo )
        {
            m_strPrinterInfo = strInfo;
        }

        public string GetPrinterInfo()
        {
            return m_strPrinterInfo;
        }

        public void ClearPrinterInfo()
        {
            m_strPrinterInfo = string.Empty;
        }

        /// <summary>
        /// Gives the caller the shared dictionary itself, not a copy; the lock covers only reading
        /// the field, while AddViewerID and RemoveViewerID change that same instance under lock.
        /// </summary>
        public Dictionary<string, string> GetViewerMap()
        {
            Dictionary<string, string> map;

            lock(m_viewerMap)
            {
                map = m_viewerMap;
            }

            return map;
        }

        /// <summary>
        /// Adds or overwrites, so the latest handle for a process ID wins.
        /// </summary>
        public void AddViewerID( string processID, string viewerHandel)
        {
            lock (m_viewerMap)
            {
                if(m_viewerMap.ContainsKey( processID) == true)
                {
                    m_viewerMap[processID] = viewerHandel;
                }
                else
                {
                    m_viewerMap.Add(processID, viewerHandel);
                }
            }
        }

        public void RemoveViewerID(string processID)
        {
            lock (m_viewerMap)
            {
                if (m_viewerMap.ContainsKey(processID) == true)
                {
                    m_viewerMap.Remove(processID);
                }
            }
        }

        /// <summary>
        /// Empties the viewer map; it does not touch the event queues or the viewer handle.
        /// </summary>
        public void RemoveAllViewerID()
        {
            lock (m_viewerMap)
            {
                if (m_viewerMap.Count > 0)
                {
                    m_viewerMap.Clear();
                }
            }
        }

        /// <summary>
        /// Handler으로 등록되는 실제적인 Message Processor
        /// ㄴWin32의 Message Pump 당시 Form의 메세지를 Filtering하는 역할을 함
        /// </summary>
        /// <param name="m"></param>
        [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            /*
             * m.Msg에 따른 분기
             */
            try
            {
                // Messages other than WM_COPYDATA go to the base Form. WM_COPYDATA is handled here
                // and never passed on.
                switch (m.Msg)
                {
                    // lParam is read as COPYDATASTRUCT, and lpData is valid only while this call
                    // runs, so every branch copies or parses the data before returning.
                    case WM_COPYDATA:
                        // 반환된 Long Type의 Parameter를 STRUCT Type으로 변환
                        COPYDATASTRUCT cdsCopyData = (COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT));

                        // Tag 501: a big-endian int process ID followed by the parameter file path
                        // as a length-prefixed string.
                        if( (int)cdsCopyData.dwData == 501)
                        {
                            byte[] processID = new byte[cdsCopyData.cbData];

                            Marshal.Copy(cdsCopyData.lpData, processID, 0, cdsCopyData.cbData);

                            MemoryStream stream = new MemoryStream(processID);
                            m_dwProcessID = readInt(stream);

                            m_strParamPath = readString(stream);
                        }
                        else if ((int)cdsCopyData.dwData == 502)
                        {
                            // Tag 502: a single length-prefixed string stored as the printer info.
                            byte[] printerInfo = new byte[cdsCopyData.cbData];

                            Marshal.Copy(cdsCopyData.lpData, printerInfo, 0, cdsCopyData.cbData);

                            MemoryStream ms = new MemoryStream(printerInfo);
                            string strInfo = readString(ms);
                            SetPrinterInfo(strInfo);
                        }
                        else if ((int)cdsCopyData.dwData == 101)
                        {
                            #region ViewerHandle
                            
                            // Tag 101: the handle arrives as decimal text, such as "1312", and is
                            // parsed with Convert.ToInt64 into an IntPtr.
                            byte[] buffer = new byte[cdsCopyData.cbData];

                            Marshal.Copy(cdsCopyData.lpData, buffer, 0, cdsCopyData.cbData);

                            MemoryStream stream = new MemoryStream(buffer);
                            string strHandle = readString(stream);

                            SetViewerHandle(new IntPtr(Convert.ToInt64(strHandle)));
                            #endregion ViewerHandle
                        }
                        else if ((int)cdsCopyData.dwData == 1)
                        {
                            #region Event: OZ웹뷰어 전용 이벤트 수신 코드
                            #region event: 레이블디자이너 전용 이벤트 수신 코드
                            // Tag 1: the fixed-layout struct is marshaled straight from lpData;
                            // strEventKey selects the queue and command becomes command_type.
                            COPYSTRVU_ stEventInfo = (COPYSTRVU_)Marshal.PtrToStructure(cdsCopyData.lpData, typeof(COPYSTRVU_));
                            string strEventKey = stEventInfo.strEventKey;                        
                            var strCommand = stEventInfo.command;

                            // Each event is a JSON collection whose keys are command_type and
                            // command_param1 to command_param20, with unused params carried as
                            // whatever the sender wrote.
                            var arrayEventParam = new System.Net.Json.JsonObjectCollection
                            {
                                new System.Net.Json.JsonStringValue("command_type", stEventInfo.command),
                                new System.Net.Json.JsonStringValue("command_param1", stEventInfo.param1),
                                new System.Net.Json.JsonStringValue("command_param2", stEventInfo.param2),
                                new System.Net.Json.JsonStringValue("command_param3", stEventInfo.param3),
                                new System.Net.Json.JsonStringValue("command_param4", stEventInfo.param4),
                                new System.Net.Json.JsonStringValue("command_param5", stEventInfo.param5),
                                new System.Net.Json.JsonStringValue("command_param6", stEventInfo.param6),
                                new System.Net.Json.JsonStringValue("command_param7", stEventInfo.param7),
                                new System.Net.Json.JsonStringValue("command_param8", stEventInfo.param8),
                                new System.Net.Json.JsonStringValue("command_param9", stEventInfo.param9),
                                new System.Net.Json.JsonStringValue("command_param10", stEventInfo.param10),
                                new System.Net.Json.JsonStringValue("command_param11", stEventInfo.param11),
                                new System.Net.Json.JsonStringValue("command_param12", stEventInfo.param12),
                                new System.Net.Json.JsonStringValue("command_param13", stEventInfo.param13),
                                new System.Net.Json.JsonStringValue("command_param14", stEventInfo.param14),
                                new System.Net.Json.JsonStringValue("command_param15", stEventInfo.param15),
                                new System.Net.Json.JsonStringValue("command_param16", stEventInfo.param16),
                                new System.Net.Json.JsonStringValue("command_param17", stEventInfo.param17),
                                new System.Net.Json.JsonStringValue("command_param18", stEventInfo.param18),
                                new System.Net.Json.JsonStringValue("command_param19", stEventInfo.param19),
                                new System.Net.Json.JsonStringValue("command_param20", stEventInfo.param20)
                            };

                            

                            // The table lock is held across the lookup, creation and enqueue, so
                            // GetEvent never sees a half-added queue. AddViewerEventMap locks the
                            // same object again, which Monitor allows on the same thread.
                            lock (m_eventMap)
                            {
                                System.Collections.Queue refQueue = null;

                                if (m_eventMap.ContainsKey(strEventKey) == true)
                                {
                                    refQueue = (System.Collections.Queue)m_eventMap[strEventKey];
                                }
                                else
                                {
                                    AddViewerEventMap(strEventKey);

                                    if (m_eventMap.ContainsKey(strEventKey) == true)
                                    {
                                        refQueue = (System.Collections.Queue)m_eventMap[strEventKey];
                                    }
                                }

                                // Events for one key are queued in arrival order and GetEvent
                                // returns them in that order.
                                refQueue.Enqueue( arrayEventParam );
                            }

                            // The command is matched case-insensitively; an exit command removes
                            // the viewer map entry under the event key, after the exit event
                            // itself has already been queued.
                            if (strCommand.ToLower() == "ozexitcommand")
                            {
                                MainWindow.m_RVMsgWnd.RemoveViewerID(strEventKey);
                            }
                            #endregion event: 레이블디자이너 전용 이벤트 수신 코드
                            #endregion Event: OZ웹뷰어 전용 이벤트 수신 코드
                        }
                        else if ((int)cdsCopyData.dwData == 2)
                        {
                            #region Event: 이전 버전과 포팅된 OZ웹뷰어 전용 이벤트 수신 코드

                            // Tag 2: key string, command string, a big-endian int count N, then N
                            // strings that become command_param1 to command_paramN.
                            byte[] strEventMessageValue = new byte[cdsCopyData.cbData];

                            Marshal.Copy(cdsCopyData.lpData, strEventMessageValue, 0, cdsCopyData.cbData);

                            MemoryStream streamEvent = new MemoryStream(strEventMessageValue);
                            string strEventKey = readString(streamEvent);

                            var arrayEventParam = new System.Net.Json.JsonObjectCollection();

                            string strEvent = readString(streamEvent);
                            arrayEventParam.Add(new System.Net.Json.JsonStringValue("command_type", strEvent));
                            // Example: a count of 2 followed by "a" and "b" yields command_param1
                            // = "a" and command_param2 = "b"; a count of 0 leaves only
                            // command_type.
                            int nLen = readInt(streamEvent);

                            for (var index = 1; index <= nLen; index++)
                            {
                                arrayEventParam.Add(new System.Net.Json.JsonStringValue("command_param" + index, readString(streamEvent)));
                            }

                            lock (m_eventMap)
                            {
                                System.Collections.Queue refQueue = null;

                                if (m_eventMap.ContainsKey(strEventKey) == true)
                                {
                                    refQueue = (System.Collections.Queue)m_eventMap[strEventKey];
                                }
                                else
                                {
                                    AddViewerEventMap(strEventKey);

                                    if (m_eventMap.ContainsKey(strEventKey) == true)
                                    {
                                        refQueue = (System.Collections.Queue)m_eventMap[strEventKey];
                                    }
                                }

                                refQueue.Enqueue(arrayEventParam);
                            }

                            if (strEvent.ToLower() == "ozexitcommand")
                            {
                                MainWindow.m_RVMsgWnd.RemoveViewerID(strEventKey);
                            }
                            #endregion Event: 이전 버전과 포팅된 OZ웹뷰어 전용 이벤트 수신 코드
                        }
                        else if ((int)cdsCopyData.dwData == 1001)
                        {
                            unsafe
                            {
                                // Tag 1001: a JSON result read straight from the sender's memory,
                                // limited to cbData bytes.
                                byte* byTemp = (byte*)cdsCopyData.lpData.ToPointer();
                                UnmanagedMemoryStream stream = new UnmanagedMemoryStream( byTemp, cdsCopyData.cbData );

                                int ch1 = stream.ReadByte();
                                int ch2 = stream.ReadByte();
                                // The length prefix is two bytes, big-endian: 01 00 gives 256
                                // bytes of JSON.
                                int liLength = (ch1 << 8) + (ch2);

                                // 0xFFFF is an escape value: a four-byte big-endian length follows
                                // it, for bodies that do not fit in two bytes.
                                if (liLength == 0xffff)
                                {
                                    byte[] byLongJsonByte = new byte[4];

                                    stream.Read(byLongJsonByte, 0, 4);

                                    liLength = (((byLongJsonByte[0] & 0xff) << 24) + ((byLongJsonByte[1] & 0xff) << 16) + ((byLongJsonByte[2] & 0xff) << 8) + (byLongJsonByte[3] & 0xff));
                                }

                                // The body is decoded as UTF-8 and must parse to a JSON object
                                // with an "ozeventkey" member, which becomes the key in m_funcMap.
                                byte[] body = new byte[liLength];
                                stream.Read(body, 0, liLength);
                                string strJson = Encoding.UTF8.GetString(body, 0 , body.Length);

                                

                                JsonTextParser jsonStrParser = new JsonTextParser();

                                JsonObjectCollection objJson = (JsonObjectCollection)jsonStrParser.Parse(strJson);

                                string strViewerHandle = Convert.ToString(objJson["ozeventkey"].GetValue());

                                lock (m_funcMap)
                                {
                                    // Only the first result per key is kept until
                                    // GetFunctionReturnValue removes it; later results for the
                                    // same key are dropped.
                                    if (m_funcMap.ContainsKey(strViewerHandle) == false)
                                    {
                                        m_funcMap.Add(strViewerHandle, strJson);

                                    }
                                }
                            }
                        }
                        else if ((int)cdsCopyData.dwData == 200)
                        {
                            // Tag 200: the same fixed struct as tag 1, used here only as a notice;
                            // nothing is queued.
                            COPYSTRVU_ stEventInfo = (COPYSTRVU_)Marshal.PtrToStructure(cdsCopyData.lpData, typeof(COPYSTRVU_));
                            // The match is exact and case-sensitive, unlike the ozexitcommand
                            // checks. param1 names the event queue to drop.
                            if (stEventInfo.command == "OZExitCommandEx" )
                            {
                                RemoveEvent(stEventInfo.param1);                                
                            }
                        }
                        break;
                    // Any exception in the handling above, such as a malformed string, a missing
                    // queue entry or bad JSON, is caught below and discarded, so the message just
                    // ends with no reply.
                    default:
                        base.WndProc(ref m);
                        break;
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Designer-generated layout: the form starts minimized with no minimize or maximize
        /// button, since it exists only to receive messages.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // OZRVMsgWnd
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OZRVMsgWnd";
            this.Text = "OZRVMsgWnd";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);
        }
        /// <summary>
        /// 생성자
        /// </summary>
        public OZRVMsgWnd()
        {
            // The window handle that senders target is created later by WinForms, not by this
            // call.
            InitializeComponent();
        }
    }
}
