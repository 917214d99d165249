using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace BriroZa.Tests
{
    /// <summary>
    /// What the started programs send to the message windows: WM_COPYDATA, delivered inside this
    /// process to the window's own WndProc, since no other process can send it here.
    /// </summary>
    static class Messages
    {
        /// <summary>
        /// A payload as the programs write it: ints big-endian, strings as their length in
        /// characters and then the characters, high byte first.
        /// </summary>
        internal static byte[] Payload(params object[] parts)
        {
            MemoryStream stream = new MemoryStream();
            foreach (object part in parts)
            {
                string text = part as string;
                int number = text == null ? (int)part : text.Length;
                stream.Write(new byte[] { (byte)(number >> 24), (byte)(number >> 16), (byte)(number >> 8), (byte)number }, 0, 4);
                if (text != null)
                {
                    byte[] chars = Encoding.BigEndianUnicode.GetBytes(text);
                    stream.Write(chars, 0, chars.Length);
                }
            }
            return stream.ToArray();
        }

        internal static void Deliver(Control window, int dwData, byte[] data)
        {
            IntPtr lpData = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, lpData, data.Length);
            Deliver(window, dwData, lpData, data.Length);
        }

        internal static void Deliver(Control window, int dwData, OZRVMsgWnd.COPYSTRVU_ data)
        {
            int size = Marshal.SizeOf(data);
            IntPtr lpData = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(data, lpData, false);
            Deliver(window, dwData, lpData, size);
        }

        private static void Deliver(Control window, int dwData, IntPtr lpData, int cbData)
        {
            OZRVMsgWnd.COPYDATASTRUCT copyData = new OZRVMsgWnd.COPYDATASTRUCT { dwData = new IntPtr(dwData), cbData = cbData, lpData = lpData };
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(copyData));
            try
            {
                Marshal.StructureToPtr(copyData, lParam, false);
                Message message = Message.Create(window.Handle, 0x4A, IntPtr.Zero, lParam);
                window.WindowTarget.OnMessage(ref message);
            }
            finally
            {
                Marshal.FreeHGlobal(lParam);
                Marshal.FreeHGlobal(lpData);
            }
        }
    }
}
