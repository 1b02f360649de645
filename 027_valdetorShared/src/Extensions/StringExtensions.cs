using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace valdetor.Shared.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Turns a column or field name into a display title: words are split at underscores,
        /// hyphens, spaces and where a lower-case letter or digit meets an upper-case letter, each
        /// word starts upper case, and the words are joined with the separator. For example
        /// "case_id" and "caseId" both give "Case Id".
        /// </summary>
        public static string ToTitleCases(this string value, string separator = " ")
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            var words = new List<string>();
            var word = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '_' || c == '-' || char.IsWhiteSpace(c))
                {
                    AddWord(words, word);
                    continue;
                }
                if (char.IsUpper(c) && word.Length > 0 && (char.IsLower(value[i - 1]) || char.IsDigit(value[i - 1])))
                {
                    AddWord(words, word);
                }
                word.Append(c);
            }
            AddWord(words, word);
            return string.Join(separator, words);
        }

        private static void AddWord(List<string> words, StringBuilder word)
        {
            if (word.Length == 0)
            {
                return;
            }
            words.Add(char.ToUpper(word[0], CultureInfo.CurrentCulture) + word.ToString(1, word.Length - 1));
            word.Clear();
        }

        /// <summary>
        /// The text between the first <paramref name="start"/> and the next <paramref name="end"/>
        /// after it; an empty string when either is missing.
        /// </summary>
        public static string Between(this string value, string start, string end)
        {
            int from = value.IndexOf(start, StringComparison.Ordinal);
            if (from < 0)
            {
                return string.Empty;
            }
            from += start.Length;
            int to = value.IndexOf(end, from, StringComparison.Ordinal);
            return to < 0 ? string.Empty : value.Substring(from, to - from);
        }
    }
}
