/*
 * Drives MainWindow end to end as xUnit facts, each run by Sta.Run on an STA thread in a fresh
 * empty working folder, so settings.json, themes.json and keywords.json are absent unless a test
 * writes them first. Tests set controls directly, raise clicks through Click, and script a modal
 * manager with OnDialog before the click that opens it. Online cases write settings.json pointing
 * both service URLs at a loopback PollinationsStub server before constructing the window, while
 * offline cases tick chkOffline instead. Results are read back from canvas layers, saved JSON
 * files or an exported PNG.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MiniaturaMasterDeluxePlus.WPF;
using Xunit;

namespace MiniaturaMasterDeluxePlus.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// Raising ClickEvent directly runs the button's Click handlers with no mouse input,
        /// hit-testing or layout.
        /// </summary>
        private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));

        /// <summary>
        /// Queues an action on the dialog that the next click opens with ShowDialog.
        /// </summary>
        private static void OnDialog<T>(Window owner, Action<T> action) where T : Window =>
            owner.Dispatcher.InvokeAsync(() => action((T)owner.OwnedWindows[0]), DispatcherPriority.ApplicationIdle);

        [Fact]
        public void SettingsWrittenOnCloseAreRestoredAtTheNextStart() => Sta.Run(() =>
        {
            var first = new MainWindow();
            first.Show();
            first.txtInput.Text = "Deus abençoe";
            first.cmbTheme.SelectedValue = "Oracao Urgente";
            first.cmbLayout.SelectedIndex = 1;
            first.cmbAlign.SelectedIndex = 2;
            first.sldLineSpacing.Value = 33;
            // A slider at 0 and a ticked box are included so the round trip covers a zero value
            // and a boolean.
            first.sldWordSpacing.Value = 0;
            first.sldTextWidth.Value = 640;
            first.cmbFont.Text = "Arial";
            first.chkOffline.IsChecked = true;
            first.txtKeywordPrompt.Text = "Classifique";
            first.txtAngelPrompt.Text = "anjo dourado";
            // Closing is what writes the settings; the second window is never shown and still
            // restores every value as soon as it is constructed.
            first.Close();

            var second = new MainWindow();
            Assert.Equal("Deus abençoe", second.txtInput.Text);
            Assert.Equal("Oracao Urgente", second.cmbTheme.SelectedValue);
            Assert.Equal(1, second.cmbLayout.SelectedIndex);
            Assert.Equal(2, second.cmbAlign.SelectedIndex);
            Assert.Equal(33, second.sldLineSpacing.Value);
            Assert.Equal(0, second.sldWordSpacing.Value);
            Assert.Equal(640, second.sldTextWidth.Value);
            Assert.Equal("Arial", second.cmbFont.Text);
            Assert.True(second.chkOffline.IsChecked);
            Assert.Equal("Classifique", second.txtKeywordPrompt.Text);
            Assert.Equal("anjo dourado", second.txtAngelPrompt.Text);
            return Task.CompletedTask;
        });

        [Fact]
        public void ThemeClonedInTheManagerIsSavedAndSelected() => Sta.Run(() =>
        {
            var window = new MainWindow();
            window.Show();
            // With no themes.json these two themes exist, which is why the saved file holds 3
            // after one clone.
            Assert.Equal(new[] { "Bencao Financeira", "Oracao Urgente" }, window.cmbTheme.Items.Cast<Theme>().Select(t => t.Name));

            // Queued before the click on btnThemes, because that click does not return until the
            // manager closes.
            OnDialog<ThemeManagerWindow>(window, manager =>
            {
                manager.themeListBox.SelectedValue = "Bencao Financeira";
                Click(manager.btnClone);
                Click(manager.btnSave);
            });
            Click(window.btnThemes);

            Assert.Equal("Bencao Financeira - Cópia", window.cmbTheme.SelectedValue);
            var saved = JsonSerializer.Deserialize<List<ThemeData>>(File.ReadAllText("themes.json"))!;
            var clone = saved.Single(t => t.Name == "Bencao Financeira - Cópia");
            // The clone keeps the source theme's colours, here gold at Colors[2] and the #FF003300
            // gradient, while its name gains " - Cópia" and it becomes the selected theme.
            Assert.Equal("#FFFFD700", clone.Colors[2]);
            Assert.Equal("#FF003300", clone.DefaultGradientColorArgb);
            Assert.Equal(3, saved.Count);
            window.Close();
            return Task.CompletedTask;
        });

        [Fact]
        public void SavedKeywordsAreUpperCasedAndTheLastOfACaseClashWins() => Sta.Run(() =>
        {
            // Two keys that differ only in case both become FÉ when upper-cased, and the later
            // value 3 replaces 2.
            File.WriteAllText("keywords.json", """{"fé":2,"Fé":3}""");
            var window = new MainWindow();
            window.Show();

            // Saving with no edits rewrites the file from the loaded keywords, which is where the
            // merge happens.
            OnDialog<KeywordManagerWindow>(window, manager => Click(manager.btnSave));
            Click(window.btnKeywords);

            Assert.Equal(new Dictionary<string, int> { ["FÉ"] = 3 }, KeywordManagerWindow.LoadKeywords());
            window.Close();
            return Task.CompletedTask;
        });

        [Fact]
        public void OfflineWordsTakeTheirLevelFromTheKeywordFileAndWrapInTheTextWidth() => Sta.Run(async () =>
        {
            File.WriteAllText("keywords.json", """{"FÉ":3}""");
            var window = new MainWindow();
            // The guillemets and exclamation mark are dropped and the word upper-cased, so it is
            // stored as MILAGRE at level 2.
            window.AddKeywordToDb("«milagre!»", 2);
            Assert.Equal(2, KeywordManagerWindow.LoadKeywords()["MILAGRE"]);

            window.chkOffline.IsChecked = true;
            window.txtInput.Text = "Fé no milagre, hoje e sempre";
            window.sldTextWidth.Value = 400;
            await window.GenerateTextAsync();

            // The first theme, "Bencao Financeira": level 1 white 60, 2 gold 80, 3 green 110.
            var words = window.canvas.Layers.OfType<TextLayer>().ToList();
            // "milagre," still matches MILAGRE, so punctuation is ignored for lookup but kept in
            // the layer's text.
            Assert.Equal(new[] { "Fé", "no", "milagre,", "hoje", "e", "sempre" }, words.Select(w => w.Text));
            Assert.Equal(Colors.LimeGreen, words[0].Color);
            Assert.Equal(110, words[0].FontSize);
            Assert.Equal(Colors.Gold, words[2].Color);
            Assert.Equal(80, words[2].FontSize);
            Assert.Equal(Colors.White, words[1].Color);
            Assert.Equal(60, words[1].FontSize);
            // A width of 400 keeps every word between x = 40 and 440, a 40 px left margin; more
            // than one distinct bottom edge proves the words wrapped onto a second line.
            Assert.All(words, w => Assert.True(w.Bounds.Left >= 40 && w.Bounds.Right <= 440));
            Assert.True(words.Select(w => w.Bounds.Bottom).Distinct().Count() > 1);
        });

        [Fact]
        public void OnlineImportanceComesFromTheTextService() => Sta.Run(async () =>
        {
            // Disposing the listener at the end closes it, which ends PollinationsStub's
            // background accept loop.
            using var server = StartStandIn();
            var window = new MainWindow();
            window.txtInput.Text = "Fé abençoada";
            await window.GenerateTextAsync();

            // The stand-in rates a word of 7 letters or more 3, and a short one 1.
            var words = window.canvas.Layers.OfType<TextLayer>().ToList();
            // "Fé" has 2 letters, so importance 1 and size 60; "abençoada" has 9, since ç counts
            // as a letter, so importance 3 and size 110.
            Assert.Equal(new double[] { 60, 110 }, words.Select(w => w.FontSize));
        });

        [Fact]
        public void AFailedTextServiceFallsBackToTheKeywordFile() => Sta.Run(async () =>
        {
            File.WriteAllText("keywords.json", """{"FÉ":3}""");
            // FreePort has already released its port, so nothing listens there and the text
            // request fails.
            File.WriteAllText("settings.json", $$"""{"TextApiUrl":"http://localhost:{{FreePort()}}/openai"}""");
            var window = new MainWindow();
            window.txtInput.Text = "Fé";
            await window.GenerateTextAsync();

            Assert.Equal(110, window.canvas.Layers.OfType<TextLayer>().Single().FontSize);
            // The level still comes from keywords.json (FÉ at 3, so 110), and the failure is the
            // first log entry, drawn in red.
            Assert.Equal(Colors.Red, ((SolidColorBrush)((TextBlock)window.lstLog.Items[0]).Foreground).Color);
        });

        [Fact]
        public void FontSizeAppliesToTheSelectedWordOnly() => Sta.Run(async () =>
        {
            var window = new MainWindow();
            window.chkOffline.IsChecked = true;
            window.txtInput.Text = "paz amor";
            await window.GenerateTextAsync();
            var words = window.canvas.Layers.OfType<TextLayer>().ToList();

            // Selecting one layer loads its size into the slider; moving the slider then changes
            // only that layer.
            window.canvas.SelectedLayers = new List<Layer> { words[0] };
            Assert.Equal(60, window.sldFontSize.Value);
            window.sldFontSize.Value = 150;

            Assert.Equal(150, words[0].FontSize);
            Assert.Equal(60, words[1].FontSize);

            // A window shrunk until the canvas is under its 40 px of margins still draws it.
            window.Show();
            window.Height = 160;
            // The test passes if this layout pass completes without throwing.
            window.UpdateLayout();
        });

        [Fact]
        public void BackgroundImagesAndGradientReplaceTheEarlierOnesUnderTheWords() => Sta.Run(async () =>
        {
            using var server = StartStandIn();
            var window = new MainWindow();
            window.txtInput.Text = "paz";
            await window.GenerateTextAsync();
            await window.GenerateBackgroundAsync();
            // Running the background twice still leaves one layer of each id, so each run replaces
            // the last, and all of them stay under word0.
            await window.GenerateBackgroundAsync();

            var layers = window.canvas.Layers;
            Assert.Equal(new[] { "bgLeft", "bgRight", "bgGradient", "word0" }, layers.Select(l => l.Id));
            Assert.Equal(new Rect(0, 0, 640, 720), layers[0].Bounds);
            Assert.Equal(new Rect(640, 0, 640, 720), layers[1].Bounds);
            // Each half is 640 x 720 of the 1280 x 720 canvas, and the image server returns a BMP
            // of exactly the requested width and height.
            Assert.Equal(640, ((ImageLayer)layers[0]).ImageSource.PixelWidth);
            Assert.Equal(720, ((ImageLayer)layers[1]).ImageSource.PixelHeight);
            Assert.False(layers[2].IsSelectable);
        });

        [Fact]
        public void AngelStandsOnTheSideOppositeTheText() => Sta.Run(async () =>
        {
            using var server = StartStandIn();
            var window = new MainWindow();
            window.cmbLayout.SelectedIndex = 1;
            window.txtAngelPrompt.Text = "anjo de luz";
            await window.GenerateAngelAsync();

            // Layout 1 puts the text on the right, so the angel fills the left 480 px at full
            // height.
            Assert.Equal(new Rect(0, 0, 480, 720), window.canvas.Layers.Single(l => l.Id == "angel").Bounds);
        });

        [Fact]
        public void ExportedPngIs1280x720AndShowsTheOfflineGradientAndTheWords() => Sta.Run(async () =>
        {
            var window = new MainWindow();
            window.chkOffline.IsChecked = true;
            window.txtInput.Text = "MMMM";
            await window.GenerateTextAsync();
            await window.GenerateBackgroundAsync();
            window.ExportPng("miniatura.png");

            // OnLoad decodes all pixels at once so the file is not held open afterwards.
            var png = BitmapFrame.Create(new Uri(Path.GetFullPath("miniatura.png")), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            Assert.Equal((1280, 720), (png.PixelWidth, png.PixelHeight));
            // In Bgra32 each pixel is four bytes ordered blue, green, red, alpha, so byte index i
            // % 4 == 0 is blue.
            var bgra = new FormatConvertedBitmap(png, PixelFormats.Bgra32, null, 0);
            byte[] Pixels(Int32Rect area)
            {
                var pixels = new byte[area.Width * area.Height * 4];
                bgra.CopyPixels(area, pixels, area.Width * 4, 0);
                return pixels;
            }
            // Over the black background, the gradient starts with the theme's colour, #FF003300, on
            // the text's side; it holds no blue, and the white word does.
            var edge = Pixels(new Int32Rect(0, 360, 1, 1));
            // At x = 0 and mid-height, blue and red are near zero and green is above 40, matching
            // #FF003300 blended over black.
            Assert.True(edge[0] < 5 && edge[1] > 40 && edge[2] < 5);
            var word = window.canvas.Layers.OfType<TextLayer>().Single().Bounds;
            var underWord = Pixels(new Int32Rect((int)word.X, (int)word.Y, (int)word.Width, (int)word.Height));
            // At least one pixel inside the word's bounds has blue above 200, which the dark green
            // gradient never has.
            Assert.Contains(underWord.Where((_, i) => i % 4 == 0), blue => blue > 200);
        });

        /// <summary>
        /// Starts the AI service's stand-in on a free loopback port and points the settings at it.
        /// </summary>
        private static HttpListener StartStandIn()
        {
            int port = FreePort();
            File.WriteAllText("settings.json",
                $$"""{"TextApiUrl":"http://localhost:{{port}}/openai","ImageApiUrl":"http://localhost:{{port}}/prompt/"}""");
            // The server ignores the URL path, answering any POST as chat and any other request as
            // an image, so /openai and /prompt/ both reach it.
            return PollinationsStub.Start(port);
        }

        private static int FreePort()
        {
            // Binding port 0 lets the system choose an unused port, which is read and then
            // released for the caller to reuse.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
