/*
 * Checks that a handle a program reports to the AD message window under a key can be read, listed
 * and removed over the /ozadservice WebSocket.
 */
using Xunit;

namespace BriroZa.Tests
{
    [Collection("Program")]
    public class OZADWebSocketServiceTests
    {
        [Fact]
        public void TheHandlesThatProgramsRegisterReachThePage()
        {
            // Message 503 carries two length-prefixed strings, the key and then the handle.
            Messages.Deliver(MainWindow.m_ADMsgWnd, 503, Messages.Payload("a1", "42"));

            string[] replies = Launcher.Ask("/ozadservice",
                Launcher.Command("ad", "a1"), Launcher.Command("ads", "a1"), Launcher.Command("remove", "a1"), Launcher.Command("ad", "a1"));

            Assert.Equal("{\"handle\":\"42\"}", replies[0]);
            Assert.Equal("{\"a1\":\"42\"}", replies[1]);
            Assert.Equal("{\"result\":\"ok\"}", replies[2]);
            // After remove, ad for the same key answers with an empty handle rather than an error.
            Assert.Equal("{\"handle\":\"\"}", replies[3]);
        }
    }
}
