using Microsoft.Win32;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;
using System.Windows;
using System.Windows.Media;

namespace MiniaturaMasterDeluxePlus.WPF
{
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
            // Missing importance levels fall back to white. A stored string that ColorConverter
            // cannot parse throws instead of falling back.
            return (Color)(ColorConverter.ConvertFromString(Colors.GetValueOrDefault(importance, "#FFFFFF")) ?? System.Windows.Media.Colors.White);
        }
    }

    /// <summary>
    /// Serialisable form of Theme: the gradient colour is kept as an ARGB string, so Color does not
    /// have to round-trip through JSON.
    /// </summary>
    public class ThemeData
    {
        public string Name { get; set; } = "";
        public Dictionary<int, string> Colors { get; set; } = new();
        public Dictionary<int, int> FontSizes { get; set; } = new();
        public string PromptLeft { get; set; } = "";
        public string PromptRight { get; set; } = "";
        /// <summary>
        /// Opaque black, the same as a Theme whose DefaultGradientColor was never set.
        /// </summary>
        public string DefaultGradientColorArgb { get; set; } = "#FF000000";
    }

    public class AppSettings
    {
        public string LastInputText { get; set; } = "";
        public string LastTheme { get; set; } = "";
        public int LastLayoutIndex { get; set; } = 0;
        public int LastAlignIndex { get; set; }
        public int LastLineSpacing { get; set; } = 20;
        /// <summary>
        /// Nullable, so a missing value can be told apart from an explicit zero.
        /// </summary>
        public int? LastWordSpacing { get; set; } = 16;
        public bool IsOfflineMode { get; set; } = false;
        public string LastAngelPrompt { get; set; } = "";
        public string LastKeywordPrompt { get; set; } = "";
        public int LastTextWidth { get; set; } = 800;
        public string LastFontName { get; set; } = "Impact";
    }

    /// <summary>
    /// Shape of the JSON the keyword request expects, e.g.
    /// {"keywords":[{"word":"x","importance":2}]}. Keywords stays null when the key is absent.
    /// </summary>
    public class KeywordResponse
    {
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
    /// Only choices[].message.content is read. The other fields in the response are ignored during
    /// deserialisation.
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
