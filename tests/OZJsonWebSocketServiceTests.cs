/*
 * Sends malformed and unsupported messages on one /ozadservice connection and checks that each
 * gets a JSON error reply while the connection keeps answering.
 */
using Xunit;

namespace BriroZa.Tests
{
    [Collection("Program")]
    public class OZJsonWebSocketServiceTests
    {
        [Fact]
        public void AMessageThatCannotBeCarriedOutIsAnsweredWithAnErrorAndTheConnectionStaysOpen()
        {
            string[] replies = Launcher.Ask("/ozadservice",
                "not json", "[\"ad\"]", "{\"command\":\"ad\"}", Launcher.Command("unknown", "a2"), Launcher.Command("remove", "a2"));

            // Both text that is not JSON and a JSON array give an error.
            Assert.StartsWith("{\"error\":", replies[0]);
            Assert.StartsWith("{\"error\":", replies[1]);
            Assert.Equal("{\"error\":\"The message has no key.\"}", replies[2]);
            Assert.Equal("{\"error\":\"Unknown command: unknown\"}", replies[3]);
            // This ok reply shows the connection outlived the four errors before it.
            Assert.Equal("{\"result\":\"ok\"}", replies[4]);
        }
    }
}
