using System;
using System.Linq;
using System.Windows.Media;

namespace MessengerNotification.Utilities
{
    /// <summary>
    /// Works out the placeholder shown while a notice has no contact photo.
    /// </summary>
    internal class Helper
    {
        private static readonly Color[] colors =
        {
            Color.FromRgb(0xE5, 0x73, 0x73),
            Color.FromRgb(0xBA, 0x68, 0xC8),
            Color.FromRgb(0x64, 0xB5, 0xF6),
            Color.FromRgb(0x4D, 0xB6, 0xAC),
            Color.FromRgb(0x81, 0xC7, 0x84),
            Color.FromRgb(0xFF, 0xB7, 0x4D),
        };

        /// <summary>
        /// First letters of the first and last word, upper case: "Ann Lee" gives "AL", "Ann" gives
        /// "A" and no name gives "". The type names the kind of contact; only chats are shown.
        /// </summary>
        public string GetPlaceHolderName(string userName, string type)
        {
            string[] words = (userName ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return string.Empty;
            }

            string initials = words[0].Substring(0, 1);
            if (words.Length > 1)
            {
                initials += words[words.Length - 1].Substring(0, 1);
            }

            return initials.ToUpper();
        }

        /// <summary>
        /// The same name always gets the same colour. The brush is frozen, because it is made off
        /// the UI thread.
        /// </summary>
        public Brush GetRandomColor(string userName)
        {
            int index = (userName ?? string.Empty).Sum(c => c) % colors.Length;
            SolidColorBrush brush = new SolidColorBrush(colors[index]);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// True for no address or a stock picture, whose file name begins with "default".
        /// </summary>
        public bool IsDefaultPhoto(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return true;
            }

            string fileName = url.Substring(url.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            return fileName.StartsWith("default", StringComparison.OrdinalIgnoreCase);
        }
    }
}
