/*
 * Converts WPF TimeSpan or Duration values to seconds as a double for bindings, and back again,
 * falling back to zero or a default instance when a value does not match.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace EvraDex.Helper
{
    internal class TimeSpanToSecondsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (value)
            {
                case TimeSpan timeSpan:
                    return timeSpan.TotalSeconds;
                case Duration duration:
                    // Automatic and Forever durations carry no TimeSpan, so they show as 0
                    // seconds.
                    return duration.HasTimeSpan ? duration.TimeSpan.TotalSeconds : 0d;
            }
            return 0d;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is double)) return 0d;
            // Seconds are scaled to ticks and rounded, so 1.5 becomes 15,000,000 ticks.
            var ts = TimeSpan.FromTicks(System.Convert.ToInt64(TimeSpan.TicksPerSecond * (double)value));
            if (targetType == typeof(TimeSpan))
                return ts;
            if (targetType == typeof(Duration))
                return new Duration(ts);
            return Activator.CreateInstance(targetType);
        }
    }
}
