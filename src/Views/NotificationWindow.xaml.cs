using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using MessengerNotification.DataModel;
using MessengerNotification.ViewModels;

namespace MessengerNotification.Views
{
    /// <summary>
    /// The pop-up at the bottom right of the work area. It is shown without taking focus when a
    /// notice comes, and a notice that closes itself is hidden after a few seconds unless the
    /// mouse is over it.
    /// </summary>
    public partial class NotificationWindow : Window
    {
        private readonly DispatcherTimer _closeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(7) };

        public NotificationWindow()
        {
            InitializeComponent();
            _closeTimer.Tick += CloseTimer_Tick;
            Messenger.Default.Register<Message>(this, "_SETNOTIFICATIONVIEWMODEL", ShowNotification);
            Messenger.Default.Register<bool>(this, "_HIDENOTIFICATIONWINDOW", HideNotification);
            Messenger.Default.Register<bool>(this, "_STOPNOTIFICATIONCLOSETIMER", StopCloseTimer);
            Messenger.Default.Register<bool>(this, "_ENTEREDREPLYTEXT", ReplyTextEntered);
        }

        private NotificationViewModel ViewModel
        {
            get { return (NotificationViewModel)DataContext; }
        }

        private void ShowNotification(Message message)
        {
            Show();
            _closeTimer.Stop();
            if (message.AutoCloseToaster)
            {
                _closeTimer.Start();
            }
        }

        private void HideNotification(bool hide)
        {
            Hide();
        }

        private void StopCloseTimer(bool stop)
        {
            _closeTimer.Stop();
        }

        /// <summary>
        /// The user is typing a reply, so the notice stays.
        /// </summary>
        private void ReplyTextEntered(bool entered)
        {
            if (entered)
            {
                _closeTimer.Stop();
            }
        }

        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            if (!ViewModel.MouseEntered)
            {
                _closeTimer.Stop();
                Hide();
            }
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            ViewModel.MouseEntered = true;
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            ViewModel.MouseEntered = false;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Left = SystemParameters.WorkArea.Right - ActualWidth;
            Top = SystemParameters.WorkArea.Bottom - ActualHeight;
        }
    }
}
