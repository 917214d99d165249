/*
 * Keeps a POST body as text under a key taken from the request path, and answers 200 with no body.
 * The key's text is reset, the body is appended chunk by chunk, and the reply is written only
 * after the stream ends.
 */
using System.IO;
using System.Text;
using WebSockets.Common;
using WebSockets.Server;
using WebSockets.Server.Http;

namespace BriroZa
{
    /// <summary>
    /// Keeps the body of a POST to /key as the parameters of that key, for a service to read once.
    /// </summary>
    class HttpPostService : IService
    {
        private readonly Stream _stream;
        private readonly string _key;
        private readonly IWebSocketLogger _logger;

        public HttpPostService(Stream stream, string path, string webRoot, IWebSocketLogger logger)
        {
            _stream = stream;
            // "/report" gives the key "report"; an empty path makes Substring throw.
            _key = path.Substring(1);
            _logger = logger;
        }

        public void Respond()
        {
            _logger.ResetParam(ConnectionDetailType.HttpPost, _key);

            StreamReader reader = new StreamReader(_stream, Encoding.UTF8);
            char[] buffer = new char[4096];
            int read;
            // The loop stops only when Read returns 0. Each call gives at most 4096 characters, so
            // a body of 5000 arrives as, for example, 4096 then 904.
            while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
            {
                _logger.AddParam(ConnectionDetailType.HttpPost, _key, new string(buffer, 0, read));
            }

            _logger.Information(GetType(), "Parameters posted for {0}", _key);
            HttpHelper.WriteHttpHeader("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close", _stream);
        }

        public void Dispose()
        {
        }
    }
}
