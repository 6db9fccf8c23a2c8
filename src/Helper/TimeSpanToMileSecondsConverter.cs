/*
 * Provides WPF value converters for display bindings: TimeSpan or Duration to and from
 * milliseconds, time as mm:ss, byte counts in b/kB/MB/GB, ratios as percentages with an optional
 * R/L side prefix, playlist lengths, UTC dates as local text, and boolean inversion. All of them
 * except the milliseconds converter throw from ConvertBack, and the thumbnail converter yields
 * null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using EvraDex.Extensions;

namespace EvraDex.Helper
{
    internal class TimeSpanToMileSecondsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A TimeSpan of 1.5 seconds becomes 1500.0. A Duration with no TimeSpan, such as
            // Automatic or Forever, gives 0, and so does any other input.
            if (value is TimeSpan sourceValue)
                return sourceValue.TotalMilliseconds;

            if (value is Duration d)
                return d.HasTimeSpan ? d.TimeSpan.TotalMilliseconds : 0d;

            return 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Input that is not a double, including null, becomes 0 instead of throwing.
            if (!(value is double))
                return 0d;

            // Milliseconds are scaled to ticks, so 1500 becomes 15,000,000 ticks, or 1.5 seconds,
            // and Convert.ToInt64 rounds fractional ticks to the nearest whole tick.
            var output = TimeSpan.FromTicks(System.Convert.ToInt64(TimeSpan.TicksPerMillisecond * (double)value));

            if (targetType == typeof(TimeSpan))
                return output;

            if (targetType == typeof(Duration))
                return new Duration(output);

            // Any other target type gets a default-constructed instance of that type.
            return Activator.CreateInstance(targetType);
        }
    }

    internal class TimeSpanFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TimeSpan? ts = null;

            if (value is TimeSpan sourceValue)
                ts = sourceValue;
            else if (value is Duration d)
                ts = d.HasTimeSpan ? d.TimeSpan : (TimeSpan?)null;

            // Only the Minutes and Seconds components appear, so 90 seconds gives "01:30" and the
            // Hours component is left out. Null, other types and a Duration without a TimeSpan
            // give an empty string.
            return ts == null ? string.Empty : $"{ts.Value.Minutes:00}:{ts.Value.Seconds:00}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class ByteFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object format, System.Globalization.CultureInfo culture)
        {
            var data = System.Convert.ToDouble(value);
            var scale = "b";
            var normalizedData = data;

            // The thresholds are checked in rising order so the largest matching unit wins. For
            // example, 500 stays "500 b", 1,536 becomes "1.50 kB" and 3,221,225,472 becomes
            // "3.00 GB".
            if (data >= 1024d)
            {
                scale = "kB";
                normalizedData = Math.Round(data / 1024d, 2);
            }

            if (data >= 1048576d)
            {
                scale = "MB";
                normalizedData = Math.Round(data / 1048576d, 2);
            }

            if (data >= 1073741824d)
            {
                scale = "GB";
                normalizedData = Math.Round(data / 1073741824d, 2);
            }

            // Plain bytes show no decimals, and the larger units always show two.
            return scale == "b" ? $"{normalizedData:0} {scale}" : $"{normalizedData:0.00} {scale}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class PercentageFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object format, System.Globalization.CultureInfo culture)
        {
            double input = 0;

            // Only a boxed double is read, so any other value, including an int or a float, counts
            // as 0.
            if (value is double d)
                input = d;

            // The fraction becomes a whole percentage, so 0.256 gives 26.
            input = Math.Round(input * 100d, 0);

            // Any non-null parameter switches on the R/L form, but a value that rounds to zero,
            // such as 0.004, still shows as "0 %" with no prefix.
            return format == null || Math.Abs(input) <= double.Epsilon
                ? $"{input,3:0} %".Trim()
                : // --> -100 => L 100 %, 100 => R 100 %
                $"{(input > 0 ? "R " : "L ")} {Math.Abs(input),3:0} %".Trim();
        }   // 100 => 100 %

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class PlaylistEntryThumbnailConverter : IValueConverter
    {
        /// <summary>
        /// This always yields null, so a bound image source shows nothing.
        /// </summary>
        public object Convert(object value, Type targetType, object format, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class PlaylistDurationFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TimeSpan duration = value is TimeSpan ? (TimeSpan)value : TimeSpan.FromSeconds(-1);   // indicates infinity
            
            // Zero or negative lengths, and input that is not a TimeSpan, show "∞". Under 100
            // minutes the text shows whole minutes and seconds, so 75 m 3 s gives "75:03". From
            // 100 minutes on it shows whole hours and the leftover minutes, so 125 minutes gives
            // "2h 5m".
            if (duration.TotalSeconds <= 0)
                return "∞";
            else if (duration.TotalMinutes < 100)
                return $"{System.Convert.ToInt64(Math.Floor(duration.TotalMinutes)):00}:{duration.Seconds:00}";
            else
                return $"{System.Convert.ToInt64(Math.Floor(duration.TotalHours))}h {duration.Minutes}m";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class UtcDateToLocalTimeString : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "unknown";

            // Any non-null value that is not a DateTime makes this cast throw. ToLocalTime treats
            // an Unspecified Kind as UTC, and "f" formats with the current culture instead of the
            // culture argument.
            DateTime utc = (DateTime)value;
            return utc.ToLocalTime().ToString("f");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    [System.Windows.Data.ValueConversion(typeof(bool), typeof(bool))]
    internal class InverseBooleanConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a plain bool target is accepted, and any other target type throws.
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            // Null becomes false, and any other value is cast to bool and negated.
            return value != null && !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
