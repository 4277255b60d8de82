// Stand-in for I2 Localization's LocalizationManager (I2.Loc): reads one plain language source,
// Resources/I2Languages.csv next to the program (a "Key" column and one column per language, headed by
// the language name, optionally with its code: "English [en]"). The current language starts as the one
// saved in PlayerPrefs ("I2 Language") or the first column, and setting it changes what GetTranslation
// returns. A term that is missing or empty in the current language gives false from TryGetTranslation;
// GetTranslation then returns the term itself (logged once), so format strings and labels still get text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private const string SourceFile = "I2Languages.csv";
        private const string LanguagePrefsKey = "I2 Language";

        private static List<string> _languages;
        private static List<string> _codes;
        private static Dictionary<string, string[]> _terms;
        private static readonly HashSet<string> ReportedMissing = new HashSet<string>();
        private static string _currentLanguage;
        private static string _currentLanguageCode;

        public static string CurrentLanguage
        {
            get
            {
                EnsureLoaded();
                return _currentLanguage;
            }
            set
            {
                EnsureLoaded();
                var index = _languages.FindIndex(l => string.Equals(l, value, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                {
                    Debug.LogWarning("[I2 stand-in] Unknown language: " + value);
                    return;
                }

                SetLanguageAndCode(_languages[index], _codes[index]);
            }
        }

        public static string CurrentLanguageCode
        {
            get
            {
                EnsureLoaded();
                return _currentLanguageCode;
            }
        }

        public static void SetLanguageAndCode(string LanguageName, string LanguageCode)
        {
            EnsureLoaded();
            _currentLanguage = LanguageName;
            _currentLanguageCode = LanguageCode;
            PlayerPrefs.SetString(LanguagePrefsKey, LanguageName);
        }

        public static List<string> GetAllLanguages()
        {
            EnsureLoaded();
            return new List<string>(_languages);
        }

        public static List<string> GetTermsList()
        {
            EnsureLoaded();
            return _terms.Keys.ToList();
        }

        public static bool TryGetTranslation(string Term, out string Translation)
        {
            return TryTranslate(Term, null, out Translation);
        }

        public static string GetTermTranslation(string Term)
        {
            return GetTranslation(Term);
        }

        /// <summary>
        /// This stub ignores FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters and
        /// localParametersRoot, and returns the stored text unchanged. In I2 Localization these
        /// arguments control right-to-left fixing of the text and substitution of localization
        /// parameters.
        /// </summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null,
            string overrideLanguage = null)
        {
            if (TryTranslate(Term, overrideLanguage, out var translation))
            {
                return translation;
            }

            if (Term != null && ReportedMissing.Add(Term))
            {
                Debug.LogWarning($"[I2 stand-in] No {overrideLanguage ?? CurrentLanguage} translation for term \"{Term}\"");
            }

            return Term;
        }

        private static bool TryTranslate(string term, string language, out string translation)
        {
            translation = null;
            if (string.IsNullOrEmpty(term))
            {
                return false;
            }

            EnsureLoaded();
            var index = _languages.FindIndex(l => string.Equals(l, language ?? _currentLanguage, StringComparison.OrdinalIgnoreCase));
            if (index < 0 || !_terms.TryGetValue(term, out var row) || index >= row.Length || string.IsNullOrEmpty(row[index]))
            {
                return false;
            }

            translation = row[index];
            return true;
        }

        private static void EnsureLoaded()
        {
            if (_terms != null)
            {
                return;
            }

            _languages = new List<string>();
            _codes = new List<string>();
            _terms = new Dictionary<string, string[]>(StringComparer.Ordinal);

            var path = Path.Combine(AppContext.BaseDirectory, "Resources", SourceFile);
            if (File.Exists(path))
            {
                Load(File.ReadAllText(path, Encoding.UTF8));
            }
            else
            {
                Debug.LogWarning("[I2 stand-in] No language source at " + path);
            }

            var saved = PlayerPrefs.GetString(LanguagePrefsKey, "");
            var index = _languages.FindIndex(l => string.Equals(l, saved, StringComparison.OrdinalIgnoreCase));
            // When no saved language matches, this stub falls back to the first language column.
            // I2 Localization first tries the device's system language before it uses the first
            // language.
            if (index < 0 && _languages.Count > 0)
            {
                index = 0;
            }

            _currentLanguage = index >= 0 ? _languages[index] : "";
            _currentLanguageCode = index >= 0 ? _codes[index] : "";
        }

        private static void Load(string csv)
        {
            var rows = CsvRows(csv).ToList();
            if (rows.Count == 0)
            {
                return;
            }

            var header = rows[0];
            var keyColumn = header.FindIndex(h => string.Equals(h.Trim(), "Key", StringComparison.OrdinalIgnoreCase));
            if (keyColumn < 0)
            {
                Debug.LogError("[I2 stand-in] The language source has no Key column");
                return;
            }

            var languageColumns = new List<int>();
            for (var i = 0; i < header.Count; i++)
            {
                if (i == keyColumn)
                {
                    continue;
                }

                var name = header[i].Trim();
                var code = "";
                var open = name.LastIndexOf('[');
                if (open > 0 && name.EndsWith("]"))
                {
                    code = name.Substring(open + 1, name.Length - open - 2).Trim();
                    name = name.Substring(0, open).Trim();
                }

                languageColumns.Add(i);
                _languages.Add(name);
                _codes.Add(code);
            }

            foreach (var row in rows.Skip(1))
            {
                if (keyColumn >= row.Count || string.IsNullOrWhiteSpace(row[keyColumn]))
                {
                    continue;
                }

                _terms[row[keyColumn].Trim()] = languageColumns.Select(c => c < row.Count ? row[c] : null).ToArray();
            }
        }

        /// <summary>
        /// Splits CSV text into rows of fields: commas between fields, double quotes around a field that
        /// holds commas, quotes or line breaks, and "" for a quote inside one.
        /// </summary>
        private static IEnumerable<List<string>> CsvRows(string text)
        {
            var row = new List<string>();
            var field = new StringBuilder();
            var quoted = false;
            var i = 0;
            if (text.Length > 0 && text[0] == '\uFEFF')
            {
                i = 1;
            }

            for (; i < text.Length; i++)
            {
                var c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }

                    row.Add(field.ToString());
                    field.Clear();
                    yield return row;
                    row = new List<string>();
                }
                else
                {
                    field.Append(c);
                }
            }

            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                yield return row;
            }
        }
    }
}
