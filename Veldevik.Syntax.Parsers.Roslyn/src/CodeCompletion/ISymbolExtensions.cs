using System.Collections.Immutable;
using System.Drawing;
using System.Text;
using System;
using System.Threading;
using System.Globalization;
using Microsoft.CodeAnalysis;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// This static class represents extensions methods for ISymbol interface. These extensions are designed to return valid
    /// documentation for symbols in displaying tooltips or intellisense information.
    /// </summary>
    public static class ISymbolExtensions
    {
        /// <summary>
        /// Cached display format. Null means it is rebuilt from the Default* fields on the next
        /// read of SymbolFormat, so changes to those fields only take effect after a reset.
        /// </summary>
        private static SymbolDisplayFormat symbolFormat = null;

        /// <summary>
        /// Specifies the use of the global prefix before klobal namespaces in symbol displaying.
        /// </summary>
        public static SymbolDisplayGlobalNamespaceStyle DefaultSymbolDisplayGlobalNamespaceStyle =
            SymbolDisplayGlobalNamespaceStyle.Omitted;
        /// <summary>
        /// Specifies the use of the displaying namespace names in symbol displaying.
        /// </summary>
        public static SymbolDisplayTypeQualificationStyle
            DefaultSymbolDisplayTypeQualificationStyle = SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces;
        /// <summary>
        /// Specifies the expanded display of parameter symbol properties in symbol displaying.
        /// </summary>
        public static SymbolDisplayMemberOptions DefaultSymbolDisplayMemberOptions =
            SymbolDisplayMemberOptions.IncludeParameters | SymbolDisplayMemberOptions.IncludeType
            | SymbolDisplayMemberOptions.IncludeContainingType;
        /// <summary>
        /// Specifies the use of the displaying keywords in symbol displaying.
        /// </summary>
        public static SymbolDisplayKindOptions DefaultSymbolDisplayKindOptions =
            SymbolDisplayKindOptions.IncludeTypeKeyword | SymbolDisplayKindOptions.IncludeMemberKeyword;
        /// <summary>
        /// Specifies the miscellaneous display options of a symbol that is not a type symbol,
        /// such as using special type keywords in symbol displaying.
        /// </summary>
        public static SymbolDisplayMiscellaneousOptions
            DefaultSymbolDisplayMiscellaneousOptions = SymbolDisplayMiscellaneousOptions.UseSpecialTypes;
        /// <summary>
        /// Specifies the expanded display properties of a type symbol, such as nullable types in symbol displaying.
        /// </summary>
        public static SymbolDisplayMiscellaneousOptions DefaultTypeSymbolDisplayMiscellaneousOptions =
            SymbolDisplayMiscellaneousOptions.None;
        /// <summary>
        /// Specifies the use of the property style in symbol displaying.
        /// </summary>
        public static SymbolDisplayPropertyStyle DefaultSymbolDisplayPropertyStyle =
            SymbolDisplayPropertyStyle.NameOnly;
        /// <summary>
        /// Specifies the expanded display generics options in symbol displaying.
        /// </summary>
        public static SymbolDisplayGenericsOptions DefaultSymbolDisplayGenericsOptions =
            SymbolDisplayGenericsOptions.IncludeTypeParameters;
        /// <summary>
        /// Specifies the detail display parameters in symbol displaying.
        /// </summary>
        public static SymbolDisplayParameterOptions DefaultSymbolDisplayParameterOptions =
            SymbolDisplayParameterOptions.IncludeParamsRefOut
            | SymbolDisplayParameterOptions.IncludeType
            | SymbolDisplayParameterOptions.IncludeName
            | SymbolDisplayParameterOptions.IncludeDefaultValue
            | SymbolDisplayParameterOptions.IncludeOptionalBrackets;
        /// <summary>
        /// Specifies the display local variables in symbol displaying.
        /// </summary>
        public static SymbolDisplayLocalOptions DefaultSymbolDisplayLocalOptions =
            SymbolDisplayLocalOptions.IncludeType;

        /// <summary>
        /// Format of symbol for display in intellisense.
        /// </summary>
        public static SymbolDisplayFormat SymbolFormat
        {
            get
            {
                // Lazy build. Once built, later edits to the Default* fields are ignored until
                // ResetSymbolFormat is called or null is assigned.
                if (symbolFormat == null)
                {
                    symbolFormat = new SymbolDisplayFormat(
                        DefaultSymbolDisplayGlobalNamespaceStyle,
                        DefaultSymbolDisplayTypeQualificationStyle,
                        DefaultSymbolDisplayGenericsOptions,
                        DefaultSymbolDisplayMemberOptions,
                        SymbolDisplayDelegateStyle.NameOnly,
                        SymbolDisplayExtensionMethodStyle.Default,
                        DefaultSymbolDisplayParameterOptions,
                        DefaultSymbolDisplayPropertyStyle,
                        DefaultSymbolDisplayLocalOptions,
                        DefaultSymbolDisplayKindOptions,
                        DefaultSymbolDisplayMiscellaneousOptions);
                }

                return symbolFormat;
            }

            set
            {
                // Assigning null acts like ResetSymbolFormat, and the next read rebuilds the
                // format from the Default* fields.
                symbolFormat = value;
            }
        }

        /// <summary>
        /// Resets the format of the symbol to default for the intellisense (<see cref="SymbolFormat"/>).
        /// </summary>
        public static void ResetSymbolFormat()
        {
            // Forces the next SymbolFormat read to rebuild from the current Default* fields, which
            // lets callers apply changed defaults.
            symbolFormat = null;
        }

        /// <summary>
        /// Returns the display string representation of this symbol, as per the supplied format.
        /// This display string contains the symbol formatting and is colored with a supplied colors accordingly
        /// (depending on the visual parts of the displayed string).
        /// </summary>
        /// <param name="symbol">Symbol to display.</param>
        /// <param name="symbolFormat">Format to display symbol.</param>
        /// <param name="useFormatting">Specifies format to value space (always false) or color to the display string.</param>
        /// <param name="colors">Array of colors to display symbol parts
        /// (using only if <paramref name="useFormatting"/> is true).
        /// Should cotains the same count that format symbols. Do not need if <paramref name="useFormatting"/> is set to false.</param>
        /// <returns>The display string representation of the symbol.</returns>
        public static string ToDisplayString(this Microsoft.CodeAnalysis.ISymbol symbol,
            Microsoft.CodeAnalysis.SymbolDisplayFormat symbolFormat, bool useFormatting, Color[] colors)
        {
            // Without formatting, colors is never read, so it may be null.
            if (!useFormatting)
            {
                return symbol.ToDisplayString(symbolFormat);
            }

            StringBuilder sb = new StringBuilder();

            // The parts come in display order, so appending each part's text in sequence rebuilds
            // the whole display string.
            ImmutableArray<SymbolDisplayPart> displayParts = symbol.ToDisplayParts(symbolFormat);

            foreach (SymbolDisplayPart part in displayParts)
            {
                // Every part gets the same colors array, and the part extension chooses how to use
                // it.
                sb.Append(part.ToDisplayString(useFormatting, colors));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the display string representation of this symbol with appropriate extended display format.
        /// </summary>
        public static string ToExtendedDisplayString(this Microsoft.CodeAnalysis.ISymbol symbol)
        {
            if (symbol is ITypeSymbol)
            {
                // WithMiscellaneousOptions returns a new format, so the cached SymbolFormat is
                // left unchanged. With the default None, type names are shown without special-type
                // keywords, e.g. System.Int32 instead of int.
                return symbol.ToDisplayString(SymbolFormat.WithMiscellaneousOptions(
                    DefaultTypeSymbolDisplayMiscellaneousOptions));
            }
            else if (symbol is IPropertySymbol || symbol is IMethodSymbol)
            {
                // Properties and methods already show their member keyword and signature through
                // the kind and member options, so no kind prefix is added.
                return symbol.ToDisplayString(SymbolFormat);
            }
            else
            {
                // Other kinds get the enum name of their kind as a prefix, e.g. a local shows as
                // "(Local) int x".
                return string.Format("({0}) {1}", symbol.Kind.ToString(), symbol.ToDisplayString(SymbolFormat));
            }
        }

        /// <summary>
        /// Returns the display string representation of this symbol with appropriate extended display format.
        /// Format of the returned display string is affected with appropriate visual structs,
        /// format as values and colored content of the display string.
        /// </summary>
        /// <param name="symbol">Symbol to display.</param>
        /// <param name="useFormatting">Specifies format to value space (always false) or color to the display string.</param>
        /// <param name="colors">Array of colors to display symbol parts
        /// (using only if <paramref name="useFormatting"/> is true).
        /// Should cotains the same count that format symbols. Do not need if <paramref name="useFormatting"/> is set to false.</param>
        public static string ToExtendedDisplayString(this Microsoft.CodeAnalysis.ISymbol symbol,
            bool useFormatting, Color[] colors)
        {
            if (symbol is ITypeSymbol)
            {
                return symbol.ToDisplayString(SymbolFormat.WithMiscellaneousOptions(
                        DefaultTypeSymbolDisplayMiscellaneousOptions), useFormatting, colors);
            }
            else if (symbol is IPropertySymbol || symbol is IMethodSymbol)
            {
                return symbol.ToDisplayString(SymbolFormat, useFormatting, colors);
            }
            else
            {
                // Unlike the unformatted overload, this path adds no kind prefix, and the result
                // is just the formatted display string.
                return string.Format("{0}", symbol.ToDisplayString(SymbolFormat, useFormatting, colors));
            }
        }

        /// <summary>
        /// Returns the display string representation of XML documentation comment associated with this symbol.
        /// </summary>
        /// <param name="preferredCulture">Locale preference</param>
        /// <param name="expandIncludes">When true, "include" elements are expanded, otherwise kept.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the process.</param>
        public static DocumentationComment GetDocumentationComment(this Microsoft.CodeAnalysis.ISymbol symbol,
            CultureInfo preferredCulture = null, bool expandIncludes = false,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Returns null or empty when the symbol has no documentation comment.
            string originalCommentXml = symbol.GetDocumentationCommentXml(
                preferredCulture, expandIncludes, cancellationToken);

            // A missing comment maps to DocumentationComment.Empty, so this method never returns
            // null for that case.
            return (string.IsNullOrEmpty(originalCommentXml))
                ? DocumentationComment.Empty
                : DocumentationComment.FromXmlFragment(originalCommentXml);
        }
    }
}
