/*
 * Calls readString on a new instance of each of the three message window types: a length of -1
 * reads as the text <NULL>, while -2 and a length with no characters after it throw.
 */
using System;
using System.IO;
using Xunit;

namespace BriroZa.Tests
{
    [Collection("Program")]
    public class ReadStringTests
    {
        [Fact]
        public void EachWindowReadsNullAndRejectsMalformedLengths()
        {
            Func<MemoryStream, string>[] readers = { new OZRVMsgWnd().readString, new OZADMsgWnd().readString, new OZDummyMsgWnd().readString };
            foreach (Func<MemoryStream, string> readString in readers)
            {
                // Payload(-1) is only the four bytes FF FF FF FF, with no characters after them.
                Assert.Equal("<NULL>", readString(new MemoryStream(Messages.Payload(-1))));
                Assert.ThrowsAny<Exception>(() => readString(new MemoryStream(Messages.Payload(-2))));
                // A length of ten characters with no data after it
                Assert.ThrowsAny<Exception>(() => readString(new MemoryStream(Messages.Payload(10))));
            }
        }
    }
}
