// Part of the replacement for the WebSockets library (stub; the library is not on NuGet).
using System;
using System.IO;

namespace WebSockets.Server
{
    /// <summary>
    /// The connection of a POST request: reading gives the body (Content-Length bytes) and then the
    /// end of the stream, writing goes to the client.
    /// </summary>
    internal class HttpBodyStream : Stream
    {
        private readonly Stream _stream;
        private long _remaining;

        public HttpBodyStream(Stream stream, long contentLength)
        {
            _stream = stream;
            _remaining = contentLength;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_remaining <= 0)
            {
                return 0;
            }
            int read = _stream.Read(buffer, offset, (int)Math.Min(count, _remaining));
            _remaining = read == 0 ? 0 : _remaining - read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
