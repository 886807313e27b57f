/*
 * Builds a declaration tree from Visual Basic source and sets up reflection-based completion for
 * it. The lexer procedures registered in InitLexer turn each line into tokens. ReparseText then
 * walks them line by line. ParseStatement identifies a statement by its leading words, records a
 * node and skips the rest of the line. Namespaces, classes, modules, structures and interfaces are
 * pushed on the tree and parsed recursively until their "End" line. Member bodies are skipped
 * without parsing. The parse state is the current token, read through Word, Token and TokenString.
 * SaveState and RestoreState wrap each lookahead, and prevPosition closes node ranges.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Advanced
{
	/// <summary>
	/// Parses Visual Basic code into a tree of its declarations (imports, namespaces, types and members, with their
	/// ranges and block scopes) and completes members after a dot by reflection over the registered assemblies (<see cref="VbRepository"/>).
	/// </summary>
	public class VbParser : NetParser
	{
		/// <summary>
		/// Stored in lower case. LexIdentifier lowercases the word before the lookup, so "Dim" and
		/// "DIM" both count as reserved. RegisterDefaultSnippets offers every entry for completion.
		/// </summary>
		private static readonly HashSet<string> Reswords = new HashSet<string>(("addhandler addressof alias and andalso as boolean byref byte " +
			"byval call case catch cbool cchar cdate cdbl cint class clng cobj const continue cshort csng cstr ctype date decimal declare default " +
			"delegate dim directcast do double each else elseif end enum erase error event exit false finally for friend function get gettype " +
			"global handles if implements imports in inherits integer interface is isnot let lib like long loop me mod module mustinherit " +
			"mustoverride mybase myclass namespace narrowing new next not nothing notinheritable notoverridable object of on operator option " +
			"optional or orelse overloads overridable overrides paramarray partial private property protected public raiseevent readonly redim " +
			"removehandler resume return select set shadows shared short single static step stop string structure sub synclock then throw to " +
			"true try trycast typeof until using when while widening with withevents writeonly xor").Split(' '));

		/// <summary>
		/// ParseStatement and IsAccessor skip these words in front of a declaration. Because "dim"
		/// and "const" are included, "Dim x As Integer" counts as a modified identifier and becomes
		/// a Variable node.
		/// </summary>
		private static readonly HashSet<string> Modifiers = new HashSet<string>(("public private protected friend shared overridable overrides " +
			"mustinherit notinheritable mustoverride notoverridable readonly writeonly partial shadows overloads default static dim const " +
			"withevents widening narrowing").Split(' '));

		/// <summary>
		/// Maps the lowercase word that opens a block to its node type. The same word is the kind
		/// that IsEnd expects after "End".
		/// </summary>
		private static readonly Dictionary<string, int> Blocks = new Dictionary<string, int>
		{
			{ "namespace", NodeType.Namespace }, { "class", NodeType.Class }, { "module", NodeType.Module },
			{ "structure", NodeType.Struct }, { "interface", NodeType.Interface }, { "enum", NodeType.Enum },
		};

		/// <inheritdoc/>
		public override void ReparseText()
		{
			Reset();
			// Loads the first valid token, so Word and Token are set before ParseMembers reads
			// them. A null kind parses until Eof.
			MoveNext();
			ParseMembers(null);
			base.ReparseText();
		}

		/// <inheritdoc/>
		public override ICodeCompletionRepository CreateRepository()
		{
			IReflectionRepository repository = new VbRepository(CaseSensitive, SyntaxTree);
			// Without CreateDefaultItems the repository has no default assemblies, built-in types
			// or keywords.
			if ((Options & SyntaxOptions.CreateDefaultItems) != 0)
			{
				repository.RegisterDefaultAssemblies();
				RegisterDefaultItems(repository);
			}

			return repository;
		}

		/// <summary>
		/// Registers the built-in types and the keywords.
		/// </summary>
		public virtual void RegisterDefaultItems(IReflectionRepository repository)
		{
			RegisterDefaultTypes(repository);
			RegisterDefaultSnippets(repository);
		}

		/// <summary>
		/// Registers the built-in types under their Visual Basic names.
		/// </summary>
		public virtual void RegisterDefaultTypes(IReflectionRepository repository)
		{
			// Registered under GetAlias names: int becomes "Integer" and DateTime becomes "Date".
			// Types with no case there keep their type name, so bool becomes "Boolean".
			foreach (var type in new[] { typeof(bool), typeof(byte), typeof(char), typeof(DateTime), typeof(decimal), typeof(double),
				typeof(float), typeof(int), typeof(long), typeof(object), typeof(short), typeof(string) })
				repository.RegisterType(VbRepository.GetAlias(type), type);
			InitGlobalModules(repository);
		}

		/// <summary>
		/// Registers the keywords.
		/// </summary>
		public virtual void RegisterDefaultSnippets(IReflectionRepository repository)
		{
			foreach (string word in Reswords)
				repository.RegisterSnippet(word, true);
		}

		/// <inheritdoc/>
		public override string GetSingleLineComment() => "'";

		/// <summary>
		/// Registers the assembly of the Visual Basic global modules (Strings, Interaction, ...) when it can be loaded.
		/// </summary>
		protected virtual void InitGlobalModules(IReflectionRepository repository)
		{
			(repository as NetRepository)?.RegisterAssembly("Microsoft.VisualBasic");
		}

		/// <inheritdoc/>
		protected override void InitLexer()
		{
			lexWhitespaceProc = new LexerProc(LexWhitespace);
			lexSymbolProc = new LexerProc(LexSymbol);
			lexIdentifierProc = new LexerProc(LexIdentifier);
			lexNumberProc = new LexerProc(LexNumber);
			lexStringProc = new LexerProc(LexString);
			lexCommentProc = new LexerProc(LexComment);
			lexDefineProc = new LexerProc(LexDefine);

			RegisterLexerProc(LS_DEFAULT, lexWhitespaceProc);
			RegisterLexerProc(LS_DEFAULT, '!', 'ÿ', lexSymbolProc);
			RegisterLexerProc(LS_DEFAULT, 'a', 'z', lexIdentifierProc);
			RegisterLexerProc(LS_DEFAULT, 'A', 'Z', lexIdentifierProc);
			RegisterLexerProc(LS_DEFAULT, new char[] { '_', '[' }, lexIdentifierProc);
			RegisterLexerProc(LS_DEFAULT, '0', '9', lexNumberProc);
			// '.' and '&' can start ".5" or "&H1F". LexNumber returns a plain symbol when they do
			// not.
			RegisterLexerProc(LS_DEFAULT, new char[] { '.', '&' }, lexNumberProc);
			RegisterLexerProc(LS_DEFAULT, '"', lexStringProc);
			// 'r' and 'R' are routed here so that REM can be recognized. LexComment passes every
			// other word starting with r back to LexIdentifier.
			RegisterLexerProc(LS_DEFAULT, new char[] { '\'', 'r', 'R' }, lexCommentProc);
			RegisterLexerProc(LS_DEFAULT, '#', lexDefineProc);
		}

		/// <summary>
		/// Lexes an identifier ([escaped] too) or a reserved word.
		/// </summary>
		protected virtual int LexIdentifier()
		{
			int start = currentPos;
			// An escaped name such as [Class] is one identifier and never a reserved word. A '['
			// without a closing ']' takes the rest of the source.
			if (source[currentPos] == '[')
			{
				int end = source.IndexOf(']', currentPos);
				currentPos = end < 0 ? source.Length : end + 1;
				return (int)NetLexerToken.Identifier;
			}

			LexIdent();
			return Reswords.Contains(source.Substring(start, currentPos - start).ToLowerInvariant()) ? (int)NetLexerToken.Resword : (int)NetLexerToken.Identifier;
		}

		/// <summary>
		/// Lexes a number: digits, ".5", "&amp;H1F"; a lone '.' or '&amp;' is a symbol.
		/// </summary>
		protected virtual int LexNumber()
		{
			char ch = source[currentPos];
			// Upper-casing the next character also accepts "&h1f". At the end of the source next
			// is '\0', so a final '.' or '&' is a symbol.
			char next = currentPos + 1 < source.Length ? char.ToUpperInvariant(source[currentPos + 1]) : '\0';
			if ((ch == '.' && !char.IsDigit(next)) || (ch == '&' && next != 'H' && next != 'O' && next != 'B'))
				return LexSymbol();
			currentPos++;
			// Every later letter, digit or dot joins the number. For "&H1F", '&' is passed, then
			// H, 1 and F are taken. "1.5D" ends after the D.
			LexChars(c => char.IsLetterOrDigit(c) || c == '.');
			return (int)NetLexerToken.Number;
		}

		/// <summary>
		/// Lexes a string with doubled quotes, and its 'c' suffix.
		/// </summary>
		protected virtual int LexString()
		{
			currentPos++;
			while (currentPos < source.Length)
			{
				// A quote followed by another quote is an escaped quote, so "a""b" stays one
				// token. Without a closing quote the string runs to the end of the source.
				if (source[currentPos++] == '"')
				{
					if (CurChar() != '"')
						break;
					currentPos++;
				}
			}

			// The suffix in "x"c makes a Char literal and belongs to the token.
			if (char.ToLowerInvariant(CurChar()) == 'c')
				currentPos++;
			return (int)NetLexerToken.String;
		}

		/// <summary>
		/// Lexes a ' or REM comment to the end of the line; other words starting with 'r' are identifiers.
		/// </summary>
		protected virtual int LexComment()
		{
			// "rem" is matched without regard to case. It is a comment only when no identifier
			// character follows, so "Remove" stays an identifier.
			if (source[currentPos] != '\'' && (string.Compare(source, currentPos, "rem", 0, 3, true) != 0 ||
				(currentPos + 3 < source.Length && IsIdentChar(source[currentPos + 3]))))
				return LexIdentifier();
			currentPos = source.Length;
			return (int)NetLexerToken.Comment;
		}


		/// <summary>
		/// Lowercase text of an identifier or reserved word, and null for any other token. Keyword
		/// tests are therefore case-insensitive and never match a symbol.
		/// </summary>
		private string Word => Token == (int)NetLexerToken.Resword || Token == (int)NetLexerToken.Identifier ? TokenString.ToLowerInvariant() : null;

		private void SkipLine()
		{
			SkipLine(TokenPosition.Y);
		}

		/// <summary>
		/// Stops at the first token of a later line, which becomes the start of the next statement.
		/// </summary>
		private void SkipLine(int line)
		{
			while (!Eof && TokenPosition.Y == line)
				MoveNext();
		}

		/// <summary>
		/// Looks ahead one token and then restores the state, so the caller still stands on "End".
		/// With kind "class", "End Class" gives true and "End If" gives false. A null kind accepts
		/// any "End" line.
		/// </summary>
		private bool IsEnd(string kind)
		{
			if (Word != "end")
				return false;
			int line = TokenPosition.Y;
			SaveState();
			MoveNext();
			bool result = TokenPosition.Y == line && (kind == null || Word == kind);
			RestoreState(true);
			return result;
		}

		private void ParseMembers(string kind)
		{
			while (!Eof)
			{
				if (kind != null && IsEnd(kind))
					return;
				ParseStatement();
			}
		}

		private void ParseStatement()
		{
			// The position of the first token, before attributes and modifiers, so a node's range
			// covers them.
			Point pos = TokenPosition;
			int line = pos.Y;
			if (Word == "imports")
			{
				MoveNext();
				ParseImports(pos, line);
				return;
			}

			// Skips an attribute block such as <Serializable()> together with its closing '>'.
			if (Token == (int)NetLexerToken.Symbol && TokenString == "<")
			{
				while (!Eof && !(Token == (int)NetLexerToken.Symbol && TokenString == ">"))
					MoveNext();
				MoveNext();
			}

			bool modifiers = false;
			bool mustOverride = false;
			while (Word != null && Modifiers.Contains(Word))
			{
				mustOverride |= Word == "mustoverride";
				modifiers = true;
				MoveNext();
			}

			string word = Word;
			if (word != null && Blocks.TryGetValue(word, out int nodeType))
			{
				MoveNext();
				ISyntaxNode node = AddNode(pos, ParseName(), nodeType, null);
				node.AddAttribute(new SyntaxAttribute(pos, SyntaxConsts.BlockScope, null));
				// Drops the rest of the header line, such as "(Of T)". An Inherits line below the
				// header later falls to the final SkipLine branch.
				SkipLine(line);
				// Enum members get no nodes; their lines are skipped up to "End Enum".
				if (nodeType == NodeType.Enum)
					ParseBody(word);
				else
				{
					// While pushed, AddNode and AddUsing attach to this node. The finally block
					// pops it even if parsing throws.
					SyntaxTree.Push(node);
					try
					{
						ParseMembers(word);
					}
					finally
					{
						SyntaxTree.Pop();
					}

					EndBlock(node, word);
				}
			}
			else if (word == "sub" || word == "function" || word == "property" || word == "operator")
			{
				MoveNext();
				string name = ParseName();
				if (Token == (int)NetLexerToken.Symbol && TokenString == "(")
					SkipParens();
				// For "Function F(Of T)(x As Integer) As String", SkipParens skips "(Of T)",
				// ParseAsClause skips "(x ...)", and the type attribute is "String".
				ISyntaxNode node = AddNode(pos, name, word == "sub" ? NodeType.Sub : word == "property" ? NodeType.Property : NodeType.FunctionDeclaration, ParseAsClause());
				SkipLine(line);
				// MustOverride members and interface members have no body or End line. A property
				// has a body only if its next line opens with Get or Set. A one-line "Property P
				// As Integer" has no body.
				bool body = !mustOverride && SyntaxTree.Current.NodeType != NodeType.Interface;
				if (body && word == "property")
					body = IsAccessor();
				if (body)
					ParseBody(word);
				// The end of the last token before the current one, which is the end of the End
				// line when there is a body.
				node.Range.EndPoint = prevPosition;
			}
			else if (modifiers && Token == (int)NetLexerToken.Identifier && word != "event")
			{
				string name = TokenString;
				MoveNext();
				if (Token == (int)NetLexerToken.Symbol && TokenString == "(")
					SkipParens();
				ISyntaxNode node = AddNode(pos, name, NodeType.Variable, ParseAsClause());
				SkipLine(line);
				node.Range.EndPoint = prevPosition;
			}
			else
				SkipLine(line);
		}

		private void ParseImports(Point pos, int line)
		{
			string name = string.Empty;
			// Joins the token texts of the line without white space. "Imports IO = System.IO"
			// gives the name "IO=System.IO".
			while (!Eof && TokenPosition.Y == line)
			{
				name += TokenString;
				MoveNext();
			}

			AddUsing(pos, name);
		}

		private void ParseBody(string kind)
		{
			// Only "End" followed by the same kind stops the loop, so nested "End If" or "End Get"
			// lines are skipped. The End line itself is consumed afterwards.
			while (!Eof && !IsEnd(kind))
				SkipLine();
			if (!Eof)
				SkipLine();
		}

		private void EndBlock(ISyntaxNode node, string kind)
		{
			// Reaching Eof before "End kind" leaves an error on the node instead of consuming a
			// line.
			if (Eof)
				node.AddError(new SyntaxError(node.Position, node.Name, string.Format("End {0} {1}", kind, StringConsts.ErrExpected)));
			else
				SkipLine();
			node.Range.EndPoint = prevPosition;
		}

		private ISyntaxNode AddNode(Point pos, string name, int nodeType, string type)
		{
			ISyntaxNode node = new SyntaxNode(pos, name, nodeType);
			if (type != null)
				node.AddAttribute(new SyntaxAttribute(pos, NetRepository.TypeAttribute, type));
			SyntaxTree.Current.AddChild(node);
			return node;
		}

		private string ParseName()
		{
			// Returns an empty name when the current token is not a word. Dotted parts are joined,
			// so "A.B.C" comes back whole.
			if (Word == null)
				return string.Empty;
			string result = TokenString;
			MoveNext();
			while (Token == (int)NetLexerToken.Symbol && TokenString == ".")
			{
				MoveNext();
				if (Word == null)
					break;
				result += "." + TokenString;
				MoveNext();
			}

			return result;
		}

		private bool IsAccessor()
		{
			SaveState();
			while (Word != null && Modifiers.Contains(Word))
				MoveNext();
			// Called after the header line has been skipped, so it sees the first words of the
			// next line. Modifiers are passed over, as in "Private Set".
			bool result = Word == "get" || Word == "set";
			RestoreState(true);
			return result;
		}

		private string ParseAsClause()
		{
			// Parentheses before As, as in the field "x() As Integer", are skipped.
			if (Token == (int)NetLexerToken.Symbol && TokenString == "(")
				SkipParens();
			if (Word != "as")
				return null;
			MoveNext();
			// For "As New List(Of T)" the type is "List"; the arguments are not read.
			if (Word == "new")
				MoveNext();
			return ParseName();
		}

		private void SkipParens()
		{
			// Called on a '('. For "(a, (b))" the depth runs 1, 2, 1, 0, and the closing ')' is
			// consumed. Unbalanced parentheses run to Eof.
			int depth = 0;
			while (!Eof)
			{
				if (Token == (int)NetLexerToken.Symbol && TokenString == "(")
					depth++;
				else if (Token == (int)NetLexerToken.Symbol && TokenString == ")" && --depth <= 0)
				{
					MoveNext();
					return;
				}

				MoveNext();
			}
		}
	}
}
