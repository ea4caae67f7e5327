// Stand-in for the DateTimePicker of Xceed's Extended WPF Toolkit, which no package registry here
// serves. It is a text box with only the members the viewer uses: Value and ValueChanged.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : TextBox
    {
        private const string DisplayFormat = "yyyy/MM/dd HH:mm:ss";

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(DateTime?), typeof(DateTimePicker), new FrameworkPropertyMetadata(null, onValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(DateTimePicker));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Raised on every change of Value, whether set from code or typed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void onValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimePicker picker = (DateTimePicker)d;
            picker.showValue();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private void showValue()
        {
            Text = Value?.ToString(DisplayFormat, CultureInfo.InvariantCulture) ?? "";
        }

        // Typed text is taken on Enter or when the box loses focus; text that is no valid time
        // goes back to the last value.
        private void commitText()
        {
            if (DateTime.TryParseExact(Text, DisplayFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime typed))
            {
                Value = typed;
            }
            showValue();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            commitText();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                commitText();
            }
            base.OnKeyDown(e);
        }
    }
}
