/*
 * Runs the notification popup. It stores every incoming message and shows one of them at a time.
 * Messages arrive over the MvvmLight Messenger token _SETNOTIFICATIONVIEWMODEL. Each one is stored
 * under a rising integer key, becomes the selected message, and passes through InitPhoto and
 * ProcessData, which set the bound flags, branding name and icon. The previous and next commands
 * walk the sorted keys and skip gaps left by removals. Reply, mark-as-read and click commands send
 * the selected message on or open its link, then broadcast _HIDENOTIFICATIONWINDOW, which this
 * class also handles to clear the reply box.
 */
using GalaSoft.MvvmLight.Messaging;
using MessengerNotification.Commands;
using MessengerNotification.DataModel;
using MessengerNotification.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;

namespace MessengerNotification.ViewModels
{
    public class NotificationViewModel : BaseViewModel
    {
        #region variables

        /// <summary>
        /// Holds the stored messages. Keys come from the key counter, so ascending key order is
        /// arrival order. Removals leave gaps that the navigation loops step over.
        /// </summary>
        private readonly SortedDictionary<int, Message> notificationRecordDict;
        /// <summary>
        /// Maps upper-cased branding keys to display names. It is filled once by
        /// SaveApplicationName and read by SetBrandingIconAndName.
        /// </summary>
        private readonly Dictionary<string, string> brandingApplicationNameRecords;
        /// <summary>
        /// Next key to hand out. It only grows, so a removed key is never reused and a new message
        /// always sorts last.
        /// </summary>
        private int key = 0;
        private readonly Helper Helper;
        /// <summary>
        /// Backing stores for the bound properties below. Each public setter returns early when the
        /// value is unchanged, so no change notification fires for a repeated value.
        /// </summary>
        private bool _isNextBtnVisible { get; set; }
        private int _selectedKey { get; set; }
        private Message _selectedMessage { get; set; }
        private bool _isPreviousBtnVisible { get; set; }
        private bool _isChatMessage { get; set; }
        private bool _isChatMessageWithNoReply { get; set; }
        private bool _isAlert { get; set; }
        private string _composeMessage { get; set; }
        private bool _isImportantMessage { get; set; }
        private string _applicationName { get; set; }
        private string _applicationImage { get; set; }
        private bool _isReadReceiptMessage { get; set; }
        private bool _isPresenceMessage { get; set; }
        private string _messageMaxHeight { get; set; }
        private bool _isGroupMessage { get; set; }
        private ImageDownloadModel model;
        /// <summary>
        /// Serialises DownloadStatus callbacks, which may arrive from other threads, while they
        /// compare against and update SelectedMessage.
        /// </summary>
        private object _lockForUpdateData = new object();

        public bool MouseEntered { get; set; }

        #endregion variables

        public NotificationViewModel()
        {
            // Registering first means a message published during the rest of construction is
            // handled, but that handler runs before the dictionaries exist.
            InitMessenger();
            notificationRecordDict = new SortedDictionary<int, Message>();
            brandingApplicationNameRecords = new Dictionary<string, string>();

            PreviousNotificationCommand = new Command(PreviousNotificationCommandExecute, CanExecuteMethod);
            NextNotificationCommand = new Command(NextNotificationCommandExecute, CanExecuteMethod);
            CloseNotificationCommand = new Command(CloseNotificationCommandExecute, CanExecuteMethod);
            NotificationClickCommand = new Command(NotificationClickCommandExecute, CanExecuteMethod);
            ReplyCommand = new Command(ReplyCommandExecute, CanExecuteMethod);
            MarkAsReadCommand = new Command(MarkAsReadCommandExecute, CanExecuteMethod);
            TextboxPreviewMouseDown = new Command(TextboxPreviewMouseDownExecute, CanExecuteMethod);
            OnEnterPressCommand = new Command(OnEnterPressCommandExecute, CanExecuteMethod);

            Helper = new Helper();
            model = new ImageDownloadModel();
            // Removing the handler before adding it keeps a single subscription even if this line
            // runs more than once on the same model.
            model.DownloadStatus -= ImageDownloadModel_DownloadStatus;
            model.DownloadStatus += ImageDownloadModel_DownloadStatus;
            // These ServicePointManager settings are process-wide. They affect every
            // HttpWebRequest-based call in the process, not only image downloads.
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            // Must follow creation of brandingApplicationNameRecords. Dictionary.Add throws on a
            // duplicate key, so each key below may appear only once.
            SaveApplicationName();
        }

