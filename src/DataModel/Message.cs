/*
 * Holds the data of one notification message and turns it into a JSON request string. Each public
 * property wraps a private auto-property, and its setter assigns only when the new value differs,
 * with no change notification. GetJson picks the fields to send based on MessageType and
 * serializes them as a flat string-to-string dictionary with Newtonsoft.Json.
 */
using System.Collections.Generic;
using MessengerNotification.Utilities;
using Newtonsoft.Json;
using MessengerNotification.IPC;
using System.IO;

namespace MessengerNotification.DataModel
{
    public class Message
    {
        /// <summary>
        /// Newtonsoft.Json serializes public members by default, so if a Message itself is
        /// serialized only the public properties appear, not these private backing members.
        /// </summary>
        private string _id { get; set; }

        public string ID
        {
            get => _id;
            set
            {
                // The equality check only skips a redundant assignment. No event is raised, so
                // nothing bound to a Message is told when a value changes.
                if (value == _id) return;
                _id = value;
            }
        }

        /// <summary>
        /// Sent as USERID, and only by the MAR request in GetJson.
        /// </summary>
        private string _userId { get; set; }

        public string UserId
        {
            get => _userId;
            set
            {
                if (value == _userId) return;
                _userId = value;
            }
        }

        /// <summary>
        /// Sent as NAME in the OPENCHAT, REPLY and MAR requests.
        /// </summary>
        private string _userName { get; set; }

        public string UserName
        {
            get => _userName;
            set
            {
                if (value == _userName) return;
                _userName = value;
            }
        }

        private string _userImage { get; set; }

        public string UserImage
        {
            get => _userImage;
            set
            {
                if (value == _userImage) return;
                _userImage = value;
            }
        }

        /// <summary>
        /// Not read by GetJson; it carries a value for other code only.
        /// </summary>
        private string _localPath { get; set; }

        public string LocalPath
        {
            get => _localPath;
            set
            {
                if (value == _localPath) return;
                _localPath = value;
            }
        }

        private string _messageText { get; set; }

        public string MessageText
        {
            get => _messageText;
            set
            {
                if (value == _messageText) return;
                _messageText = value;
            }
        }

        /// <summary>
        /// Sent as ISGROUP through bool.ToString, so the JSON holds the text "True" or "False", not
        /// a JSON boolean.
        /// </summary>
        private bool _isTeam { get; set; }

        public bool IsTeam
        {
            get { return _isTeam; }
            set
            {
                if (value == _isTeam) return;
                _isTeam = value;
            }
        }

        private string _mLink { get; set; }

        public string MLink
        {
            get { return _mLink; }
            set
            {
                if (value == _mLink) return;
                _mLink = value;
            }
        }

        /// <summary>
        /// Defaults to IsPresence, the first enum member, so a Message whose type is never set
        /// produces an OPENCHAT request from GetJson.
        /// </summary>
        private MessageTypeEnum _messageType { get; set; }

        public MessageTypeEnum MessageType
        {
            get { return _messageType; }
            set
            {
                if (value == _messageType) return;
                _messageType = value;
            }
        }

        private string _alertImage { get; set; }

        public string AlertImage
        {
            get { return _alertImage; }
            set
            {
                if (value == _alertImage) return;
                _alertImage = value;
            }
        }

        /// <summary>
        /// Sent as MESSAGE, and only for IsReply.
        /// </summary>
        private string _replyMessage { get; set; }

        public string ReplyMessage
        {
            get { return _replyMessage; }
            set
            {
                if (value == _replyMessage) return;
                _replyMessage = value;
            }
        }

        /// <summary>
        /// Sent for IsReply and IsMAR. A null value is written by SerializeObject as a JSON null
        /// under the key, not left out.
        /// </summary>
        private string _conversationId { get; set; }

        public string ConversationId
        {
            get { return _conversationId; }
            set
            {
                if (value == _conversationId) return;
                _conversationId = value;
            }
        }

        /// <summary>
        /// Kept as text and passed through to the request unchanged, with no date parsing or
        /// formatting.
        /// </summary>
        private string _createdAt { get; set; }

