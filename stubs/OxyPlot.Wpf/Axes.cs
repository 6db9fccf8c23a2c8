// Stand-in for the OxyPlot WPF chart controls (OxyPlot.Wpf, not served by the package registry
// here): the axis elements the chart declares, holding the range and placement settings that the
// application sets and reads.
using System.Windows;
using OxyPlot.Axes;

namespace OxyPlot.Wpf
{
    public abstract class Axis : FrameworkElement
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position), typeof(AxisPosition), typeof(Axis), new PropertyMetadata(AxisPosition.Left));

        public static readonly DependencyProperty IsAxisVisibleProperty = DependencyProperty.Register(
            nameof(IsAxisVisible), typeof(bool), typeof(Axis), new PropertyMetadata(true));

        public static readonly DependencyProperty KeyProperty = DependencyProperty.Register(
            nameof(Key), typeof(string), typeof(Axis), new PropertyMetadata(null));

        /// <summary>
        /// Lower end of the shown range; NaN lets the real chart fit it to the data.
        /// </summary>
        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        /// <summary>
        /// Upper end of the shown range; NaN lets the real chart fit it to the data.
        /// </summary>
        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public AxisPosition Position
        {
            get => (AxisPosition)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public bool IsAxisVisible
        {
            get => (bool)GetValue(IsAxisVisibleProperty);
            set => SetValue(IsAxisVisibleProperty, value);
        }

        /// <summary>
        /// Name that a series gives as its YAxisKey to plot against this axis.
        /// </summary>
        public string Key
        {
            get => (string)GetValue(KeyProperty);
            set => SetValue(KeyProperty, value);
        }
    }

    public class LinearAxis : Axis
    {
    }

    /// <summary>
    /// A linear axis whose values are seconds, labelled as time spans.
    /// </summary>
    public class TimeSpanAxis : LinearAxis
    {
    }
}
