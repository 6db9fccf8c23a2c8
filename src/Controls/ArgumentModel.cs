/*
 * Describes one argument entry with a bindable Name and two colour strings in #AARRGGBB form that
 * have fixed defaults.
 */
using System.Windows;

namespace EvraDex.Controls
{
    public class ArgumentModel : DependencyObject
    {
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }


        /// <summary>
        /// These are plain properties, not dependency properties, so changing them raises no
        /// notification.
        /// </summary>
        public string BackgroundColor { get; set; } = "#FF292C33";
        public string ForegroundColor { get; set; } = "#FF828282";

        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(ArgumentModel), new PropertyMetadata(string.Empty));
    }
}
