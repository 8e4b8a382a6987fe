using System.Windows;
using System.Windows.Media;

namespace MiniaturaMasterDeluxePlus.WPF
{
    /// <summary>
    /// Abstract base class representing a generic layer (text, image, shape, etc.)
    /// </summary>
    public abstract class Layer
    {
        public string Id { get; set; } // Unique identifier for the layer

        public Point Position { get; set; } // Top-left corner of the layer
        public Size Size { get; set; }      // Current rendered size (width and height)

        /// <summary>
        /// Computed on each read, so it always reflects the latest Position and Size.
        /// </summary>
        public Rect Bounds => new Rect(Position, Size);

        /// <summary>
        /// Defaults to true; a layer must opt out of selection explicitly.
        /// </summary>
        public bool IsSelectable { get; set; } = true;

        protected Layer(string id)
        {
            Id = id;
        }

        // Each layer type must implement how it's rendered
        public abstract void Draw(DrawingContext dc, bool isSelected);

        // Allow resizing by changing position + size
        public abstract void Resize(Rect newBounds);
    }
}
