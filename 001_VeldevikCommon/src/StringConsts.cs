namespace Veldevik.Common
{
    /// <summary>
    /// Shared strings: lexer style names (the same keys as the editor's theme styles), parser
    /// messages and code-completion category names.
    /// </summary>
    public static class StringConsts
    {
        public static string IdentsInternalName = "idents";
        public static string NumbersInternalName = "numbers";
        public static string ReswordsInternalName = "reswords";
        public static string CommentsInternalName = "comments";
        public static string XMLCommentsInternalName = "xmlcomments";
        public static string SymbolsInternalName = "symbols";
        public static string WhiteSpaceInternalName = "whitespace";
        public static string StringsInternalName = "strings";
        public static string DirectivesInternalName = "directives";
        public static string HTMLParamsInternalName = "htmlparams";
        public static string SyntaxErrorsInternalName = "syntax errors";
        public static string CodeSnippetsInternalName = "code snippets";

        public static string ErrExpected = "Expected";
        public static string ErrEndOfFileFound = "End of file found";
        public static string PressTabToInsertDelegate = "Press TAB to insert";

        public static string CategoryClasses = "Classes";
        public static string CategoryConstants = "Constants";
        public static string CategoryEnums = "Enums";
        public static string CategoryEvents = "Events";
        public static string CategoryFields = "Fields";
        public static string CategoryFunctions = "Functions";
        public static string CategoryInterfaces = "Interfaces";
        public static string CategoryKeywords = "Keywords";
        public static string CategoryMethods = "Methods";
        public static string CategoryModules = "Modules";
        public static string CategoryOperators = "Operators";
        public static string CategoryProperties = "Properties";
        public static string CategoryReferences = "References";
        public static string CategorySnippets = "Snippets";
        public static string CategoryStructs = "Structures";
        public static string CategoryTexts = "Texts";
        public static string CategoryTypeParameters = "Type Parameters";
        public static string CategoryUnits = "Units";
        public static string CategoryValues = "Values";
        public static string CategoryVariables = "Variables";
    }
}
