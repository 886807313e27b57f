namespace Veldevik.Syntax
{
    /// <summary>
    /// Node types of an XML syntax tree (Text must stay 4: the template parsers name attributes by it; Element is 2,
    /// the type of their tag nodes).
    /// </summary>
    public enum XmlNodeType
    {
        Value,
        Attribute,
        Element,
        CloseTag,
        Text,
        DocumentType,
    }
}

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Tokens of the XML lexer; their names are used as attribute names on element nodes.
    /// </summary>
    public enum XmlLexerToken
    {
        ElementName,
        OpenCloseTag,
        Greater,
        Quot,
        Text,
    }
}
