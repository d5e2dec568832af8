using System.Windows;
using MessengerNotification.IPC;
using MessengerNotification.ViewModels;
using MessengerNotification.Views;

namespace MessengerNotification
{
    /// <summary>
    /// Starts the pop-up with its window hidden until the first notice, and links it to the main
    /// messenger application.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Messenger holds its recipients weakly, so the server is kept here.
        /// </summary>
        private NotificationServer _notificationServer;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The view model comes first, so BaseViewModel captures this UI thread's dispatcher.
            NotificationViewModel viewModel = new NotificationViewModel();
            new NotificationWindow { DataContext = viewModel };
            _notificationServer = new NotificationServer("MessengerNotification", "MessengerNotificationMain");
            _notificationServer.Start();
        }
    }
}
