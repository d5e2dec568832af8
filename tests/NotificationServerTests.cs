/*
 * Runs NotificationServer against real named pipes. One test writes JSON lines into the server's
 * own pipe and watches the Messenger tokens they are rebroadcast under; the other stands in for
 * the main application, checking the ping sent on start and the requests relayed from the
 * _SENDMESSAGEDATATOOPENCHAT token. Every wait is bounded, so a missing message fails a test
 * instead of hanging it, and short waits show that nothing extra arrives.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MessengerNotification.DataModel;
using MessengerNotification.IPC;
using Xunit;

namespace MessengerNotification.Tests
{
    public class NotificationServerTests
    {
        /// <summary>
        /// Upper bound in milliseconds for each connect and take.
        /// </summary>
        private const int Wait = 10000;

        /// <summary>
        /// Stands for the main application: collects every line written to its pipe.
        /// </summary>
        private static BlockingCollection<string> ListenAsMainApplication(string pipeName)
        {
            BlockingCollection<string> lines = new BlockingCollection<string>();
            // The first server stream exists before this method returns, so the pipe is already
            // there when the notification server connects.
            NamedPipeServerStream first = new NamedPipeServerStream(pipeName, PipeDirection.In);
            new Thread(() =>
            {
                // After a client disconnects and the reader reaches end of stream, a new server
                // instance is created so the next connection is accepted too.
                for (NamedPipeServerStream pipe = first; ; pipe = new NamedPipeServerStream(pipeName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    using (StreamReader reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            lines.Add(line);
                        }
                    }
                }
            }) { IsBackground = true }.Start();
            return lines;
        }

        private static NotificationServer StartServer(string pipeName, string mainPipeName)
        {
            NotificationServer server = new NotificationServer(pipeName, mainPipeName);
            // Started off the test runner's own context, so notices are handed over on the pool.
            Task.Run(() => server.Start()).Wait();
            return server;
        }

        [Fact]
        public void NoticeAndRemoveTeamLinesArriveUnderTheirTokensPastABrokenLine()
        {
            BlockingCollection<Message> notices = new BlockingCollection<Message>();
            BlockingCollection<Message> removals = new BlockingCollection<Message>();
            // Each collection also serves as the recipient object, registered under the token the
            // server sends on.
            Messenger.Default.Register<Message>(notices, "_SETNOTIFICATIONVIEWMODEL", notices.Add);
            Messenger.Default.Register<Message>(removals, "_REMOVEDELETEDTEAMNOTIFICATION", removals.Add);
            // No listener is started for the main pipe name in this test.
            NotificationServer server = StartServer("MNTestNotices", "MNTestNoMain");

            using (NamedPipeClientStream client = new NamedPipeClientStream(".", "MNTestNotices", PipeDirection.Out))
            {
                client.Connect(Wait);
                using (StreamWriter writer = new StreamWriter(client))
                {
                    writer.WriteLine("{\"MessageType\":\"isChat\",\"ID\":\"t1\",\"UserName\":\"Ann Lee\",\"MessageText\":\"Hi\",\"IsTeam\":true,\"GroupName\":\"Ops\",\"EnableReply\":true}");
                    // A truncated JSON line that must be skipped without stopping the lines after
                    // it.
                    writer.WriteLine("{\"MessageType\":");
                    // Uses the TYPE key form, unlike the notice line, and must reach the removal
                    // token rather than the notice token.
                    writer.WriteLine("{\"TYPE\":\"REMOVETEAM\",\"ID\":\"t1\"}");
                }
            }

            Assert.True(notices.TryTake(out Message notice, Wait));
            Assert.Equal(Message.MessageTypeEnum.isChat, notice.MessageType);
            Assert.Equal("t1", notice.ID);
            Assert.Equal("Ann Lee", notice.UserName);
            Assert.Equal("Hi", notice.MessageText);
            Assert.True(notice.IsTeam);
            Assert.Equal("Ops", notice.GroupName);
            Assert.True(notice.EnableReply);
            Assert.True(removals.TryTake(out Message removal, Wait));
            Assert.Equal("t1", removal.ID);
            // The broken line must not have produced a second notice.
            Assert.False(notices.TryTake(out notice, 500));
            // Keeps the server reachable until the asserts finish, so the garbage collector cannot
            // reclaim it while its pipe is in use.
            GC.KeepAlive(server);
        }

        [Fact]
        public void StartPingsTheMainApplicationAndRequestsFollowAsLines()
        {
            BlockingCollection<string> main = ListenAsMainApplication("MNTestMain");
            NotificationServer server = StartServer("MNTestPopup", "MNTestMain");
            // The first line the main application receives is the ping, naming the server's own
            // pipe.
            Assert.True(main.TryTake(out string ping, Wait));
            Assert.Equal("{\"TYPE\":\"PING\",\"NOTIFICATIONSERVERNAME\":\"MNTestPopup\"}", ping);

            // Nothing is written for the alert, as the final short take shows, so the reply is the
            // next line.
            Messenger.Default.Send(new Message { MessageType = Message.MessageTypeEnum.IsAlert, ID = "a1" }, "_SENDMESSAGEDATATOOPENCHAT");
            Messenger.Default.Send(new Message { MessageType = Message.MessageTypeEnum.IsReply, ID = "42", UserName = "Ann", ReplyMessage = "On my way" },
                "_SENDMESSAGEDATATOOPENCHAT");

            Assert.True(main.TryTake(out string reply, Wait));
            // Only the start is checked; ISGROUP is False because IsTeam was left unset.
            Assert.StartsWith("{\"TYPE\":\"REPLY\",\"ID\":\"42\",\"NAME\":\"Ann\",\"ISGROUP\":\"False\",\"MESSAGE\":\"On my way\"", reply);
            Assert.False(main.TryTake(out reply, 500));
            GC.KeepAlive(server);
        }
    }
}
