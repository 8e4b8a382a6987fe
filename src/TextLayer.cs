/*
 * Draws a bold text layer over a dark, offset shadow and takes its size from the measured text.
 * The constructor and SetFontSize both call UpdateFormattedText, which rebuilds the cached text
 * and resets Size. Text, FontFamily and Color have plain setters, so Size only catches up with
 * changes to them when UpdateFormattedText runs. Resizing converts the new width into a font scale
 * instead of stretching the text.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace MiniaturaMasterDeluxePlus.WPF
{
    /// <summary>
    /// Represents a text layer added by the user.
    /// </summary>
    public class TextLayer : Layer
    {
        // ---- TEXT PROPERTIES ----
        public string Text { get; set; }

        public FontFamily FontFamily { get; set; }

        // Privately settable to allow internal updates
        public double FontSize { get; private set; }

        public Color Color { get; set; }

        private FormattedText _formattedText;

        public TextLayer(
            string text,
            FontFamily fontFamily,
            double fontSize,
            Color color,
            string id) : base(id)
        {
            Text = text;
            FontFamily = fontFamily;
            FontSize = fontSize;
            Color = color;
            UpdateFormattedText();
        }

        public void UpdateFormattedText()
        {
            _formattedText = new FormattedText(
                Text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                FontSize,
                new SolidColorBrush(Color),
                1.0 // pixelsPerDip
            );

            // Update the logical Size property
            Size = new Size(_formattedText.WidthIncludingTrailingWhitespace, _formattedText.Height);
        }

        // Updates font size without breaking encapsulation
        public void SetFontSize(double newSize)
        {
            // Changes under 0.1 points and sizes of zero or less are ignored, so tiny differences
            // don't rebuild the text.
            if (Math.Abs(FontSize - newSize) < 0.1 || newSize <= 0) return;
            FontSize = newSize;
            UpdateFormattedText();
        }

        // ---- Draw implementation ----
        public override void Draw(DrawingContext dc, bool isSelected)
        {
            // Draw drop-shadow first
            var shadowBrush = new SolidColorBrush(Color.FromArgb(180, 0, 0, 0));
            shadowBrush.Freeze();
            var colorBrush = new SolidColorBrush(Color);
            colorBrush.Freeze();

            // Draw builds new text objects on every call instead of using _formattedText, so edits
            // show on screen even before Size is refreshed.
            var shadowText = new FormattedText(
                Text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                FontSize,
                shadowBrush,
                1.0
            );

            var readableText = new FormattedText(
                Text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                FontSize,
                colorBrush,
                1.0
            );

            // The shadow goes down first, offset 4 units right and down, so the coloured text is
            // painted over it.
            dc.DrawText(shadowText, new Point(Position.X + 4, Position.Y + 4));
            dc.DrawText(readableText, Position);

            if (isSelected)
            {
                dc.DrawRectangle(
                    Brushes.Transparent,
                    new Pen(new SolidColorBrush(Color.FromArgb(128, 30, 144, 255)), 2), // Lighter blue
                    Bounds
                );
            }
        }

        // ---- Robust Resize implementation ----
        public override void Resize(Rect newBounds)
        {
            Position = newBounds.Location;

            // Position always moves. A width or height under 10, or a current width of zero or
            // less, leaves the font unchanged, and the zero-width check keeps the division below
            // valid.
            if (newBounds.Width < 10 || newBounds.Height < 10 || Size.Width <= 0)
                return;

            // Only the width sets the scale, and the height follows from the new font. For
            // example, a width going from 200 to 300 at font 20 gives a scale of 1.5 and a font of
            // 30. Results under 8 are raised to 8.
            double scale = newBounds.Width / Size.Width;
            double newFontSize = FontSize * scale;

            SetFontSize(Math.Max(8, newFontSize));
        }
    }
}
