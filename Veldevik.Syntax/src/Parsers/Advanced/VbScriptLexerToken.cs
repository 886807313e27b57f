namespace Veldevik.Syntax.Parsers.Advanced
{
	/// <summary>
	/// Tokens produced by the <see cref="VbScriptParser"/> lexer. Reserved words run from And to Xor.
	/// </summary>
	public enum VbScriptLexerToken
	{
		/// <summary>Spaces and tabs.</summary>
		Whitespace,
		/// <summary>Identifier that is not a reserved word.</summary>
		Identifier,
		/// <summary>Decimal, hexadecimal (&amp;H) or octal (&amp;O) number.</summary>
		Number,
		/// <summary>String literal.</summary>
		String,
		/// <summary>Date literal between '#' characters.</summary>
		Date,
		/// <summary>Comment started with ' or Rem.</summary>
		Comment,
		/// <summary>'_' that continues the statement on the next line.</summary>
		LineContinuation,
		/// <summary>Any other character.</summary>
		Symbol,
		LeftPar,
		RightPar,
		Comma,
		Dot,
		Colon,
		Eql,
		NotEql,
		Less,
		Greater,
		LessEql,
		GreaterEql,
		Plus,
		Minus,
		Star,
		Slash,
		BackSlash,
		Caret,
		Ampersand,
		Question,
		And,
		ByRef,
		ByVal,
		Call,
		Case,
		Class,
		Const,
		Default,
		Dim,
		Do,
		Each,
		Else,
		ElseIf,
		Empty,
		End,
		Eqv,
		Erase,
		Exit,
		False,
		For,
		Function,
		Get,
		GoTo,
		If,
		Imp,
		In,
		Is,
		Let,
		Loop,
		Me,
		Mod,
		New,
		Next,
		Not,
		Nothing,
		Null,
		On,
		Option,
		Or,
		Preserve,
		Private,
		Property,
		Public,
		ReDim,
		Resume,
		Select,
		Set,
		Step,
		Stop,
		Sub,
		Then,
		To,
		True,
		Until,
		Wend,
		While,
		With,
		Xor
	}

	/// <summary>
	/// Tokens of the declaration syntax shared by the Visual Basic dialects; each has the value of the
	/// token the lexer produces for it.
	/// </summary>
	public enum VbDeclarationLexerToken
	{
		Dim = (int)VbScriptLexerToken.Dim,
		As = (int)VbALexerToken.As,
		Comma = (int)VbScriptLexerToken.Comma,
		Eql = (int)VbScriptLexerToken.Eql,
		LeftPar = (int)VbScriptLexerToken.LeftPar,
		New = (int)VbScriptLexerToken.New
	}

	/// <summary>
	/// Reserved words that Visual Basic for Applications adds to VBScript, numbered after the VBScript
	/// reserved words; As to String stay contiguous.
	/// </summary>
	public enum VbALexerToken
	{
		As = (int)VbScriptLexerToken.Xor + 1,
		Byte,
		Boolean,
		Char,
		Date,
		Decimal,
		Double,
		Float,
		Integer,
		Long,
		Object,
		Short,
		Single,
		String,
		LeftPar = (int)VbScriptLexerToken.LeftPar
	}
}
