// Stand-in for the main messenger application, which this repo doesn't hold. It prints every
// request line the pop-up writes to the main application's pipe, and sends every line typed on
// standard input, as it is, to the pop-up's pipe.
// Usage: MainAppStub [pop-up pipe, default MessengerNotification] [main pipe, default MessengerNotificationMain]
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace MainAppStub
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string popupPipe = args.Length > 0 ? args[0] : "MessengerNotification";
            string mainPipe = args.Length > 1 ? args[1] : "MessengerNotificationMain";
            new Thread(() => Listen(mainPipe)) { IsBackground = true }.Start();
            Console.WriteLine("Listening on " + mainPipe + "; each line typed here goes to " + popupPipe + ".");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Send(popupPipe, line);
            }
        }

        /// <summary>
        /// Takes one connection after another and prints each line as it arrives.
        /// </summary>
        private static void Listen(string pipeName)
        {
            while (true)
            {
                using (NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    using (StreamReader reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            Console.WriteLine("received: " + line);
                        }
                    }
                }
            }
        }

        private static void Send(string pipeName, string line)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    pipe.Connect(2000);
                    using (StreamWriter writer = new StreamWriter(pipe))
                    {
                        writer.WriteLine(line);
                    }
                }

                Console.WriteLine("sent to " + pipeName);
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                Console.WriteLine("The pop-up isn't there on " + pipeName + ": " + ex.Message);
            }
        }
    }
}
