/*
 * Draws a bitmap at its position and size with adjustable opacity and a blue outline when
 * selected. Resizing replaces both position and size, so the image stretches to fill the new
 * rectangle.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiniaturaMasterDeluxePlus.WPF
{
    /// <summary>
    /// Represents an image layer added by the user.
    /// </summary>
    public class ImageLayer : Layer
    {
        public BitmapSource ImageSource { get; set; }

        // Opacity is 0.0 (fully transparent) to 1.0 (fully opaque)
        public double Opacity { get; set; } = 1.0;

        public ImageLayer(BitmapSource image, string id) : base(id)
        {
            ImageSource = image;

            // Default size = actual image dimensions
            Size = new Size(image.PixelWidth, image.PixelHeight);
        }

        public override void Draw(DrawingContext dc, bool isSelected)
        {
            // Below 0.01 the method returns before anything is drawn, including the selection
            // outline.
            if (Opacity < 0.01) return;

            dc.PushOpacity(Opacity);

            dc.DrawImage(ImageSource, new Rect(Position, Size));

            // Pop ends the opacity pushed above, so the selection border is drawn at full
            // strength.
            dc.Pop();

            if (isSelected)
            {
                dc.DrawRectangle(
                    Brushes.Transparent,
                    new Pen(Brushes.DodgerBlue, 3),
                    Bounds
                );
            }
        }

        public override void Resize(Rect newBounds)
        {
            Position = newBounds.Location;
            Size = newBounds.Size;
        }
    }
}
