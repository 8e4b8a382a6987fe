using System.Windows;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace MiniaturaMasterDeluxePlus.WPF
{
    public partial class ColorPickerWindow : Window
    {
        public Color SelectedColor { get; private set; }

        /// <summary>
        /// The initial colour is pushed into the picker after InitializeComponent, because the
        /// named control does not exist before that call.
        /// </summary>
        public ColorPickerWindow(Color initialColor)
        {
            InitializeComponent();
            colorPicker.SelectedColor = initialColor; // Define a cor inicial do ColorPicker
        }

        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // When the picker holds no colour, OK returns Transparent rather than null, so callers
            // always receive a concrete Color once DialogResult is true.
            SelectedColor = colorPicker.SelectedColor ?? Colors.Transparent;
            DialogResult = true; // Indica que o usuário clicou em OK
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false; // Indica que o usuário clicou em Cancelar
            Close();
        }
    }
}
