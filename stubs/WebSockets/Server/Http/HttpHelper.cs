// Replacement for the WebSockets library's HTTP helper (stub; the library is not on NuGet).
using System.IO;
using System.Text;

namespace WebSockets.Server.Http
{
    /// <summary>
    /// Reads and writes HTTP headers.
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// Reads a request header up to its blank line and no further, so what follows it (a POST
        /// body, WebSocket frames) stays in the stream.
        /// </summary>
        public static string ReadHttpHeader(Stream stream)
        {
            StringBuilder header = new StringBuilder();
            int next;
            while ((next = stream.ReadByte()) != -1)
            {
                header.Append((char)next);
                if (header.Length >= 4 && header.ToString(header.Length - 4, 4) == "\r\n\r\n")
                {
                    break;
                }
            }
            return header.ToString();
        }

        /// <summary>
        /// Writes the header lines, separated by CRLF, and the blank line that ends them.
        /// </summary>
        public static void WriteHttpHeader(string header, Stream stream)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(header + "\r\n\r\n");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
