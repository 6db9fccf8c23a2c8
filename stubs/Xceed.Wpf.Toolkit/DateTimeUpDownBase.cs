// Stand-in for the Extended WPF Toolkit (Extended.Wpf.Toolkit, not served by the package registry
// here): the shared base of its date and time controls, reduced to an editable text box that keeps
// Text and Value in step. There is no spinner and no drop-down calendar.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public abstract class DateTimeUpDownBase : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(DateTimeUpDownBase),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(DateTime?), typeof(DateTimeUpDownBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(
            nameof(Format), typeof(DateTimeFormat), typeof(DateTimeUpDownBase),
            new FrameworkPropertyMetadata(DateTimeFormat.FullDateTime, OnFormatChanged));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            nameof(FormatString), typeof(string), typeof(DateTimeUpDownBase),
            new FrameworkPropertyMetadata(null, OnFormatChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(DateTimeUpDownBase));

        /// <summary>
        /// Set while Text is written from Value, or Value from Text, so the two do not feed back.
        /// </summary>
        private bool _syncing;

        static DateTimeUpDownBase()
        {
            // The template is a text box editing Text; the binding writes back when the box loses
            // focus, which is when the entry is parsed into Value.
            var textBox = new FrameworkElementFactory(typeof(TextBox));
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Text))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay
            });
            textBox.SetValue(TextBox.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            textBox.SetValue(TextBox.ForegroundProperty, new TemplateBindingExtension(ForegroundProperty));
            textBox.SetValue(TextBox.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            var template = new ControlTemplate(typeof(DateTimeUpDownBase)) { VisualTree = textBox };
            template.Seal();
            TemplateProperty.OverrideMetadata(typeof(DateTimeUpDownBase), new FrameworkPropertyMetadata(template));
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public DateTime? Value
        {
            get => (DateTime?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public DateTimeFormat Format
        {
            get => (DateTimeFormat)GetValue(FormatProperty);
            set => SetValue(FormatProperty, value);
        }

        /// <summary>
        /// The .NET date and time format used when <see cref="Format"/> is Custom.
        /// </summary>
        public string FormatString
        {
            get => (string)GetValue(FormatStringProperty);
            set => SetValue(FormatStringProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        private string FormatValue(DateTime? value)
        {
            if (value == null)
                return string.Empty;

            switch (Format)
            {
                case DateTimeFormat.Custom:
                    return value.Value.ToString(FormatString, CultureInfo.CurrentCulture);
                case DateTimeFormat.ShortTime:
                    return value.Value.ToString("t", CultureInfo.CurrentCulture);
                default:
                    return value.Value.ToString("F", CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Reads text in the Custom FormatString first, then in any form the culture accepts.
        /// </summary>
        private bool TryParse(string text, out DateTime value)
        {
            if (Format == DateTimeFormat.Custom && !string.IsNullOrEmpty(FormatString) &&
                DateTime.TryParseExact(text, FormatString, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out value))
                return true;

            return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out value);
        }

        private void Sync(Action update)
        {
            _syncing = true;
            try
            {
                update();
            }
            finally
            {
                _syncing = false;
            }
        }

        /// <summary>
        /// Empty text clears Value; text that parses sets Value and is rewritten in the control's
        /// format; text that does not parse leaves Value as it was.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (DateTimeUpDownBase)d;
            if (control._syncing)
                return;

            var text = (string)e.NewValue;
            if (string.IsNullOrWhiteSpace(text))
                control.Sync(() => control.Value = null);
            else if (control.TryParse(text, out var value))
                control.Sync(() =>
                {
                    control.Value = value;
                    control.Text = control.FormatValue(value);
                });
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (DateTimeUpDownBase)d;
            if (!control._syncing)
                control.Sync(() => control.Text = control.FormatValue((DateTime?)e.NewValue));

            control.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (DateTimeUpDownBase)d;
            if (control.Value != null)
                control.Sync(() => control.Text = control.FormatValue(control.Value));
        }
    }
}
