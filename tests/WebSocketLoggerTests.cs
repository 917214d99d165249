/*
 * Checks the running program's WebSocketLogger: parameters posted for a key are appended and
 * cleared on the first read, ResetParam drops what came before, and its log file in the temp
 * folder starts with the RV window's handle line.
 */
using System.Diagnostics;
using System.IO;
using WebSockets.Common;
using Xunit;

namespace BriroZa.Tests
{
    [Collection("Program")]
    public class WebSocketLoggerTests
    {
        [Fact]
        public void ParametersAppendAreReadOnceAndReset()
        {
            WebSocketLogger logger = Launcher.Logger;

            logger.AddParam(ConnectionDetailType.HttpPost, "p1", "a=1&");
            logger.AddParam(ConnectionDetailType.HttpPost, "p1", "b=2");
            Assert.Equal("a=1&b=2", logger.GetParam(ConnectionDetailType.HttpPost, "p1"));
            // A second read gives an empty string, not null.
            Assert.Equal(string.Empty, logger.GetParam(ConnectionDetailType.HttpPost, "p1"));

            logger.AddParam(ConnectionDetailType.HttpPost, "p1", "old");
            logger.ResetParam(ConnectionDetailType.HttpPost, "p1");
            logger.AddParam(ConnectionDetailType.HttpPost, "p1", "new");
            Assert.Equal("new", logger.GetParam(ConnectionDetailType.HttpPost, "p1"));
        }

        [Fact]
        public void TheLogFileStartsWithTheProgramsFirstLine()
        {
            // The session id in the name gives each Windows session its own log file.
            string path = Path.Combine(Path.GetTempPath(), "briroza_" + Process.GetCurrentProcess().SessionId + ".log");

            // FileShare.ReadWrite is needed to open a file that another open handle may still be
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains("OZRVMsgWnd handle: ", reader.ReadLine());
            }
        }
    }
}
