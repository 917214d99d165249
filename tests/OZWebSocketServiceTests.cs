/*
 * Tests the RV service end to end. A key's posted parameters feed the viewer that run starts. What
 * the viewer reports arrives as WM_COPYDATA at the single RV message window of the running
 * MainWindow, is kept per key, and is read back by the event, result, printer and viewers
 * commands. All tests share that window and server through the Program collection, so state left
 * under one key stays visible to later tests.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace BriroZa.Tests
{
    [Collection("Program")]
    public class OZWebSocketServiceTests
    {
        [Fact]
        public void RunStartsTheViewerWithTheParametersPostedForTheKey()
        {
            // The Korean text makes the byte count differ from the character count, so the
            // Content-Length that Launcher.Post computes in UTF-8 bytes is really exercised, and
            // ViewerLogWith later looks for the same text.
            string body = "connection.reportname=rv1.ozr\nviewer.mode=preview 한글";
            Assert.StartsWith("HTTP/1.1 200", Launcher.Post("rv1", body));

            // Both runs go in order on one connection, so the second sees what the first consumed.
            string[] replies = Launcher.Ask("/ozrvservice", Launcher.Command("run", "rv1"), Launcher.Command("run", "rv1"));

            Assert.Equal("{\"result\":\"ok\"}", replies[0]);
            // The parameters are read once
            Assert.StartsWith("{\"error\":", replies[1]);
            // The stand-in logs the temp file's path and what it holds
            Assert.NotNull(Launcher.ViewerLogWith(body));
        }

        [Fact]
        public void WhatTheViewerReportsReachesThePage()
        {
            OZRVMsgWnd window = MainWindow.m_RVMsgWnd;
            // Message 1 carries a COPYSTRVU_ struct; param2 is left null and comes back as an
            // empty command_param2, and the reply is checked only by its prefix.
            Messages.Deliver(window, 1, new OZRVMsgWnd.COPYSTRVU_ { command = "OZUserEvent", param1 = "p1", strEventKey = "rv2" });
            // Message 2 carries the key, the command, the int 2 and two strings; the strings come
            // back as command_param1 "3" and command_param2 "10".
            Messages.Deliver(window, 2, Messages.Payload("rv2", "OZPageChange", 2, "3", "10"));
            byte[] json = Encoding.UTF8.GetBytes("{\"ozeventkey\":\"rv2\",\"value\":\"42\"}");
            // Message 1001 is a two-byte length with a zero high byte followed by UTF-8 JSON, so
            // this form holds only for JSON shorter than 256 bytes; the JSON is returned unchanged
            // by the first result command.
            Messages.Deliver(window, 1001, new byte[] { 0, (byte)json.Length }.Concat(json).ToArray());
            // The printer name is read once: the second printer command gets an empty printerinfo.
            Messages.Deliver(window, 502, Messages.Payload("printer1"));
            // The viewer reports its parameter file, then its handle, and the file is deleted
            string paramFile = Path.GetTempFileName();
            Messages.Deliver(window, 501, Messages.Payload(4321, paramFile));
            Messages.Deliver(window, 101, Messages.Payload("777"));
            Assert.False(File.Exists(paramFile));
            // A file outside the temp folder is not a parameter file, and stays
            string otherFile = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "other.txt");
            File.WriteAllText(otherFile, "");
            // Same process id and handle as before, but the path lies outside the temp folder.
            Messages.Deliver(window, 501, Messages.Payload(4321, otherFile));
            Messages.Deliver(window, 101, Messages.Payload("777"));
            Assert.True(File.Exists(otherFile));

            // Events are queued in delivery order and each event command takes one, so the third
            // finds the queue empty and gets {}.
            string[] replies = Launcher.Ask("/ozrvservice",
                Launcher.Command("event", "rv2"), Launcher.Command("event", "rv2"), Launcher.Command("event", "rv2"),
                Launcher.Command("result", "rv2"), Launcher.Command("result", "rv2"),
                Launcher.Command("printer", "rv2"), Launcher.Command("printer", "rv2"),
                Launcher.Command("viewers", "rv2"), Launcher.Command("close", "rv2"),
                Launcher.Command("viewers", "rv2"), Launcher.Command("event", "rv2"));

            Assert.StartsWith("{\"command_type\":\"OZUserEvent\",\"command_param1\":\"p1\",\"command_param2\":\"\"", replies[0]);
            Assert.Equal("{\"command_type\":\"OZPageChange\",\"command_param1\":\"3\",\"command_param2\":\"10\"}", replies[1]);
            Assert.Equal("{}", replies[2]);
            Assert.Equal("{\"ozeventkey\":\"rv2\",\"value\":\"42\"}", replies[3]);
            Assert.Equal("{}", replies[4]);
            Assert.Equal("{\"printerinfo\":\"printer1\"}", replies[5]);
            Assert.Equal("{\"printerinfo\":\"\"}", replies[6]);
            // The handle that the viewer reported belongs to the key that asked for events
            Assert.Equal("{\"rv2\":\"777\"}", replies[7]);
            Assert.Equal("{\"result\":\"ok\"}", replies[8]);
            Assert.Equal("{}", replies[9]);
            // Close removed the key itself: event now errors instead of giving the {} of an empty
            // queue.
            Assert.StartsWith("{\"error\":", replies[10]);
        }

        [Fact]
        public void TheViewersExitDropsItsEvents()
        {
            OZRVMsgWnd window = MainWindow.m_RVMsgWnd;
            Messages.Deliver(window, 1, new OZRVMsgWnd.COPYSTRVU_ { command = "OZUserEvent", strEventKey = "rv3" });
            // Message 200 with OZExitCommandEx names the key in param1, not in strEventKey.
            Messages.Deliver(window, 200, new OZRVMsgWnd.COPYSTRVU_ { command = "OZExitCommandEx", param1 = "rv3" });

            Assert.StartsWith("{\"error\":", Launcher.Ask("/ozrvservice", Launcher.Command("event", "rv3"))[0]);
        }
    }
}
