/*
 * Pins down the exact JSON request GetJson builds for each message type: chat, presence and
 * undefined open the chat, reply and mark-as-read add conversation fields, ping carries only the
 * server name, and any other type gives an empty string.
 */
using MessengerNotification.DataModel;
using Xunit;

namespace MessengerNotification.Tests
{
    public class MessageTests
    {
        /// <summary>
        /// Every field is filled, so each test shows which fields its type leaves out of the
        /// request.
        /// </summary>
        private static Message Notice(Message.MessageTypeEnum type)
        {
            return new Message
            {
                MessageType = type,
                ID = "42",
                UserId = "u7",
                UserName = "Ann",
                IsTeam = true,
                MessageText = "Lunch?",
                ReplyMessage = "On my way",
                ConversationId = "c1",
                CreatedAt = "2026-12-15T10:00:00Z",
            };
        }

        [Theory]
        [InlineData(Message.MessageTypeEnum.isChat)]
        [InlineData(Message.MessageTypeEnum.IsPresence)]
        [InlineData(Message.MessageTypeEnum.isUndefined)]
        public void ChatPresenceAndUndefinedNoticesOpenTheChat(Message.MessageTypeEnum type)
        {
            // ISGROUP is IsTeam written as True or False text, and the message text, reply text
            // and user id are all left out.
            Assert.Equal("{\"TYPE\":\"OPENCHAT\",\"ID\":\"42\",\"NAME\":\"Ann\",\"ISGROUP\":\"True\"}", Notice(type).GetJson());
        }

        [Fact]
        public void ReplySendsTheReplyTextAndMetadataOnlyWhenThereIsSome()
        {
            Message reply = Notice(Message.MessageTypeEnum.IsReply);
            // MESSAGE carries ReplyMessage while NOTIFICATIONTEXT carries MessageText, and
            // ISIMPORTANTMSG is False because it was never set.
            const string request = "{\"TYPE\":\"REPLY\",\"ID\":\"42\",\"NAME\":\"Ann\",\"ISGROUP\":\"True\",\"MESSAGE\":\"On my way\"," +
                "\"CONVERSATIONID\":\"c1\",\"CREATEDAT\":\"2026-12-15T10:00:00Z\",\"ISIMPORTANTMSG\":\"False\",\"NOTIFICATIONTEXT\":\"Lunch?\"";
            Assert.Equal(request + "}", reply.GetJson());

            reply.Metadata = "thread-9";
            // Once Metadata is set it is appended as the last field; without it the request ends
            // after NOTIFICATIONTEXT.
            Assert.Equal(request + ",\"METADATA\":\"thread-9\"}", reply.GetJson());
        }

        [Fact]
        public void MarkAsReadSendsTheUserButNoText()
        {
            // Unlike a reply, neither MESSAGE nor NOTIFICATIONTEXT is written, and USERID closes
            // the request.
            Assert.Equal("{\"TYPE\":\"MAR\",\"ID\":\"42\",\"NAME\":\"Ann\",\"ISGROUP\":\"True\",\"CONVERSATIONID\":\"c1\"," +
                "\"CREATEDAT\":\"2026-12-15T10:00:00Z\",\"ISIMPORTANTMSG\":\"False\",\"USERID\":\"u7\"}",
                Notice(Message.MessageTypeEnum.IsMAR).GetJson());
        }

        [Fact]
        public void PingNamesOnlyTheServer()
        {
            Message ping = Notice(Message.MessageTypeEnum.IsPing);
            ping.NotificationServerName = "MessengerNotification";
            // Every field filled by Notice is dropped; only the server name is sent.
            Assert.Equal("{\"TYPE\":\"PING\",\"NOTIFICATIONSERVERNAME\":\"MessengerNotification\"}", ping.GetJson());
        }

        [Fact]
        public void OtherNoticesHaveNoRequest()
        {
            // Clear is one of the types with no request at all.
            Assert.Equal("", Notice(Message.MessageTypeEnum.Clear).GetJson());
        }
    }
}
