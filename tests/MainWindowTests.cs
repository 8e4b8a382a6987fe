using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MiniaturaMasterDeluxePlus.WPF;
using Xunit;

namespace MiniaturaMasterDeluxePlus.Tests
{
    public class MainWindowTests
    {
        private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));

        /// <summary>
        /// Queues an action on the dialog that the next click opens with ShowDialog.
        /// </summary>
        private static void OnDialog<T>(Window owner, System.Action<T> action) where T : Window =>
            owner.Dispatcher.InvokeAsync(() => action((T)owner.OwnedWindows[0]), DispatcherPriority.ApplicationIdle);

        [Fact]
        public void J1_J11_SettingsWrittenOnCloseAreRestoredAtTheNextStart() => Sta.Run(() =>
        {
            var first = new MainWindow();
            first.Show();
            first.txtInput.Text = "Deus abençoe";
            first.cmbTheme.SelectedValue = "Oracao Urgente";
            first.cmbLayout.SelectedIndex = 1;
            first.cmbAlign.SelectedIndex = 2;
            first.sldLineSpacing.Value = 33;
            first.sldWordSpacing.Value = 0;
            first.sldTextWidth.Value = 640;
            first.cmbFont.Text = "Arial";
            first.chkOffline.IsChecked = true;
            first.txtKeywordPrompt.Text = "Classifique";
            first.txtAngelPrompt.Text = "anjo dourado";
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
        public void J9_ThemeClonedInTheManagerIsSavedAndSelected() => Sta.Run(() =>
        {
            var window = new MainWindow();
            window.Show();
            Assert.Equal(new[] { "Bencao Financeira", "Oracao Urgente" }, window.cmbTheme.Items.Cast<Theme>().Select(t => t.Name));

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
            Assert.Equal("#FFFFD700", clone.Colors[2]);
            Assert.Equal("#FF003300", clone.DefaultGradientColorArgb);
            Assert.Equal(3, saved.Count);
            window.Close();
            return Task.CompletedTask;
        });

        [Fact]
        public void J10_SavedKeywordsAreUpperCasedAndTheLastOfACaseClashWins() => Sta.Run(() =>
        {
            File.WriteAllText("keywords.json", """{"fé":2,"Fé":3}""");
            var window = new MainWindow();
            window.Show();

            OnDialog<KeywordManagerWindow>(window, manager => Click(manager.btnSave));
            Click(window.btnKeywords);

            Assert.Equal(new Dictionary<string, int> { ["FÉ"] = 3 }, KeywordManagerWindow.LoadKeywords());
            window.Close();
            return Task.CompletedTask;
        });

        [Fact]
        public void J7_WordAddedToALevelIsStoredUpperCasedWithoutEndPunctuation() => Sta.Run(() =>
        {
            var window = new MainWindow();
            window.AddKeywordToDb("«milagre!»", 3);
            Assert.Equal(3, KeywordManagerWindow.LoadKeywords()["MILAGRE"]);
            return Task.CompletedTask;
        });
    }
}
