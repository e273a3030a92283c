/*
 * Loads one language's texts from the JSON files under the streaming-assets "lang" folder and
 * serves lookups, expanding {key} placeholders into other texts or game-state variables and
 * turning named color tags into hex ones. One shared instance is built lazily through Instance.
 * Initialize picks the language from the passed code, else the stored "language" player
 * preference, else the current UI culture, and falls back to en-US when that code is not one of
 * the folder's languages. The chosen code is saved to PlayerPrefs before the table loads. The
 * language list is scanned from disk only on its first read and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BririRel.Serialization;
using BririRel.Serialization.Converter;
using BririRel.Serialization.Schema;
using BririRel.State;
using UnityEngine;
using Object = System.Object;
using static BririRel.CollectionExtensions;

namespace BririRel.DialogSystem
{
    public class LocalizationManager
    {
        public const char SubstitutionSymbolStart = '{';
        public const char SubstitutionSymbolEnd = '}';
        public const string LocalizationFolder = "lang";
        public const string DefaultLanguage = "en-US";
        public const string IgnoreMarkerFileName = "ignore";
        /// <summary>
        /// Matches named tags such as &lt;color=red&gt;; the value must be word characters right
        /// after '=', and '#' is not one, so tags already holding a hex code are skipped.
        /// </summary>
        public static readonly Regex ColorAttributePattern = new Regex(@"<color=(?<ColorString>\w+)>", RegexOptions.Compiled);
        /// <summary>
        /// Needs exactly six characters after '#', and the lazy text group ends at the first
        /// &lt;/color&gt;. '.' does not match a newline, so a pair spanning lines is not matched.
        /// </summary>
        public static readonly Regex EnclosingColorAttributePattern = new Regex(@"(?<OpenTag><color=#[\w\d]{6}>)(?<Text>.*?)(?<CloseTag></color>)", RegexOptions.Compiled);
        
        private static LocalizationManager _instance;
        private static List<CultureInfo> _availableLanguages;

        /// <summary>
        /// First access runs Initialize with no code, which also stores the new instance in
        /// _instance.
        /// </summary>
        public static LocalizationManager Instance => _instance ?? Initialize();

        public static IReadOnlyList<CultureInfo> AvailableLanguages
        {
            get
            {
                // not using expression here because it would be evaluated every time we access the property
                if (_availableLanguages == null)
                {
                    // A subfolder counts as a language only if its name equals a culture name
                    // ignoring case ("en-us" matches en-US). It is dropped if it holds a file
                    // named exactly "ignore", with no extension.
                    var directory = new DirectoryInfo(FileProvider.GetPathToLocation(LoadType.StreamingAsset) + $"/{LocalizationFolder}");
                    var allCultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
                    // get all subdirectories and check whether these folders are valid cultures.
                    // We also need to check whether this is marked with an ignore-file
                    _availableLanguages = directory.GetDirectories()
                        .Where(subDirectory => allCultures.Any(culture => culture.Name.Equals(subDirectory.Name, StringComparison.OrdinalIgnoreCase)))
                        .Where(subDirectory => subDirectory.GetFiles().All(file => file.Name != IgnoreMarkerFileName))
                        .Select(subDirectory => new CultureInfo(subDirectory.Name)).ToList();
                }
                return _availableLanguages;
            }
        }

        /// <summary>
        /// Built once in the constructor from every JSON file of the language. It uses the default
        /// comparer, so keys are case-sensitive.
        /// </summary>
        private Dictionary<string, string> TextResourceTable { get; }

        public CultureInfo Info { get; }

        public string LanguageCode => Info.Name;

        public string GetText(string key, bool fallbackToKey = true)
        {
            TryGetText(key, out string displayText, fallbackToKey);
            return displayText;
        }

        /// <summary>
        /// On a miss, displayText becomes the key when fallbackToKey is true and stays null
        /// otherwise; either way it is returned unprocessed. Only found texts get placeholder
        /// substitution and color replacement.
        /// </summary>
        public bool TryGetText(string key, out string displayText, bool fallbackToKey = true)
        {
            bool foundKey = TextResourceTable.TryGetValue(key, out displayText);
            if (!foundKey)
            {
                if (fallbackToKey)
                {
                    displayText = key;
                    Debug.LogWarning($"Text for '{key}' not found. Fallback to key");
                }
                else
                {
                    Debug.LogError($"Text for '{key}' not found. No fallback!");
                }
            }
            if (foundKey)
            {
                // Substitution runs first, so color names brought in by substituted values are
                // also turned into hex by ReplaceColors.
                displayText = Substitute(displayText);
                displayText = ReplaceColors(displayText);
            }
            
            return foundKey;
        }

        public string GetRawText(string key, bool fallbackToKey = true)
        {
            TryGetRawText(key, out string displayText, fallbackToKey);
            return displayText;
        }

        /// <summary>
        /// Same lookup as TryGetText but with no substitution, no color replacement and no logging.
        /// </summary>
        public bool TryGetRawText(string key, out string displayText, bool fallbackToKey = true)
        {
            bool foundKey = TextResourceTable.TryGetValue(key, out displayText);
            if (!foundKey)
            {
                if (fallbackToKey)
                {
                    displayText = key;
                }
            }
            
            return foundKey;
        }

        /// <summary>
        /// Builds a new instance and replaces the shared one. The instance this is called on keeps
        /// its old table, so callers should switch to the returned object or Instance.
        /// </summary>
        public LocalizationManager ChangeLanguage(string languageCode)
        {
            return Initialize(languageCode);
        }

        /// <summary>
        /// Each placeholder's first character goes to Utility.ParseVariableType. For counter, flag
        /// and value kinds, the rest of the key names a GameState variable. For Unknown, the whole
        /// key is looked up as another localized text, which substitutes in turn. Variable values
        /// are also passed through Substitute, so braces inside a stored value are expanded too.
        /// </summary>
        private string Substitute(string text)
        {
            // Fast path: text without '{' cannot contain a placeholder and skips keyword parsing.
            if (text.IndexOf(SubstitutionSymbolStart) < 0)
            {
                return text;
            }
            
            var keys = GetKeywords(text);
            var substitutedText = new StringBuilder(text);
            keys.ForEach(key =>
            {
                var variableType = Utility.ParseVariableType(key[0]);
                string valueString = null;
                switch (variableType)
                {
                    case VariableTypes.Unknown:
                        valueString = GetText(key, false);
                        break;
                    case VariableTypes.Counter:
                        valueString = Substitute(GameState.Instance.GetCounterValue(key.Substring(1)).ToString());
                        break;
                    case VariableTypes.Flag:
                        valueString = Substitute(GameState.Instance.GetFlagValue(key.Substring(1)).ToString());
                        break;
                    case VariableTypes.Value:
                        // A missing string variable is written as the literal text "null".
                        valueString = Substitute(GameState.Instance.GetStringValue(key.Substring(1)) ?? "null");
                        break;
                }
                
                // valueString stays null when a nested text lookup fails, and the placeholder is
                // then left in the output. StringBuilder.Replace swaps every copy at once, so a
                // key listed twice does nothing the second time.
                if (valueString != null)
                {
                    substitutedText.Replace($"{SubstitutionSymbolStart}{key}{SubstitutionSymbolEnd}", valueString);
                }
            });

            return substitutedText.ToString();
        }

        /// <summary>
        /// Scans left to right, pairing each '{' with the next '}'. "a {x} b {y}" gives ["x", "y"],
        /// and "{a{b}}" gives ["a{b"] because an inner '{' becomes part of the key. A '}' with no
        /// '{' before it is ignored, and empty input gives an empty list.
        /// </summary>
        public List<string> GetKeywords(string text)
        {
            var keywords = new List<string>();
            
            if (text.IsNullOrEmpty())
            {
                return keywords;
            }

            var currentIndex = 0;
            while (currentIndex < text.Length)
            {
                var keyBegin = text.IndexOf(SubstitutionSymbolStart, currentIndex);
                if (keyBegin < 0)
                {
                    break;
                }
                var keyEnd = text.IndexOf(SubstitutionSymbolEnd, keyBegin);
                if (keyEnd < 0)
                {
                    // An unclosed '{' aborts the whole substitution instead of leaving the text
                    // partly expanded.
                    throw new FormatException($"{SubstitutionSymbolStart} at index {keyBegin} has no corresponding {SubstitutionSymbolEnd}");
                }
                
                var key = text.Substring(keyBegin + 1, keyEnd - keyBegin - 1);
                if (key.Length == 0)
                {
                    // "{}" is rejected because an empty key has no first character to pick a
                    // variable type.
                    throw new FormatException($"key is empty at index {keyBegin}");
                }
                
                keywords.Add(key);

                // Searching restarts after the closing brace, so text between placeholders is
                // never read as a key.
                currentIndex = keyEnd + 1;
            }
            
            return keywords;
        }
        
        /// <summary>
        /// new CultureInfo throws on an unknown name. Initialize passes only a code from
        /// AvailableLanguages or en-US.
        /// </summary>
        private LocalizationManager(string languageCode) : this(new CultureInfo(languageCode)) { }
        
        private LocalizationManager(CultureInfo language)
        {
            Info = language;
            TextResourceTable = new Dictionary<string, string>();

            Debug.Log($"Loading localizations for {Info.EnglishName} from " +
                   $"{Application.streamingAssetsPath}/{LocalizationFolder}/{Info.Name}");
            
            // Every JSON file in lang/<culture name> is merged into one table. On a duplicate key
            // the error is logged.
            var dictionaries = SerializationSystem.LoadAllStreamingJson<Dictionary<string, string>>($"{LocalizationFolder}/{Info.Name}");
            foreach (var dictionary in dictionaries)
            {
                // The handler only logs the clash; which value stays in the table is decided by
                // the Merge extension.
                TextResourceTable.Merge(dictionary, (key, value, newValue, dict) =>
                {
                    Debug.LogError($"Duplicate key: '{key}' with value: {newValue}");
                });
            }
            Debug.Log($"Language is now set to {Info.EnglishName}");
        }

        private static LocalizationManager Initialize(string languageCode = null)
        {
            Debug.Log("##### Available Languages #####");
            AvailableLanguages.ForEach(language => Debug.Log($"* {language.EnglishName} ({language.Name})"));
            Debug.Log("########################");
            
            if (languageCode == null)
            {
                // Reads the remembered code, or uses the system UI culture name when none is
                // stored.
                languageCode = PlayerPrefs.GetString("language", CultureInfo.CurrentUICulture.Name);
            }

            // The check ignores case, so any code with no folder, including a stored one whose
            // folder was later marked ignore, is replaced by en-US.
            if (!AvailableLanguages.Any(culture => culture.Name.Equals(languageCode, StringComparison.OrdinalIgnoreCase)))
            {
                languageCode = DefaultLanguage;
            }
            
            // Stored before loading, so the next start reuses the resolved code instead of
            // repeating the fallback.
            PlayerPrefs.SetString("language", languageCode);
            return _instance = new LocalizationManager(languageCode);
        }

        /// <summary>
        /// Swaps each name found in Utility.Colors for '#' plus ColorUtility.ToHtmlStringRGB, so
        /// &lt;color=red&gt; becomes &lt;color=#FF0000&gt; if red maps to pure red. Unknown names
        /// stay. The result has the six-digit form that RemoveColors strips.
        /// </summary>
        private static string ReplaceColors(string text)
        {
            var matches = ColorAttributePattern.Matches(text);
            if (matches.Count == 0)
            {
                return text;
            }

            foreach (Match match in matches)
            {
                if (Utility.Colors.TryGetValue(match.Groups["ColorString"].Value, out Color color))
                {
                    var substitute = match.Value.Replace(match.Groups["ColorString"].Value, $"#{ColorUtility.ToHtmlStringRGB(color)}");
                    // string.Replace changes every identical tag in one pass, so later matches of
                    // the same tag find nothing left to change.
                    text = text.Replace(match.Value, substitute);
                }
            }
            
            return text;
        }

        /// <summary>
        /// Strips hex color tag pairs and keeps the text inside and around them, so
        /// "a &lt;color=#FF0000&gt;b&lt;/color&gt; c" becomes "a b c".
        /// </summary>
        public static string RemoveColors(string text)
        {
            var matches = EnclosingColorAttributePattern.Matches(text);
            if (matches.Count == 0)
            {
                return text;
            }

            // "${Text}" keeps the named Text group, so only the opening and closing tags are
            // removed.
            return EnclosingColorAttributePattern.Replace(text, "${Text}");
        }
    }
}