        public string CreatedAt
        {
            get { return _createdAt; }
            set
            {
                if (value == _createdAt) return;
                _createdAt = value;
            }
        }

        /// <summary>
        /// Sent as ISIMPORTANTMSG in REPLY and MAR requests, as the text "True" or "False".
        /// </summary>
        private bool _isImportantMessage { get; set; }

        public bool IsImportantMessage
        {
            get { return _isImportantMessage; }
            set
            {
                if (value == _isImportantMessage) return;
                _isImportantMessage = value;
            }
        }

        private bool _playSoundEnable { get; set; }

        public bool PlaySoundEnable
        {
            get { return _playSoundEnable; }
            set
            {
                if (value == _playSoundEnable) return;
                _playSoundEnable = value;
            }
        }

        private bool _isReadReceiptMessage { get; set; }

        public bool IsReadReceiptMessage
        {
            get { return _isReadReceiptMessage; }
            set
            {
                if (value == _isReadReceiptMessage) return;
                _isReadReceiptMessage = value;
            }
        }

        private string _brandingName { get; set; }

        public string BrandingName
        {
            get { return _brandingName; }
            set
            {
                if (value == _brandingName) return;
                _brandingName = value;
            }
        }

        private bool _autoCloseToaster { get; set; }

        public bool AutoCloseToaster
        {
            get { return _autoCloseToaster; }
            set
            {
                if (value == _autoCloseToaster) return;
                _autoCloseToaster = value;
            }
        }

        private bool _isVideoScreenShare { get; set; }

        public bool IsVideoScreenShare
        {
            get { return _isVideoScreenShare; }
            set
            {
                if (value == _isVideoScreenShare) return;
                _isVideoScreenShare = value;
            }
        }

        private string _soundType { get; set; }

        public string SoundType
        {
            get { return _soundType; }
            set
            {
                if (value == _soundType) return;
                _soundType = value;
            }
        }

        private string _appType { get; set; }

        public string AppType
        {
            get { return _appType; }
            set
            {
                if (value == _appType) return;
                _appType = value;
            }
        }

        private string _presenceColor { get; set; }
        public string PresenceColor
        {
            get
            {
                return _presenceColor;
            }
            set
            {
                if (value == _presenceColor) return;
                _presenceColor = value;
            }
        }

        private string _updatedAt { get; set; }

        public string UpdatedAt
        {
            get { return _updatedAt; }
            set
            {
                if (value == _updatedAt) return;
                _updatedAt = value;
            }
        }

        private string _groupName { get; set; }
        public string GroupName
        {
            get { return _groupName; }
            set
            {
                if (value == _groupName) return;
                _groupName = value;
            }
        }

        /// <summary>
        /// The only field a PING request carries besides its type.
        /// </summary>
        private string _notificationServerName { get; set; }
        public string NotificationServerName
        {
            get { return _notificationServerName; }
            set
            {
                if (value == _notificationServerName) return;
                _notificationServerName = value;
            }
        }

        private string _selfMention { get; set; }
        public string SelfMention
        {
            get { return _selfMention; }
            set
            {
                if (value == _selfMention) return;
                _selfMention = value;
            }
        }

        private string _selfMentionColor { get; set; }
        public string SelfMentionColor
        {
            get { return _selfMentionColor; }
            set
            {
                if (value == _selfMentionColor) return;
                _selfMentionColor = value;
            }
        }


        /// <summary>
        /// The equality check compares dictionary references, so assigning another dictionary with
        /// the same entries still replaces the stored one.
        /// </summary>
        private Dictionary<string, MentionTag> _mentiosTags { get; set; }
        public Dictionary<string, MentionTag> MentiosTags
        {
            get { return _mentiosTags; }
            set
            {
                if (value == _mentiosTags) return;
                _mentiosTags = value;
            }
        }

        private string _appearance { get; set; }

        public string Appearance
        {
            get { return _appearance; }
            set
            {
                if (value == _appearance) return;
                _appearance = value;
            }
        }

