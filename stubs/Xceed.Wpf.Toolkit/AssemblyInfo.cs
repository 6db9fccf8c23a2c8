// Stand-in for the Extended WPF Toolkit (Extended.Wpf.Toolkit, not served by the package registry
// here): maps the toolkit's XAML namespace to the control namespace, as the real assembly does.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
