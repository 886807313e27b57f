/*
 * Enumerates three node kinds: unit, folding and indent.
 */
namespace Veldevik.Syntax.Parsers.TextMate
{
    public enum TextMateNodeType
    {
        Unit,
        Folding,
        Indent
    }
}
