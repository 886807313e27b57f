using System.Drawing;
using System.Linq;

using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Advanced
{
	/// <summary>
	/// What the C# and Visual Basic block parsers share: the lexer procedures the template parsers register, the token
	/// stream without white space and comments, the standard styles and completion through a <see cref="NetRepository"/>.
	/// </summary>
	public abstract class NetParser : SyntaxParser
	{
		/// <summary>
		/// The default lexer state.
		/// </summary>
		protected const int LS_DEFAULT = 0;

		/// <summary>
		/// Lexer procedure for white space.
		/// </summary>
		protected LexerProc lexWhitespaceProc;

		/// <summary>
		/// Lexer procedure for symbols.
		/// </summary>
		protected LexerProc lexSymbolProc;

		/// <summary>
		/// Lexer procedure for identifiers and reserved words.
		/// </summary>
		protected LexerProc lexIdentifierProc;

		/// <summary>
		/// Lexer procedure for numbers.
		/// </summary>
		protected LexerProc lexNumberProc;

		/// <summary>
		/// Lexer procedure for strings.
		/// </summary>
		protected LexerProc lexStringProc;

		/// <summary>
		/// Lexer procedure for comments.
		/// </summary>
		protected LexerProc lexCommentProc;

		/// <summary>
		/// Lexer procedure for preprocessor lines.
		/// </summary>
		protected LexerProc lexDefineProc;

		/// <summary>
		/// The end of the token before the current one.
		/// </summary>
		protected Point prevPosition;

		/// <summary>
		/// Parses the text again and gets the innermost declaration at the position.
		/// </summary>
		/// <returns><c>true</c>.</returns>
		public virtual bool ReparseBlock(ref Point position, string text, out ISyntaxNode node, CodeCompletionType completionType)
		{
			ReparseText();
			node = GetNodeAt(position) ?? SyntaxTree.Root;
			return true;
		}

		/// <summary>
		/// Registers the assemblies loaded in the application domain with the repository.
		/// </summary>
		public void RegisterAllAssemblies()
		{
			(CompletionRepository as NetRepository)?.RegisterAllAssemblies();
		}

		/// <inheritdoc/>
		public override void ResetOptions()
		{
			Options = SyntaxOptions.Outline | SyntaxOptions.CodeCompletion | SyntaxOptions.SyntaxErrors | SyntaxOptions.CreateDefaultItems;
		}

		/// <inheritdoc/>
		public override void ResetCodeCompletionChars()
		{
			CodeCompletionChars = new char[] { '.' };
		}

		/// <summary>
		/// Lists the members of what stands before the dot at the position, or the types and keywords in scope.
		/// </summary>
		public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
		{
			if (!(CompletionRepository is NetRepository repository) || position.Y >= Strings.Count)
				return;
			ReparseBlock(ref position, text, out ISyntaxNode node, e.CompletionType);
			repository.CodeCompletion(Strings[position.Y], position, node, GetCompletionType(e), e);
		}

		/// <summary>
		/// Reads the next token that is not white space or a comment.
		/// </summary>
		protected virtual int MoveNext()
		{
			prevPosition = CurrentPosition;
			int token = NextToken();
			while (!Eof && !IsValidToken(token))
				token = NextToken();
			return token;
		}

		/// <inheritdoc/>
		protected override bool IsValidToken(int token)
		{
			return token != (int)NetLexerToken.Whitespace && token != (int)NetLexerToken.Comment &&
				token != (int)NetLexerToken.XmlComment && token != (int)NetLexerToken.Directive;
		}

		/// <summary>
		/// Gets the standard style (0 to 11) of a block lexer token.
		/// </summary>
		protected override int GetLexerStyle(int token)
		{
			switch ((NetLexerToken)token)
			{
				case NetLexerToken.Number:
					return 1;
				case NetLexerToken.Resword:
					return 2;
				case NetLexerToken.Comment:
					return 3;
				case NetLexerToken.XmlComment:
					return 4;
				case NetLexerToken.Symbol:
				case NetLexerToken.Less:
					return 5;
				case NetLexerToken.Whitespace:
					return 6;
				case NetLexerToken.String:
					return 7;
				case NetLexerToken.Directive:
					return 8;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Adds an imported namespace ending at the previous token to the current node's Usings node, which it creates when missing.
		/// </summary>
		protected void AddUsing(Point pos, string name)
		{
			ISyntaxNode usings = SyntaxTree.Current.ChildList.LastOrDefault(x => x.NodeType == NodeType.Usings);
			if (usings == null)
			{
				usings = new SyntaxNode(pos, string.Empty, NodeType.Usings);
				SyntaxTree.Current.AddChild(usings);
			}

			ISyntaxNode node = new SyntaxNode(pos, name, NodeType.Using);
			usings.AddChild(node);
			node.Range.EndPoint = prevPosition;
			usings.Range.EndPoint = prevPosition;
		}

		/// <summary>
		/// Lexes white space.
		/// </summary>
		protected virtual int LexWhitespace()
		{
			LexSpace();
			return (int)NetLexerToken.Whitespace;
		}

		/// <summary>
		/// Lexes a symbol.
		/// </summary>
		protected virtual int LexSymbol()
		{
			currentPos++;
			return (int)NetLexerToken.Symbol;
		}

		/// <summary>
		/// Lexes a preprocessor line.
		/// </summary>
		protected virtual int LexDefine()
		{
			currentPos = source.Length;
			return (int)NetLexerToken.Directive;
		}
	}
}
