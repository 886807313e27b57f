/*
 * Extends the HTML template parser so that T4 blocks inside markup are recognized and their code
 * is handed to an embedded C# or VB parser. LexTag sorts each "<#" opener into a directive,
 * expression, feature or comment token by the character after the '#'. It also reads "#>" as a
 * close token that returns the lexer to body or quoted-attribute state. ParseBody, ParseTagBody
 * and ParseParams send expression and feature tokens to ParseTemplateBody with the parser for the
 * current template language. The nested CsT4Parser and VbT4Parser stop at "#>" and set their own
 * state and the owner's, so the outer lexer resumes where the code block ended.
 */
using System;
using Veldevik.Common;
using Veldevik.Syntax;
using System.Drawing;
using Veldevik.Syntax.Parsers.Advanced;

namespace Veldevik.Syntax.Parsers.Advanced
{
	/// <summary>
	/// Parser that calculates syntax structures of T4 templates.
	/// </summary>
	public class T4Parser : HtmlTemplateParser
	{
		/// <summary>
		/// Creates and initializes a new instance of <see cref="T4Parser"/> class.
		/// </summary>
		public T4Parser() : base()
		{
			// Registers the T4 block openers in the inherited templates list.
			templates.Add("<#");
			templates.Add("<#=");
			templates.Add("<#+");
			templates.Add("<#@");
			templates.Add("<#--");
		}

		/// <summary>
		/// Walks element content until end of input or a close tag for the current node. A failed
		/// nested tag parse or code block makes the result false.
		/// </summary>
		protected override bool ParseBody()
		{
			// A failed nested parse clears result, but the loop goes on, so the rest of the body
			// still produces nodes.
			bool result = true;
			ISyntaxNode node = SyntaxTree.Current;
			while (!Eof)
			{
				switch (Token)
				{
					case (int)T4LexerToken.OpenDirective:
					case (int)T4LexerToken.OpenTemplate:
						if (!ParseOpenTag())
							result = false;
						break;
					case (int)T4LexerToken.OpenFeature:
					case (int)T4LexerToken.OpenExpr:
						// The embedded parser follows the template language: VB is given the range
						// from VbOffset to CsOffset, and C# the range from CsOffset to
						// Int32.MaxValue.
						switch (template)
						{
							case TemplateLanguage.Vb:
								if (!ParseTemplateBody(vbParser,
									VbOffset,
									CsOffset, "VB")) result = false;
								break;
							case TemplateLanguage.Cs:
								if (!ParseTemplateBody(csParser,
									CsOffset, Int32.MaxValue, "CS")) result = false;
								break;
							default:
								// With no known language the opener is skipped as one token, so
								// the loop still moves forward.
								MoveNext();
								break;
						}
						break;
					case (int)HtmlLexerToken.CloseTag:
						// The close-tag node is created before the name is checked and is attached
						// only when the identifier after it matches the current node's name.
						ISyntaxNode childNode = new SyntaxNode(TokenPosition,
							String.Empty, NodeType.CloseTag, SyntaxNodeOptions.None);
						// The name check is a lookahead between SaveState and RestoreState, and
						// the restore flag is set when the token does not match the node's name.
						SaveState();
						try
						{
							MoveNext();
							if (Token == (int)HtmlLexerToken.Identifier && 
								String.Compare(node.Name, TokenString, !CaseSensitive) == 0)
							{
								node.AddChild(childNode);
								node.Options |= 
									SyntaxNodeOptions.NoCollapse | SyntaxNodeOptions.NameIsTag;
							}
						}
						finally
						{
							RestoreState(String.Compare(TokenString, node.Name,
								!CaseSensitive) != 0);
						}
						// A close tag for another name reports a missing end tag on this node and
						// ends the body.
						if (String.Compare(TokenString, node.Name, !CaseSensitive) != 0)
						{
							ReportXmlError(node, new SyntaxError(TokenPosition, node.Name,
								String.Format("{0} end tag {1}", node.Name, Veldevik.Common.StringConsts.ErrExpected)));
							return result;
						}
						else
						{
							// On a match the rest of the tag is skipped, and the close node ends
							// at the position before the current token.
							SkipTagBody();
							childNode.Range.EndPoint = prevPosition;
							return result;
						}
					case (int)HtmlLexerToken.OpenTag:
						if (!ParseOpenTag())
							result = false;
						break;
					default:
						AddNode(new SyntaxNode(TokenPosition, TokenString, NodeType.Text));
						MoveNext();
						break;
				}
			}
			return result;
		}

