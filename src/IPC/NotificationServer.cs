using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MessengerNotification.DataModel;
using MessengerNotification.Utilities;
using Newtonsoft.Json.Linq;

namespace MessengerNotification.IPC
{
    /// <summary>
    /// The link to the main messenger application. Notices arrive on this program's pipe as one
    /// JSON object a line, holding Message's properties by name; a line whose TYPE is REMOVETEAM
    /// drops a deleted team's notices. Requests go back to the main application's pipe as one
    /// Message.GetJson line each.
    /// </summary>
    public class NotificationServer
    {
        private readonly string _pipeName;
        private readonly string _mainPipeName;
        private SynchronizationContext _context;

        public NotificationServer(string pipeName, string mainPipeName)
        {
            _pipeName = pipeName;
            _mainPipeName = mainPipeName;
        }

        /// <summary>
        /// Notices are handed over on the thread that calls Start, which under WPF is the UI
        /// thread. Starting sends the main application a PING naming this server's pipe.
        /// </summary>
        public void Start()
        {
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
            Messenger.Default.Register<Message>(this, "_SENDMESSAGEDATATOOPENCHAT", SendToMainApplication);
            new Thread(Listen) { IsBackground = true }.Start();
            SendToMainApplication(new Message { MessageType = Message.MessageTypeEnum.IsPing, NotificationServerName = _pipeName });
        }

        /// <summary>
        /// Takes one connection after another and reads each to its end.
        /// </summary>
        private void Listen()
        {
            while (true)
            {
                try
                {
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(_pipeName, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        using (StreamReader reader = new StreamReader(pipe))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                Receive(line);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.logMessage("Listen() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// A line that is not valid JSON is logged and skipped.
        /// </summary>
        private void Receive(string line)
        {
            try
            {
                JObject data = JObject.Parse(line);
                Message message = data.ToObject<Message>();
                string token = (string)data["TYPE"] == "REMOVETEAM" ? "_REMOVEDELETEDTEAMNOTIFICATION" : "_SETNOTIFICATIONVIEWMODEL";
                _context.Post(state => Messenger.Default.Send(message, token), null);
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("Receive() EX = " + ex.Message + " LINE = " + line, FileLogger.LogType.Error);
            }
        }

        /// <summary>
        /// The request is built at once, since the commands change the message afterwards, and
        /// written off the UI thread. A message type with no request sends nothing, and a main
        /// application that isn't there is logged.
        /// </summary>
        private void SendToMainApplication(Message message)
        {
            string json = message.GetJson();
            if (string.IsNullOrEmpty(json))
            {
                return;
            }

            Task.Run(() =>
            {
                try
                {
                    using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", _mainPipeName, PipeDirection.Out))
                    {
                        pipe.Connect(2000);
                        using (StreamWriter writer = new StreamWriter(pipe))
                        {
                            writer.WriteLine(json);
                        }
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.logMessage("SendToMainApplication() EX = " + ex.Message + " JSON = " + json, FileLogger.LogType.Error);
                }
            });
        }
    }
}
