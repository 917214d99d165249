// Replacement for the WebSockets library's file service (stub; the library is not on NuGet).
using System.IO;
using WebSockets.Common;

namespace WebSockets.Server.Http
{
    /// <summary>
    /// Answers a GET with the file at the web root plus the path (index.html for a folder), or 404.
    /// </summary>
    public class HttpService : IService
    {
        private readonly Stream _stream;
        private readonly string _path;
        private readonly string _webRoot;
        private readonly IWebSocketLogger _logger;

        public HttpService(Stream stream, string path, string webRoot, IWebSocketLogger logger)
        {
            _stream = stream;
            _path = path;
            _webRoot = webRoot;
            _logger = logger;
        }

        public void Respond()
        {
            string file = Path.Combine(_webRoot, _path.TrimStart('/'));
            if (Directory.Exists(file))
            {
                file = Path.Combine(file, "index.html");
            }

            if (_path.Contains("..") || !File.Exists(file))
            {
                _logger.Warning(GetType(), "File not found: {0}", file);
                HttpHelper.WriteHttpHeader("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close", _stream);
                return;
            }

            byte[] content = File.ReadAllBytes(file);
            HttpHelper.WriteHttpHeader("HTTP/1.1 200 OK\r\nContent-Type: " + GetContentType(file) + "\r\nContent-Length: " + content.Length + "\r\nConnection: close", _stream);
            _stream.Write(content, 0, content.Length);
            _stream.Flush();
        }

        private static string GetContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".html":
                case ".htm":
                    return "text/html";
                case ".js":
                    return "application/javascript";
                case ".css":
                    return "text/css";
                case ".json":
                    return "application/json";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                case ".jpg":
                    return "image/jpeg";
                default:
                    return "application/octet-stream";
            }
        }

        public void Dispose()
        {
        }
    }
}
