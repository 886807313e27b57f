namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Tokens of the CSS lexer; Open_brace to Semicolon are the symbols.
    /// </summary>
    public enum CssLexerToken
    {
        Whitespace_Literal,
        Identifier_Literal,
        PropertyName,
        PropertyValue,
        Literal,
        Char_Literal,
        Comment,
        Open_brace,
        Close_brace,
        Ampersand,
        AtSymbol,
        Dot,
        Comma,
        Op_ptr,
        Colon,
        Semicolon,
    }

    /// <summary>
    /// Node types of the CSS syntax tree.
    /// </summary>
    public static class CssParserTag
    {
        public const int Unit = 0;
        public const int Selector = 1;
        public const int SelectorList = 2;
        public const int ObjectDeclaration = 3;
        public const int Property = 4;
        public const int PropertyValue = 5;
        public const int Comment = 6;
    }
}