        private void InitMessenger()
        {
            // Each Unregister before Register stops the same handler being subscribed twice for
            // one token, which would run it twice per message.
            Messenger.Default.Unregister<Message>(this, "_SETNOTIFICATIONVIEWMODEL", SetNotificationData);
            Messenger.Default.Register<Message>(this, "_SETNOTIFICATIONVIEWMODEL", SetNotificationData);

            Messenger.Default.Unregister<Message>(this, "_REMOVEDELETEDTEAMNOTIFICATION", RemoveDeletedTeamNotification);
            Messenger.Default.Register<Message>(this, "_REMOVEDELETEDTEAMNOTIFICATION", RemoveDeletedTeamNotification);

            Messenger.Default.Unregister<bool>(this, "_HIDENOTIFICATIONWINDOW", HideNotificationWindow);
            Messenger.Default.Register<bool>(this, "_HIDENOTIFICATIONWINDOW", HideNotificationWindow);
        }

        public int SelectedKey
        {
            get
            {
                return _selectedKey;
            }
            set
            {
                // Starts at 0, so setting 0 on a new instance raises no notification.
                if (value == _selectedKey)
                    return;
                _selectedKey = value;
                OnPropertyChangedAsync("SelectedKey");
            }
        }

        public Message SelectedMessage
        {
            get
            {
                return _selectedMessage;
            }
            set
            {
                if (value == _selectedMessage)
                    return;
                _selectedMessage = value;
                OnPropertyChangedAsync("SelectedMessage");
            }
        }

        public bool IsNextBtnVisible
        {
            get
            {
                return _isNextBtnVisible;
            }
            set
            {
                if (value == _isNextBtnVisible)
                    return;
                _isNextBtnVisible = value;
                OnPropertyChangedAsync("IsNextBtnVisible");
            }
        }

        public bool IsPreviousBtnVisible
        {
            get
            {
                return _isPreviousBtnVisible;
            }
            set
            {
                if (value == _isPreviousBtnVisible)
                    return;
                _isPreviousBtnVisible = value;
                OnPropertyChangedAsync("IsPreviousBtnVisible");
            }
        }

        public bool IsChatMessage
        {
            get
            {
                return _isChatMessage;
            }
            set
            {
                if (value == _isChatMessage)
                    return;
                _isChatMessage = value;
                OnPropertyChangedAsync("IsChatMessage");
            }
        }

        public bool IsChatMessageWithNoReply
        {
            get
            {
                return _isChatMessageWithNoReply;
            }
            set
            {
                if (value == _isChatMessageWithNoReply)
                    return;
                _isChatMessageWithNoReply = value;
                OnPropertyChangedAsync("IsChatMessageWithNoReply");
            }
        }

        public bool IsAlert
        {
            get
            {
                return _isAlert;
            }
            set
            {
                if (value == _isAlert)
                    return;
                _isAlert = value;
                OnPropertyChangedAsync("IsAlert");
            }
        }

        public string ComposeMessage
        {
            get
            {
                return _composeMessage;
            }
            set
            {
                // Re-setting the same text reports the pointer as having left the reply box.
                if (value == _composeMessage)
                {
                    ChangeMouseEnterLeave(false);
                    return;
                }
                _composeMessage = value;
                // Only non-blank text reports entry. Changing to a different blank value sends
                // nothing. A null value throws here.
                if (_composeMessage.Trim().Length > 0)
                {
                    ChangeMouseEnterLeave(true);
                }
                OnPropertyChangedAsync("ComposeMessage");
            }
        }

        public bool IsImportantMessage
        {
            get
            {
                return _isImportantMessage;
            }
            set
            {
                if (value == _isImportantMessage)
                    return;
                _isImportantMessage = value;
                OnPropertyChangedAsync("IsImportantMessage");
            }
        }

