/*
 * Edits a copy of the theme dictionary in a dialog. Selecting a theme loads its name, prompts and
 * colours into fields and controls, and Save, New, Clone and Delete work on those fields and on
 * Themes. The dictionary is copied but the Theme objects are shared with the caller, so Save
 * changes an existing theme in the caller's object, while adds, removes and renames reach the
 * caller only through Themes. Save and Delete each end the dialog with a true result, after which
 * MainWindow reads Themes and SelectedThemeName. The two built-in theme names can be neither
 * edited nor deleted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MiniaturaMasterDeluxePlus.WPF
{
    public partial class ThemeManagerWindow : Window
    {
        public Dictionary<string, Theme> Themes { get; private set; }
        /// <summary>
        /// Null after a deletion, so MainWindow falls back to the theme it had selected.
        /// </summary>
        public string? SelectedThemeName { get; private set; }
        
        /// <summary>
        /// Null while a new or cloned theme is being made.
        /// </summary>
        private Theme? _currentTheme;
        private bool _isNewTheme = false;
        /// <summary>
        /// These hold the edits; the Theme itself changes only in BtnSave_Click.
        /// </summary>
        private Color _color1 = Colors.White, _color2 = Colors.Yellow, _color3 = Colors.Red;
        private Color _gradientColor = Colors.Black;

        public ThemeManagerWindow(Dictionary<string, Theme> themes)
        {
            InitializeComponent();
            Themes = new Dictionary<string, Theme>(themes);
            LoadThemesList();
        }

        private void LoadThemesList()
        {
            // The selection is carried across the refresh by name, because the list is rebuilt
            // from Themes.
            var currentSelected = themeListBox.SelectedItem as Theme;
            // Clearing ItemsSource first forces a rebuild, since the dictionary raises no change
            // notices of its own.
            themeListBox.ItemsSource = null;
            themeListBox.ItemsSource = Themes.Values.OrderBy(t => t.Name);
            
            if (currentSelected != null && Themes.ContainsKey(currentSelected.Name))
            {
                themeListBox.SelectedItem = Themes[currentSelected.Name];
            }
            else if (themeListBox.Items.Count > 0)
            {
                themeListBox.SelectedIndex = 0;
            }
        }

        private void ThemeListBox_SelectedIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            // BtnNew_Click and BtnClone_Click clear the selection, which lands here and disables
            // editing; they turn editing back on only afterwards.
            if (themeListBox.SelectedItem is not Theme selected)
            {
                SetEditEnabled(false);
                return;
            }

            _currentTheme = selected;
            // Built-in themes show their values but keep the edit panel and Delete off.
            bool isDefault = IsDefaultTheme(_currentTheme.Name);
            
            _isNewTheme = false;
            txtName.Text = _currentTheme.Name;
            txtPromptLeft.Text = _currentTheme.PromptLeft ?? "";
            txtPromptRight.Text = _currentTheme.PromptRight ?? "";
            
            // GetColor parses the stored strings back into Colors, giving white for a missing
            // level.
            _color1 = _currentTheme.GetColor(1);
            _color2 = _currentTheme.GetColor(2);
            _color3 = _currentTheme.GetColor(3);
            _gradientColor = _currentTheme.DefaultGradientColor;
            
            UpdateColorButtons();
            
            SetEditEnabled(!isDefault);
            // Save stays off until something changes: a colour pick or a typed edit to the name or
            // a prompt turns it back on.
            btnSave.IsEnabled = false;
        }

        private bool IsDefaultTheme(string themeName)
        {
            // Built-in themes are recognised by name alone.
            return themeName == "Oracao Urgente" || themeName == "Bencao Financeira";
        }

        private void SetEditEnabled(bool enabled)
        {
            panelEdit.IsEnabled = enabled;
            btnDelete.IsEnabled = enabled;
        }

        private void UpdateColorButtons()
        {
            btnPickColor1.Background = new SolidColorBrush(_color1);
            btnPickColor2.Background = new SolidColorBrush(_color2);
            btnPickColor3.Background = new SolidColorBrush(_color3);
            btnPickGradientColor.Background = new SolidColorBrush(_gradientColor);

            btnPickColor1.Foreground = GetContrastBrush(_color1);
            btnPickColor2.Foreground = GetContrastBrush(_color2);
            btnPickColor3.Foreground = GetContrastBrush(_color3);
            btnPickGradientColor.Foreground = GetContrastBrush(_gradientColor);

            DrawPreview();
        }

        private Brush GetContrastBrush(Color color)
        {
            // Weighted luminance from 0 to 1, with alpha ignored: yellow (255, 255, 0) gives 0.886
            // and black text, while red (255, 0, 0) gives 0.299 and white text.
            double luminance = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255.0;
            return luminance > 0.5 ? Brushes.Black : Brushes.White;
        }

        private void DrawPreview()
        {
            previewCanvas.Children.Clear();
            // The preview always fades from left to right, whatever side the main window puts the
            // text on.
            var brush = new LinearGradientBrush(_gradientColor, Colors.Transparent, new System.Windows.Point(0, 0.5), new System.Windows.Point(1, 0.5));
            previewCanvas.Background = brush;

            // Three sample words at 12 px in the three level colours, set 15 px apart.
            AddPreviewText("Normal", _color1, 5, 5);
            AddPreviewText("ORAÇÃO", _color2, 5, 20);
            AddPreviewText("URGENTE", _color3, 5, 35);
        }

        private void AddPreviewText(string text, Color color, double x, double y)
        {
            var tb = new TextBlock
            {
                Text = text,
                Foreground = new SolidColorBrush(color),
                FontFamily = new System.Windows.Media.FontFamily("Impact"),
                FontSize = 12
            };
            Canvas.SetLeft(tb, x);
            Canvas.SetTop(tb, y);
            previewCanvas.Children.Add(tb);
        }

        private void BtnPickColor_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag names the colour it edits: "1", "2", "3" or "Gradient".
            if (sender is not Button btn || btn.Tag is not string tag) return;

            // An unknown tag opens the picker at black.
            Color currentColor = tag switch
            {
                "1" => _color1,
                "2" => _color2,
                "3" => _color3,
                "Gradient" => _gradientColor,
                _ => Colors.Black
            };

            var picker = new ColorPickerWindow(currentColor) { Owner = this };
            if (picker.ShowDialog() == true)
            {
                Color selected = picker.SelectedColor;
                switch (tag)
                {
                    case "1": _color1 = selected; break;
                    case "2": _color2 = selected; break;
                    case "3": _color3 = selected; break;
                    case "Gradient": _gradientColor = selected; break;
                }
                UpdateColorButtons();
                btnSave.IsEnabled = true;
            }
        }

        private void TxtField_TextChanged(object sender, TextChangedEventArgs e) => btnSave.IsEnabled = true;

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Leading and trailing spaces are trimmed, so " Fé " and "Fé" are the same name.
            string name = txtName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show("O nome do tema não pode estar vazio.", "Erro", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A new theme may not reuse a name, and an existing one may keep its own name but not
            // take another theme's.
            if (_isNewTheme && Themes.ContainsKey(name))
            {
                MessageBox.Show("Já existe um tema com esse nome.", "Nome Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!_isNewTheme && _currentTheme != null && name != _currentTheme.Name && Themes.ContainsKey(name))
            {
                MessageBox.Show("Já existe um tema com esse nome.", "Nome Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Theme themeToSave;
            if (_isNewTheme)
            {
                themeToSave = new Theme();
                // Keyed by name now and filled in below. Its FontSizes stays empty, so MainWindow
                // sizes its words from the built-in table.
                Themes.Add(name, themeToSave);
            }
            else
            {
                if (_currentTheme == null) return;
                themeToSave = _currentTheme;
                // A rename moves the same object to the new key, so the dictionary key and Name
                // stay equal.
                if (name != themeToSave.Name)
                {
                    Themes.Remove(themeToSave.Name);
                    Themes.Add(name, themeToSave);
                }
            }

            themeToSave.Name = name;
            // Colours are stored as invariant "#AARRGGBB" text, which GetColor parses back.
            themeToSave.Colors[1] = _color1.ToString(System.Globalization.CultureInfo.InvariantCulture);
            themeToSave.Colors[2] = _color2.ToString(System.Globalization.CultureInfo.InvariantCulture);
            themeToSave.Colors[3] = _color3.ToString(System.Globalization.CultureInfo.InvariantCulture);
            themeToSave.PromptLeft = txtPromptLeft.Text.Trim();
            themeToSave.PromptRight = txtPromptRight.Text.Trim();
            themeToSave.DefaultGradientColor = _gradientColor;

            LoadThemesList();
            themeListBox.SelectedValue = name;
            SelectedThemeName = name;
            
            // Setting DialogResult closes the dialog; MainWindow then writes themes.json.
            this.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) { this.DialogResult = false; this.Close(); }
        
        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            _isNewTheme = true;
            _currentTheme = null;
            // Cleared before SetEditEnabled(true) below, because the selection handler disables
            // editing when the selection empties.
            themeListBox.SelectedItem = null;
            txtName.Text = "Novo Tema";
            txtPromptLeft.Text = "A majestic creature...";
            txtPromptRight.Text = "A majestic creature...";
            _color1 = Colors.White; _color2 = Colors.Yellow; _color3 = Colors.Red; _gradientColor = Colors.Black;
            UpdateColorButtons();
            SetEditEnabled(true);
            btnSave.IsEnabled = true;
        }

        private void BtnClone_Click(object sender, RoutedEventArgs e)
        {
            if (themeListBox.SelectedItem is not Theme selected)
            {
                MessageBox.Show("Selecione um tema para clonar.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Only the name, prompts and colours are carried over; the clone's FontSizes stays
            // empty, so its words use the built-in sizes.
            _isNewTheme = true;
            _currentTheme = null;
            themeListBox.SelectedItem = null;
            txtName.Text = selected.Name + " - Cópia";
            txtPromptLeft.Text = selected.PromptLeft;
            txtPromptRight.Text = selected.PromptRight;
            
            _color1 = selected.GetColor(1);
            _color2 = selected.GetColor(2);
            _color3 = selected.GetColor(3);
            _gradientColor = selected.DefaultGradientColor;
            
            UpdateColorButtons();
            SetEditEnabled(true);
            btnSave.IsEnabled = true;
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // An empty selection and a built-in theme are refused with the same message.
            if (themeListBox.SelectedItem is not Theme selected || IsDefaultTheme(selected.Name))
            {
                MessageBox.Show("Não pode apagar este tema.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var result = MessageBox.Show($"Tem a certeza que quer apagar o tema '{selected.Name}'?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // The deletion reaches themes.json only once MainWindow saves after the true
                // result.
                Themes.Remove(selected.Name);
                LoadThemesList();
                SelectedThemeName = null;
                this.DialogResult = true;
            }
        }
    }
}
