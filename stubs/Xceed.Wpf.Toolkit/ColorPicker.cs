// Stand-in for the Extended WPF Toolkit's ColorPicker, which no package registry here serves.
// Only the members ColorPickerWindow uses: a plain text box that shows SelectedColor as #AARRGGBB
// on that colour and takes a typed colour ("#FF112233", "#123", "Gold").
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : TextBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color?), typeof(ColorPicker), new PropertyMetadata(null, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedColorChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        public Color? SelectedColor
        {
            get => (Color?)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (Parse(Text) is Color typed)
                SelectedColor = typed;
        }

        private static Color? Parse(string text)
        {
            try { return (Color)ColorConverter.ConvertFromString(text); }
            catch (Exception e) when (e is FormatException or NotSupportedException) { return null; }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            var color = (Color?)e.NewValue;
            // The typed text stays while it still names the colour, so typing is not interrupted.
            if (Parse(picker.Text) != color)
                picker.Text = color?.ToString(CultureInfo.InvariantCulture) ?? "";
            picker.Background = new SolidColorBrush(color ?? Colors.Transparent);
            picker.Foreground = color is Color c && 0.299 * c.R + 0.587 * c.G + 0.114 * c.B > 127 ? Brushes.Black : Brushes.White;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, color, SelectedColorChangedEvent));
        }
    }
}
