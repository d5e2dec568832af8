/*
 * Base for view models that adds shared appearance properties (a photo flag, name initials and
 * several colour brushes) and raises their change notifications on the UI dispatcher. Each setter
 * stores a changed value and calls OnPropertyChangedAsync. That method posts the PropertyChanged
 * call through the MvvmLight DispatcherHelper, so a change made on any thread reaches listeners on
 * the dispatcher thread.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using MessengerNotification.Utilities;

namespace MessengerNotification.ViewModels
{
    public abstract class BaseViewModel : ViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// This backing member is a private auto-property while the others are plain fields; both
        /// behave the same here.
        /// </summary>
        private bool _hasDefaultPhoto { get; set; }

        public bool HasDefaultPhoto
        {
            get => _hasDefaultPhoto;
            set
            {
                if (value == _hasDefaultPhoto) return;
                _hasDefaultPhoto = value;
                OnPropertyChangedAsync(nameof(HasDefaultPhoto));
            }
        }

        private string _nameInitials;

        public string NameInitials
        {
            get => _nameInitials;
            set
            {
                if (value == _nameInitials) return;
                _nameInitials = value;
                OnPropertyChangedAsync(nameof(NameInitials));
            }
        }

        private Brush _randomColor;

        public Brush RandomColor
        {
            get => _randomColor;
            set
            {
                // Brush has no equality operator of its own, so this compares references: a new
                // brush with the same colour still raises a notification.
                if (value == _randomColor) return;
                _randomColor = value;
                OnPropertyChangedAsync(nameof(RandomColor));
            }
        }

        private Brush _backGroundColor;
        public Brush BackGroundColor
        {
            get => _backGroundColor;
            set
            {
                if (value == _backGroundColor)
                {
                    return;
                }

                _backGroundColor = value;
                OnPropertyChangedAsync(nameof(BackGroundColor));
            }
        }

        private Brush _iconColor;
        public Brush IconColor
        {
            get => _iconColor;
            set
            {
                if (value == _iconColor)
                {
                    return;
                }

                _iconColor = value;
                OnPropertyChangedAsync(nameof(IconColor));
            }
        }

        private Brush _foreGroundColor;
        public Brush ForeGroundColor
        {
            get => _foreGroundColor;
            set
            {
                if (value == _foreGroundColor)
                {
                    return;
                }

                _foreGroundColor = value;
                OnPropertyChangedAsync(nameof(ForeGroundColor));
            }
        }

        private Brush _headerColor;
        public Brush HeaderColor
        {
            get => _headerColor;
            set
            {
                if (value == _headerColor) return;
                _headerColor = value;
                OnPropertyChangedAsync(nameof(HeaderColor));
            }
        }

        private Brush _timeTextColor;
        public Brush TimeTextColor
        {
            get => _timeTextColor;
            set
            {
                if (value == _timeTextColor) return;
                _timeTextColor = value;
                OnPropertyChangedAsync(nameof(TimeTextColor));
            }
        }

        public BaseViewModel()
        {
            // RunAsync below needs the DispatcherHelper initialized. Doing it here means every
            // derived view model has it before its first notification.
            DispatcherHelper.Initialize();
        }

        /// <summary>
        /// Hides the ViewModelBase event. Because this class lists INotifyPropertyChanged again,
        /// listeners that subscribe through that interface, such as WPF bindings, get this event,
        /// which is the one OnPropertyChangedAsync raises.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Being async void, it lets the setter return before the event fires. Handlers run later
        /// on the dispatcher thread, and changes posted one after another are delivered in the
        /// order they were posted.
        /// </summary>
        public async void OnPropertyChangedAsync([CallerMemberName] string propertyName = null)
        {
            try
            {
                await DispatcherHelper.RunAsync(() =>
                {
                    try
                    {
                        // An exception from a handler is caught here on the dispatcher thread and
                        // logged, so it does not reach the dispatcher's unhandled-exception
                        // handling.
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                    }
                    catch (System.Exception ex)
                    {
                        FileLogger.logMessage(
                            "OnPropertyChangedAsync() EX = " + ex.Message + ex.StackTrace,
                            FileLogger.LogType.Error);
                    }
                });
            }
            catch (System.Exception ex)
            {
                // Catches failures from posting the work itself, as opposed to failures inside the
                // handlers.
                FileLogger.logMessage(
                    "OnPropertyChangedAsync1() EX = " + ex.Message + ex.StackTrace,
                    FileLogger.LogType.Error);
            }
        }
    }
}
