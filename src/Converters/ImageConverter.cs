/*
 * Turns a bound image address into a BitmapImage for display, and falls back to the bundled
 * default picture when the value is null, empty or cannot be loaded.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using MessengerNotification.Utilities;

namespace MessengerNotification.Converters
{
    internal class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,object parameter,System.Globalization.CultureInfo culture)
        {
            Uri uriDefaultImage = new Uri("/Assets/defaultImage.png", UriKind.RelativeOrAbsolute);
            try
            {
                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    // new Uri(string) needs an absolute address, so a relative path throws here
                    // and ends in the catch below, which returns the default image.
                    return new BitmapImage(new Uri(value.ToString()));
                }

                return new BitmapImage(uriDefaultImage);
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("ImageConverter() EX = " + ex.Message + " URI= " + value?.ToString() + ex.StackTrace, FileLogger.LogType.Error);
                return new BitmapImage(uriDefaultImage);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Gives back the source address as text; a value that is not a BitmapImage makes the
            // cast throw.
            return ((BitmapImage)value).UriSource.ToString();
        }
    }
}
