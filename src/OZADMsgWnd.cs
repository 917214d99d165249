/*
 * Runs a minimized Windows Forms window that takes WM_COPYDATA messages from other processes and
 * keeps a string-to-string map of keys to handle strings. When a message tagged 503 arrives, its
 * payload is copied out, parsed by readString (built on readInt) as two length-prefixed big-endian
 * UTF-16 strings, and stored as key and value, replacing any earlier value for that key. The other
 * map methods read and edit the same dictionary, each locking on the dictionary object itself.
 * Messages other than WM_COPYDATA go to the base form's handling.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using WebSockets.Common;
using System.Collections.Generic;

namespace BriroZa
{
    public class OZADMsgWnd : System.Windows.Forms.Form
    {
        /// <summary>
        /// Shared by the message handler and the public map methods; every access in this class
        /// locks on this instance.
        /// </summary>
        private Dictionary<string, string> m_adMap = new Dictionary<string, string>();
        /// <summary>
        /// 74 is the Win32 WM_COPYDATA message number (0x4A).
        /// </summary>
        private const int WM_COPYDATA = 74;
        /// <summary>
        /// Sets the length in characters of each fixed string field in COPYSTRVU_.
        /// </summary>
        private const short CCDEVICENAME = 1024;
        /// <summary>
        /// Mirrors the Win32 COPYDATASTRUCT: dwData is the sender's tag, cbData the payload size in
        /// bytes, and lpData a pointer to the payload.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public System.IntPtr dwData;
            public int cbData;
            public System.IntPtr lpData;
        }

        /// <summary>
        /// Each field is an inline fixed-length character buffer of CCDEVICENAME characters;
        /// CharSet.Auto sets the character width used when marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct COPYSTRVU_
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst =CCDEVICENAME)]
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

        public int m_dwProcessID;
        private IntPtr m_adWndHandle = IntPtr.Zero;
        private string m_strParamPath = "";
        private string m_strPrinterInfo = "";
        private IWebSocketLogger _logger = null;
        private System.ComponentModel.IContainer components = null;

        public OZADMsgWnd()
        {
            InitializeComponent();
         }

        public void setLogger(IWebSocketLogger logger)
        {
            _logger = logger;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        
        /// <summary>
        /// Reads four bytes as a big-endian signed int: 00 00 00 05 gives 5, and FF FF FF FF gives
        /// -1 because the first byte shifted by 24 overflows into the sign bit. The count returned
        /// by Read is not checked, so bytes past the end of the stream stay zero.
        /// </summary>
        public int readInt(MemoryStream stream)
        {
            var readBuffer = new byte[4];
            stream.Read(readBuffer, 0, 4);
            return (readBuffer[0] << 24) + ((readBuffer[1] & 255) << 16) + ((readBuffer[2] & 255) << 8) + ((readBuffer[3] & 255) << 0);
        }
        /// <summary>
        /// The int prefix is a count of characters, not bytes. A count of -1 yields the literal
        /// text "&lt;NULL&gt;" rather than null. A count too large for the remaining bytes throws.
        /// For example, 00 00 00 02 00 41 00 42 gives "AB".
        /// </summary>
        public string readString(MemoryStream stream)
        {
            int nLen = readInt(stream);
            if (nLen == -1)
            {
                return "<NULL>";
            }
            if (nLen < -1)
            {
                throw new Exception("A malformed string has been read in a data input stream.");
            }
            if (nLen > (stream.Length - stream.Position) / 2)
            {
                throw new Exception("A malformed string has been read in a data input stream.");
            }
            int ch1;
            int ch2;
            var read_buffer = new byte[nLen * 2];
            stream.Read(read_buffer, 0, nLen * 2);
            var strb = new StringBuilder();
            for (int i = 0; i < nLen; i++)
            {
                ch1 = read_buffer[i * 2] & 255;
                ch2 = read_buffer[i * 2 + 1] & 255;
                if ((ch1 | ch2) < 0)
                {
                    throw new Exception("A malformed string has been read in a data input stream.");
                }
                // Each character is two bytes, high byte first.
                strb.Append((char)((ch1 << 8) + (ch2 << 0)));
            }
            return strb.ToString();
        }
        /// <summary>
        /// Returns the live dictionary, not a copy, so any use of the result after this returns
        /// happens outside the lock.
        /// </summary>
        public Dictionary<string, string> GetAdMap()
        {
            lock (m_adMap)
            {
                return m_adMap;
            }
        }
        /// <summary>
        /// Adds a new key or overwrites the value of an existing one; it never throws for a
        /// duplicate key.
        /// </summary>
        public void AddAdID(string processID, string adHandel)
        {
            lock (m_adMap)
            {
                if (m_adMap.ContainsKey(processID))
                    m_adMap[processID] = adHandel;
                else
                    m_adMap.Add(processID, adHandel);
            }
        }

        /// <summary>
        /// Does nothing if the key is absent.
        /// </summary>
        public void RemoveAdID(string processID)
        {
            lock (m_adMap)
            {
                if (m_adMap.ContainsKey(processID))
                    m_adMap.Remove(processID);
            }
        }

        public void RemoveAllAdID()
        {
            lock (m_adMap)
            {
                if (m_adMap.Count > 0)
                {
                    m_adMap.Clear();
                }
            }
        }
        /// <summary>
        /// Returns an empty string for a missing key, so a stored empty value cannot be told apart
        /// from an absent key.
        /// </summary>
        public string GetAdID(string strKey)
        {
            lock (m_adMap)
            {
                return m_adMap.ContainsKey(strKey) ? m_adMap[strKey] : string.Empty;
            }
        }
        /// <summary>
        /// Every exception in handling is swallowed. If the second readString throws, nothing is
        /// stored for that message.
        /// </summary>
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            try
            {
                switch (m.Msg)
                {
                    // WM_COPYDATA is never passed to base.WndProc, whatever its tag.
                    case WM_COPYDATA:
                        var cs = (COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT));

                        // Only tag 503 is parsed; WM_COPYDATA messages with any other tag are
                        // dropped.
                        if (cs.dwData.ToInt32() == 503) {

                            byte[] buf = new byte[cs.cbData];
                            // The payload is copied into managed memory while the message is being
                            // handled, because the sender's buffer is valid only for the duration
                            // of the send.
                            System.Runtime.InteropServices.Marshal.Copy(cs.lpData, buf, 0, cs.cbData);

                            var ms = new MemoryStream(buf);
                            var strKey = readString(ms);
                            var strHandle = readString(ms);
                            // Monitor locks are re-entrant, so the nested lock taken inside
                            // AddAdID on the same thread does not deadlock.
                            lock (m_adMap)
                            {
                                if (m_adMap.ContainsKey(strKey))
                                {
                                    m_adMap[strKey] = strHandle;
                                }
                                else
                                {
                                    AddAdID(strKey, strHandle);
                                }
                            }
                        }
                        break;
                    default:
                        base.WndProc(ref m);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets a fixed size and starts the form minimized with its maximize and minimize buttons
        /// hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // OZADMsgWnd
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7.0F, 12.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OZADMsgWnd";
            this.Text = "OZADMsgWnd";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);

        }
    }
}
