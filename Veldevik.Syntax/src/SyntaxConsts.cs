using System;

using DrawColor = System.Drawing.Color;

using Veldevik.Common;

namespace Veldevik.Syntax
{
    /// <summary>
    /// Constants for syntax highlight and <see cref="RichEdit"/> component.
    /// </summary>
    /// <remarks>
    /// The are two important internal constants:
    /// <list type="number">
    /// <item><description><see cref="TypeInternalName"/></description></item>
    /// <item><description><see cref="MethodInternalName"/></description></item>
    /// </list><br/>
    /// If you use them, copies one from another and then set its property <see cref="InternalName"/>
    /// for <see cref="LexItem"/> or <see cref="ExceptionItem"/> instance.
    /// <br/>
    /// For example:
    /// <code>
    /// LexItem item = new LexItem();
    /// item.InternalName = SyntaxConsts.TypeInternalName;
    /// </code>
    /// </remarks>
    public class SyntaxConsts
    {
        /// <summary>
        /// Default author (VeldeVik Software)
        /// </summary>
        public const string DefaultAuthor = "VeldeVik Software";

        /// <summary>
        /// Default copyright "Copyright (c) 2016-2025 Veldevik Software"
        /// </summary>
        public const string DefaultCopyright = "Copyright (c) 2016-2025 Veldevik Software";

        /// <summary>
        /// Internal constant for the type object. It is used for code
        /// completion and auto-definition of the type.
        /// </summary>
        /// <remarks>
        /// It should be assigned to <see cref="LexItem.InternalName"/>
        /// or <see cref="ExceptionItem.InternalName"/>
        /// <br/>
        /// For example:
        /// <code>
        /// LexItem item = new LexItem();
        /// item.InternalName = SyntaxConsts.TypeInternalName;
        /// </code>
        /// </remarks>
        public const string TypeInternalName = "Types";

        /// <summary>
        /// Internal constant for the method object. It is used for code
        /// completion and auto-definition of the method.
        /// </summary>
        /// <remarks>
        /// It should be assigned to <see cref="LexItem.InternalName"/>
        /// or <see cref="ExceptionItem.InternalName"/>
        /// <br/>
        /// For example:
        /// <code>
        /// LexItem item = new LexItem();
        /// item.InternalName = SyntaxConsts.MethodInternalName;
        /// </code>
        /// </remarks>
        public const string MethodInternalName = "Methods";

        /// <summary>
        /// Caption of the summary section.
        /// </summary>
        public static string SummaryDescription = "Summary";

        /// <summary>
        /// Caption of the returns section.
        /// </summary>
        public static string ReturnsDescription = "Returns";

        /// <summary>
        /// Default version of the lexical scheme.
        /// </summary>
        public static string DefaultLexSchemeVersion = "1.5";

        /// <summary>
        /// Default color for reserved words.
        /// </summary>
        public static DrawColor DefaultReswordForeColor = DrawColor.Blue;

        /// <summary>
        /// Default color for comments.
        /// </summary>
        public static DrawColor DefaultCommentsForeColor = DrawColor.Green;

        /// <summary>
        /// Default color for strings.
        /// </summary>
        public static DrawColor DefaultStringsForeColor = DrawColor.Maroon;

        /// <summary>
        /// Default color for directives.
        /// </summary>
        public static DrawColor DefaultDirectivesForeColor = DrawColor.Blue;

        /// <summary>
        /// Default color for xml comments.
        /// </summary>
        public static DrawColor DefaultXmlCommentsForeColor = DrawColor.Gray;

        /// <summary>
        /// Default color for html parameters.
        /// </summary>
        public static DrawColor DefaultHtmlParamsForeColor = DrawColor.Red;

        /// <summary>
        /// Default foreground color for code snippets.
        /// </summary>
        public static DrawColor DefaultCodeSnippetForeColor = DrawColor.Black;

        /// <summary>
        /// Default foreground color for the current code snippet.
        /// </summary>
        public static DrawColor DefaultCurrentCodeSnippetForeColor = DrawColor.FromArgb(113, 151, 173);

        /// <summary>
        /// Default color for syntax errors.
        /// </summary>
        public static DrawColor DefaultSyntaxErrorsForeColor = DrawColor.Red;

        /// <summary>
        /// Default color for information messages.
        /// </summary>
        public static DrawColor DefaultInfoForeColor = DrawColor.Teal;

