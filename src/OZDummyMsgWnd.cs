/*
 * A Windows Forms window receives WM_COPYDATA messages from another process and turns them into
 * per-owner event queues that callers poll. WndProc copies each payload into a MemoryStream and
 * decodes it with readInt and readString, which read big-endian 32-bit integers and
 * length-prefixed big-endian UTF-16 strings. The tag in dwData picks the action: 501 stores a
 * process ID, 101 stores a window handle parsed from a decimal string, 100 queues a JSON user
 * event under an owner key, and 200 drops that owner's queue. WndProc, AddViewerEventMap, GetEvent
 * and RemoveEvent lock m_eventMap, so the message thread and polling callers take turns on it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Net.Json;
using System.Net.WebSockets;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.Windows.Forms;
using WebSockets.Common;
using Microsoft.Win32;

namespace BriroZa
{
    public class OZDummyMsgWnd : Form
    {
        // Declare all Window Messages needed
        private const int  WM_COPYDATA = 0x004A;
        private const int  WM_USER = 0x400;

        /// <summary>
        /// Matches the Win32 COPYDATASTRUCT layout so GetLParam can marshal it: dwData holds the
        /// tag, cbData the byte count, and lpData points at the sender's bytes.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }
     
        public struct CustomData
        {
            int exampleInt;
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Set by every AddViewerEventMap call and cleared by any RemoveEvent, so it reflects the
        /// last add or remove, not whether any queue still exists.
        /// </summary>
        bool m_IsCreateEventMap = false;
        private IntPtr m_wndViewerHandle = IntPtr.Zero;
        /// <summary>
        /// Filled from a tag 501 message and read back through GetViewerProcessID.
        /// </summary>
        public int m_dwProcessID = 0;
        /// <summary>
        /// Maps owner strings to Queue objects of JSON events; it also serves as the lock object
        /// for all access.
        /// </summary>
        private Hashtable m_eventMap = new Hashtable() ;

        WebSockets.Common.IWebSocketLogger _logger;

        public void setLogger(WebSockets.Common.IWebSocketLogger logger)
        {
            _logger = logger;
        }
        public OZDummyMsgWnd()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Stores only the logger and does not call InitializeComponent, so the designer settings
        /// below are not applied.
        /// </summary>
        public OZDummyMsgWnd(WebSockets.Common.IWebSocketLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
          
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Assembles the four bytes most significant first, e.g. 00 00 01 02 gives 258 and FF FF FF
        /// FF gives -1. If fewer than four bytes remain, the unread bytes stay zero.
        /// </summary>
        public int readInt(System.IO.MemoryStream stream)
        {
            byte[] buf = new byte[4];
            stream.Read(buf, 0, 4);
            return ((buf[0] << 24) + ((buf[1] & 0xFF) << 16) + ((buf[2] & 0xFF) << 8) + (buf[3] & 0xFF));
        }

        /// <summary>
        /// The prefix counts characters, not bytes. For example, 00 00 00 02 00 41 00 42 decodes to
        /// "AB", and a prefix of -1 returns the literal text "&lt;NULL&gt;".
        /// </summary>
        public string readString(System.IO.MemoryStream stream)
        {
            int n = readInt(stream);

            if (n == -1)
                return "<NULL>";
            else if (n < -1)
                throw new Exception("A malformed string has been read in a data input stream.");

            // Widening to long keeps n * 2 from overflowing int for a large prefix before it is
            // checked against the bytes left.
            if ((long)n * 2 > stream.Length - stream.Position)
                throw new Exception("A malformed string has been read in a data input stream.");

            int c1, c2;
            byte[] bytearr = new byte[n * 2];
            stream.Read(bytearr, 0, n * 2);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < n; i++)
            {
                c1 = bytearr[i * 2] & 0xFF;
                c2 = bytearr[(i * 2) + 1] & 0xFF;

                if ((c1 | c2) < 0)
                    throw new Exception("A malformed string has been read in a data input stream.");

                // The first byte is the high half, e.g. 0xAC then 0x00 gives U+AC00.
                sb.Append((char)((c1 << 8) + c2));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Adds an empty queue only for a new key; an existing key keeps its queue and any unread
        /// events.
        /// </summary>
        public void AddViewerEventMap(string strViewerHandle)
        {
            lock(m_eventMap)
            {
                m_IsCreateEventMap = true;

                if(!m_eventMap.ContainsKey(strViewerHandle))
                {
                    _logger.Information(this.GetType(), "!!!!!!!!AddViewerEventMap"+strViewerHandle);

                    Queue eventQueue = new Queue();
                    m_eventMap.Add(strViewerHandle,eventQueue);
                }
            }
        }

        /// <summary>
        /// Returns the oldest queued event, or null when the owner's queue is empty, and throws
        /// when the key was never added or has been removed, so callers can tell a closed owner
        /// from an idle one.
        /// </summary>
        public object GetEvent(string strViewerHandle)
        {
            lock(m_eventMap)
            {
                if (m_eventMap.ContainsKey(strViewerHandle))
                {
                    Queue eventQueue = (Queue)m_eventMap[strViewerHandle];
                    if(eventQueue.Count > 0)
                    {
                        _logger.Information(this.GetType(), "!!!!!!!!GetEvent"+strViewerHandle);

                        return  eventQueue.Dequeue();        
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    throw new Exception("error");   
                }  
            }
        }

        /// <summary>
        /// Discards the queue together with any events not yet fetched; removing a key that is
        /// absent does nothing.
        /// </summary>
        public void RemoveEvent(string strViewerHandle)
        {
            lock(m_eventMap)
            {
                _logger.Information(this.GetType(), "!!!!!!!!removeEvent"+strViewerHandle);

                m_eventMap.Remove(strViewerHandle);
                m_IsCreateEventMap = false;
            }
        }
        public bool ISCreatedEventMap()
        {
            return m_IsCreateEventMap;  
        }

        public int GetViewerProcessID()
        {
            return m_dwProcessID;   
        }

        public IntPtr GetViewerHandle()
        {
            return m_wndViewerHandle;   
        }

        /// <summary>
        /// The handle is stored even when it is zero; only the log text differs.
        /// </summary>
        public void SetViewerHandle(IntPtr wndViewer)
        {
            if (wndViewer == IntPtr.Zero)
            {
                _logger.Information(this.GetType(), "SetViewer Handle is null");
            }
            else
            {
                _logger.Information(this.GetType(), "SetViewer Handle");
            }
            m_wndViewerHandle = wndViewer;    
        }

        public void ClearViewerHandle()
        {
            m_wndViewerHandle = IntPtr.Zero;   
        }

        /// <summary>
        /// Overrides default window procedure and traps messages in WM_COPYDATA
        /// </summary>
        /// <param name="m"></param>
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
        protected override void WndProc(ref Message m)
        {
            // These two tags are compared as IntPtr values, while 501 and 101 are compared after
            // ToInt32.
            IntPtr IDT_OZOCX_USEREVENT =  new IntPtr(100);
            IntPtr IDT_OZOCX_CLOSE = new IntPtr(200);
        
            try
            {
                switch (m.Msg)
                { 
                    case  WM_COPYDATA:
                    {
                        // Copies the structure that lParam points to into a managed value.
                        COPYDATASTRUCT copyData = (COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT));
                        if (copyData.dwData.ToInt32() == 501)
                        {
                            // The bytes are copied out because lpData belongs to the sender and is
                            // only read while this message is handled.
                            byte[] buf= new byte[copyData.cbData];

                            System.Runtime.InteropServices.Marshal.Copy(copyData.lpData, buf, 0, copyData.cbData);

                            System.IO.MemoryStream ms = new System.IO.MemoryStream(buf);

                            m_dwProcessID = readInt(ms);

                        }
                        if (copyData.dwData.ToInt32() == 101)
                        {
                            byte[] buf= new byte[copyData.cbData];

                            System.Runtime.InteropServices.Marshal.Copy(copyData.lpData, buf, 0, copyData.cbData);

                            System.IO.MemoryStream ms = new System.IO.MemoryStream(buf);

                            String strValue = readString(ms);

                            // The string is parsed as a decimal number, e.g. "131072" gives handle
                            // 0x20000. Non-numeric text throws, the catch below takes it, and the
                            // previous handle stays.
                            SetViewerHandle(new IntPtr(Convert.ToInt64(strValue)));


                        }
                        if(copyData.dwData ==  IDT_OZOCX_USEREVENT)
                        {
                            byte[] buf= new byte[copyData.cbData];

                            int nLen2=System.Runtime.InteropServices.Marshal.ReadInt32(copyData.lpData,4);

                            System.Runtime.InteropServices.Marshal.Copy(copyData.lpData, buf, 0, copyData.cbData);

                            System.IO.MemoryStream ms = new System.IO.MemoryStream(buf);

                            // The first string is read only to advance the stream; the second is
                            // the owner key that picks the queue.
                            readString(ms);
                                String owner = readString(ms);

                            JsonObjectCollection jsonObject =new JsonObjectCollection();

            
                            // Each user event becomes a JSON object with a fixed event_type and
                            // the next three strings in stream order as ozarg_1 to ozarg_3.
                            jsonObject.Add(new JsonStringValue("event_type", "OZOCXUserEvent"));
                            jsonObject.Add(new JsonStringValue("ozarg_1", readString(ms)));
                            jsonObject.Add(new JsonStringValue("ozarg_2", readString(ms)));
                            jsonObject.Add(new JsonStringValue("ozarg_3", readString(ms)));


                            // The lookup, creation and enqueue happen under one lock so GetEvent
                            // or RemoveEvent cannot run in between. AddViewerEventMap takes the
                            // same lock again, which Monitor allows on the same thread.
                            lock(m_eventMap)
                            {
                                Queue eventQueue = null;

                                if(m_eventMap.ContainsKey(owner))
                                {   
                                    eventQueue = (Queue)m_eventMap[owner];
                                }   
                                else
                                {
                                    this.AddViewerEventMap(owner);
                                    if(m_eventMap.ContainsKey(owner))
                                    {                   
                                        eventQueue = (Queue)m_eventMap[owner];
                                    }
                                }
                                if(eventQueue != null)
                                {
                                    eventQueue.Enqueue(jsonObject);
                                }
                            }          
                        }
                        // close event
                        if (copyData.dwData ==  IDT_OZOCX_CLOSE) 
                        {
                            byte[] buf= new byte[copyData.cbData];

                            int nLen2=System.Runtime.InteropServices.Marshal.ReadInt32(copyData.lpData,4);

                            System.Runtime.InteropServices.Marshal.Copy(copyData.lpData, buf, 0, copyData.cbData);

                            System.IO.MemoryStream ms = new System.IO.MemoryStream(buf);

                            // The layout matches the user event: the first string is skipped, and
                            // the second names the owner whose queue and pending events are
                            // dropped.
                            readString(ms);

                            String owner = readString(ms);
                            RemoveEvent(owner);
                        }
                    break;
                    }
                    default:
                        // Messages other than WM_COPYDATA go to the default handling so the form
                        // behaves as a normal window.
                        base.WndProc (ref m);
                    break;
                }
            }
            catch(System.Exception ex)
            {
            }
        }

        /// <summary>
        /// The window starts minimized and has no maximize or minimize buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // OZDummyMsgWnd
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1013, 597);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OZDummyMsgWnd";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);

        }
    }
}
