using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using System.Drawing;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Defines some extension methods for the <see cref="TaggedText"/> object.
    /// </summary>
    public static class TaggedTextExtensions
    {
        /// <summary>
        /// Represents the text attribute that colorizes html text.
        /// </summary>
        public const string HtmlColor = "<font color={0}>{1}</font>";

        /// <summary>
        /// Converts the <see cref="TaggedText"/> object to the string that represents
        /// HTML text that displays this <see cref="TaggedText"/> object.
        /// </summary>
        /// <param name="text">The object.</param>
        /// <param name="useFormatting">Determines whether the resulted string
        /// should use HTML formatting.</param>
        /// <param name="colors">The array of colors that are used for
        /// colorizing text. 1st one is for keywords, 2nd - for types, 3rd - for methods.</param>
        /// <returns>The string that represents
        /// the text that displays this <see cref="TaggedText"/> object.</returns>
        public static string ToDisplayString(this TaggedText text, bool useFormatting, Color[] colors)
        {
            // When formatting is off, the text comes back exactly as ToString gives it. Only the
            // formatted path runs it through ToHtml.
            if (!useFormatting)
                return text.ToString();
            string result = text.ToString().ToHtml();
            // A color falls back to Blue, Teal or ParserConsts.DefaultMethodForeColor if the array
            // is null, too short, or holds Color.Empty in that slot. For example, an array of two
            // colors still uses the default for methods.
            Color keywordColor = colors != null && colors.Length >= 1 && colors[0] != Color.Empty
                ? colors[0] : Color.Blue;
            Color typeColor = colors != null && colors.Length >= 2 && colors[1] != Color.Empty
                ? colors[1] : Color.Teal;
            Color methodColor = colors != null && colors.Length >= 3 && colors[2] != Color.Empty
                ? colors[2] : ParserConsts.DefaultMethodForeColor;

            // Tags are matched as exact, case-sensitive strings. A tag spelled differently, or one
            // not listed here such as a field or local tag, is returned converted but uncolored.
            switch (text.Tag)
            {
                case "Keyword":
                    return string.Format(HtmlColor, keywordColor.ColorToHtml(), result);
                // Class, interface, struct, delegate, type parameter and enum tags all share the
                // second color.
                case "Class":
                case "Interface":
                case "Struct":
                case "Delegate":
                case "TypeParameter":
                case "Enum":
                    return string.Format(HtmlColor, typeColor.ColorToHtml(), result);
                // Extension methods use the same color as ordinary methods.
                case "ExtensionMethod":
                case "Method":
                    return string.Format(HtmlColor, methodColor.ColorToHtml(), result);
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Converts the list of <see cref="TaggedText"/> objects to the string that represents
        /// HTML text that displays this list of <see cref="TaggedText"/> object.
        /// </summary>
        /// <param name="texts">The list of objects.</param>
        /// <param name="useFormatting">Determines whether the resulted string
        /// should use HTML formatting.</param>
        /// <param name="colors">The array of colors that are used for
        /// colorizing text. 1st one is for keywords, 2nd - for types, 3rd - for methods.</param>
        /// <returns>The string that represents
        /// the text that displays this list of <see cref="TaggedText"/> objects.</returns>
        public static string ToDisplayString(this IList<TaggedText> texts,
            bool useFormatting, Color[] colors)
        {
            // Colors are resolved again for every text. An empty list gives an empty string, and a
            // null list throws when the foreach starts.
            var sb = new StringBuilder();
            foreach (var text in texts)
                sb.Append(text.ToDisplayString(useFormatting, colors));
            return sb.ToString();
        }
    }
}
