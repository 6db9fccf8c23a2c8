// Stand-in for the OxyPlot WPF chart controls (OxyPlot.Wpf, not served by the package registry
// here): the line series the chart declares, holding its data binding and look as set in XAML.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// A series is an items control: its ItemsSource holds the data points.
    /// </summary>
    public abstract class Series : ItemsControl
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            nameof(Color), typeof(Color), typeof(Series), new PropertyMetadata(Colors.Transparent));

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
    }

    public class LineSeries : Series
    {
        public static readonly DependencyProperty DataFieldXProperty = DependencyProperty.Register(
            nameof(DataFieldX), typeof(string), typeof(LineSeries), new PropertyMetadata(null));

        public static readonly DependencyProperty DataFieldYProperty = DependencyProperty.Register(
            nameof(DataFieldY), typeof(string), typeof(LineSeries), new PropertyMetadata(null));

        public static readonly DependencyProperty YAxisKeyProperty = DependencyProperty.Register(
            nameof(YAxisKey), typeof(string), typeof(LineSeries), new PropertyMetadata(null));

        /// <summary>
        /// Name of the item property read as the X value.
        /// </summary>
        public string DataFieldX
        {
            get => (string)GetValue(DataFieldXProperty);
            set => SetValue(DataFieldXProperty, value);
        }

        /// <summary>
        /// Name of the item property read as the Y value.
        /// </summary>
        public string DataFieldY
        {
            get => (string)GetValue(DataFieldYProperty);
            set => SetValue(DataFieldYProperty, value);
        }

        /// <summary>
        /// Key of the axis the series is plotted against; null uses the default vertical axis.
        /// </summary>
        public string YAxisKey
        {
            get => (string)GetValue(YAxisKeyProperty);
            set => SetValue(YAxisKeyProperty, value);
        }
    }
}
