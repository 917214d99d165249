/*
 * Starts a second WebServer on a free port and checks that a GET under a service prefix serves a
 * file from the program's folder, that a missing file gives 404 and that a PUT gives 400.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using WebSockets.Server;
using Xunit;

namespace BriroZa.Tests
{
    [Collection("Program")]
    public class WebServerTests
    {
        [Fact]
        public void ServesTheProgramFolderUnderAPrefixAndRejectsOtherMethods()
        {
            // An empty web root is the program's folder
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "page.html"), "<p>page</p>");
            // Binding port 0 makes the system choose a free port, which is read and released
            // before Listen binds it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (WebServer server = new WebServer(new ServiceFactory(string.Empty, Launcher.Logger), Launcher.Logger))
            {
                server.Listen(port);

                string page = Launcher.Request(port, "GET /ozisservice/page.html HTTP/1.1\r\n\r\n");
                Assert.StartsWith("HTTP/1.1 200", page);
                // The body follows the blank line that ends the headers, so the served bytes are
                // exactly the file's contents.
                Assert.EndsWith("\r\n\r\n<p>page</p>", page);
                Assert.StartsWith("HTTP/1.1 404", Launcher.Request(port, "GET /ozisservice/missing.html HTTP/1.1\r\n\r\n"));
                Assert.StartsWith("HTTP/1.1 400", Launcher.Request(port, "PUT /ozisservice/page.html HTTP/1.1\r\n\r\n"));
            }
        }
    }
}