        /// <summary>
        /// Default color for syntax warnings.
        /// </summary>
        public static DrawColor DefaultSyntaxWarningForeColor = DrawColor.FromArgb(64, 160, 64);

        /// <summary>
        /// Default background color for code snippets.
        /// </summary>
        public static DrawColor DefaultCodeSnippetBackColor = DrawColor.FromArgb(255, 231, 160);

        /// <summary>
        /// Default transparent color.
        /// </summary>
        public static DrawColor DefaultTransparentColor = DrawColor.FromArgb(241, 241, 241);

        /// <summary>
        /// Default background color for references.
        /// </summary>
        public static DrawColor DefaultReferenceBackColor = DrawColor.FromArgb(226, 230, 214);

        /// <summary>
        /// Default background color for search results.
        /// </summary>
        public static DrawColor DefaultSearchResultBackColor = DrawColor.FromArgb(246, 185, 77);

        /// <summary>
        /// Default foreground color for search results.
        /// </summary>
        public static DrawColor DefaultSearchResultForeColor = DrawColor.Black;

        /// <summary>
        /// Default color for known types.
        /// </summary>
        public static DrawColor DefaultKnownTypesColor = DrawColor.Teal;

        /// <summary>
        /// Default color for methods.
        /// </summary>
        public static DrawColor DefaultMethodForeColor = DrawColor.SaddleBrown;

        /// <summary>
        /// Default code completion delay, in milliseconds.
        /// </summary>
        public static int DefaultCompletionDelay = 100;

        /// <summary>
        /// Default code completion invocation delay, in milliseconds.
        /// </summary>
        public static int DefaultCompletionInvocationDelay = 200;

        /// <summary>
        /// Default parse interval, in milliseconds.
        /// </summary>
        public static int DefaultParseInterval = 1000;

        /// <summary>
        /// Minimal delay, in milliseconds.
        /// </summary>
        public static int MinDelay = 10;

        /// <summary>
        /// Key for outline text.
        /// </summary>
        public static string OutlineText = "Outline_Text";

        /// <summary>
        /// Maximal length of a trivia comment.
        /// </summary>
        public static int MaxTriviaCommentLength = 60;

        /// <summary>
        /// Indicates whether summary is displayed for comment outline.
        /// </summary>
        public static bool DisplaySummaryForCommentOutline = true;

        /// <summary>
        /// Key for attribute access.
        /// </summary>
        public static string AttributeAccess = "Attribute_Access";

        /// <summary>
        /// Key for declaration scope.
        /// </summary>
        public static string DeclarationScope = "Declaration_Scope";

        /// <summary>
        /// Key for definition scope.
        /// </summary>
        public static string DefinitionScope = "Definition_Scope";

        /// <summary>
        /// Key for expected end of definition scope.
        /// </summary>
        public static string DefinitionScopeEndExpected = "Definition_Scope_End_Expected";

        /// <summary>
        /// Key for end of definition scope.
        /// </summary>
        public static string DefinitionScopeEnd = "Definition_Scope_End";

        /// <summary>
        /// Key for block scope.
        /// </summary>
        public static string BlockScope = "Block_Scope";

        /// <summary>
        /// Key for scope that suppresses reparsing.
        /// </summary>
        public static string SuppressReparsingScope = "SuppressReparsing_Scope";

        /// <summary>
        /// Default syntax options for xml.
        /// </summary>
        public static SyntaxOptions DefaultXmlOptions = SyntaxOptions.Outline | SyntaxOptions.SmartIndent | SyntaxOptions.SyntaxErrors;

        /// <summary>
        /// Default syntax options for xml with schema.
        /// </summary>
        public static SyntaxOptions DefaultXmlWithSchemaOptions = DefaultXmlOptions | SyntaxOptions.WorkInThread | SyntaxOptions.CodeCompletion;

        /// <summary>
        /// Default syntax options for html.
        /// </summary>
        public static SyntaxOptions DefaultHtmlSyntaxOptions = SyntaxOptions.Outline | SyntaxOptions.SmartIndent | SyntaxOptions.CodeCompletion | SyntaxOptions.SyntaxErrors;

        /// <summary>
        /// Default characters that invoke html code completion.
        /// </summary>
        public static string DefaultHtmlCodeCompletionChars = "<";

        /// <summary>
        /// Attribute name for expected close tag.
        /// </summary>
        public static string CloseTagExpectedAttribute = "CloseTagExpected";

