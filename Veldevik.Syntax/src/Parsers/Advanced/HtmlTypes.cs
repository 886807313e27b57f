namespace Veldevik.Syntax.Parsers.Advanced
{
	/// <summary>
	/// Tokens of the HTML lexer. The template parsers read some by number: <see cref="CommentStart"/> = 3,
	/// <see cref="String"/> = 10, <see cref="Comment"/> = 11; 17 to 23 are the template tokens (<see cref="T4LexerToken"/>).
	/// </summary>
	public enum HtmlLexerToken
	{
		Whitespace = 0,
		OpenTag = 1,
		CloseTag = 2,
		CommentStart = 3,
		Text = 4,
		Identifier = 5,
		Params = 6,
		Symbol = 7,
		Quot = 8,
		Greater = 9,
		String = 10,
		Comment = 11,
		EmptyTagEnd = 12,
		CommentEnd = 13,
	}

	/// <summary>
	/// The same HTML tokens under the names of the XML lexer: <see cref="CloseTag"/> is the '&gt;' that ends a tag,
	/// <see cref="ASPCloseTag"/> a "&lt;%" at the end of a line.
	/// </summary>
	public enum XmlParserToken
	{
		OpenTag = HtmlLexerToken.OpenTag,
		CloseTag = HtmlLexerToken.Greater,
		ASPCloseTag = 14,
	}

	/// <summary>
	/// Tokens of the T4 lexer: the block openers and closers (style Directives in the template parsers).
	/// </summary>
	public enum T4LexerToken
	{
		OpenTag = HtmlLexerToken.OpenTag,
		OpenTemplate = 17,
		OpenDirective = 18,
		OpenExpr = 19,
		OpenFeature = 20,
		OpenComment = 21,
		CloseTemplate = 23,
	}

	/// <summary>
	/// Lexer states of the HTML parser.
	/// </summary>
	public enum HtmlLexerState
	{
		Body = 0,
		Tag = 1,
		TagAttrs = 2,
		Comment = 3,
	}

	/// <summary>
	/// Lexer states shared by the HTML-based parsers: <see cref="TagAttrsQuot"/> continues a quoted attribute value.
	/// </summary>
	public enum HtmlCommonLexerState
	{
		TagAttrsQuot = 5,
	}

	/// <summary>
	/// Lexer states of the T4 parser: <see cref="CommentBody"/> is the body of a &lt;#-- --#&gt; comment.
	/// </summary>
	public enum T4TemplateLexerState
	{
		CommentBody = HtmlLexerState.Comment,
	}

	/// <summary>
	/// Language of the code blocks of a template.
	/// </summary>
	public enum TemplateLanguage
	{
		None,
		Vb,
		Cs,
	}
}
