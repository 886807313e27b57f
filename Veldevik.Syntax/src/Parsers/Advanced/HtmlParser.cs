using System;
using System.Drawing;
using System.Linq;

using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Advanced
{
	/// <summary>
	/// Parses HTML: lexes tags, attributes, quoted values, comments and text, and builds a tree of elements
	/// (<see cref="XmlNodeType.Element"/>) holding their attribute list (<see cref="XmlNodeType.Attribute"/> with
	/// <see cref="XmlNodeType.Value"/> items), text, child elements and close tag; an element left without its
	/// end tag gets an error. Code completion lists the tags after '&lt;'.
	/// </summary>
	public class HtmlParser : SyntaxParser
	{
		/// <summary>
		/// The lexer state of the text between tags.
		/// </summary>
		protected const int LS_DEFAULT = (int)HtmlLexerState.Body;

		private static readonly string[] VoidTags =
		{
			"area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr",
		};

		private static readonly string[] Tags =
		{
			"a", "b", "body", "br", "button", "div", "em", "form", "h1", "h2", "h3", "head", "hr", "html", "i", "img",
			"input", "label", "li", "link", "meta", "ol", "option", "p", "pre", "script", "select", "span", "strong",
			"style", "table", "td", "textarea", "th", "title", "tr", "ul",
		};

		private static readonly string[] Attributes =
		{
			"alt", "class", "disabled", "height", "href", "id", "name", "onclick", "rel", "src", "style", "target", "title",
			"type", "value", "width",
		};

		/// <summary>
		/// Lexer procedure for '&lt;', '&gt;' and '/' (and the characters subclasses route to <see cref="LexTag"/>).
		/// </summary>
		protected LexerProc lexTagProc;

		/// <summary>
		/// The end of the token before the current one.
		/// </summary>
		protected Point prevPosition;

		/// <inheritdoc/>
		public override void ReparseText()
		{
			Reset();
			MoveNext();
			while (!Eof)
			{
				Point pos = TokenPosition;
				ParseBody();
				if (Token == (int)HtmlLexerToken.CloseTag)
				{
					// An end tag that closes nothing at the top level.
					MoveNext();
					SkipTagBody();
				}
				else if (!Eof && pos == TokenPosition)
					MoveNext();
			}

			base.ReparseText();
		}

		/// <summary>
		/// Parses again the element at the position.
		/// </summary>
		/// <returns><c>true</c> if an element was found.</returns>
		public virtual bool ReparseBlock(Point position)
		{
			ReparseText();
			return GetNodeAt(position) != null;
		}

		/// <summary>
		/// Builds the styles again (after a colour changed) and tells the notifiers to colour the text again.
		/// </summary>
		public override void Update()
		{
			Scheme.Styles.Clear();
			InitStyles();
			base.Update();
		}

		/// <inheritdoc/>
		public override void ResetOptions()
		{
			Options = SyntaxConsts.DefaultHtmlSyntaxOptions;
		}

		/// <inheritdoc/>
		public override bool ShouldSerializeOptions()
		{
			return Options != SyntaxConsts.DefaultHtmlSyntaxOptions;
		}

		/// <inheritdoc/>
		public override void ResetCodeCompletionChars()
		{
			CodeCompletionChars = SyntaxConsts.DefaultHtmlCodeCompletionChars.ToCharArray();
		}

		/// <inheritdoc/>
		public override bool GetMultiLineComment(out string start, out string end)
		{
			start = "<!--";
			end = "-->";
			return true;
		}

		/// <summary>
		/// Gets the completion asked for: <see cref="CodeCompletionType.AttributeValue"/> when the start position lies inside a quoted attribute value.
		/// </summary>
		public override CodeCompletionType GetCompletionType(CodeCompletionArgs e)
		{
			CodeCompletionType result = base.GetCompletionType(e);
			if (result != CodeCompletionType.None && Strings != null && e.StartPosition.Y < Strings.Count)
			{
				string s = Strings[e.StartPosition.Y];
				s = s.Substring(0, Math.Min(e.StartPosition.X, s.Length));
				int tag = s.LastIndexOf('<');
				if (tag >= 0 && s.IndexOf('>', tag) < 0 && s.Skip(tag).Count(x => x == '"') % 2 == 1)
					return CodeCompletionType.AttributeValue;
			}

			return result;
		}

		/// <summary>
		/// Lists the HTML tags after a typed '&lt;' or when completion is invoked, and the attributes inside a tag after its name.
		/// </summary>
		public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
		{
			CodeCompletionType type = GetCompletionType(e);
			if (type != CodeCompletionType.ListMembers && type != CodeCompletionType.CompleteWord && type != CodeCompletionType.Invoke)
			{
				base.CodeCompletion(text, textData, position, e);
				return;
			}

			string s = Strings != null && position.Y < Strings.Count ? Strings[position.Y] : string.Empty;
			s = s.Substring(0, Math.Min(position.X, s.Length));
			int tag = s.LastIndexOf('<');
			bool inTag = tag >= 0 && s.IndexOf('>', tag) < 0 && s.IndexOfAny(new char[] { ' ', '\t' }, tag) >= 0;
			IListMembers members = new ListMembers();
			foreach (string name in inTag ? Attributes : Tags)
				members.AddListMember().Name = name;
			e.CompletionType = type;
			e.StartPosition = position;
			e.EndPosition = position;
			e.DisplayPosition = position;
			e.Provider = members;
			e.NeedShow = members.Count > 0;
		}

		/// <summary>
		/// Adds a node to the current node of the tree.
		/// </summary>
		protected virtual void AddNode(ISyntaxNode node)
		{
			SyntaxTree.Current.AddChild(node);
		}

		/// <summary>
		/// Reads the next token that <see cref="Parser.IsValidToken"/> accepts, keeping the end of the current one in <see cref="prevPosition"/>.
		/// </summary>
		/// <returns>The token.</returns>
		protected virtual int MoveNext()
		{
			prevPosition = CurrentPosition;
			int token = NextToken();
			while (!Eof && !IsValidToken(token))
				token = NextToken();
			return token;
		}

		/// <summary>
		/// Skips the rest of a tag up to and including its '&gt;'.
		/// </summary>
		protected void SkipTagBody()
		{
			while (!Eof && Token != (int)HtmlLexerToken.Greater && Token != (int)HtmlLexerToken.EmptyTagEnd &&
				Token != (int)HtmlLexerToken.OpenTag)
				MoveNext();
			if (Token == (int)HtmlLexerToken.Greater || Token == (int)HtmlLexerToken.EmptyTagEnd)
				MoveNext();
		}

		/// <summary>
		/// Adds an error to a node unless a look-ahead is in progress.
		/// </summary>
		protected void ReportXmlError(ISyntaxNode node, ISyntaxError error)
		{
			if (Stack.Count == 0)
				node.AddError(error);
		}

		/// <summary>
		/// Parses content up to an end tag (left unread) or the end of the text. A '&gt;' that opens the content is skipped.
		/// </summary>
		/// <returns><c>true</c> if the nested elements parsed.</returns>
		protected virtual bool ParseBody()
		{
			if (Token == (int)HtmlLexerToken.Greater)
				MoveNext();
			return ParseContent();
		}

		/// <summary>
		/// Parses an element from its '&lt;'.
		/// </summary>
		protected virtual bool ParseOpenTag()
		{
			ISyntaxNode node = new SyntaxNode(TokenPosition, string.Empty, (int)XmlNodeType.Element);
			AddNode(node);
			return ParseTag(node);
		}

		/// <summary>
		/// Parses a tag after its '&lt;' with the node as current node.
		/// </summary>
		protected virtual bool ParseTag(ISyntaxNode node)
		{
			MoveNext();
			SyntaxTree.Push(node);
			try
			{
				return ParseTagBody();
			}
			finally
			{
				SyntaxTree.Pop();
				node.Range.EndPoint = prevPosition;
			}
		}

		/// <summary>
		/// Parses a tag's name and attributes, then its content and end tag unless it has none.
		/// </summary>
		protected virtual bool ParseTagBody()
		{
			bool result = true;
			ISyntaxNode node = SyntaxTree.Current;
			while (!Eof)
			{
				switch (Token)
				{
					case (int)HtmlLexerToken.Identifier:
						if (node.Name == string.Empty)
							node.Name = TokenString;
						MoveNext();
						break;
					case (int)HtmlLexerToken.Params:
						if (!ParseParams())
							result = false;
						break;
					case (int)HtmlLexerToken.EmptyTagEnd:
						MoveNext();
						return result;
					case (int)HtmlLexerToken.Greater:
						if (!HasContent(node))
						{
							MoveNext();
							return result;
						}

						if (!ParseBody())
							result = false;
						if (!ParseContent())
							result = false;
						return ParseEndTag(node) && result;
					case (int)HtmlLexerToken.OpenTag:
					case (int)HtmlLexerToken.CloseTag:
						ReportXmlError(node, new SyntaxError(TokenPosition, node.Name, string.Format("'>' {0}", StringConsts.ErrExpected)));
						return false;
					default:
						MoveNext();
						break;
				}
			}

			ReportXmlError(node, new SyntaxError(node.Position, node.Name, StringConsts.ErrEndOfFileFound));
			return false;
		}

		/// <summary>
		/// Parses the attributes of a tag into an attribute list node.
		/// </summary>
		/// <returns><c>false</c> if a name is left without a value.</returns>
		protected virtual bool ParseParams()
		{
			ISyntaxNode list = SyntaxTree.Current.FindNode((int)XmlNodeType.Attribute);
			if (list == null || list.Parent != SyntaxTree.Current)
			{
				list = new SyntaxNode(TokenPosition, string.Empty, (int)XmlNodeType.Attribute);
				AddNode(list);
			}

			bool result = true;
			while (!Eof && Token == (int)HtmlLexerToken.Params)
			{
				ISyntaxNode item = new SyntaxNode(TokenPosition, TokenString, (int)XmlNodeType.Value);
				list.AddChild(item);
				MoveNext();
				if (Token == (int)HtmlLexerToken.Symbol && TokenString == "=")
				{
					MoveNext();
					if (Token == (int)HtmlLexerToken.String || Token == (int)HtmlLexerToken.Params)
					{
						item.AddAttribute(new SyntaxAttribute(TokenPosition, XmlNodeType.Value.ToString(), TokenString));
						MoveNext();
					}
					else
						result = false;
				}

				item.Range.EndPoint = prevPosition;
			}

			list.Range.EndPoint = prevPosition;
			return result;
		}

		/// <summary>
		/// Gets a value indicating whether an element has content and an end tag: not an empty (void) element,
		/// nor a tag opened by "&lt;%", "&lt;!" or "&lt;?".
		/// </summary>
		protected virtual bool HasContent(ISyntaxNode node)
		{
			string s = Strings[node.Position.Y];
			int x = node.Position.X + 1;
			if (x < s.Length && (s[x] == '%' || s[x] == '!' || s[x] == '?'))
				return false;
			return !VoidTags.Contains(node.Name.ToLowerInvariant());
		}

		/// <inheritdoc/>
		protected override void InitLexer()
		{
			lexTagProc = new LexerProc(LexTag);

			RegisterLexerProc((int)HtmlLexerState.Body, LexText);
			RegisterLexerProc((int)HtmlLexerState.Body, new char[] { ' ', '\t' }, LexWhitespace);
			RegisterLexerProc((int)HtmlLexerState.Body, new char[] { '<', '/' }, lexTagProc);
			foreach (int state in new int[] { (int)HtmlLexerState.Tag, (int)HtmlLexerState.TagAttrs })
			{
				RegisterLexerProc(state, LexSymbol);
				RegisterLexerProc(state, new char[] { ' ', '\t' }, LexWhitespace);
				RegisterLexerProc(state, 'a', 'z', LexIdentifier);
				RegisterLexerProc(state, 'A', 'Z', LexIdentifier);
				RegisterLexerProc(state, '0', '9', LexIdentifier);
				RegisterLexerProc(state, '_', LexIdentifier);
				RegisterLexerProc(state, new char[] { '<', '>', '/' }, lexTagProc);
				RegisterLexerProc(state, new char[] { '"', '\'' }, LexString);
			}

			RegisterLexerProc((int)HtmlCommonLexerState.TagAttrsQuot, LexString);
			RegisterLexerProc((int)HtmlLexerState.Comment, LexCommentEnd);
		}

		/// <inheritdoc/>
		protected override bool IsValidToken(int token)
		{
			return token != (int)HtmlLexerToken.Whitespace && token != (int)HtmlLexerToken.CommentStart &&
				token != (int)HtmlLexerToken.Comment && token != (int)HtmlLexerToken.CommentEnd;
		}

		/// <inheritdoc/>
		protected override int GetLexerStyle(int token)
		{
			switch ((HtmlLexerToken)token)
			{
				case HtmlLexerToken.Identifier:
					return 2;
				case HtmlLexerToken.CommentStart:
				case HtmlLexerToken.Comment:
				case HtmlLexerToken.CommentEnd:
					return 3;
				case HtmlLexerToken.Whitespace:
					return 6;
				case HtmlLexerToken.String:
				case HtmlLexerToken.Quot:
					return 7;
				case HtmlLexerToken.Params:
					return 9;
				case HtmlLexerToken.Text:
					return 0;
				default:
					return 5;
			}
		}

		/// <summary>
		/// Lexes '&lt;' (an open or end tag, or a comment), '&gt;', "/&gt;" and the '/' of an end tag split from its '&lt;'.
		/// </summary>
		protected virtual int LexTag()
		{
			switch (source[currentPos])
			{
				case '<':
					if (string.CompareOrdinal(source, currentPos, "<!--", 0, 4) == 0)
					{
						currentPos++;
						return LexComment();
					}

					currentPos++;
					State = (int)HtmlLexerState.Tag;
					if (CurChar() == '/')
					{
						currentPos++;
						return (int)HtmlLexerToken.CloseTag;
					}

					return (int)HtmlLexerToken.OpenTag;
				case '>':
					currentPos++;
					State = (int)HtmlLexerState.Body;
					return (int)HtmlLexerToken.Greater;
				case '/':
					if (State == (int)HtmlLexerState.Body)
					{
						if (currentPos == 0 || source[currentPos - 1] != '<')
							return LexText();
						currentPos++;
						State = (int)HtmlLexerState.Tag;
						return (int)HtmlLexerToken.CloseTag;
					}

					currentPos++;
					if (CurChar() == '>')
					{
						currentPos++;
						State = (int)HtmlLexerState.Body;
						return (int)HtmlLexerToken.EmptyTagEnd;
					}

					return (int)HtmlLexerToken.Symbol;
				default:
					return LexSymbol();
			}
		}

		/// <summary>
		/// Lexes the start of a comment after its '&lt;'.
		/// </summary>
		protected virtual int LexComment()
		{
			currentPos += 3;
			State = (int)HtmlLexerState.Comment;
			return (int)HtmlLexerToken.CommentStart;
		}

		/// <summary>
		/// Lexes the body of a comment up to "--&gt;", which ends it.
		/// </summary>
		protected virtual int LexCommentEnd()
		{
			int end = source.IndexOf("-->", currentPos, StringComparison.Ordinal);
			if (end == currentPos)
			{
				currentPos += 3;
				State = (int)HtmlLexerState.Body;
				return (int)HtmlLexerToken.CommentEnd;
			}

			currentPos = end < 0 ? source.Length : end;
			return (int)HtmlLexerToken.Comment;
		}

		/// <summary>
		/// Lexes a quoted value from its quote, or its continuation on the next line.
		/// </summary>
		protected virtual int LexString()
		{
			if (State == (int)HtmlCommonLexerState.TagAttrsQuot)
				return LexStringEnd('"');
			return LexStringEnd(source[currentPos++]);
		}

		/// <summary>
		/// Lexes a quoted value up to and including its closing quote; a '"' value goes on to the next line.
		/// </summary>
		protected virtual int LexStringEnd(char endChar)
		{
			int end = source.IndexOf(endChar, currentPos);
			if (end >= 0)
			{
				currentPos = end + 1;
				State = (int)HtmlLexerState.TagAttrs;
			}
			else
			{
				currentPos = source.Length;
				if (endChar == '"')
					State = (int)HtmlCommonLexerState.TagAttrsQuot;
			}

			return (int)HtmlLexerToken.String;
		}

		/// <summary>
		/// Lexes a name in a tag: the tag name when it follows '&lt;' or a directive mark, else an attribute name.
		/// </summary>
		protected virtual int LexIdentifier()
		{
			int start = currentPos;
			LexChars(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' || ch == ':' || ch == '.');
			int prev = start - 1;
			while (prev >= 0 && char.IsWhiteSpace(source[prev]))
				prev--;
			if (State == (int)HtmlLexerState.TagAttrs || (prev >= 0 && (source[prev] == '"' || source[prev] == '\'')))
				return (int)HtmlLexerToken.Params;
			State = (int)HtmlLexerState.TagAttrs;
			return (int)HtmlLexerToken.Identifier;
		}

		/// <summary>
		/// Lexes one other character of a tag.
		/// </summary>
		protected virtual int LexSymbol()
		{
			currentPos++;
			return (int)HtmlLexerToken.Symbol;
		}

		/// <summary>
		/// Lexes text up to the next '&lt;'.
		/// </summary>
		protected virtual int LexText()
		{
			int end = source.IndexOf('<', currentPos + 1);
			currentPos = end < 0 ? source.Length : end;
			return (int)HtmlLexerToken.Text;
		}

		/// <summary>
		/// Lexes white space.
		/// </summary>
		protected virtual int LexWhitespace()
		{
			LexSpace();
			return (int)HtmlLexerToken.Whitespace;
		}

		private bool ParseContent()
		{
			bool result = true;
			while (!Eof)
			{
				switch (Token)
				{
					case (int)HtmlLexerToken.OpenTag:
					case (int)XmlParserToken.ASPCloseTag:
						if (!ParseOpenTag())
							result = false;
						break;
					case (int)HtmlLexerToken.CloseTag:
						return result;
					default:
						AddNode(new SyntaxNode(TokenPosition, TokenString, (int)XmlNodeType.Text));
						MoveNext();
						break;
				}
			}

			return result;
		}

		private bool ParseEndTag(ISyntaxNode node)
		{
			if (Token == (int)HtmlLexerToken.CloseTag)
			{
				ISyntaxNode closeNode = new SyntaxNode(TokenPosition, string.Empty, (int)XmlNodeType.CloseTag);
				SaveState();
				MoveNext();
				bool match = Token == (int)HtmlLexerToken.Identifier && string.Compare(node.Name, TokenString, !CaseSensitive) == 0;
				RestoreState(!match);
				if (match)
				{
					closeNode.Name = node.Name;
					node.AddChild(closeNode);
					SkipTagBody();
					closeNode.Range.EndPoint = prevPosition;
					return true;
				}
			}

			ReportXmlError(node, new SyntaxError(node.Position, node.Name,
				string.Format("{0} end tag {1}", node.Name, StringConsts.ErrExpected)));
			return false;
		}
	}
}