        /// <summary>
        /// Default caret symbol.
        /// </summary>
        public static char DefaultCaretSymbol = '|';

        /// <summary>
        /// Default caret and selection symbol.
        /// </summary>
        public static char DefaultCaretAndSelectSymbol = '`';

        /// <summary>
        /// Default html auto indent characters.
        /// </summary>
        public static string DefaultHtmlAutoIndentChars = "\r\n";

        /// <summary>
        /// Default code snippet delimiter.
        /// </summary>
        public static string DefaultSnippetDelimiter = "$";

        /// <summary>
        /// Default code snippet path separator.
        /// </summary>
        public static string DefaultSnippetPathSeparator = ">";

        /// <summary>
        /// Default bold tag.
        /// </summary>
        public static string DefaultBoldTag = "<b>";

        /// <summary>
        /// Default bold end tag.
        /// </summary>
        public static string DefaultBoldEndTag = "</b>";

        /// <summary>
        /// Default italic tag.
        /// </summary>
        public static string DefaultItalicTag = "<i>";

        /// <summary>
        /// Default italic end tag.
        /// </summary>
        public static string DefaultItalicEndTag = "</i>";

        /// <summary>
        /// Default line break tag.
        /// </summary>
        public static string DefaultBrTag = "<br>";

        /// <summary>
        /// Default paragraph tag.
        /// </summary>
        public static string DefaultParaTag = "<p>";

        /// <summary>
        /// A null value means no color has been assigned, and the getter then falls back to the
        /// system color. The field is static, so one assignment applies to every user of these
        /// defaults in the process.
        /// </summary>
        static DrawColor? defaultSymbolForeColor;

        /// <summary>
        /// Same null-means-unset rule as the symbol color, used here for indentation marks.
        /// </summary>
        static DrawColor? defaultIndentsForeColor;

        /// <summary>
        /// Same null-means-unset rule as the symbol color, used here for line number marks.
        /// </summary>
        static DrawColor? defaultNumbersForeColor;

        /// <summary>
        /// Returns or sets defult <see cref="DrawColor"/> to draw symbols with
        /// <see cref="Veldevik.Syntax"/> namespace built-in tools.
        /// </summary>
        public static DrawColor DefaultSymbolForeColor
        {
            // The fallback is read on every access rather than stored. Until a value is set, the
            // result follows whatever ReflectionSystemColors.ControlText returns at that moment.
            get
            {
                // Only null triggers the fallback. An assigned DrawColor.Empty is a value, not
                // null, so it is returned as it is.
                return defaultSymbolForeColor
                    ?? ReflectionSystemColors.ControlText;
            }

            // The setter takes a non-nullable color, so this property cannot put the field back to
            // null. After the first assignment the system-color fallback is never used again.
            set
            {
                // Any color is stored without a check, including transparent or empty ones.
                defaultSymbolForeColor = value;
            }
        }

        /// <summary>
        /// Returns or sets defult <see cref="DrawColor"/> to draw indentation
        /// marks with <see cref="Veldevik.Syntax"/> namespace built-in tools.
        /// Depends on <see cref="SyntaxOptions.IndentsMarks"/>.
        /// </summary>
        public static DrawColor DefaultIndentsForeColor
        {
            // Same fallback as DefaultSymbolForeColor. The colors are stored independently, so
            // setting the symbol color leaves this one on the system color.
            get
            {
                return defaultIndentsForeColor
                    ?? ReflectionSystemColors.ControlText;
            }

            // As with the symbol color, the first assignment replaces the fallback for the rest of
            // the process.
            set
            {
                defaultIndentsForeColor = value;
            }
        }

        /// <summary>
        /// Returns or sets defult <see cref="DrawColor"/> to draw line number
        /// marks with <see cref="Veldevik.Syntax"/> namespace built-in tools.
        /// Depends on <see cref="SyntaxOptions.Numbers"/>.
        /// </summary>
        public static DrawColor DefaultNumbersForeColor
        {
            // Same fallback as DefaultSymbolForeColor, stored independently of the other two
            // colors.
            get
            {
                return defaultNumbersForeColor
                    ?? ReflectionSystemColors.ControlText;
            }

            // As with the symbol color, the first assignment replaces the fallback for the rest of
            // the process.
            set
            {
                defaultNumbersForeColor = value;
            }
        }
    }
}
