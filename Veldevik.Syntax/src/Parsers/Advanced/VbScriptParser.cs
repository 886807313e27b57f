using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Advanced
{
	/// <summary>
	/// Parser that calculates syntax structures of VBScript source code: declarations (variables,
	/// constants, Sub, Function, Property, Class) with their ranges and block scopes, and syntax errors
	/// of the statements and expressions inside them.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class VbScriptParser : SyntaxParser
	{
		private const string ErrSyntax = "Syntax error";

		/// <summary>
		/// Reserved words: lower-case word to its token (a boxed enum value).
		/// </summary>
		protected Hashtable reswords = new Hashtable();

		/// <summary>
		/// End of the last token consumed.
		/// </summary>
		protected Point prevPosition;

		/// <summary>
		/// True when the current token does not continue the statement of the previous one: it starts
		/// a new line that is not a continuation, or the end of text is reached.
		/// </summary>
		private bool lineBreak = true;

		/// <summary>
		/// Number of enclosing With blocks; inside them an expression may start with '.'.
		/// </summary>
		private int withLevel;

		/// <summary>
		/// Number of enclosing single-line If statements; inside them Else ends a statement.
		/// </summary>
		private int inlineIfLevel;

		/// <inheritdoc/>
		public override void ReparseText()
		{
			Reset();
			MoveNext();
			ParseUnit();
			base.ReparseText();
		}

		#region Lexer

		/// <inheritdoc/>
		protected override void InitLexer()
		{
			base.InitLexer();
			reswords.Clear();
			InitReswords();

			RegisterLexerProc(0, LexWhitespace);
			RegisterLexerProc(0, '!', (char)255, LexSymbol);
			RegisterLexerProc(0, 'a', 'z', LexIdentifier);
			RegisterLexerProc(0, 'A', 'Z', LexIdentifier);
			RegisterLexerProc(0, '0', '9', LexNumber);
			RegisterLexerProc(0, '"', LexString);
			RegisterLexerProc(0, '\'', LexComment);
		}

		/// <summary>
		/// Inits reserved word list: the VBScript keywords And to Xor.
		/// </summary>
		protected virtual void InitReswords()
		{
			for (VbScriptLexerToken token = VbScriptLexerToken.And; token <= VbScriptLexerToken.Xor; token++)
				reswords.Add(token.ToString().ToLowerInvariant(), token);
		}

		/// <summary>
		/// Returns <b>true</b> if the token is a reserved word.
		/// </summary>
		protected virtual bool IsReswordToken(int token)
		{
			return token >= (int)VbScriptLexerToken.And && token <= (int)VbScriptLexerToken.Xor;
		}

		/// <summary>
		/// Returns <b>true</b> if the token is an identifier.
		/// </summary>
		protected virtual bool IsIdentifierToken(int token)
		{
			return token == (int)VbScriptLexerToken.Identifier;
		}

		/// <inheritdoc/>
		protected override bool IsValidToken(int token)
		{
			return token != (int)VbScriptLexerToken.Whitespace && token != (int)VbScriptLexerToken.Comment &&
				token != (int)VbScriptLexerToken.LineContinuation;
		}

		/// <inheritdoc/>
		protected override int GetLexerStyle(int token)
		{
			if (IsReswordToken(token))
				return 2;
			switch ((VbScriptLexerToken)token)
			{
				case VbScriptLexerToken.Identifier:
					return 0;
				case VbScriptLexerToken.Number:
				case VbScriptLexerToken.Date:
					return 1;
				case VbScriptLexerToken.Comment:
					return 3;
				case VbScriptLexerToken.String:
					return 7;
				case VbScriptLexerToken.Whitespace:
					return 6;
				default:
					return 5;
			}
		}

		/// <summary>
		/// Lexes spaces; any other character without a procedure is taken alone.
		/// </summary>
		protected virtual int LexWhitespace()
		{
			int pos = currentPos;
			LexChars(ch => ch <= ' ');
			if (currentPos == pos)
				currentPos++;
			return (int)VbScriptLexerToken.Whitespace;
		}

		/// <summary>
		/// Lexes an identifier, a reserved word or a Rem comment.
		/// </summary>
		protected virtual int LexIdentifier()
		{
			int start = currentPos;
			LexChars(ch => char.IsLetterOrDigit(ch) || ch == '_');
			string word = source.Substring(start, currentPos - start).ToLowerInvariant();
			if (word == "rem")
				return LexComment();
			object token = reswords[word];
			return token != null ? Convert.ToInt32(token) : (int)VbScriptLexerToken.Identifier;
		}

		/// <summary>
		/// Lexes a decimal number with optional fraction and exponent.
		/// </summary>
		protected virtual int LexNumber()
		{
			LexChars(char.IsDigit);
			if (currentPos + 1 < source.Length && source[currentPos] == '.' && char.IsDigit(source[currentPos + 1]))
			{
				currentPos++;
				LexChars(char.IsDigit);
			}

			if (currentPos < source.Length && char.ToLowerInvariant(source[currentPos]) == 'e')
			{
				int pos = currentPos + 1;
				if (pos < source.Length && (source[pos] == '+' || source[pos] == '-'))
					pos++;
				if (pos < source.Length && char.IsDigit(source[pos]))
				{
					currentPos = pos;
					LexChars(char.IsDigit);
				}
			}

			return (int)VbScriptLexerToken.Number;
		}

		/// <summary>
		/// Lexes a string; "" stands for a quote inside it. A string ends at the end of the line.
		/// </summary>
		protected virtual int LexString()
		{
			currentPos++;
			while (currentPos < source.Length)
			{
				if (source[currentPos++] == '"')
				{
					if (currentPos < source.Length && source[currentPos] == '"')
						currentPos++;
					else
						break;
				}
			}

			return (int)VbScriptLexerToken.String;
		}

		/// <summary>
		/// Lexes a comment up to the end of the line.
		/// </summary>
		protected virtual int LexComment()
		{
			currentPos = source.Length;
			return (int)VbScriptLexerToken.Comment;
		}

		/// <summary>
		/// Lexes operators and punctuation, hexadecimal and octal numbers (&amp;H, &amp;O), date
		/// literals (#...#) and a line continuation ('_' at the end of a line).
		/// </summary>
		protected virtual int LexSymbol()
		{
			char ch = source[currentPos++];
			char next = currentPos < source.Length ? source[currentPos] : '\0';
			switch (ch)
			{
				case '(':
					return (int)VbScriptLexerToken.LeftPar;
				case ')':
					return (int)VbScriptLexerToken.RightPar;
				case ',':
					return (int)VbScriptLexerToken.Comma;
				case '.':
					return (int)VbScriptLexerToken.Dot;
				case ':':
					return (int)VbScriptLexerToken.Colon;
				case '=':
					return (int)VbScriptLexerToken.Eql;
				case '+':
					return (int)VbScriptLexerToken.Plus;
				case '-':
					return (int)VbScriptLexerToken.Minus;
				case '*':
					return (int)VbScriptLexerToken.Star;
				case '/':
					return (int)VbScriptLexerToken.Slash;
				case '\\':
					return (int)VbScriptLexerToken.BackSlash;
				case '^':
					return (int)VbScriptLexerToken.Caret;
				case '?':
					return (int)VbScriptLexerToken.Question;
				case '<':
					if (next == '=' || next == '>')
					{
						currentPos++;
						return next == '=' ? (int)VbScriptLexerToken.LessEql : (int)VbScriptLexerToken.NotEql;
					}

					return (int)VbScriptLexerToken.Less;
				case '>':
					if (next == '=')
					{
						currentPos++;
						return (int)VbScriptLexerToken.GreaterEql;
					}

					return (int)VbScriptLexerToken.Greater;
				case '&':
					if ("hHoO".IndexOf(next) >= 0 && next != '\0')
					{
						currentPos++;
						LexChars(Uri.IsHexDigit);
						return (int)VbScriptLexerToken.Number;
					}

					return (int)VbScriptLexerToken.Ampersand;
				case '#':
					int end = source.IndexOf('#', currentPos);
					if (end > currentPos)
					{
						currentPos = end + 1;
						return (int)VbScriptLexerToken.Date;
					}

					break;
				case '_':
					if (source.Substring(currentPos).Trim().Length == 0)
					{
						currentPos = source.Length;
						return (int)VbScriptLexerToken.LineContinuation;
					}

					break;
			}

			return (int)VbScriptLexerToken.Symbol;
		}

		/// <summary>
		/// Moves to the next token that is not white space, a comment or a line continuation.
		/// </summary>
		/// <returns>The new token.</returns>
		protected virtual int MoveNext()
		{
			prevPosition = CurrentPosition;
			int line = prevPosition.Y;
			int token = NextToken();
			while (!Eof && !IsValidToken(token))
			{
				if (token == (int)VbScriptLexerToken.LineContinuation)
					line = TokenPosition.Y + 1;
				token = NextToken();
			}

			lineBreak = Eof || TokenPosition.Y > line;
			return token;
		}

		/// <summary>
		/// Returns the token after the current one, or -1 when the statement ends before it.
		/// </summary>
		protected int PeekToken()
		{
			SaveState();
			try
			{
				MoveNext();
				return lineBreak ? -1 : Token;
			}
			finally
			{
				RestoreState(true);
			}
		}

		/// <inheritdoc/>
		protected override ParserState CreateParserState()
		{
			return new VbScriptParserState();
		}

		/// <inheritdoc/>
		protected override void SaveState(ParserState pstate)
		{
			base.SaveState(pstate);
			if (pstate is VbScriptParserState vbState)
			{
				vbState.PrevPosition = prevPosition;
				vbState.LineBreak = lineBreak;
			}
		}

		/// <inheritdoc/>
		protected override void RestoreState(ParserState pstate)
		{
			base.RestoreState(pstate);
			if (pstate is VbScriptParserState vbState)
			{
				prevPosition = vbState.PrevPosition;
				lineBreak = vbState.LineBreak;
			}
		}

		#endregion

		#region Errors and helpers

		/// <summary>
		/// Reports a syntax error at the current token.
		/// </summary>
		protected virtual void SyntaxError()
		{
			SyntaxError(ErrSyntax);
		}

		/// <summary>
		/// Reports that the specified token is expected at the current token.
		/// </summary>
		/// <param name="token">Expected token.</param>
		protected virtual void SyntaxError(int token)
		{
			SyntaxError(GetTokenName(token) + " " + StringConsts.ErrExpected);
		}

		/// <summary>
		/// Reports an error at the current token, or just after the previous token when the current
		/// one belongs to a following statement.
		/// </summary>
		/// <param name="description">Error description.</param>
		protected virtual void SyntaxError(string description)
		{
			if (lineBreak)
				SyntaxError(prevPosition, string.Empty, description);
			else
				SyntaxError(TokenPosition, TokenString, description);
		}

		/// <summary>
		/// Adds an error to the current node unless the parser is looking ahead.
		/// </summary>
		protected virtual void SyntaxError(Point position, string name, string description)
		{
			if (Stack.Count == 0)
			{
				ISyntaxError error = new SyntaxError(position, name, description);
				error.Range.EndPoint = new Point(position.X + Math.Max(1, name.Length), position.Y);
				SyntaxTree.Current.AddError(error);
			}
		}

		/// <summary>
		/// Returns the text of a token for error messages.
		/// </summary>
		protected virtual string GetTokenName(int token)
		{
			foreach (DictionaryEntry entry in reswords)
			{
				if (Convert.ToInt32(entry.Value) == token)
				{
					string word = (string)entry.Key;
					return char.ToUpperInvariant(word[0]) + word.Substring(1);
				}
			}

			return ((VbScriptLexerToken)token).ToString();
		}

		/// <summary>
		/// Consumes the specified token of the current statement, or reports it as expected.
		/// </summary>
		protected bool Expected(VbScriptLexerToken token)
		{
			if (Token == (int)token && !lineBreak)
			{
				MoveNext();
				return true;
			}

			SyntaxError((int)token);
			return false;
		}

		/// <summary>
		/// Consumes an identifier of the current statement, or reports it as expected.
		/// </summary>
		protected bool ParseIdentifier()
		{
			if (IsIdentifierToken(Token) && !lineBreak)
			{
				MoveNext();
				return true;
			}

			SyntaxError((int)VbScriptLexerToken.Identifier);
			return false;
		}

		/// <summary>
		/// Adds a node to the current node.
		/// </summary>
		protected virtual void AddNode(ISyntaxNode node)
		{
			SyntaxTree.Current.AddChild(node);
		}

		/// <summary>
		/// Returns <b>true</b> if the current statement ends at the current token.
		/// </summary>
		protected bool AtStatementEnd()
		{
			return lineBreak || Token == (int)VbScriptLexerToken.Colon ||
				(inlineIfLevel > 0 && Token == (int)VbScriptLexerToken.Else);
		}

		/// <summary>
		/// Parses the end of a statement: a line end, ':', or Else inside a single-line If. Anything
		/// else is reported and skipped.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseStatementTerminator()
		{
			if (AtStatementEnd())
			{
				if (!lineBreak && Token == (int)VbScriptLexerToken.Colon)
					MoveNext();
				return true;
			}

			SyntaxError("End of statement " + StringConsts.ErrExpected);
			SkipStatement();
			return false;
		}

		/// <summary>
		/// Skips the rest of the current statement and its terminator.
		/// </summary>
		protected void SkipStatement()
		{
			while (!AtStatementEnd())
				MoveNext();
			if (!lineBreak && Token == (int)VbScriptLexerToken.Colon)
				MoveNext();
		}

		/// <summary>
		/// Ends a statement: parses its terminator after a successful parse, or skips the rest after a
		/// reported error.
		/// </summary>
		private bool EndStatement(bool result)
		{
			if (result)
				return ParseStatementTerminator();
			SkipStatement();
			return false;
		}

		/// <summary>
		/// Called when a declaration node has been added, before its initializer is parsed.
		/// </summary>
		/// <returns><b>false</b> if the declaration is not valid.</returns>
		protected virtual bool BeforeDeclaration(ISyntaxNode node)
		{
			return true;
		}

		/// <summary>
		/// Called when a declaration has been parsed.
		/// </summary>
		/// <returns><b>false</b> if the declaration is not valid.</returns>
		protected virtual bool AfterDeclaration(ISyntaxNode node)
		{
			return true;
		}

		#endregion

		#region Declarations

		/// <summary>
		/// Parses the whole text into the root node.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseUnit()
		{
			bool result = true;
			ISyntaxNode root = SyntaxTree.Root;
			root.NodeType = NodeType.Unit;
			root.Position = Point.Empty;
			root.AddAttribute(new SyntaxAttribute(TokenPosition, SyntaxConsts.BlockScope, null));
			while (!Eof)
			{
				if (!ParseStatement())
					result = false;
			}

			root.Range.EndPoint = CurrentPosition;
			return result;
		}

		/// <summary>
		/// Parses a statement or a declaration with its terminator.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseStatement()
		{
			Point pos = TokenPosition;
			switch ((VbScriptLexerToken)Token)
			{
				case VbScriptLexerToken.Colon:
					MoveNext();
					return true;
				case VbScriptLexerToken.Option:
					MoveNext();
					bool result = ParseIdentifier();
					if (result && !AtStatementEnd())
						MoveNext();
					return EndStatement(result);
				case VbScriptLexerToken.Dim:
					return ParseVariableDeclaration(null, pos, NodeType.Variable);
				case VbScriptLexerToken.Const:
					return ParseVariableDeclaration(null, pos, NodeType.Constant);
				case VbScriptLexerToken.Private:
				case VbScriptLexerToken.Public:
					return ParseMemberDeclaration();
				case VbScriptLexerToken.Sub:
				case VbScriptLexerToken.Function:
				case VbScriptLexerToken.Property:
					return ParseProcedure(null, pos);
				case VbScriptLexerToken.Class:
					return ParseClass();
				case VbScriptLexerToken.ReDim:
					return ParseReDim();
				case VbScriptLexerToken.If:
					return ParseIf();
				case VbScriptLexerToken.For:
					return ParseFor();
				case VbScriptLexerToken.Do:
					return ParseDo();
				case VbScriptLexerToken.While:
					return ParseWhile();
				case VbScriptLexerToken.Select:
					return ParseSelect();
				case VbScriptLexerToken.With:
					return ParseWith();
				case VbScriptLexerToken.Set:
				case VbScriptLexerToken.Let:
				case VbScriptLexerToken.Call:
					MoveNext();
					return ParseSimpleStatement(false);
				case VbScriptLexerToken.Dot:
					if (withLevel == 0)
						goto default;
					return ParseSimpleStatement(true);
				case VbScriptLexerToken.Identifier:
				case VbScriptLexerToken.Me:
					return ParseSimpleStatement(true);
				case VbScriptLexerToken.Exit:
					MoveNext();
					switch ((VbScriptLexerToken)Token)
					{
						case VbScriptLexerToken.Sub:
						case VbScriptLexerToken.Function:
						case VbScriptLexerToken.Property:
						case VbScriptLexerToken.Do:
						case VbScriptLexerToken.For:
							if (!lineBreak)
							{
								MoveNext();
								return ParseStatementTerminator();
							}

							break;
					}

					SyntaxError();
					return EndStatement(false);
				case VbScriptLexerToken.Erase:
					MoveNext();
					return EndStatement(ParseIdentifier());
				case VbScriptLexerToken.On:
					return ParseOnError();
				case VbScriptLexerToken.Stop:
					MoveNext();
					return ParseStatementTerminator();
				default:
					SyntaxError(pos, TokenString, ErrSyntax);
					MoveNext();
					SkipStatement();
					return false;
			}
		}

		/// <summary>
		/// Parses a declaration that starts with Private or Public.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseMemberDeclaration()
		{
			Point pos = TokenPosition;
			ISyntaxAttributes attrs = new SyntaxAttributes();
			attrs.Add(new SyntaxAttribute(pos, NetNodeType.Modifier.ToString(), TokenString));
			switch ((VbScriptLexerToken)PeekToken())
			{
				case VbScriptLexerToken.Const:
					MoveNext();
					return ParseVariableDeclaration(attrs, pos, NodeType.Constant);
				case VbScriptLexerToken.Default:
				case VbScriptLexerToken.Sub:
				case VbScriptLexerToken.Function:
				case VbScriptLexerToken.Property:
					MoveNext();
					if (Token == (int)VbScriptLexerToken.Default)
					{
						attrs.Add(new SyntaxAttribute(TokenPosition, NetNodeType.Modifier.ToString(), TokenString));
						MoveNext();
					}

					if (!lineBreak && (Token == (int)VbScriptLexerToken.Sub || Token == (int)VbScriptLexerToken.Function ||
						Token == (int)VbScriptLexerToken.Property))
						return ParseProcedure(attrs, pos);
					SyntaxError((int)VbScriptLexerToken.Function);
					return EndStatement(false);
				default:
					return ParseVariableDeclaration(attrs, pos, NodeType.Variable);
			}
		}

		/// <summary>
		/// Parses a declaration list after its leading keyword (Dim, Const, Private or Public).
		/// </summary>
		/// <param name="attrs">Attributes that should be applied to the nodes.</param>
		/// <param name="pos">Position of the statement.</param>
		/// <param name="nodeType">Node type.</param>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseVariableDeclaration(ISyntaxAttributes attrs, Point pos, int nodeType)
		{
			bool result = true;
			MoveNext();
			while (true)
			{
				if (!IsIdentifierToken(Token) || lineBreak)
				{
					SyntaxError((int)VbScriptLexerToken.Identifier);
					result = false;
					break;
				}

				string name;
				if (!ParseVariableIdentifier(out name))
					result = false;
				if (!ParseFieldDeclaration(attrs, pos, name, null, nodeType))
					result = false;
				if (Token != (int)VbScriptLexerToken.Comma || lineBreak)
					break;
				MoveNext();
			}

			return EndStatement(result);
		}

		/// <summary>
		/// Parses a variable name with optional array bounds. Returns <b>false</b> without an error when
		/// the current token is not an identifier of this statement.
		/// </summary>
		/// <param name="name">Receives the name.</param>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseVariableIdentifier(out string name)
		{
			name = string.Empty;
			if (!IsIdentifierToken(Token) || lineBreak)
				return false;
			name = TokenString;
			MoveNext();
			if (Token == (int)VbScriptLexerToken.LeftPar && !lineBreak)
			{
				ISyntaxNode bounds = null;
				return ParseArgumentList(ref bounds, true);
			}

			return true;
		}

		/// <summary>
		/// Parses field declaration syntax structure: adds the node and parses its initializer.
		/// </summary>
		/// <param name="attrs">Array of attributes that should be applied to the node.</param>
		/// <param name="pos">Position of the node.</param>
		/// <param name="name">Node name.</param>
		/// <param name="names">Child collection of names.</param>
		/// <param name="nodeType">Node type.</param>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseFieldDeclaration(ISyntaxAttributes attrs, Point pos,
			string name, ISyntaxNodes names, int nodeType)
		{
			bool result = true;
			ISyntaxNode node = new SyntaxNode(pos, name, nodeType,
				SyntaxNodeOptions.NoCollapse | SyntaxNodeOptions.NoOutline);
			if (names != null)
				node.AddChildren(names);
			if (attrs != null)
				node.AddAttributes(attrs);
			AddNode(node);
			if (!BeforeDeclaration(node))
				result = false;
			if (Token == (int)VbScriptLexerToken.Eql && !lineBreak)
			{
				ISyntaxNode n = new SyntaxNode(TokenPosition, TokenString, NodeType.Initialization);
				node.AddChild(n);
				MoveNext();
				ISyntaxNode valNode = null;
				if (!ParseVariableInitializer(ref valNode))
					result = false;
				if (valNode != null)
				{
					n.AddChild(valNode);
					Point resPos;
					string resType = VbScriptRepository.GetExpressionType(valNode, out resPos);
					if (resType != string.Empty)
						node.AddAttribute(new SyntaxAttribute(resPos, NetNodeType.Type.ToString(), resType));
				}

				n.Range.EndPoint = prevPosition;
			}
			else if (nodeType == NodeType.Constant)
			{
				SyntaxError((int)VbScriptLexerToken.Eql);
				result = false;
			}

			if (!AfterDeclaration(node))
				result = false;
			node.Range.EndPoint = prevPosition;
			return result;
		}

		/// <summary>
		/// Parses the value of a declaration.
		/// </summary>
		/// <param name="node">Receives the expression node.</param>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseVariableInitializer(ref ISyntaxNode node)
		{
			return ParseExpression(ref node);
		}

		/// <summary>
		/// Parses a data type name (a qualified identifier). Returns <b>false</b> if an error occurred.
		/// </summary>
		/// <param name="type">Receives the type name.</param>
		protected virtual bool ParseTypeName(out string type)
		{
			type = string.Empty;
			do
			{
				if (type != string.Empty)
				{
					type += TokenString;
					MoveNext();
				}

				if (!IsIdentifierToken(Token) || lineBreak)
				{
					SyntaxError((int)VbScriptLexerToken.Identifier);
					return false;
				}

				type += TokenString;
				MoveNext();
			}
			while (Token == (int)VbScriptLexerToken.Dot && !lineBreak);
			return true;
		}

		/// <summary>
		/// Parses a Sub, Function or Property (Get, Let or Set) with its parameters and body.
		/// </summary>
		/// <param name="attrs">Modifiers of the declaration, or null.</param>
		/// <param name="pos">Position of the declaration.</param>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseProcedure(ISyntaxAttributes attrs, Point pos)
		{
			bool result = true;
			VbScriptLexerToken kind = (VbScriptLexerToken)Token;
			MoveNext();
			if (kind == VbScriptLexerToken.Property)
			{
				if (!lineBreak && (Token == (int)VbScriptLexerToken.Get || Token == (int)VbScriptLexerToken.Let ||
					Token == (int)VbScriptLexerToken.Set))
					MoveNext();
				else
				{
					SyntaxError((int)VbScriptLexerToken.Get);
					result = false;
				}
			}

			if (!IsIdentifierToken(Token) || lineBreak)
			{
				SyntaxError((int)VbScriptLexerToken.Identifier);
				return EndStatement(false);
			}

			ISyntaxNode node = new SyntaxNode(pos, TokenString, kind == VbScriptLexerToken.Sub ? NodeType.Sub :
				kind == VbScriptLexerToken.Function ? NodeType.FunctionDeclaration : NodeType.Property);
			if (attrs != null)
				node.AddAttributes(attrs);
			AddNode(node);
			MoveNext();
			SyntaxTree.Push(node);
			try
			{
				if (Token == (int)VbScriptLexerToken.LeftPar && !lineBreak && !ParseParameterList())
					result = false;
				// The As of a return type is never lexed as such in VBScript, only in dialects that
				// reserve it.
				if (Token == (int)VbDeclarationLexerToken.As && !lineBreak)
				{
					MoveNext();
					Point typePos = TokenPosition;
					string type;
					if (ParseTypeName(out type))
						node.AddAttribute(new SyntaxAttribute(typePos, NetNodeType.Type.ToString(), type));
					else
						result = false;
				}

				if (!ParseDeclarationBody(node, kind))
					result = false;
			}
			finally
			{
				SyntaxTree.Pop();
			}

			return result;
		}

		/// <summary>
		/// Parses a parameter list in parentheses into parameter nodes.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseParameterList()
		{
			bool result = true;
			MoveNext();
			while (!lineBreak && Token != (int)VbScriptLexerToken.RightPar)
			{
				Point pos = TokenPosition;
				ISyntaxAttributes attrs = null;
				if (Token == (int)VbScriptLexerToken.ByVal || Token == (int)VbScriptLexerToken.ByRef)
				{
					attrs = new SyntaxAttributes();
					attrs.Add(new SyntaxAttribute(pos, NetNodeType.Modifier.ToString(), TokenString));
					MoveNext();
				}

				string name;
				if (!ParseVariableIdentifier(out name))
				{
					if (name == string.Empty)
						SyntaxError((int)VbScriptLexerToken.Identifier);
					return false;
				}

				if (!ParseFieldDeclaration(attrs, pos, name, null, NodeType.Parameter))
					result = false;
				if (Token != (int)VbScriptLexerToken.Comma)
					break;
				MoveNext();
			}

			return Expected(VbScriptLexerToken.RightPar) && result;
		}

		/// <summary>
		/// Parses a class with its members.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseClass()
		{
			Point pos = TokenPosition;
			MoveNext();
			if (!IsIdentifierToken(Token) || lineBreak)
			{
				SyntaxError((int)VbScriptLexerToken.Identifier);
				return EndStatement(false);
			}

			ISyntaxNode node = new SyntaxNode(pos, TokenString, NodeType.Class);
			AddNode(node);
			MoveNext();
			SyntaxTree.Push(node);
			try
			{
				return ParseDeclarationBody(node, VbScriptLexerToken.Class);
			}
			finally
			{
				SyntaxTree.Pop();
			}
		}

		/// <summary>
		/// Parses the end of a declaration header, its body and the End line that closes it, and marks
		/// the body as the node's block scope.
		/// </summary>
		/// <param name="node">Declaration node.</param>
		/// <param name="keyword">Keyword that follows End.</param>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseDeclarationBody(ISyntaxNode node, VbScriptLexerToken keyword)
		{
			bool result = ParseStatementTerminator();
			node.AddAttribute(new SyntaxAttribute(prevPosition, SyntaxConsts.BlockScope, null));
			node.AddAttribute(new SyntaxAttribute(prevPosition, SyntaxConsts.DefinitionScope, null));
			while (!Eof && !(keyword == VbScriptLexerToken.Class ? Token == (int)VbScriptLexerToken.End ||
				Token == (int)VbScriptLexerToken.Class : IsProcedureEnd(Token)))
			{
				if (!ParseStatement())
					result = false;
			}

			if (ParseEnd(keyword))
				node.AddAttribute(new SyntaxAttribute(prevPosition, SyntaxConsts.DefinitionScopeEnd, null));
			else
				result = false;
			node.Range.EndPoint = prevPosition;
			return result;
		}

		/// <summary>
		/// Returns <b>true</b> if the token ends the body of a procedure.
		/// </summary>
		protected virtual bool IsProcedureEnd(int token)
		{
			switch ((VbScriptLexerToken)token)
			{
				case VbScriptLexerToken.End:
				case VbScriptLexerToken.Sub:
				case VbScriptLexerToken.Function:
				case VbScriptLexerToken.Property:
				case VbScriptLexerToken.Class:
				case VbScriptLexerToken.Private:
				case VbScriptLexerToken.Public:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns <b>true</b> if the token ends a block of statements.
		/// </summary>
		protected virtual bool IsBlockEnd(int token)
		{
			switch ((VbScriptLexerToken)token)
			{
				case VbScriptLexerToken.Else:
				case VbScriptLexerToken.ElseIf:
				case VbScriptLexerToken.Case:
				case VbScriptLexerToken.Loop:
				case VbScriptLexerToken.Next:
				case VbScriptLexerToken.Wend:
					return true;
			}

			return IsProcedureEnd(token);
		}

		/// <summary>
		/// Parses "End keyword" with its terminator, or reports it as expected.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseEnd(VbScriptLexerToken keyword)
		{
			if (Token == (int)VbScriptLexerToken.End && PeekToken() == (int)keyword)
			{
				MoveNext();
				MoveNext();
				return ParseStatementTerminator();
			}

			SyntaxError("End " + GetTokenName((int)keyword) + " " + StringConsts.ErrExpected);
			return false;
		}

		#endregion

		#region Statements

		/// <summary>
		/// Parses statements up to the end of their block.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseBlock()
		{
			bool result = true;
			while (!Eof && !IsBlockEnd(Token))
			{
				if (!ParseStatement())
					result = false;
			}

			return result;
		}

		/// <summary>
		/// Parses a keyword, an expression and the keyword that must follow it.
		/// </summary>
		private bool ParseCondition(VbScriptLexerToken keyword)
		{
			ISyntaxNode node = null;
			MoveNext();
			return ParseExpression(ref node) && Expected(keyword);
		}

		/// <summary>
		/// Parses a single-line or a block If statement.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseIf()
		{
			bool result = true;
			if (!ParseCondition(VbScriptLexerToken.Then))
			{
				result = false;
				SkipStatement();
			}
			else if (!lineBreak)
			{
				inlineIfLevel++;
				try
				{
					while (!lineBreak)
					{
						if (Token == (int)VbScriptLexerToken.Else || Token == (int)VbScriptLexerToken.Colon)
							MoveNext();
						else if (!ParseStatement())
							result = false;
					}
				}
				finally
				{
					inlineIfLevel--;
				}

				return result;
			}

			if (!ParseBlock())
				result = false;
			while (Token == (int)VbScriptLexerToken.ElseIf)
			{
				if (!EndStatement(ParseCondition(VbScriptLexerToken.Then)) | !ParseBlock())
					result = false;
			}

			if (Token == (int)VbScriptLexerToken.Else)
			{
				MoveNext();
				if (!ParseStatementTerminator() | !ParseBlock())
					result = false;
			}

			return ParseEnd(VbScriptLexerToken.If) && result;
		}

		/// <summary>
		/// Parses a For or For Each loop.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseFor()
		{
			bool result;
			ISyntaxNode node = null;
			MoveNext();
			if (Token == (int)VbScriptLexerToken.Each && !lineBreak)
			{
				MoveNext();
				result = ParseIdentifier() && Expected(VbScriptLexerToken.In) && ParseExpression(ref node);
			}
			else
			{
				result = ParseIdentifier() && Expected(VbScriptLexerToken.Eql) && ParseExpression(ref node) &&
					Expected(VbScriptLexerToken.To) && ParseExpression(ref node);
				if (result && Token == (int)VbScriptLexerToken.Step && !lineBreak)
				{
					MoveNext();
					result = ParseExpression(ref node);
				}
			}

			if (!EndStatement(result) | !ParseBlock())
				result = false;
			if (Token != (int)VbScriptLexerToken.Next)
			{
				SyntaxError((int)VbScriptLexerToken.Next);
				return false;
			}

			MoveNext();
			if (IsIdentifierToken(Token) && !lineBreak)
				MoveNext();
			return ParseStatementTerminator() && result;
		}

		/// <summary>
		/// Parses an optional While or Until condition of a Do loop.
		/// </summary>
		private bool ParseLoopCondition()
		{
			if (lineBreak || (Token != (int)VbScriptLexerToken.While && Token != (int)VbScriptLexerToken.Until))
				return true;
			ISyntaxNode node = null;
			MoveNext();
			return ParseExpression(ref node);
		}

		/// <summary>
		/// Parses a Do ... Loop statement.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseDo()
		{
			MoveNext();
			bool result = EndStatement(ParseLoopCondition());
			if (!ParseBlock())
				result = false;
			if (Token != (int)VbScriptLexerToken.Loop)
			{
				SyntaxError((int)VbScriptLexerToken.Loop);
				return false;
			}

			MoveNext();
			return EndStatement(ParseLoopCondition()) && result;
		}

		/// <summary>
		/// Parses a While ... Wend statement.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseWhile()
		{
			ISyntaxNode node = null;
			MoveNext();
			bool result = EndStatement(ParseExpression(ref node));
			if (!ParseBlock())
				result = false;
			if (Token != (int)VbScriptLexerToken.Wend)
			{
				SyntaxError((int)VbScriptLexerToken.Wend);
				return false;
			}

			MoveNext();
			return ParseStatementTerminator() && result;
		}

		/// <summary>
		/// Parses a Select Case statement with its Case blocks.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseSelect()
		{
			ISyntaxNode node = null;
			MoveNext();
			bool result = EndStatement(Expected(VbScriptLexerToken.Case) && ParseExpression(ref node));
			while (Token == (int)VbScriptLexerToken.Case)
			{
				MoveNext();
				bool ok = true;
				if (Token == (int)VbScriptLexerToken.Else && !lineBreak)
					MoveNext();
				else
				{
					while (ok = ParseExpression(ref node))
					{
						if (Token != (int)VbScriptLexerToken.Comma || lineBreak)
							break;
						MoveNext();
					}
				}

				if (!EndStatement(ok) | !ParseBlock())
					result = false;
			}

			return ParseEnd(VbScriptLexerToken.Select) && result;
		}

		/// <summary>
		/// Parses a With statement; inside it expressions may start with '.'.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseWith()
		{
			ISyntaxNode node = null;
			MoveNext();
			bool result = EndStatement(ParseExpression(ref node));
			withLevel++;
			try
			{
				if (!ParseBlock())
					result = false;
			}
			finally
			{
				withLevel--;
			}

			return ParseEnd(VbScriptLexerToken.With) && result;
		}

		/// <summary>
		/// Parses ReDim [Preserve] with the new bounds of its arrays.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseReDim()
		{
			MoveNext();
			if (Token == (int)VbScriptLexerToken.Preserve && !lineBreak)
				MoveNext();
			bool result;
			while (true)
			{
				string name;
				result = ParseVariableIdentifier(out name);
				if (name == string.Empty)
					SyntaxError((int)VbScriptLexerToken.Identifier);
				if (!result || Token != (int)VbScriptLexerToken.Comma)
					break;
				MoveNext();
			}

			return EndStatement(result);
		}

		/// <summary>
		/// Parses On Error Resume Next and On Error GoTo.
		/// </summary>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseOnError()
		{
			MoveNext();
			bool result = !lineBreak && IsIdentifierToken(Token) &&
				string.Equals(TokenString, "Error", StringComparison.OrdinalIgnoreCase);
			if (result)
			{
				MoveNext();
				if (Token == (int)VbScriptLexerToken.Resume && !lineBreak)
				{
					MoveNext();
					result = Token == (int)VbScriptLexerToken.Next;
				}
				else if (Token == (int)VbScriptLexerToken.GoTo && !lineBreak)
				{
					MoveNext();
					result = Token == (int)VbScriptLexerToken.Number || IsIdentifierToken(Token);
				}
				else
					result = false;
				result = result && !lineBreak;
			}

			if (result)
				MoveNext();
			else
				SyntaxError();
			return EndStatement(result);
		}

		/// <summary>
		/// Parses an assignment or a call, with or without Set, Let or Call before it.
		/// </summary>
		/// <param name="atStart"><b>true</b> if the statement starts at the current token.</param>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseSimpleStatement(bool atStart)
		{
			ISyntaxNode node = null;
			bool result = ParsePrimaryExpression(ref node, atStart);
			if (result && Token == (int)VbScriptLexerToken.Eql && !lineBreak)
			{
				MoveNext();
				result = ParseExpression(ref node);
			}
			else
			{
				// Arguments of a call without parentheses; an empty argument is allowed.
				while (result && !AtStatementEnd())
				{
					if (Token != (int)VbScriptLexerToken.Comma)
						result = ParseExpression(ref node);
					if (!result || Token != (int)VbScriptLexerToken.Comma)
						break;
					MoveNext();
				}
			}

			return EndStatement(result);
		}

		#endregion

		#region Expressions

		/// <summary>
		/// Parses an expression into a tree of operator and operand nodes.
		/// </summary>
		/// <param name="node">Receives the expression node.</param>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseExpression(ref ISyntaxNode node)
		{
			return ParseExpression(ref node, 1);
		}

		/// <summary>
		/// Parses operators whose priority is not below the specified one (left to right).
		/// </summary>
		private bool ParseExpression(ref ISyntaxNode node, int priority)
		{
			bool result;
			if (!lineBreak && (Token == (int)VbScriptLexerToken.Not || Token == (int)VbScriptLexerToken.Minus ||
				Token == (int)VbScriptLexerToken.Plus))
			{
				ISyntaxNode op = new SyntaxNode(TokenPosition, TokenString, NodeType.Operator);
				int opPriority = Token == (int)VbScriptLexerToken.Not ? 6 : 13;
				MoveNext();
				ISyntaxNode operand = null;
				result = ParseExpression(ref operand, opPriority);
				if (operand != null)
					op.AddChild(operand);
				node = op;
			}
			else
				result = ParsePrimaryExpression(ref node, false);

			while (result && !lineBreak)
			{
				int opPriority = GetOperatorPriority(Token);
				if (opPriority < priority)
					break;
				ISyntaxNode op = new SyntaxNode(TokenPosition, TokenString, NodeType.Operator);
				op.AddChild(node);
				MoveNext();
				ISyntaxNode operand = null;
				result = ParseExpression(ref operand, opPriority + 1);
				if (operand != null)
					op.AddChild(operand);
				node = op;
			}

			return result;
		}

		/// <summary>
		/// Returns the priority of a binary operator (higher binds tighter), or 0.
		/// </summary>
		protected virtual int GetOperatorPriority(int token)
		{
			switch ((VbScriptLexerToken)token)
			{
				case VbScriptLexerToken.Imp:
					return 1;
				case VbScriptLexerToken.Eqv:
					return 2;
				case VbScriptLexerToken.Xor:
					return 3;
				case VbScriptLexerToken.Or:
					return 4;
				case VbScriptLexerToken.And:
					return 5;
				case VbScriptLexerToken.Eql:
				case VbScriptLexerToken.NotEql:
				case VbScriptLexerToken.Less:
				case VbScriptLexerToken.Greater:
				case VbScriptLexerToken.LessEql:
				case VbScriptLexerToken.GreaterEql:
				case VbScriptLexerToken.Is:
					return 7;
				case VbScriptLexerToken.Ampersand:
					return 8;
				case VbScriptLexerToken.Plus:
				case VbScriptLexerToken.Minus:
					return 9;
				case VbScriptLexerToken.Mod:
					return 10;
				case VbScriptLexerToken.BackSlash:
					return 11;
				case VbScriptLexerToken.Star:
				case VbScriptLexerToken.Slash:
					return 12;
				case VbScriptLexerToken.Caret:
					return 14;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Parses a simple expression followed by member accesses and argument lists.
		/// </summary>
		/// <param name="node">Receives the expression node.</param>
		/// <param name="atStart"><b>true</b> if a statement starts at the current token.</param>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParsePrimaryExpression(ref ISyntaxNode node, bool atStart)
		{
			bool post = true;
			bool result = true;
			node = null;
			if (atStart || !lineBreak)
				result = ParseSimpleExpression(ref node, ref post);
			if (node == null)
			{
				if (result)
					SyntaxError("Expression " + StringConsts.ErrExpected);
				return false;
			}

			while (post && result && !lineBreak)
			{
				if (Token == (int)VbScriptLexerToken.Dot)
				{
					MoveNext();
					if (lineBreak || !IsIdentifierToken(Token) && !IsReswordToken(Token))
					{
						SyntaxError((int)VbScriptLexerToken.Identifier);
						return false;
					}

					ISyntaxNode member = new SyntaxNode(node.Position, node.Name + "." + TokenString, NodeType.Identifier);
					if (node.NodeType != NodeType.Identifier)
						member.AddChild(node);
					node = member;
					MoveNext();
				}
				else if (Token == (int)VbScriptLexerToken.LeftPar)
				{
					ISyntaxNode args = null;
					result = ParseArgumentList(ref args, false);
					if (node.NodeType != NodeType.Function || node.HasChildren)
					{
						ISyntaxNode call = new SyntaxNode(node.Position, node.Name, NodeType.Function);
						if (node.NodeType != NodeType.Identifier)
							call.AddChild(node);
						node = call;
					}

					node.AddChild(args);
				}
				else
					break;
			}

			return result;
		}

		/// <summary>
		/// Parses an identifier, a literal, New with a type or an expression in parentheses. Leaves
		/// <paramref name="node"/> null, without an error, when none starts at the current token.
		/// </summary>
		/// <param name="node">Receives the expression node.</param>
		/// <param name="post">Set to <b>false</b> when no member access or argument list may follow.</param>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseSimpleExpression(ref ISyntaxNode node, ref bool post)
		{
			switch ((VbScriptLexerToken)Token)
			{
				case VbScriptLexerToken.Identifier:
				case VbScriptLexerToken.Me:
					node = new SyntaxNode(TokenPosition, TokenString, NodeType.Identifier);
					MoveNext();
					break;
				case VbScriptLexerToken.Dot:
					// A member of the object of the enclosing With.
					if (withLevel > 0)
					{
						Point pos = TokenPosition;
						MoveNext();
						if (lineBreak || !IsIdentifierToken(Token) && !IsReswordToken(Token))
						{
							SyntaxError((int)VbScriptLexerToken.Identifier);
							return false;
						}

						node = new SyntaxNode(pos, "." + TokenString, NodeType.Identifier);
						MoveNext();
					}

					break;
				case VbScriptLexerToken.Number:
					node = ParseLiteral(GetNumberType(TokenString), ref post);
					break;
				case VbScriptLexerToken.String:
					node = ParseLiteral("String", ref post);
					break;
				case VbScriptLexerToken.Date:
					node = ParseLiteral("Date", ref post);
					break;
				case VbScriptLexerToken.True:
				case VbScriptLexerToken.False:
					node = ParseLiteral("Boolean", ref post);
					break;
				case VbScriptLexerToken.Empty:
				case VbScriptLexerToken.Null:
				case VbScriptLexerToken.Nothing:
					node = ParseLiteral(string.Empty, ref post);
					break;
				case VbScriptLexerToken.New:
					node = new SyntaxNode(TokenPosition, TokenString, NodeType.New);
					post = false;
					MoveNext();
					Point typePos = TokenPosition;
					string type;
					if (!ParseTypeName(out type))
						return false;
					node.AddAttribute(new SyntaxAttribute(typePos, NetNodeType.Type.ToString(), type));
					break;
				case VbScriptLexerToken.LeftPar:
					MoveNext();
					return ParseExpression(ref node) && Expected(VbScriptLexerToken.RightPar);
			}

			return true;
		}

		/// <summary>
		/// Creates a literal node for the current token with its type, and moves past it.
		/// </summary>
		private ISyntaxNode ParseLiteral(string type, ref bool post)
		{
			ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString, NodeType.Literal);
			if (type != string.Empty)
				node.AddAttribute(new SyntaxAttribute(TokenPosition, NetNodeType.Type.ToString(), type));
			post = false;
			MoveNext();
			return node;
		}

		/// <summary>
		/// Returns the type of a number literal: Integer or Long by its size, Double with a fraction or
		/// an exponent.
		/// </summary>
		private static string GetNumberType(string text)
		{
			long value;
			if (text.StartsWith("&"))
				return text.Length > 6 ? "Long" : "Integer";
			if (!long.TryParse(text, out value))
				return "Double";
			return value <= short.MaxValue ? "Integer" : value <= int.MaxValue ? "Long" : "Double";
		}

		/// <summary>
		/// Parses a list of expressions in parentheses.
		/// </summary>
		/// <param name="node">Receives the list node (<see cref="NodeType.Params"/>) with the expressions.</param>
		/// <param name="bounds"><b>true</b> for array bounds, where "lower To upper" is allowed.</param>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected virtual bool ParseArgumentList(ref ISyntaxNode node, bool bounds)
		{
			bool result = true;
			node = new SyntaxNode(TokenPosition, string.Empty, NodeType.Params);
			MoveNext();
			while (result && !lineBreak && Token != (int)VbScriptLexerToken.RightPar)
			{
				if (Token != (int)VbScriptLexerToken.Comma)
				{
					ISyntaxNode arg = null;
					result = ParseExpression(ref arg);
					if (result && bounds && Token == (int)VbScriptLexerToken.To && !lineBreak)
					{
						ISyntaxNode range = new SyntaxNode(TokenPosition, TokenString, NodeType.Operator);
						range.AddChild(arg);
						MoveNext();
						result = ParseExpression(ref arg);
						if (arg != null)
							range.AddChild(arg);
						arg = range;
					}

					if (arg != null)
						node.AddChild(arg);
				}

				if (!result || Token != (int)VbScriptLexerToken.Comma)
					break;
				MoveNext();
			}

			if (result && !Expected(VbScriptLexerToken.RightPar))
				result = false;
			node.Range.EndPoint = prevPosition;
			return result;
		}

		#endregion

		/// <summary>
		/// Parser state that also keeps the position of the previous token and the line break flag.
		/// </summary>
		protected class VbScriptParserState : ParserState
		{
			/// <summary>
			/// Saved <see cref="prevPosition"/>.
			/// </summary>
			public Point PrevPosition { get; set; }

			/// <summary>
			/// Saved line break flag.
			/// </summary>
			public bool LineBreak { get; set; }
		}
	}
}