        private bool _enableReply { get; set; }
        public bool EnableReply
        {
            get { return _enableReply; }
            set
            {
                if (value == _enableReply) return;
                _enableReply = value;
            }
        }

        /// <summary>
        /// Optional in a REPLY request; see the check in GetJson.
        /// </summary>
        private string _metadata { get; set; }

        public string Metadata
        {
            get { return _metadata; }
            set
            {
                if (value == _metadata) return;
                _metadata = value;
            }
        }
        private string _path { get; set; }

        /// <summary>
        /// Inside this class the name Path refers to this property rather than System.IO.Path, so
        /// code here needs the full name System.IO.Path to reach the file path helpers.
        /// </summary>
        public string Path
        {
            get { return _path; }
            set
            {
                if (value == _path) return;
                _path = value;
            }
        }


        /// <summary>
        /// Only IsPing, IsPresence, isChat, isUndefined, IsReply and IsMAR produce a request in
        /// GetJson. The rest give an empty string.
        /// </summary>
        public enum MessageTypeEnum
        {
            IsPresence,
            IsAlert,
            isChat,
            isNotification,
            IsPing,
            IsReply,
            IsMAR,
            Clear,
            isUndefined
        };

        /// <summary>
        /// Builds a fresh dictionary on each call, so no keys carry over between calls and the set
        /// of fields depends only on MessageType at that moment.
        /// </summary>
        public string GetJson()
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            switch (MessageType)
            {
                // For example, NotificationServerName "S" gives an object with TYPE "PING" and
                // NOTIFICATIONSERVERNAME "S" and nothing else.
                case MessageTypeEnum.IsPing:
                    param["TYPE"] = "PING";
                    param["NOTIFICATIONSERVERNAME"] = NotificationServerName;
                    return JsonConvert.SerializeObject(param);
                // Presence and undefined alerts produce the same OPENCHAT request as chat alerts.
                case MessageTypeEnum.IsPresence:
                case MessageTypeEnum.isChat:
                case MessageTypeEnum.isUndefined:
                    // For example, ID "7", UserName "A" and IsTeam false give TYPE "OPENCHAT", ID
                    // "7", NAME "A" and ISGROUP "False".
                    param["TYPE"] = "OPENCHAT";
                    param["ID"] = ID;
                    param["NAME"] = UserName;
                    param["ISGROUP"] = IsTeam.ToString();
                    return JsonConvert.SerializeObject(param);
                // Carries the OPENCHAT fields plus the reply text, conversation, creation time,
                // importance flag and the original notification text as NOTIFICATIONTEXT.
                case MessageTypeEnum.IsReply:
                    param["TYPE"] = "REPLY";
                    param["ID"] = ID;
                    param["NAME"] = UserName;
                    param["ISGROUP"] = IsTeam.ToString();
                    param["MESSAGE"] = ReplyMessage;
                    param["CONVERSATIONID"] = ConversationId;
                    param["CREATEDAT"] = CreatedAt;
                    param["ISIMPORTANTMSG"] = IsImportantMessage.ToString();
                    param["NOTIFICATIONTEXT"] = MessageText;
                    // The METADATA key is left out, rather than sent empty, when Metadata is null
                    // or "".
                    if (!string.IsNullOrEmpty(Metadata))
                    {
                        param["METADATA"] = Metadata;
                    }

                    return JsonConvert.SerializeObject(param);
                // Same fields as REPLY without MESSAGE, NOTIFICATIONTEXT or METADATA, with USERID
                // added.
                case MessageTypeEnum.IsMAR:
                    param["TYPE"] = "MAR";
                    param["ID"] = ID;
                    param["NAME"] = UserName;
                    param["ISGROUP"] = IsTeam.ToString();
                    param["CONVERSATIONID"] = ConversationId;
                    param["CREATEDAT"] = CreatedAt;
                    param["ISIMPORTANTMSG"] = IsImportantMessage.ToString();
                    param["USERID"] = UserId;
                    return JsonConvert.SerializeObject(param);
                default:
                    // The result is an empty string, never null, so a caller that checks only for
                    // null will treat these types as having a request.
                    return "";
            }
        }
    }
}
