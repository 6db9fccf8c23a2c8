// Stand-in for the OxyPlot WPF chart controls (OxyPlot.Wpf, not served by the package registry
// here): maps OxyPlot's XAML namespace to the control namespace, as the real assembly does.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
