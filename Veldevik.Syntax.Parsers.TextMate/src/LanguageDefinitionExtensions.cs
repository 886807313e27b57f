using System.Collections.Generic;
using System.Linq;
using Veldevik.Syntax.Lexer;
using TextMateSharp.Themes;

namespace Veldevik.Syntax.Parsers.TextMate
{
    /// <summary>
    /// Provides extension methods for <see cref="LanguageDefinition"/> class.
    /// </summary>
    public static class LanguageDefinitionExtensions
    {
        /// <summary>
        /// Converts collection of brackets to array of open brackets.
        /// </summary>
        /// <param name="pairs">The collection containing pairs of brackets.</param>
        /// <returns>The collection of open brackets.</returns>
        public static char[] ToOpenBrackets(this IList<char>[] pairs)
        {
            IList<char> list = new List<char>();
            foreach (var pair in pairs)
            {
                if (pair.Count == 2)
                    list.Add(pair[0]);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Converts collection of brackets to array of close brackets.
        /// </summary>
        /// <param name="pairs">The collection containing pairs of brackets.</param>
        /// <returns>The collection of close brackets.</returns>
        public static char[] ToCloseBrackets(this IList<char>[] pairs)
        {
            IList<char> list = new List<char>();
            foreach (var pair in pairs)
            {
                if (pair.Count == 2)
                    list.Add(pair[1]);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Converts collection of brackets to array of open brackets.
        /// </summary>
        /// <param name="pairs">The collection containing pairs of brackets.</param>
        /// <returns>The collection of open brackets.</returns>
        public static char[] ToOpenBrackets(this IList<string>[] pairs)
        {
            IList<char> list = new List<char>();
            foreach (var pair in pairs)
            {
                if (pair.Count == 2)
                    list.Add(pair[0].First());
            }

            return list.ToArray();
        }

        /// <summary>
        /// Converts collection of brackets to array of close brackets.
        /// </summary>
        /// <param name="pairs">The collection containing pairs of brackets.</param>
        /// <returns>The collection of close brackets.</returns>
        public static char[] ToCloseBrackets(this IList<string>[] pairs)
        {
            IList<char> list = new List<char>();
            foreach (var pair in pairs)
            {
                if (pair.Count == 2)
                    list.Add(pair[1].First());
            }

            return list.ToArray();
        }

        /// <summary>
        /// Converts TextMate font style to Lexer font style.
        /// </summary>
        /// <param name="fontStyle">Font style.</param>
        /// <returns>Lexer font style value.</returns>
        public static LexFontStyle ToFontStyle(this FontStyle fontStyle)
        {
            LexFontStyle style = LexFontStyle.Regular;
            if (fontStyle == FontStyle.NotSet)
                return style;

            if ((fontStyle & FontStyle.Bold) != 0)
                style |= LexFontStyle.Bold;
        
            if ((fontStyle & FontStyle.Italic) != 0)
                style |= LexFontStyle.Italic;

            if ((fontStyle & FontStyle.Strikethrough) != 0)
                style |= LexFontStyle.Strikeout;

            if ((fontStyle & FontStyle.Underline) != 0)
                style |= LexFontStyle.Underline;

            return style;
        }
    }
}