        public string ApplicationName
        {
            get
            {
                return _applicationName;
            }
            set
            {
                if (value == _applicationName)
                    return;
                _applicationName = value;
                OnPropertyChangedAsync("ApplicationName");
            }
        }

        public string ApplicationImage
        {
            get
            {
                return _applicationImage;
            }
            set
            {
                if (value == _applicationImage)
                    return;
                _applicationImage = value;
                OnPropertyChangedAsync("ApplicationImage");
            }
        }

        public bool IsReadReceiptMessage
        {
            get
            {
                return _isReadReceiptMessage;
            }
            set
            {
                if (value == _isReadReceiptMessage)
                    return;
                _isReadReceiptMessage = value;
                OnPropertyChangedAsync("IsReadReceiptMessage");
            }
        }

        public bool IsPresenceMessage
        {
            get
            {
                return _isPresenceMessage;
            }
            set
            {
                if (value == _isPresenceMessage)
                    return;
                _isPresenceMessage = value;
                OnPropertyChangedAsync("IsPresenceMessage");
            }
        }

        public string MessageMaxHeight
        {
            get
            {
                return _messageMaxHeight;
            }
            set
            {
                if (value == _messageMaxHeight)
                    return;
                _messageMaxHeight = value;
                OnPropertyChangedAsync("MessageMaxHeight");
            }
        }

        public bool IsGroupMessage
        {
            get
            {
                return _isGroupMessage;
            }
            set
            {
                if (value == _isGroupMessage)
                    return;
                _isGroupMessage = value;
                OnPropertyChangedAsync("IsGroupMessage");
            }
        }

        public ICommand PreviousNotificationCommand { get; set; }

        public ICommand NextNotificationCommand { get; set; }

        public ICommand CloseNotificationCommand { get; set; }

        public ICommand NotificationClickCommand { get; set; }

        public ICommand ReplyCommand { get; set; }

        public ICommand MarkAsReadCommand { get; set; }

        public ICommand TextboxPreviewMouseDown { get; set; }

        public ICommand OnEnterPressCommand { get; set; }

        /// <summary>
        /// Lookups go through message.BrandingName.ToUpper(), so keys must stay upper-case to
        /// match.
        /// </summary>
        private void SaveApplicationName()
        {
            brandingApplicationNameRecords.Add("FENRODOR", "Orchard Messenger");
            brandingApplicationNameRecords.Add("CYMEDEX", "Cymedex Messenger");
            brandingApplicationNameRecords.Add("BRINOVIK", "BrinoVik Messenger");
            brandingApplicationNameRecords.Add("DALDADOR", "DALDADOR Messenger");
            brandingApplicationNameRecords.Add("ZALRETRA", "ZalreTra Messenger");
            brandingApplicationNameRecords.Add("OFFICECHAT", "Office Chat Messenger");
            brandingApplicationNameRecords.Add("VALDEVEL", "Zenith Messenger");
            brandingApplicationNameRecords.Add("BELVENIX", "Yard 4 Messenger");
            brandingApplicationNameRecords.Add("BRAVIVIA", "Link Messenger");
            brandingApplicationNameRecords.Add("DRARENIA", "DrareNia Messenger");
            //UWP
            brandingApplicationNameRecords.Add("FENRODORUWP", "FenroDor Windows Messenger");
            brandingApplicationNameRecords.Add("APTEANUWP", "Cymedex Windows Messenger");
            brandingApplicationNameRecords.Add("BRINOVIKUWP", "BrinoVik Windows Messenger");
            brandingApplicationNameRecords.Add("CBHAUWP", "DALDADOR Windows Messenger");
            brandingApplicationNameRecords.Add("KMLIVEUWP", "ZalreTra Windows Messenger");
            brandingApplicationNameRecords.Add("OFFICECHATUWP", "Office Chat Windows Messenger");
            brandingApplicationNameRecords.Add("ZENITHUWP", "Zenith Windows Messenger");
            brandingApplicationNameRecords.Add("YARD4UWP", "Yard 4 Windows Messenger");
            brandingApplicationNameRecords.Add("LINKUWP", "Link Windows Messenger");
        }

