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
    /// Defines some extension methods for the <see cref="SymbolDisplayPart"/> object.
    /// </summary>
    public static class SymbolDisplayPartExtensions
    {
        /// <summary>
        /// Represents the text attribute that colorizes html text.
        /// </summary>
        public const string HtmlColor = "<font color={0}>{1}</font>";

        /// <summary>
        /// Converts the <see cref="SymbolDisplayPart"/> object to the string that represents
        /// HTML text that displays this <see cref="SymbolDisplayPart"/> object.
        /// </summary>
        /// <param name="part">The object.</param>
        /// <param name="useFormatting">Determines whether the resulted string
        /// should use HTML formatting.</param>
        /// <param name="colors">The array of colors that are used for
        /// colorizing text. 1st one is for keywords, 2nd - for types, 3rd - for methods.</param>
        /// <returns>The string that represents
        /// the text that displays this <see cref="SymbolDisplayPart"/> object.</returns>
        public static string ToDisplayString(this SymbolDisplayPart part, bool useFormatting, Color[] colors)
        {
            // When formatting is off, the text comes back exactly as ToString gives it. Only the
            // formatted path runs it through ToHtml.
            if (!useFormatting)
                return part.ToString();
            // The text is converted with ToHtml first, so any font tag added below wraps the
            // converted text, not the raw part text.
            string result = part.ToString().ToHtml();
            // Each color falls back to its default if the array is null, too short, or holds
            // Color.Empty in that slot. For example, a one-element array { Red } gives Red
            // keywords, Teal types and ParserConsts.DefaultMethodForeColor for methods. That field
            // is a mutable static read on every call, so changing it affects later calls.
            Color keywordColor = colors != null && colors.Length >= 1 && colors[0] != Color.Empty
                ? colors[0] : Color.Blue;
            Color typeColor = colors != null && colors.Length >= 2 && colors[1] != Color.Empty
                ? colors[1] : Color.Teal;
            Color methodColor = colors != null && colors.Length >= 3 && colors[2] != Color.Empty
                ? colors[2] : ParserConsts.DefaultMethodForeColor;

            // Only keyword, type and method kinds get a font tag. Every other kind (punctuation,
            // spaces, field or local names) reaches the default branch and is returned converted
            // but uncolored.
            switch (part.Kind)
            {
                case SymbolDisplayPartKind.Keyword:
                    return string.Format(HtmlColor, keywordColor.ColorToHtml(), result);
                // All type-like kinds, including type parameters and enums, share the second
                // color.
                case SymbolDisplayPartKind.ClassName:
                case SymbolDisplayPartKind.InterfaceName:
                case SymbolDisplayPartKind.StructName:
                case SymbolDisplayPartKind.DelegateName:
                case SymbolDisplayPartKind.TypeParameterName:
                case SymbolDisplayPartKind.EnumName:
                    return string.Format(HtmlColor, typeColor.ColorToHtml(), result);
                // Extension methods use the same color as ordinary methods.
                case SymbolDisplayPartKind.ExtensionMethodName:
                case SymbolDisplayPartKind.MethodName:
                    return string.Format(HtmlColor, methodColor.ColorToHtml(), result);
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Converts the list of <see cref="SymbolDisplayPart"/> objects to the string that represents
        /// HTML text that displays this list of <see cref="SymbolDisplayPart"/> object.
        /// </summary>
        /// <param name="parts">The list of objects.</param>
        /// <param name="useFormatting">Determines whether the resulted string
        /// should use HTML formatting.</param>
        /// <param name="colors">The array of colors that are used for
        /// colorizing text. 1st one is for keywords, 2nd - for types, 3rd - for methods.</param>
        /// <returns>The string that represents
        /// the text that displays this list of <see cref="SymbolDisplayPart"/> objects.</returns>
        public static string ToDisplayString(this IList<SymbolDisplayPart> parts,
            bool useFormatting, Color[] colors)
        {
            // Each part resolves its colors again, so they are recomputed once per part. An empty
            // list gives an empty string, and a null list throws when the foreach starts.
            var sb = new StringBuilder();
            foreach (var part in parts)
                sb.Append(part.ToDisplayString(useFormatting, colors));
            return sb.ToString();
        }
    }
}
