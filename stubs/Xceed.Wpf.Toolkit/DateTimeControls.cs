// Stand-in for the Extended WPF Toolkit (Extended.Wpf.Toolkit, not served by the package registry
// here): the date and time controls the application places, all sharing DateTimeUpDownBase.
using System.Windows;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Date and time entry, shown in the culture's full date and time unless Format says otherwise.
    /// </summary>
    public class DateTimeUpDown : DateTimeUpDownBase
    {
    }

    /// <summary>
    /// Date and time entry; the real control adds a drop-down calendar, which this one lacks.
    /// </summary>
    public class DateTimePicker : DateTimeUpDown
    {
    }

    /// <summary>
    /// Time entry, shown in the culture's short time unless Format says otherwise.
    /// </summary>
    public class TimePicker : DateTimeUpDownBase
    {
        static TimePicker()
        {
            FormatProperty.OverrideMetadata(typeof(TimePicker), new FrameworkPropertyMetadata(DateTimeFormat.ShortTime));
        }
    }
}
