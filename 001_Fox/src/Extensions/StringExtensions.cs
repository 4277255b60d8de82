/*
 * String helpers for casing, splitting, checking, timestamps and readable display, plus a
 * StringBuilder line-format helper that falls back to the raw text when formatting fails. Several
 * chain together: CamelCaseToWords capitalises through FirstCharToUpper, ToSentenceCase is
 * CamelCaseToWords, and ToNiceJson serialises with Json.NET, strips structural characters, splits
 * with SplitAtNewLine and runs each row through ToSentenceCase. IsValidEmailAddress takes the
 * domain part with the Second extension from MiscExtensions.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

namespace Fox.Extensions
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            var firstChar = input.First();
            // ToUpper uses the current culture; only the first character changes and the rest is
            // kept.
            return firstChar.ToString().ToUpper() + input.Substring(1);
        }

        public static bool HasValue(this string input)
        {
            return !string.IsNullOrEmpty(input);
        }

        public static bool IsValidEmailAddress(this string email)
        {
            if (!HasValue(email) || email.Length < 6 || !email.Contains("@"))
                return false;

            var addressParts = email.Split('@');
            if (addressParts.First().Length < 1)
                return false;

            var domainParts = addressParts.Second().Split('.');
            var domain = domainParts.First();
            var tld = domainParts.Last();

            if (domain.Length < 1 || tld.Length < 2)
                return false;

            return true;
        }

        public static string CamelCaseToWords(this string input)
        {
            // A space goes after a lower-case letter followed by a capital and after a capital
            // that starts a new capitalised word, so "parseHTMLText" gives "Parse HTML Text".
            return Regex.Replace(FirstCharToUpper(input), "([a-z](?=[A-Z])|[A-Z](?=[A-Z][a-z]))", "$1 ");
        }

        public static string ToSentenceCase(this string input)
        {
            return CamelCaseToWords(input);
        }

        public static int GetLineCount(this string input)
        {
            // Counts separators rather than lines: where NewLine is \n, "a\nb" gives 1; where it
            // is \r\n, each of the two characters splits.
            return input.Split(Environment.NewLine.ToCharArray()).Length - 1;
        }

        public static string ToTitleCase(this string str)
        {
            // Lowering first matters because ToTitleCase leaves fully upper-case words as they
            // are.
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
        }

        public static string ToCamelCase(this string stringToConvert)
        {
            var words = stringToConvert.Split(' ');
            var result = words[0];
            for (var index = 1; index < words.Length; ++index)
            {
                var word = words[index];
                if (word.Length == 0)
                    continue;
                result = result + word.Substring(0, 1).ToUpper() + word.Substring(1, word.Length - 1);
            }

            // The first letter is lowered only when the second is lower case or absent, so a leading acronym
            // keeps its case: "HTML page" gives "HTMLPage", and "Hello world" gives "helloWorld".
            if (result.Length > 0)
                result = (result.Length < 2 || char.IsLower(result[1]) ? result.Substring(0, 1).ToLower() : result.Substring(0, 1).ToUpper()) +
                      result.Substring(1);
            return result;
        }

        public static string ToPascalCase(this string input)
        {
            if (input == null) return null;
            if (input.Length < 2) return input.ToUpper();
            // An empty separator array splits on whitespace; each word's first letter is raised
            // and the words are joined without spaces.
            var words = input.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
            var convertedString = "";
            foreach (var str in words)
                convertedString += str.Substring(0, 1).ToUpper() + str.Substring(1);
            return convertedString;
        }

        public static string ReverseString(this string input)
        {
            var chars = input.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        public static string[] SplitAtNewLine(this string input)
        {
            // Empty pieces are dropped, so blank lines vanish and a \r\n break yields one line,
            // not two.
            return input.Split(Environment.NewLine.ToCharArray()).Where(l => l.Length > 0).ToArray();
        }

        public static string AppendTimeStamp(this string fileName)
        {
            // Only the file name and extension are kept, so any directory part of the path is
            // dropped.
            return Path.GetFileNameWithoutExtension(fileName)
                   + DateTime.Now.ToString("yyyyMMddHHmmssfff")
                   + Path.GetExtension(fileName);
        }

        public static void AppendLineFormat(this StringBuilder stringBuilder, string text, params object[] data)
        {
            try
            {
                // A format error, such as {1} with a single argument, is logged and the
                // unformatted text appended instead.
                stringBuilder.AppendLine(string.Format(text, data));
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to append line with format, falling back to basic line: " + ex.Message);
                stringBuilder.AppendLine(text);
            }
        }

        public static string ReplaceNumbers(this string input)
        {
            var rex = new Regex("[0-9]");
            return rex.Replace(input, "");
        }

        public static string ToNiceJson(this object source, Newtonsoft.Json.JsonSerializerSettings settings = null)
        {
            StringBuilder output = new StringBuilder();
            if (settings == null)
            {
                settings = new JsonSerializerSettings() {Formatting = Formatting.Indented};
            }

            // The output is a readable outline, not JSON: braces, quotes and commas are removed,
            // including any inside string values, then each row is trimmed and spaced by
            // ToSentenceCase.
            foreach (var row in JsonConvert.SerializeObject(source, settings).Replace("{", "").Replace("}", "").Replace("\"", "").Replace(",", "").Trim()
                .SplitAtNewLine())
            {
                output.AppendLine(row.Trim().ToSentenceCase());
            }

            return output.ToString();
        }
    }
}
