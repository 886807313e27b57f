namespace Veldevik.Common
{
    /// <summary>
    /// Shared strings: lexer style names (the same keys as the editor's theme styles), parser
    /// messages and code-completion category names.
    /// </summary>
    public static class StringConsts
    {
        /// <summary>
        /// Internal name of the identifiers style.
        /// </summary>
        public static string IdentsInternalName = "idents";
        /// <summary>
        /// Internal name of the numbers style.
        /// </summary>
        public static string NumbersInternalName = "numbers";
        /// <summary>
        /// Internal name of the reserved words style.
        /// </summary>
        public static string ReswordsInternalName = "reswords";
        /// <summary>
        /// Internal name of the comments style.
        /// </summary>
        public static string CommentsInternalName = "comments";
        /// <summary>
        /// Internal name of the XML comments style.
        /// </summary>
        public static string XMLCommentsInternalName = "xmlcomments";
        /// <summary>
        /// Internal name of the symbols style.
        /// </summary>
        public static string SymbolsInternalName = "symbols";
        /// <summary>
        /// Internal name of the white space style.
        /// </summary>
        public static string WhiteSpaceInternalName = "whitespace";
        /// <summary>
        /// Internal name of the strings style.
        /// </summary>
        public static string StringsInternalName = "strings";
        /// <summary>
        /// Internal name of the directives style.
        /// </summary>
        public static string DirectivesInternalName = "directives";
        /// <summary>
        /// Internal name of the HTML parameters style.
        /// </summary>
        public static string HTMLParamsInternalName = "htmlparams";
        /// <summary>
        /// Internal name of the syntax errors style.
        /// </summary>
        public static string SyntaxErrorsInternalName = "syntax errors";
        /// <summary>
        /// Internal name of the code snippets style.
        /// </summary>
        public static string CodeSnippetsInternalName = "code snippets";

        /// <summary>
        /// Ends a message about something missing, e.g. "End If Expected".
        /// </summary>
        public static string ErrExpected = "Expected";
        /// <summary>
        /// Message for a construct left open at the end of the file.
        /// </summary>
        public static string ErrEndOfFileFound = "End of file found";
        /// <summary>
        /// Description of a completion item that inserts on TAB.
        /// </summary>
        public static string PressTabToInsertDelegate = "Press TAB to insert";

        /// <summary>
        /// Category name of classes.
        /// </summary>
        public static string CategoryClasses = "Classes";
        /// <summary>
        /// Category name of constants.
        /// </summary>
        public static string CategoryConstants = "Constants";
        /// <summary>
        /// Category name of enums.
        /// </summary>
        public static string CategoryEnums = "Enums";
        /// <summary>
        /// Category name of events.
        /// </summary>
        public static string CategoryEvents = "Events";
        /// <summary>
        /// Category name of fields.
        /// </summary>
        public static string CategoryFields = "Fields";
        /// <summary>
        /// Category name of functions.
        /// </summary>
        public static string CategoryFunctions = "Functions";
        /// <summary>
        /// Category name of interfaces.
        /// </summary>
        public static string CategoryInterfaces = "Interfaces";
        /// <summary>
        /// Category name of keywords.
        /// </summary>
        public static string CategoryKeywords = "Keywords";
        /// <summary>
        /// Category name of methods.
        /// </summary>
        public static string CategoryMethods = "Methods";
        /// <summary>
        /// Category name of modules.
        /// </summary>
        public static string CategoryModules = "Modules";
        /// <summary>
        /// Category name of operators.
        /// </summary>
        public static string CategoryOperators = "Operators";
        /// <summary>
        /// Category name of properties.
        /// </summary>
        public static string CategoryProperties = "Properties";
        /// <summary>
        /// Category name of references.
        /// </summary>
        public static string CategoryReferences = "References";
        /// <summary>
        /// Category name of snippets.
        /// </summary>
        public static string CategorySnippets = "Snippets";
        /// <summary>
        /// Category name of structures.
        /// </summary>
        public static string CategoryStructs = "Structures";
        /// <summary>
        /// Category name of texts.
        /// </summary>
        public static string CategoryTexts = "Texts";
        /// <summary>
        /// Category name of type parameters.
        /// </summary>
        public static string CategoryTypeParameters = "Type Parameters";
        /// <summary>
        /// Category name of units.
        /// </summary>
        public static string CategoryUnits = "Units";
        /// <summary>
        /// Category name of values.
        /// </summary>
        public static string CategoryValues = "Values";
        /// <summary>
        /// Category name of variables.
        /// </summary>
        public static string CategoryVariables = "Variables";
    }
}
