// Stand-in for the Extended WPF Toolkit (Extended.Wpf.Toolkit, not served by the package registry
// here): how the date and time controls format their value.
namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        /// <summary>
        /// The control's FormatString.
        /// </summary>
        Custom,

        /// <summary>
        /// The culture's full date and time ("F").
        /// </summary>
        FullDateTime,

        /// <summary>
        /// The culture's short time ("t").
        /// </summary>
        ShortTime
    }
}
