/*
 * Shows seconds as a time: the parameter is a TimeSpan format whose bracketed parts appear only
 * when their unit is not zero, e.g. @"[d\.][h\:]mm\:ss" gives "03:07" or "1:02:03" (without a
 * parameter that format is used).
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace MusicStudio.Classes.Converters
{
    public class SecondsToTimeConverter : IValueConverter
    {
        private const string DefaultFormat = @"[d\.][h\:]mm\:ss";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double seconds = value is double ? (double)value : 0.0;
            TimeSpan time = TimeSpan.FromSeconds(Math.Max(0.0, seconds));
            string format = Regex.Replace(parameter as string ?? DefaultFormat, @"\[([^\]]*)\]", part =>
            {
                bool shown = part.Value.Contains("d") ? time.Days > 0 : time.TotalHours >= 1.0;
                return shown ? part.Groups[1].Value : "";
            });
            return time.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Times are only shown.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
