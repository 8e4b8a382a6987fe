/*
 * Builds a 1280x720 thumbnail from layers on the canvas and exports it as PNG: text layers from
 * the input words, background layers from the theme's prompts and gradient, and an angel image.
 * Each word's importance comes from an AI text service, or from keywords.json when offline or when
 * the request fails, and that importance picks the word's colour and size from the selected Theme.
 * Images come from an AI image service by URL, and a failed fetch is logged and yields null rather
 * than throwing. Settings load in the constructor and are written back on closing. Themes load
 * from themes.json, with two built-in ones when that file is absent.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiniaturaMasterDeluxePlus.WPF
{
    public partial class MainWindow : Window
    {
        // Relative paths: like keywords.json, the files live in the working folder.
        private const string SettingsFile = "settings.json";
        private const string ThemesFile = "themes.json";
        /// <summary>
        /// Used for the settings and themes files; the keywords file is written without it.
        /// </summary>
        private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };
        /// <summary>
        /// Font sizes of the built-in themes, and of any theme that lacks a level.
        /// </summary>
        private static readonly Dictionary<int, int> BuiltInFontSizes = new() { [1] = 60, [2] = 80, [3] = 110 };

        /// <summary>
        /// Used when the prompt box is blank; the JSON it asks for has the shape that
        /// KeywordResponse and Keyword read back.
        /// </summary>
        private const string DefaultKeywordPrompt =
            "Classifique a importância de cada palavra do texto de 1 (comum) a 3 (a mais forte). " +
            "Responda só com este JSON, sem mais nada: " +
            "{\"keywords\":[{\"word\":\"palavra\",\"importance\":1}]}";
        /// <summary>
        /// One client serves every text and image request of the window.
        /// </summary>
        private static readonly HttpClient Http = new();

        private readonly AppSettings _settings;
        /// <summary>
        /// Replaced whole by the theme manager's copy when that dialog closes with a true result.
        /// </summary>
        private Dictionary<string, Theme> _themes;
        /// <summary>
        /// Set while the font controls show the selected word, so that they do not apply it to the
        /// rest of the selection.
        /// </summary>
        private bool _showingSelection;

        public MainWindow()
        {
            // Must run first, because every control used below is created by it.
            InitializeComponent();
            // The font list is filled before the saved font name is typed into the combo further
            // down.
            cmbFont.ItemsSource = Fonts.SystemFontFamilies.Select(f => f.Source).OrderBy(n => n).ToList();
            _themes = LoadThemes();
            // A missing file, or one that deserializes to null, gives the defaults of AppSettings;
            // malformed JSON throws here.
            _settings = File.Exists(SettingsFile)
                ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsFile)) ?? new AppSettings()
                : new AppSettings();

            txtInput.Text = _settings.LastInputText;
            // An empty or unknown saved name selects the first theme.
            ShowThemes(_settings.LastTheme);
            cmbLayout.SelectedIndex = _settings.LastLayoutIndex;
            cmbAlign.SelectedIndex = _settings.LastAlignIndex;
            sldLineSpacing.Value = _settings.LastLineSpacing;
            // An explicit null in the file falls back to 16, the same as the property default.
            sldWordSpacing.Value = _settings.LastWordSpacing ?? 16;
            sldTextWidth.Value = _settings.LastTextWidth;
            cmbFont.Text = _settings.LastFontName;
            chkOffline.IsChecked = _settings.IsOfflineMode;
            txtKeywordPrompt.Text = _settings.LastKeywordPrompt;
            txtAngelPrompt.Text = _settings.LastAngelPrompt;
        }

        private void Window_Closing(object? sender, CancelEventArgs e)
        {
            // Every control is copied back into _settings and settings.json is rewritten in full,
            // so the API URLs and other values not tied to a control are kept as they were loaded.
            _settings.LastInputText = txtInput.Text;
            _settings.LastTheme = cmbTheme.SelectedValue as string ?? "";
            _settings.LastLayoutIndex = cmbLayout.SelectedIndex;
            _settings.LastAlignIndex = cmbAlign.SelectedIndex;
            _settings.LastLineSpacing = (int)sldLineSpacing.Value;
            _settings.LastWordSpacing = (int)sldWordSpacing.Value;
            _settings.LastTextWidth = (int)sldTextWidth.Value;
            _settings.LastFontName = cmbFont.Text;
            _settings.IsOfflineMode = chkOffline.IsChecked == true;
            _settings.LastKeywordPrompt = txtKeywordPrompt.Text;
            _settings.LastAngelPrompt = txtAngelPrompt.Text;
            File.WriteAllText(SettingsFile, JsonSerializer.Serialize(_settings, Indented));
        }

        private static Dictionary<string, Theme> LoadThemes()
        {
            // Without themes.json the two built-in themes exist in memory only; they reach the
            // file the first time SaveThemes runs.
            if (!File.Exists(ThemesFile))
            {
                // Each built-in theme gets its own copy of BuiltInFontSizes, so a change to one
                // theme's sizes leaves the shared table alone.
                return new Dictionary<string, Theme>
                {
                    ["Oracao Urgente"] = new Theme
                    {
                        Name = "Oracao Urgente",
                        Colors = new() { [1] = "#FFFFFFFF", [2] = "#FFFFFF00", [3] = "#FFFF0000" },
                        FontSizes = new(BuiltInFontSizes),
                        PromptLeft = "a person praying with closed eyes, dramatic light, dark background",
                        PromptRight = "heavenly light breaking through storm clouds",
                        DefaultGradientColor = Colors.Black
                    },
                    ["Bencao Financeira"] = new Theme
                    {
                        Name = "Bencao Financeira",
                        Colors = new() { [1] = "#FFFFFFFF", [2] = "#FFFFD700", [3] = "#FF32CD32" },
                        FontSizes = new(BuiltInFontSizes),
                        PromptLeft = "golden coins falling from the sky, bright warm light",
                        PromptRight = "an open bible glowing with golden light",
                        DefaultGradientColor = Color.FromRgb(0, 51, 0)
                    }
                };
            }

            // Themes are keyed by name, so two entries with the same name make ToDictionary throw,
            // and so does a gradient string that ColorConverter cannot parse.
            var data = JsonSerializer.Deserialize<List<ThemeData>>(File.ReadAllText(ThemesFile)) ?? new();
            return data.ToDictionary(d => d.Name, d => new Theme
            {
                Name = d.Name,
                Colors = d.Colors,
                FontSizes = d.FontSizes,
                PromptLeft = d.PromptLeft,
                PromptRight = d.PromptRight,
                DefaultGradientColor = (Color)ColorConverter.ConvertFromString(d.DefaultGradientColorArgb)
            });
        }

        private void SaveThemes()
        {
            // Themes go out as ThemeData because the gradient Color is written as an invariant
            // "#AARRGGBB" string, which LoadThemes parses back with ColorConverter.
            var data = _themes.Values.Select(t => new ThemeData
            {
                Name = t.Name,
                Colors = t.Colors,
                FontSizes = t.FontSizes,
                PromptLeft = t.PromptLeft,
                PromptRight = t.PromptRight,
                DefaultGradientColorArgb = t.DefaultGradientColor.ToString(CultureInfo.InvariantCulture)
            });
            // Overwrites themes.json with every theme, the built-in ones included.
            File.WriteAllText(ThemesFile, JsonSerializer.Serialize(data, Indented));
        }

        /// <summary>
        /// Fills the theme combo and selects the named theme, or the first when it does not exist.
        /// </summary>
        private void ShowThemes(string? name)
        {
            // Sorted by name, so the fallback below is the alphabetically first theme.
            cmbTheme.ItemsSource = _themes.Values.OrderBy(t => t.Name).ToList();
            if (name != null && _themes.ContainsKey(name))
                cmbTheme.SelectedValue = name;
            else
                cmbTheme.SelectedIndex = 0;
        }

        private void BtnThemes_Click(object sender, RoutedEventArgs e)
        {
            // The current name is kept because a deletion reports no selected name; ShowThemes
            // returns to this name if it survived, else to the first theme.
            var current = cmbTheme.SelectedValue as string;
            var manager = new ThemeManagerWindow(_themes) { Owner = this };
            // A cancelled dialog leaves _themes and themes.json as they were.
            if (manager.ShowDialog() != true) return;

            _themes = manager.Themes;
            SaveThemes();
            ShowThemes(manager.SelectedThemeName ?? current);
            AddLog("Temas guardados.", Colors.LightGreen);
        }

        private void BtnKeywords_Click(object sender, RoutedEventArgs e)
        {
            // No reload is needed here: GenerateTextAsync and AddKeywordToDb read keywords.json
            // afresh on each call.
            if (new KeywordManagerWindow { Owner = this }.ShowDialog() == true)
                AddLog("Palavras-chave guardadas.", Colors.LightGreen);
        }

        private async void BtnGenerateText_Click(object sender, RoutedEventArgs e) => await GenerateTextAsync();

        /// <summary>
        /// One TextLayer per word of the input, coloured and sized by its importance, replacing the
        /// earlier words.
        /// </summary>
        internal async Task GenerateTextAsync()
        {
            // Null separators split on any whitespace, and RemoveEmptyEntries drops the empty
            // pieces that runs of spaces and newlines would leave.
            var words = txtInput.Text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            // The early return also spares LayoutWords an empty list, where Max over its single
            // empty line would throw.
            if (words.Length == 0)
            {
                AddLog("O texto está vazio.", Colors.Orange);
                return;
            }

            // With no theme selected a blank Theme is used, so every word falls back to white and
            // the built-in sizes.
            var theme = cmbTheme.SelectedItem as Theme ?? new Theme();
            // Offline skips the request, and a failed request returns null; either way
            // keywords.json is used. The two sources are never merged, so a word the AI leaves out
            // gets level 1 even if keywords.json lists it.
            var importance = (chkOffline.IsChecked == true ? null : await FetchImportanceAsync(txtInput.Text))
                ?? KeywordManagerWindow.LoadKeywords();
            var font = new FontFamily(cmbFont.Text);
            var layers = words.Select((word, i) =>
            {
                // Words are looked up by KeywordKey, so "fé," and "FÉ" share one entry; a word
                // found in neither source is level 1.
                int level = importance.GetValueOrDefault(KeywordKey(word), 1);
                // The size comes from the theme, then the built-in table, then the level-1 size: a
                // level 4 that neither defines gets 60.
                int size = theme.FontSizes.TryGetValue(level, out var themeSize)
                    ? themeSize
                    : BuiltInFontSizes.GetValueOrDefault(level, BuiltInFontSizes[1]);
                // The ids word0, word1 and so on follow input order.
                return new TextLayer(word, font, size, theme.GetColor(level), $"word{i}");
            }).ToList();

            // Positions are set before the layers join the canvas.
            LayoutWords(layers);
            // The selection is cleared first because the text layers it may hold are removed next.
            canvas.ClearSelection();
            // Every TextLayer on the canvas is removed, not only words from an earlier run.
            canvas.Layers.RemoveAll(l => l is TextLayer);
            canvas.Layers.AddRange(layers);
            canvas.InvalidateVisual();
            AddLog($"{layers.Count} palavras geradas.", Colors.LightGreen);
        }

        /// <summary>
        /// Asks the AI text service for each word's importance, keyed like keywords.json; null,
        /// logged, when the request or its answer fails.
        /// </summary>
        private async Task<Dictionary<string, int>?> FetchImportanceAsync(string text)
        {
            try
            {
                // A blank prompt box falls back to DefaultKeywordPrompt; the input text goes as
                // the user message.
                var prompt = string.IsNullOrWhiteSpace(txtKeywordPrompt.Text) ? DefaultKeywordPrompt : txtKeywordPrompt.Text;
                var body = new
                {
                    model = "openai",
                    messages = new[] { new { role = "system", content = prompt }, new { role = "user", content = text } }
                };
                // Any failure from here on lands in the catch below: the network, a non-success
                // status through EnsureSuccessStatusCode, a missing choice, or JSON that does not
                // parse.
                using var response = await Http.PostAsJsonAsync(_settings.TextApiUrl, body);
                response.EnsureSuccessStatusCode();
                var chat = await response.Content.ReadFromJsonAsync<PollinationsTextResponse>();
                // The model may wrap its JSON in a Markdown code fence.
                var content = Regex.Replace(chat!.Choices[0].Message.Content.Trim(), @"^```\w*\s*|\s*```$", "");
                // Once a fence is stripped, an answer of "```json {…} ```" leaves just "{…}",
                // which must match KeywordResponse.
                var keywords = JsonSerializer.Deserialize<KeywordResponse>(content)!.Keywords
                    ?? throw new JsonException("A resposta não tem \"keywords\".");
                var importance = new Dictionary<string, int>();
                // A word repeated in the answer keeps its last importance.
                foreach (var keyword in keywords)
                    importance[KeywordKey(keyword.Word)] = keyword.Importance;
                return importance;
            }
            catch (Exception ex)
            {
                AddLog($"Falha na IA ({ex.Message}); a usar keywords.json.", Colors.Red);
                return null;
            }
        }

        /// <summary>
        /// Wraps the words into lines no wider than the text width, aligns each line in the block,
        /// and stands the block 40 px from the layout's side, centred vertically.
        /// </summary>
        private void LayoutWords(List<TextLayer> words)
        {
            double width = sldTextWidth.Value, wordSpacing = sldWordSpacing.Value, lineSpacing = sldLineSpacing.Value;
            var lines = new List<List<TextLayer>> { new() };
            double lineWidth = 0;
            // A word starts a new line when the spacing plus its width would pass the text width.
            // With width 800, spacing 16 and words 300, 300 and 250 wide, the first line reaches
            // 616, and 616 + 16 + 250 = 882 moves the third word down.
            foreach (var word in words)
            {
                // The Count check lets a word wider than the text width sit alone on its own line
                // instead of leaving an empty line before it.
                if (lines[^1].Count > 0 && lineWidth + wordSpacing + word.Size.Width > width)
                {
                    lines.Add(new());
                    lineWidth = 0;
                }
                lineWidth += (lines[^1].Count > 0 ? wordSpacing : 0) + word.Size.Width;
                lines[^1].Add(word);
            }

            // The block sits 40 px in from the left, or, with text on the right and width 800, at
            // 1280 − 40 − 800 = 440.
            double left = TextOnRight ? 1280 - 40 - width : 40;
            double y = (720 - lines.Sum(l => l.Max(w => w.Size.Height)) - lineSpacing * (lines.Count - 1)) / 2;
            foreach (var line in lines)
            {
                double used = line.Sum(w => w.Size.Width) + wordSpacing * (line.Count - 1);
                // Alignment index 1 centres, 2 aligns right and any other value aligns left; a
                // line using 616 of 800 starts 92 px into the block when centred.
                double x = left + cmbAlign.SelectedIndex switch { 1 => (width - used) / 2, 2 => width - used, _ => 0 };
                double height = line.Max(w => w.Size.Height);
                foreach (var word in line)
                {
                    // Words of different sizes share the line's bottom.
                    word.Position = new Point(x, y + height - word.Size.Height);
                    x += word.Size.Width + wordSpacing;
                }
                y += height + lineSpacing;
            }
        }

        /// <summary>
        /// Layout index 1 puts the text on the right; the background gradient and the angel take
        /// their side from this.
        /// </summary>
        private bool TextOnRight => cmbLayout.SelectedIndex == 1;

        private async void BtnGenerateBackground_Click(object sender, RoutedEventArgs e) => await GenerateBackgroundAsync();

        /// <summary>
        /// The theme's left and right images and a gradient from its colour on the text's side to
        /// transparent, replacing the earlier background, first in Layers.
        /// </summary>
        internal async Task GenerateBackgroundAsync()
        {
            var theme = cmbTheme.SelectedItem as Theme ?? new Theme();
            var layers = new List<Layer>();
            // Offline, only the gradient is built, and it still replaces any earlier background
            // images.
            if (chkOffline.IsChecked == true)
            {
                AddLog("Modo offline: as imagens de fundo não são pedidas.", Colors.Orange);
            }
            else
            {
                // Each half is 640x720; a failed request or an empty prompt just leaves that half
                // out.
                if (await FetchImageAsync(theme.PromptLeft, 640, 720) is BitmapImage left)
                    layers.Add(PlaceImage(left, "bgLeft", 0, 640));
                if (await FetchImageAsync(theme.PromptRight, 640, 720) is BitmapImage right)
                    layers.Add(PlaceImage(right, "bgRight", 640, 640));
            }

            // The gradient starts at the theme colour on the text's side (x = 1 when the text is
            // on the right) and fades to transparent across the frame.
            var fade = new LinearGradientBrush(theme.DefaultGradientColor, Colors.Transparent,
                new Point(TextOnRight ? 1 : 0, 0.5), new Point(TextOnRight ? 0 : 1, 0.5));
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
                dc.DrawRectangle(fade, null, new Rect(0, 0, 1280, 720));
            // At 96 DPI, 1280x720 pixels match 1280x720 layout units; the bitmap is frozen, so it
            // can no longer change.
            var gradient = new RenderTargetBitmap(1280, 720, 96, 96, PixelFormats.Pbgra32);
            gradient.Render(visual);
            gradient.Freeze();
            // Added last, so within the background group it comes after both images.
            layers.Add(new ImageLayer(gradient, "bgGradient") { IsSelectable = false });

            canvas.ClearSelection();
            // All three background ids start with "bg", so this one filter drops the whole earlier
            // background, whatever parts it had.
            canvas.Layers.RemoveAll(l => l.Id.StartsWith("bg"));
            // Inserted at the front of Layers, ahead of the text and angel layers.
            canvas.Layers.InsertRange(0, layers);
            canvas.InvalidateVisual();
            AddLog("Fundo gerado.", Colors.LightGreen);
        }

        private async void BtnGenerateAngel_Click(object sender, RoutedEventArgs e) => await GenerateAngelAsync();

        /// <summary>
        /// The angel image on the side opposite the text, replacing the earlier one.
        /// </summary>
        internal async Task GenerateAngelAsync()
        {
            if (chkOffline.IsChecked == true)
            {
                AddLog("Modo offline: o anjo não é pedido.", Colors.Orange);
                return;
            }
            // When the fetch fails, the earlier angel stays.
            if (await FetchImageAsync(txtAngelPrompt.Text, 480, 720) is not BitmapImage image) return;

            canvas.ClearSelection();
            canvas.Layers.RemoveAll(l => l.Id == "angel");
            // The angel is 480 px wide and placed against the side opposite the text: x = 0 when
            // the text is on the right, else 1280 − 480 = 800. It is appended after all other
            // layers.
            canvas.Layers.Add(PlaceImage(image, "angel", TextOnRight ? 0 : 1280 - 480, 480));
            canvas.InvalidateVisual();
            AddLog("Anjo gerado.", Colors.LightGreen);
        }

        private static ImageLayer PlaceImage(BitmapSource image, string id, double x, double width)
        {
            var layer = new ImageLayer(image, id);
            // The image is stretched to the given width and the full 720 px height, starting at x.
            layer.Resize(new Rect(x, 0, width, 720));
            return layer;
        }

        /// <summary>
        /// An image of the given size from the AI image service; null, logged, for an empty prompt
        /// or a failed request.
        /// </summary>
        private async Task<BitmapImage?> FetchImageAsync(string prompt, int width, int height)
        {
            if (string.IsNullOrWhiteSpace(prompt))
            {
                AddLog("Prompt vazio: a imagem não é pedida.", Colors.Orange);
                return null;
            }
            try
            {
                // The prompt is URL-encoded into the path, and the size goes in the query.
                var bytes = await Http.GetByteArrayAsync(
                    $"{_settings.ImageApiUrl}{HttpUtility.UrlEncode(prompt)}?width={width}&height={height}&nologo=true");
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes all the bytes during EndInit, so the image no longer needs the
                // stream; Freeze then makes it read-only. Decoding errors are caught below as
                // well.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(bytes);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                AddLog($"Falha ao gerar a imagem ({ex.Message}).", Colors.Red);
                return null;
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Filter = "Imagem PNG (*.png)|*.png", DefaultExt = ".png", FileName = "miniatura.png" };
            if (dialog.ShowDialog(this) == true)
                ExportPng(dialog.FileName);
        }

        /// <summary>
        /// Saves the canvas as a 1280x720 PNG.
        /// </summary>
        internal void ExportPng(string path)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(canvas.RenderLayersToBitmap()));
            // File.Create replaces any file already at the path.
            using (var file = File.Create(path))
                encoder.Save(file);
            AddLog($"Exportado: {path}", Colors.LightGreen);
        }

        private void CmbFont_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a font picked from the list applies; typed text leaves nothing applied while
            // SelectedItem is not a string.
            if (!_showingSelection && cmbFont.SelectedItem is string name)
                canvas.UpdateSelectedLayersFont(new FontFamily(name));
        }

        private void SldFontSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider's first value comes while the window is built, before the canvas exists.
            if (!_showingSelection)
                canvas?.UpdateSelectedLayersFontSize(e.NewValue);
        }

        private void Canvas_LayerSelectionChanged(object? sender, EventArgs e)
        {
            // Only the first selected TextLayer is shown; a selection with no text layer leaves
            // the controls as they were.
            if (canvas.SelectedLayers.OfType<TextLayer>().FirstOrDefault() is not TextLayer first) return;
            // Both assignments raise their change handlers, which would otherwise reapply this
            // word's font and size to the rest of the selection.
            _showingSelection = true;
            cmbFont.Text = first.FontFamily.Source;
            sldFontSize.Value = first.FontSize;
            _showingSelection = false;
        }

        public void AddLog(string message, Color color)
        {
            // Each entry gets the local time as HH:mm:ss and its own brush, and the list scrolls
            // to the newest entry.
            lstLog.Items.Add(new TextBlock { Text = $"{DateTime.Now:HH:mm:ss} {message}", Foreground = new SolidColorBrush(color) });
            lstLog.ScrollIntoView(lstLog.Items[^1]);
        }

        public void SelectAllText()
        {
            txtInput.Focus();
            txtInput.SelectAll();
        }

        public void AddKeywordToDb(string word, int level)
        {
            // Reads keywords.json afresh, sets or replaces the level under the word's KeywordKey,
            // and rewrites the whole file unindented.
            var keywords = KeywordManagerWindow.LoadKeywords();
            var key = KeywordKey(word);
            keywords[key] = level;
            File.WriteAllText(KeywordManagerWindow.KeywordsFile, JsonSerializer.Serialize(keywords));
            AddLog($"'{key}' adicionada ao nível {level}.", Colors.LightGreen);
        }

        /// <summary>
        /// A word as keywords.json holds it: upper-cased, with the punctuation at its ends trimmed.
        /// </summary>
        private static string KeywordKey(string word) =>
            string.Concat(word.SkipWhile(char.IsPunctuation).Reverse().SkipWhile(char.IsPunctuation).Reverse()).ToUpper();
    }

    #region Supporting Classes

    public class Theme
    {
        public string Name { get; set; } = "";
        public Color DefaultGradientColor { get; set; }
        public Dictionary<int, string> Colors { get; set; } = new();
        public Dictionary<int, int> FontSizes { get; set; } = new();

        public string PromptLeft { get; set; } = "";
        public string PromptRight { get; set; } = "";

        public Color GetColor(int importance)
        {
            // A level missing from Colors is white, so a theme with only levels 1 to 3 gives level
            // 4 the "#FFFFFF" fallback; an unparsable colour string throws.
            return (Color)(ColorConverter.ConvertFromString(Colors.GetValueOrDefault(importance, "#FFFFFF")) ?? System.Windows.Media.Colors.White);
        }
    }

    /// <summary>
    /// The form in which a Theme is written to themes.json, with the gradient as a colour string
    /// instead of a Color.
    /// </summary>
    public class ThemeData
    {
        public string Name { get; set; } = "";
        public Dictionary<int, string> Colors { get; set; } = new();
        public Dictionary<int, int> FontSizes { get; set; } = new();
        public string PromptLeft { get; set; } = "";
        public string PromptRight { get; set; } = "";
        public string DefaultGradientColorArgb { get; set; } = "#FF000000";
    }

    /// <summary>
    /// Every property has a default, so any key missing from settings.json keeps the value given
    /// here.
    /// </summary>
    public class AppSettings
    {
        public string LastInputText { get; set; } = "";
        public string LastTheme { get; set; } = "";
        public int LastLayoutIndex { get; set; } = 0;
        public int LastAlignIndex { get; set; }
        public int LastLineSpacing { get; set; } = 20;
        /// <summary>
        /// Nullable; the constructor maps an explicit null to 16.
        /// </summary>
        public int? LastWordSpacing { get; set; } = 16;
        public bool IsOfflineMode { get; set; } = false;
        public string LastAngelPrompt { get; set; } = "";
        public string LastKeywordPrompt { get; set; } = "";
        public int LastTextWidth { get; set; } = 800;
        public string LastFontName { get; set; } = "Impact";
        /// <summary>
        /// Where the AI text and image requests go, so that they can be pointed at a stand-in.
        /// </summary>
        public string TextApiUrl { get; set; } = "https://text.pollinations.ai/openai";
        public string ImageApiUrl { get; set; } = "https://image.pollinations.ai/prompt/";
    }

    public class KeywordResponse
    {
        /// <summary>
        /// An answer without "keywords" leaves this null, which FetchImportanceAsync turns into a
        /// JsonException.
        /// </summary>
        [JsonPropertyName("keywords")]
        public List<Keyword> Keywords { get; set; }
    }

    public class Keyword
    {
        [JsonPropertyName("word")]
        public string Word { get; set; } = "";
        [JsonPropertyName("importance")]
        public int Importance { get; set; }
    }

    /// <summary>
    /// The part of the chat answer that is read: the content of the first choice's message.
    /// </summary>
    public class PollinationsTextResponse
    {
        [JsonPropertyName("choices")]
        public List<Choice> Choices { get; set; }
    }

    public class Choice
    {
        [JsonPropertyName("message")]
        public Message Message { get; set; }
    }

    public class Message
    {
        [JsonPropertyName("content")]
        public string Content { get; set; }
    }

    #endregion

}
