using System;
using System.Text;

namespace Veldevik.Common
{
    /// <summary>
    /// String helpers missing from .NET Framework.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Replaces every occurrence of a string, comparing as told.
        /// </summary>
        /// <param name="wholeWord">Whether only occurrences not inside a word (letters, digits, '_') are replaced.</param>
        public static string Replace(this string text, string oldValue, string newValue, StringComparison comparison, bool wholeWord)
        {
            var sb = new StringBuilder();
            int start = 0;
            int index;
            while ((index = text.IndexOf(oldValue, start, comparison)) >= 0)
            {
                int end = index + oldValue.Length;
                bool replace = !wholeWord || ((index == 0 || !IsWordChar(text[index - 1])) &&
                    (end >= text.Length || !IsWordChar(text[end])));
                sb.Append(text, start, index - start).Append(replace ? newValue : oldValue);
                start = end;
            }

            return sb.Append(text, start, text.Length - start).ToString();
        }

        /// <summary>
        /// Escapes the characters that have a meaning in HTML text.
        /// </summary>
        public static string ToHtml(this string text)
        {
            return text?.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// Removes all leading occurrences of a prefix (not a set of characters).
        /// </summary>
        public static string TrimStart(this string text, string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
                return text;
            while (text.StartsWith(prefix, StringComparison.Ordinal))
                text = text.Substring(prefix.Length);
            return text;
        }

        private static bool IsWordChar(char ch) => char.IsLetterOrDigit(ch) || ch == '_';
    }
}
