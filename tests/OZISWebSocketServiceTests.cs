using Xunit;

namespace BriroZa.Tests
{
    /// <summary>
    /// The IS service stands for the AV and EL services, which differ only in their program.
    /// </summary>
    [Collection("Program")]
    public class OZISWebSocketServiceTests
    {
        [Fact]
        public void RunStartsTheProgramAndWhatItReportsReachesThePage()
        {
            OZDummyMsgWnd window = MainWindow.m_DummyMsgWnd;

            Assert.Equal("{\"result\":\"ok\"}", Launcher.Ask("/ozisservice", Launcher.Command("run", "is1"))[0]);
            // The program gets the window's handle and the key
            Assert.NotNull(Launcher.ViewerLogWith(window.Handle + " is1"));

            Messages.Deliver(window, 501, Messages.Payload(1234));
            Messages.Deliver(window, 101, Messages.Payload("77"));
            Messages.Deliver(window, 100, Messages.Payload("event", "is1", "x", "y", "z"));
            string[] replies = Launcher.Ask("/ozisservice",
                Launcher.Command("event", "is1"), Launcher.Command("event", "is1"), Launcher.Command("viewer", "is1"));
            Assert.Equal("{\"event_type\":\"OZOCXUserEvent\",\"ozarg_1\":\"x\",\"ozarg_2\":\"y\",\"ozarg_3\":\"z\"}", replies[0]);
            Assert.Equal("{}", replies[1]);
            Assert.Equal("{\"processid\":\"1234\",\"handle\":\"77\"}", replies[2]);

            // The program closes: its events are gone
            Messages.Deliver(window, 200, Messages.Payload("close", "is1"));
            replies = Launcher.Ask("/ozisservice", Launcher.Command("event", "is1"), Launcher.Command("close", "is1"));
            Assert.StartsWith("{\"error\":", replies[0]);
            Assert.Equal("{\"result\":\"ok\"}", replies[1]);
        }
    }
}