		/// <summary>
		/// Collects name="value" pairs into a Params node and returns true only when no name is
		/// left without a value; for example, a bare name followed by '&gt;' leaves name set and
		/// returns false.
		/// </summary>
		protected override bool ParseParams()
		{
			string name = String.Empty;
			Point namePos = Point.Empty;
			ISyntaxNode valueNode = null;
			ISyntaxNode paramNode = new SyntaxNode(TokenPosition, String.Empty, NodeType.Params);
			// The Params node is pushed so that nodes built by ParseTemplateBody nest under it,
			// and the finally block pops it even on an exception.
			SyntaxTree.Push(paramNode);
			try
			{
				bool endOfParams = false;
				while (!Eof && !endOfParams)
				{
					switch (Token)
					{
						case (int)T4LexerToken.OpenFeature:
						case (int)T4LexerToken.OpenExpr:
							switch (template)
							{
								case TemplateLanguage.Vb:
									// Unlike ParseBody, this method ignores the result of an
									// embedded code parse.
									ParseTemplateBody(vbParser,
										VbOffset,
										CsOffset, "VB");
									break;
								case TemplateLanguage.Cs:
									ParseTemplateBody(csParser,
										CsOffset, Int32.MaxValue, "CS");
									break;
								default:
									MoveNext();
									break;
							}
							break;
						case (int)HtmlLexerToken.Params:
							namePos = TokenPosition;
							name = TokenString;
							MoveNext();
							break;
						case (int)HtmlLexerToken.String:
							// A string with no preceding name is consumed without creating a node.
							if (name != String.Empty)
							{
								valueNode = new SyntaxNode(namePos, name, NodeType.Attribute);
								valueNode.AddAttribute(new SyntaxAttribute(TokenPosition,
									XmlNodeType.Text.ToString(), TokenString));
								valueNode.Range.EndPoint = CurrentPosition;
								paramNode.AddChild(valueNode);
							}
							name = String.Empty;
							MoveNext();
							break;
						case (int)HtmlLexerToken.Identifier:
							MoveNext();
							break;
						case (int)HtmlLexerToken.Quot:
						case (int)HtmlLexerToken.Greater:
						// Stop tokens are left unconsumed for ParseTagBody to handle.
						case (int)T4LexerToken.CloseTemplate:
							endOfParams = true;
							break;
						default:
							MoveNext();
							break;
					}
				}
			}
			finally
			{
				SyntaxTree.Pop();
			}
			paramNode.Range.EndPoint = prevPosition;
			// A Params node with no attributes is discarded.
			if (paramNode.HasChildren)
				SyntaxTree.Current.AddChild(paramNode);
			return name == String.Empty;
		}
		
		/// <summary>
		/// The first identifier names the node if it has no name yet; '&gt;' ends the tag without
		/// parsing a body, while a quote or "#&gt;" goes on to ParseBody.
		/// </summary>
		protected override bool ParseTagBody()
		{
			bool result = true;
			ISyntaxNode node = SyntaxTree.Current;
			while (!Eof)
			{
				switch (Token)
				{
					case (int)T4LexerToken.OpenFeature:
					case (int)T4LexerToken.OpenExpr:
						switch (template)
						{
							case TemplateLanguage.Vb:
								if (!ParseTemplateBody(vbParser,
									VbOffset,
									CsOffset, "VB")) result = false;
								break;
							case TemplateLanguage.Cs:
								if (!ParseTemplateBody(csParser,
									CsOffset, Int32.MaxValue, "CS")) result = false;
								break;
							default:
								MoveNext();
								break;
						}
						break;
					case (int)HtmlLexerToken.Params:
						if (!ParseParams()) result = false;
						break;
					case (int)HtmlLexerToken.Identifier:
						if (node.Name == String.Empty)
							node.Name = TokenString;
						MoveNext();
						break;
					case (int)HtmlLexerToken.Greater:
						node.AddAttribute(new SyntaxAttribute(TokenPosition,
							XmlLexerToken.Greater.ToString(), null));
						MoveNext();
						return result;
					case (int)HtmlLexerToken.Quot:
					case (int)T4LexerToken.CloseTemplate:
						node.AddAttribute(
							new SyntaxAttribute(TokenPosition, XmlLexerToken.Quot.ToString(), null));
						MoveNext();
						if (!ParseBody())
							result = false;
						return result;
					default:
						MoveNext();
						break;
				}
			}
			return result;
		}

		protected override void InitLexer()
		{
			base.InitLexer();
			// Sends '-' and '#' in both tag states to lexTagProc, so T4 markers reach the tag
			// lexer.
			RegisterLexerProc((int)HtmlLexerState.Tag, new char[] { '-', '#' },
				lexTagProc);
			RegisterLexerProc((int)HtmlLexerState.TagAttrs, new char[] { '-', '#' },
				lexTagProc);
		}

