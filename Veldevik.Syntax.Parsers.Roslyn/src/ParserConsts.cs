using System;
using System.Drawing;
using Veldevik.Common;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// RoslynParser constants.
    /// </summary>
    public class ParserConsts
    {
        #region Constants

        /// <summary>
        /// The index constants run from 1 to 15 with no gaps, and none of them is 0. Being const,
        /// their values are compiled into every assembly that references them, so changing one
        /// means rebuilding those callers too.
        /// </summary>
        public const int EnumMemberIndex = 1;

        public const int NamespaceIndex = 2;

        /// <summary>
        /// ClassIndex has the same value (3) as TypeIndex further down. The two cannot be told
        /// apart by value, and they cannot both be case labels in one switch, because the compiler
        /// rejects duplicate case values.
        /// </summary>
        public const int ClassIndex = 3;

        public const int ConstIndex = 4;

        public const int DelegateIndex = 5;

        public const int EnumIndex = 6;

        public const int EventIndex = 7;

        public const int FieldIndex = 8;

        public const int InterfaceIndex = 9;

        public const int MethodIndex = 10;

        public const int PropertyIndex = 11;

        public const int StructIndex = 12;

        public const int LocalIndex = 13;

        public const int KeywordIndex = 14;

        /// <summary>
        /// SnippetIndex is the highest index at 15.
        /// </summary>
        public const int SnippetIndex = 15;

        /// <summary>
        /// constant for type line index
        /// </summary>
        public const int TypeIndex = 3;

        /// <summary>
        /// name of the internal type highlighting scheme
        /// </summary>
        public const string TypeInternalName = "Types";

        /// <summary>
        /// constant for internal methods highlighting scheme
        /// </summary>
        public const string MethodInternalName = "Methods";

        /// <summary>
        /// constant for internal warnings highlighting scheme
        /// </summary>
        public const string WarningsInternalName = "Warnings";

        /// <summary>
        /// constant for internal xml params highlighting scheme
        /// </summary>
        public const string XmlParamsInternalName = "XmlParams";

        /// <summary>
        /// constant for internal Res. words control highlighting scheme
        /// </summary>
        public const string ReswordsControlInternalName = "ReswordsControl";

        /// <summary>
        /// constant for internal excluded code highlighting scheme
        /// </summary>
        public const string ExcludedCodeInternalName = "ExcludedCode";

        /// <summary>
        /// constant for internal local names highlighting scheme
        /// </summary>
        public const string LocalsNameInternalName = "LocalsName";

        /// <summary>
        /// constant for XML commenting lead in
        /// </summary>
        public const string XmlCommentStart = "///";

        /// <summary>
        /// constant for VB XML commenting lead in
        /// </summary>
        public const string XmlVbCommentStart = "'''";

        /// <summary>
        /// constant for Value modifier
        /// </summary>
        public const string ValueModifier = "value";

        /// <summary>
        /// used to denote a keyword that executes control information
        /// </summary>
        public const string ControlKeyword = "keyword - control";

        /// <summary>
        /// used for a local name
        /// </summary>
        public const string LocalName = "local name";

        /// <summary>
        /// used for a method name
        /// </summary>
        public const string MethodName = "method name";

        /// <summary>
        /// used for an extension method name
        /// </summary>
        public const string ExtensionMethodName = "extension method name";

        /// <summary>
        /// used for a static symbol
        /// </summary>
        public const string StaticSymbol = "static symbol";

        /// <summary>
        /// The number of lines by default the Roslyn solution analyses after current input line number
        /// to load needed symbols.
        /// </summary>
        public static int LookAheadLines = 32;

        /// <summary>
        /// Represents default syntaxes available for the C# language.
        /// </summary>
        public static SyntaxOptions DefaultSyntaxOptions =
                SyntaxOptions.Numbers |
                SyntaxOptions.HighlightBrackets |
                SyntaxOptions.ProcessPreProcessorExcludedCode |
                SyntaxOptions.ProcessPreProcessorOutlines |
                SyntaxOptions.ProcessPreProcessorDirectives |
                SyntaxOptions.AutoActiveBreakPoints |
                SyntaxOptions.EnabledNonCodeSyntaxProcessing |
                SyntaxOptions.EnabledOutlining |
                SyntaxOptions.EnabledCodeCompletion |
                SyntaxOptions.EnabledLineNumberHighlighting |
                SyntaxOptions.OpenCloseMatch |
                SyntaxOptions.EnabledSyntaxProcessing |
                SyntaxOptions.MethodInfoTip |
                SyntaxOptions.EnabledErrorTipWindow |
                SyntaxOptions.EnabledBreakPoints;

        /// <summary>
        /// Represents default syntaxes available for the Microsoft Visual Basic.NET language.
        /// </summary>
        public static SyntaxOptions DefaultVbSyntaxOptions =
                ParserConsts.DefaultSyntaxOptions |
                SyntaxOptions.ProcessPreprocessorKeyWords |
                SyntaxOptions.VBNetDeclareKeywords;

        /// <summary>
        /// constant for default type color
        /// </summary>
        public static Color DefaultTypeForeColor = Color.FromArgb(49, 145, 179);

        /// <summary>
        /// constant for default Warnings color
        /// </summary>
        public static Color DefaultWarningsForeColor = Color.Navy;

        /// <summary>
        /// default xml param type color
        /// </summary>
        public static Color DefaultXmlParamsForeColor = Color.Black;

        /// <summary>
        /// constant for default method high light color
        /// </summary>
        public static Color DefaultMethodForeColor = Color.SaddleBrown;

        /// <summary>
        /// constant for default reserver color
        /// </summary>
        public static Color DefaultReswordsControlForeColor = Color.Purple;

        /// <summary>
        /// constant for default excluded code color
        /// </summary>
        public static Color DefaultExcludedCodeForeColor = Color.Gray;

        /// <summary>
        /// constant for default local names color
        /// </summary>
        public static Color DefaultLocalsNameForeColor = Color.FromArgb(31, 55, 127);

        /// <summary>
        /// default CS smart format chars
        /// </summary>
        public static string DefaultCsSmartFormatChars = "};";

        /// <summary>
        /// default VB smart format chars
        /// </summary>
        public static string DefaultVbSmartFormatChars = String.Empty;

        /// <summary>
        /// constant for default code completion chars
        /// </summary>
        public static string DefaultCsCodeCompletionChars =
            ".(<>,/abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ= ";

        /// <summary>
        /// constant for default code completion chars
        /// </summary>
        public static string DefaultCsExtendedCodeCompletionChars =
            ".(<>,{[\"'/abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ= ";

        /// <summary>
        /// constant for default code completion chars
        /// </summary>
        public static string DefaultVbCodeCompletionChars =
            ".(=,<>'abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ ";

        /// <summary>
        /// constant for default code completion chars
        /// </summary>
        public static string DefaultVbExtendedCodeCompletionChars =
            ".(=,<>\"'abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ ";

        /// <summary>
        /// default cs auto indent chars
        /// </summary>
        public static string DefaultCsAutoIndentChars = "{";

        /// <summary>
        /// default vb auto indent chars
        /// </summary>
        public static string DefaultVbAutoIndentChars = String.Empty;

        /// <summary>
        /// delimiters chars
        /// </summary>
        public static string DefaultDelimiters =
            ";.,:'\"{}[]()?!@$%^&*-+=|\\/<>";

        /// <summary>
        /// XML 2 tagging prefix and suffix
        /// </summary>
        public static string XmlTag = "<{0}>";

        /// <summary>
        /// XML 2 tagging prefix and suffix
        /// </summary>
        public static string XmlEndTag = "</{0}>";

        /// <summary>
        /// XML 2 tagging prefix and suffix
        /// </summary>
        public static string XmlComplexTag = "<{0} {1}=\"{2}\"></{0}>";

        /// <summary>
        /// default syntax interval
        /// </summary>
        public static int DefaultSyntaxInterval = 200;

        /// <summary>
        /// interval for parsing
        /// </summary>
        public static int DefaultParseInterval = 200;

        /// <summary>
        /// maximum diagnostic count per Roslyn target
        /// </summary>
        public static int MaxDiagnosticCount = -1;

        /// <summary>
        /// determines whether to enable expensive processing of
        /// embedded script documents
        /// </summary>
        public static bool ProcessEmbeddedScriptDocuments = true;

        #region Comments lines
        /// <summary>
        /// determines whether the Statements guide lines enabled
        /// </summary>
        public static bool StatementsGuideLines = true;

        /// <summary>
        /// determines whether the declarations guide lines enabled
        /// </summary>
        public static bool DeclarationGuideLines = true;

        #endregion Comments lines

        /// <summary>
        /// Represents the default namespaces for Windows Forms application.
        /// The namespaces are specified as csv string.
        /// </summary>
        public static string DefaultWinFormsNamespaces =
            @"Microsoft.VisualBasic, " +
            @"System, System.Collections, System.Collections.Generic, " +
            @"System.Data, System.Diagnostics, System.Drawing, System.Linq, System.Threading.Tasks, " +
            @"System.Windows.Forms, System.Xml.Linq";

        /// <summary>
        /// Represents the default namespaces for Windows Presentation Foundation (WPF) application.
        /// The namespaces are specified as csv string.
        /// </summary>
        public static string DefaultWPFNamespaces =
            @"Microsoft.VisualBasic, System, System.Collections, System.Collections.Generic, " +
            @"System.Data, System.Diagnostics, System.Linq, System.Threading.Tasks, System.Windows, " +
            @"System.Windows.Controls, System.Windows.Data, System.Windows.Documents, System.Windows.Input, " +
            @"System.Windows.Media, System.Windows.Media.Imaging, System.Windows.Navigation, " +
            @"System.Windows.Shapes, System.Xml.Linq";

        #endregion Constants
    }
}
