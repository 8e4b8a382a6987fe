using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Collections.Generic;

namespace MiniaturaMasterDeluxePlus.WPF
{
    public partial class KeywordManagerWindow : Window
    {
        /// <summary>
        /// Keys are stored upper-cased on save, so words differing only by case collapse into one
        /// entry.
        /// </summary>
        private Dictionary<string, int> _keywords;
        /// <summary>
        /// Relative path, so the file is read and written in the process's current working
        /// directory.
        /// </summary>
        internal const string KeywordsFile = "keywords.json";

        public KeywordManagerWindow()
        {
            InitializeComponent();
            _keywords = LoadKeywords();

            // Populate the DataGrid with current keywords
            dgKeywords.ItemsSource = _keywords
                .Select(kv => new KeywordItem { Word = kv.Key, Level = kv.Value })
                .ToList();
        }

        // Load keywords from disk
        internal static Dictionary<string, int> LoadKeywords()
        {
            // A missing file yields an empty list; malformed JSON throws from Deserialize.
            if (File.Exists(KeywordsFile))
            {
                string json = File.ReadAllText(KeywordsFile);
                return JsonSerializer.Deserialize<Dictionary<string, int>>(json) ?? new Dictionary<string, int>();
            }
            return new Dictionary<string, int>();
        }

        // Save button click: update dictionary and save to disk
        private void BtnSaveKeywords_Click(object sender, RoutedEventArgs e)
        {
            var updated = dgKeywords.Items.OfType<KeywordItem>().ToList();
            // Words that differ only by case, e.g. "cat" and "Cat", collapse into one entry, and the
            // last such row wins.
            _keywords = updated.GroupBy(i => i.Word.ToUpper()).ToDictionary(g => g.Key, g => g.Last().Level);
            string json = JsonSerializer.Serialize(_keywords);
            File.WriteAllText(KeywordsFile, json);
            // Setting DialogResult only takes effect when the window was opened with ShowDialog.
            DialogResult = true;
            Close();
        }

        // Cancel button
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the file and DialogResult untouched; grid edits are discarded.
            Close();
        }
    }

    public class KeywordItem
    {
        public string Word { get; set; } = "";
        public int Level { get; set; } = 1;
    }
}