		protected override int LexTag()
		{
			int result = -1;
			char c = source[currentPos];
			int sourceLength = source.Length;
			// "#>" is tested before the base lexer runs; StringStart picks a quoted-attribute
			// state over body state.
			if (c == '#' && currentPos < sourceLength - 1 && source[currentPos + 1] == '>')
			{
				currentPos += 2;
				result = (int)T4LexerToken.CloseTemplate;
				if (StringStart)
					State = (int)HtmlCommonLexerState.TagAttrsQuot;
				else
					State = (int)HtmlLexerState.Body;
			}
			if (result == -1)
				result = base.LexTag();
			switch (result)
			{
				// Only OpenTag results are refined; any other token passes through unchanged.
				case (int)T4LexerToken.OpenTag:
					int save = currentPos;
					// Example: for "<#@ template" the base lexer stops at '#', '@' follows,
					// currentPos skips both characters, and CheckTemplate runs for the directive.
					if (source.Length > save && source[save] == '#')
					{
						if (source.Length > save + 1)
						{
							switch (source[save + 1])
							{
								case '@':
									currentPos += 2;
									result = (int)T4LexerToken.OpenDirective;
									CheckTemplate();
									break;
								case '=':
									currentPos += 2;
									result = (int)T4LexerToken.OpenExpr;
									DefineTemplateLanguage();
									break;
								case '+':
									currentPos += 2;
									result = (int)T4LexerToken.OpenFeature;
									DefineTemplateLanguage();
									break;
								case '-':
									try
									{
										// "<#--" starts a comment and switches to CommentBody; a
										// single '-' consumes only the '#' and is treated as a
										// plain expression opener.
										if (source.Length > save + 2 && source[save + 2] == '-')
										{
											currentPos += 3;
											State = (int)T4TemplateLexerState.CommentBody;
											result = (int)T4LexerToken.OpenComment;
										}
										else
										{
											++currentPos;
											result = (int)T4LexerToken.OpenExpr;
											DefineTemplateLanguage();
										}
									}
									catch (Exception)
									{
									}
									break;
								default:
									++currentPos;
									result = (int)T4LexerToken.OpenExpr;
									DefineTemplateLanguage();
									break;
							}
						}
						else
						{
							// A '#' at the very end of the source is consumed as an expression
							// opener.
							++currentPos;
							result = (int)T4LexerToken.OpenExpr;
							DefineTemplateLanguage();
						}
					}
					break;
			}
			return result;
		}

		protected override CsHtmlParser CreateCsParser()
		{
			return new CsT4Parser(this);
		}

		protected override VbHtmlParser CreateVbParser()
		{
			return new VbT4Parser(this);
		}

		/// <summary>
		/// Represents T4 C# version analyzer.
		/// </summary>
		protected class CsT4Parser : CsHtmlParser
		{
			public CsT4Parser(HtmlTemplateParser owner) : base(owner) {}

			/// <summary>
			/// On "#&gt;" this sets the nested state and the owner's state by the same StringStart
			/// rule as LexTag, consumes both characters and returns CloseTemplate, so control
			/// passes back to the T4 lexer.
			/// </summary>
			protected override int LexSymbol()
			{
				char c = source[currentPos];
				if (c == '#' && currentPos < source.Length - 1 && source[currentPos + 1] == '>')
				{
					if (owner.StringStart)
					{
						State = (int)HtmlCommonLexerState.TagAttrsQuot;
						owner.State = (int)HtmlCommonLexerState.TagAttrsQuot;
					}
					else
					{
						State = (int)HtmlLexerState.Body;
						owner.State = (int)HtmlLexerState.Body;
					}
					currentPos += 2;
					return (int)T4LexerToken.CloseTemplate;
				}
				return base.LexSymbol();
			}
		}

		/// <summary>
		/// Represents T4 VB version analyzer.
		/// </summary>
		protected class VbT4Parser : VbHtmlParser
		{
			public VbT4Parser(HtmlTemplateParser owner) : base(owner) {}

			/// <summary>
			/// Mirrors CsT4Parser.LexSymbol for the embedded VB parser.
			/// </summary>
			protected override int LexSymbol()
			{
				char c = source[currentPos];
				if (c == '#' && currentPos < source.Length - 1 && source[currentPos + 1] == '>')
				{
					if (owner.StringStart)
					{
						State = (int)HtmlCommonLexerState.TagAttrsQuot;
						owner.State = (int)HtmlCommonLexerState.TagAttrsQuot;
					}
					else
					{
						State = (int)HtmlLexerState.Body;
						owner.State = (int)HtmlLexerState.Body;
					}
					currentPos += 2;
					return (int)T4LexerToken.CloseTemplate;
				}
				return base.LexSymbol();
			}
		}
	}
}