        private void SetNotificationData(Message message)
        {
            try
            {
                // Counts entries before the new one is added. The previous button appears only
                // once an older stored message exists.
                if (notificationRecordDict.Count > 0)
                {
                    IsPreviousBtnVisible = true;
                }
                // Clear messages are shown but never stored, so navigation can't return to them.
                if (message.MessageType != Message.MessageTypeEnum.Clear)
                {
                    notificationRecordDict.Add(key++, message);
                }
                IsNextBtnVisible = false;
                // After an add this is the new message's key. For the first message key goes 0 to
                // 1 and SelectedKey is 0. For the second, the count is 1, so previous shows, key
                // becomes 2 and SelectedKey is 1.
                SelectedKey = key - 1;
                // Must be set before InitPhoto, which edits SelectedMessage and compares worker
                // results against it.
                SelectedMessage = message;
                InitPhoto(message);
                ProcessData(message);
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("SetNotificationData() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void ProcessData(Message message, bool isAvailable = false)
        {
            // Visibility flags are recomputed for each shown message, so a message whose type was
            // changed by a command displays in its new layout when revisited.
            SetVisibility(message);
            SetGroupMessage(message);
            // Clears any half-typed reply when the shown message changes.
            ComposeMessage = string.Empty;

            // True only from the navigation commands. Browsing stops the auto-close timer and
            // recomputes the photo fields, because InitPhoto ran only when the message first
            // arrived.
            if (isAvailable)
            {
                Messenger.Default.Send(true, "_STOPNOTIFICATIONCLOSETIMER");
                HasDefaultPhoto = Helper.IsDefaultPhoto(message.UserImage);
                NameInitials = Helper.GetPlaceHolderName(message.UserName, "CHAT");
                RandomColor = Helper.GetRandomColor(message.UserName);
            }

            SetBrandingIconAndName(message);
        }

        private void SetGroupMessage(Message message)
        {
            if (message.MessageType == Message.MessageTypeEnum.isChat && message.IsTeam)
            {
                // Team chat messages get the smaller height value, "40" rather than "50", as a
                // string.
                MessageMaxHeight = "40";
                IsGroupMessage = true;
            }
            else
            {
                MessageMaxHeight = "50";
                IsGroupMessage = false;
            }
        }

        private void SetBrandingIconAndName(Message message)
        {
            try
            {
                FileLogger.logMessage("SetBrandingIconAndName message = " + message.BrandingName.ToUpper(), FileLogger.LogType.Error);
                // An unknown key leaves ApplicationName at whatever the previous message set.
                if (brandingApplicationNameRecords.ContainsKey(message.BrandingName.ToUpper()))
                {
                    brandingApplicationNameRecords.TryGetValue(message.BrandingName.ToUpper(), out var name);
                    ApplicationName = name;
                    FileLogger.logMessage("SetBrandingIconAndName message = " + ApplicationName, FileLogger.LogType.Error);
                }
                // The icon file name is the upper-cased branding key plus ".png". For "abcuwp" the
                // path is <assembly folder>\Assets\BrandingIcons\ABCUWP.png. For "abc" it is
                // <assembly folder>\BrandingIcons\ABC.png.
                if (message.BrandingName.ToUpper().Contains("UWP"))
                {
                    // CodeBase is a file URI. Uri.LocalPath turns it into a normal path, so
                    // GetDirectoryName yields the assembly's folder.
                    string assemblyPath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
                    ApplicationImage = Path.Combine(Path.GetDirectoryName(assemblyPath), "Assets", "BrandingIcons", message.BrandingName.ToUpper() + ".png");
                }
                else
                {
                    string assemblyPath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
                    ApplicationImage = Path.Combine(Path.GetDirectoryName(assemblyPath), "BrandingIcons", message.BrandingName.ToUpper() + ".png");
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("SetBrandingIconAndName EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void SetVisibility(Message message)
        {
            try
            {
                // Reset first so the no-reply layout never survives into a non-chat message.
                IsChatMessageWithNoReply = false;
                // Chat, reply and mark-as-read types share the chat layout. The flag for important
                // and read-receipt messages comes from the message itself.
                if (message.MessageType.Equals(Message.MessageTypeEnum.isChat) || message.MessageType.Equals(Message.MessageTypeEnum.IsReply) || message.MessageType.Equals(Message.MessageTypeEnum.IsMAR))
                {
                    IsChatMessage = true;
                    IsChatMessageWithNoReply = false;
                    IsPresenceMessage = false;
                    IsAlert = false;
                    IsImportantMessage = message.IsImportantMessage;
                    IsReadReceiptMessage = message.IsReadReceiptMessage;
                    // When replies are disabled the chat layout is swapped for the no-reply one,
                    // with exactly one of the two set.
                    if (!message.EnableReply)
                    {
                        IsChatMessage = false;
                        IsChatMessageWithNoReply = true;
                    }
                }
                else if (message.MessageType.Equals(Message.MessageTypeEnum.IsAlert))
                {
                    IsChatMessage = false;
                    IsPresenceMessage = false;
                    IsAlert = true;
                    IsImportantMessage = IsReadReceiptMessage = false;
                }
                else if (message.MessageType.Equals(Message.MessageTypeEnum.IsPresence))
                {
                    IsChatMessage = false;
                    IsPresenceMessage = true;
                    IsAlert = false;
                    IsImportantMessage = IsReadReceiptMessage = false;
                }
                else
                {
                    IsChatMessage = false;
                    IsAlert = false;
                    IsPresenceMessage = false;
                    IsImportantMessage = IsReadReceiptMessage = false;
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("SetVisibility EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void InitPhoto(Message message)
        {
            try
            {
                NameInitials = Helper.GetPlaceHolderName(message.UserName, "CHAT");
                RandomColor = Helper.GetRandomColor(message.UserName);
                // The placeholder is shown first. It stays until a non-empty local file is found.
                HasDefaultPhoto = true;
                if (Helper.IsDefaultPhoto(message.UserImage))
                {
                    HasDefaultPhoto = true;
                    // Relies on SetNotificationData having just made this message the
                    // SelectedMessage.
                    SelectedMessage.UserImage = "";
                }
                else
                {
                    // The file lookup runs on its own thread so SetNotificationData returns
                    // without waiting for disk or network.
                    Thread thread = new Thread(() =>
                    {
                        DownloadImage(message);
                    });
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("InitPhoto() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        /// <summary>
        /// An existing local file is used only if it is non-empty. A missing or zero-length file
        /// keeps the placeholder in place. A lookup that finishes after the user has moved to
        /// another notice is ignored.
        /// </summary>
        private void DownloadImage(Message message)
        {
            try
            {
                ImageData data = new ImageData { PreviewURL = message.UserImage, IsTeam = message.IsTeam, ID = message.ID };
                // ImageDownloadModel returns the local path. A finished download may also be
                // reported later through DownloadStatus.
                string localpath = model.GetImageLocalPath(data);
                // Reference comparison: if the user navigated or a new message arrived meanwhile,
                // the result is dropped.
                if (message != SelectedMessage)
                {
                    return;
                }
                long fileSize = 0;
                if (File.Exists(localpath))
                {
                    fileSize = new FileInfo(localpath).Length;
                }
                if (!string.IsNullOrEmpty(localpath) && fileSize > 0)
                {
                    message.UserImage = localpath;
                    HasDefaultPhoto = false;
                }
                else
                {
                    HasDefaultPhoto = true;
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("DownloadImage() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void ImageDownloadModel_DownloadStatus(object status)
        {
            try
            {
                // Serialises callbacks so two completions can't update SelectedMessage at the same
                // moment.
                lock (_lockForUpdateData)
                {
                    if (status != null)
                    {
                        ImageData imageData = status as ImageData;
                        if (imageData != null)
                        {
                            // Matches by team flag and ID rather than by reference, so a callback
                            // applies to any message object with the same identity.
                            if (imageData.IsTeam == SelectedMessage.IsTeam && imageData.ID.Equals(SelectedMessage.ID))
                            {
                                // A callback can only swap in a real photo. A missing or empty
                                // file leaves the current photo state as it is.
                                if (File.Exists(imageData.LocalPath) && new FileInfo(imageData.LocalPath).Length > 0)
                                {
                                    SelectedMessage.UserImage = imageData.LocalPath;
                                    HasDefaultPhoto = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("ImageDownloadModel_DownloadStatus() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void RemoveDeletedTeamNotification(Message message)
        {
            try
            {
                // Iterates a snapshot from ToList, because removing from a SortedDictionary while
                // enumerating it throws InvalidOperationException. Every entry with a matching ID
                // is removed, not just the first.
                notificationRecordDict.ToList().ForEach(pair =>
                {
                    if (pair.Value.ID == message.ID)
                    {
                        notificationRecordDict.Remove(pair.Key);
                    }
                });
                // This view model also handles this token, so the reply box is cleared too.
                Messenger.Default.Send(true, "_HIDENOTIFICATIONWINDOW");
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("RemoveTeamNotification EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void ChangeMouseEnterLeave(bool entered)
        {
            // Broadcasts whether the pointer is in the reply box on the _ENTEREDREPLYTEXT token.
            Messenger.Default.Send<bool>(entered, "_ENTEREDREPLYTEXT");
        }

        private void HideNotificationWindow(bool obj)
        {
            // Runs for every _HIDENOTIFICATIONWINDOW broadcast, including those this class sends,
            // so hiding always discards unsent reply text.
            ComposeMessage = string.Empty;
            Messenger.Default.Send(false, "_ENTEREDREPLYTEXT");
        }

        #region commands

        /// <summary>
        /// The precondition means the first stored key lies below the current one, so the loop
        /// always stops. For example, with keys {0, 2, 5} and 5 selected, the loop stops at 2.
        /// </summary>
        private void PreviousNotificationCommandExecute(object param)
        {
            try
            {
                // On an empty store Keys.First() throws InvalidOperationException, which is caught
                // and logged. The <= Last() check keeps a selection above the stored range from
                // stepping down.
                if (SelectedKey > notificationRecordDict.Keys.First() && SelectedKey <= notificationRecordDict.Keys.Last())
                {
                    do
                    {
                        SelectedKey = SelectedKey - 1;
                    } while (!notificationRecordDict.ContainsKey(SelectedKey));
                    IsNextBtnVisible = true;
                    SelectedMessage = notificationRecordDict[SelectedKey];
                    ProcessData(notificationRecordDict[SelectedKey], true);
                    // Reaching the oldest stored key hides the previous button.
                    if (SelectedKey == notificationRecordDict.Keys.First())
                    {
                        IsPreviousBtnVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("PreviousNotificationCommandExecute() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void NextNotificationCommandExecute(object param)
        {
            try
            {
                // With keys {0, 2, 5} and 2 selected, the loop visits 3, 4, then 5 and stops
                // there. At the last key the next button then hides. An empty store throws on
                // Last() and is logged.
                if (SelectedKey < notificationRecordDict.Keys.Last())
                {
                    do
                    {
                        SelectedKey = SelectedKey + 1;
                    } while (!notificationRecordDict.ContainsKey(SelectedKey));
                    IsPreviousBtnVisible = true;
                    SelectedMessage = notificationRecordDict[SelectedKey];
                    ProcessData(notificationRecordDict[SelectedKey], true);
                    if (SelectedKey == notificationRecordDict.Keys.Last())
                    {
                        IsNextBtnVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("NextNotificationCommandExecute() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void CloseNotificationCommandExecute(object obj)
        {
            try
            {
                Messenger.Default.Send(true, "_HIDENOTIFICATIONWINDOW");
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("CloseNotificationCommandExecute() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void NotificationClickCommandExecute(object selectedKey)
        {
            try
            {
                // Any click stops the auto-close timer first, whatever the message type.
                Messenger.Default.Send(true, "_STOPNOTIFICATIONCLOSETIMER");
                Message message;
                // The command parameter must be a boxed int. Anything else throws
                // InvalidCastException, which is caught below.
                notificationRecordDict.TryGetValue((int)selectedKey, out message);
                // Chat and undefined messages go to the chat view. Notifications and alerts open
                // their link. Other types, or a missing key, only stop the timer.
                if (message != null && ((message.MessageType == Message.MessageTypeEnum.isChat) || (message.MessageType == Message.MessageTypeEnum.isUndefined)))
                {
                    Messenger.Default.Send(message, "_SENDMESSAGEDATATOOPENCHAT");
                    Messenger.Default.Send(true, "_HIDENOTIFICATIONWINDOW");
                }
                else if (message != null && (message.MessageType == Message.MessageTypeEnum.isNotification || message.MessageType == Message.MessageTypeEnum.IsAlert))
                {
                    OpenNotificationsInBrowser(message);
                    Messenger.Default.Send(true, "_HIDENOTIFICATIONWINDOW");
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("NotificationClickCommandExecute() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void OpenNotificationsInBrowser(Message message)
        {
            try
            {
                if (!string.IsNullOrEmpty(message.MLink)
                    && Uri.TryCreate(message.MLink, UriKind.Absolute, out Uri link)
                    && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                {
                    // Process.Start with a URL string hands it to the shell, which opens the
                    // default handler for the scheme.
                    Process.Start(link.AbsoluteUri);
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("OpenNotificationsInBrowser() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void MarkAsReadCommandExecute(object param)
        {
            try
            {
                notificationRecordDict.TryGetValue(SelectedKey, out Message message);
                if (message != null)
                {
                    // Changes the stored object itself, so revisiting this entry shows it with the
                    // chat layout.
                    message.MessageType = Message.MessageTypeEnum.IsMAR;
                    Messenger.Default.Send(message, "_SENDMESSAGEDATATOOPENCHAT");
                }
                // The window hides even when no message is stored under SelectedKey.
                Messenger.Default.Send(true, "_HIDENOTIFICATIONWINDOW");
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("MarkAsReadCommandExecute() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void ReplyCommandExecute(object param)
        {
            try
            {
                notificationRecordDict.TryGetValue(SelectedKey, out Message message);
                if (message != null)
                {
                    // A blank reply is not sent, but the window still hides. The text is trimmed
                    // both for the check and for the sent copy.
                    if (!string.IsNullOrEmpty(ComposeMessage.Trim()))
                    {
                        // The stored message is changed in place to carry the reply. The receiver
                        // tells it apart by the IsReply type.
                        message.MessageType = Message.MessageTypeEnum.IsReply;
                        message.ReplyMessage = ComposeMessage.Trim();
                        Messenger.Default.Send(message, "_SENDMESSAGEDATATOOPENCHAT");
                    }
                }
                Messenger.Default.Send(true, "_HIDENOTIFICATIONWINDOW");
                ChangeMouseEnterLeave(false);
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("ReplyCommandExecute() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void TextboxPreviewMouseDownExecute(object obj)
        {
            try
            {
                // Pressing in the reply box stops the auto-close timer so the popup stays open
                // while the user types.
                Messenger.Default.Send(true, "_STOPNOTIFICATIONCLOSETIMER");
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("TextboxPreviewMouseDownExecute() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private void OnEnterPressCommandExecute(object obj)
        {
            try
            {
                notificationRecordDict.TryGetValue(SelectedKey, out Message message);
                if (message != null)
                {
                    // Same send path as ReplyCommandExecute. This one additionally clears
                    // ComposeMessage itself after hiding.
                    if (!string.IsNullOrEmpty(ComposeMessage.Trim()))
                    {
                        message.MessageType = Message.MessageTypeEnum.IsReply;
                        message.ReplyMessage = ComposeMessage.Trim();
                        Messenger.Default.Send(message, "_SENDMESSAGEDATATOOPENCHAT");
                    }
                }
                Messenger.Default.Send(true, "_HIDENOTIFICATIONWINDOW");
                ComposeMessage = string.Empty;
                ChangeMouseEnterLeave(false);
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("OnEnterPressCommandExecute() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        /// <summary>
        /// Every command is always enabled. Each handler checks its own state instead.
        /// </summary>
        private bool CanExecuteMethod(object param)
        {
            return true;
        }

        #endregion commands

        public void Dispose()
        {
            // Cleanup is inherited. The store is cleared afterwards so stored messages are
            // released.
            Cleanup();
            notificationRecordDict?.Clear();
            _lockForUpdateData = null;
        }
    };
}
