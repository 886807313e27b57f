using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Advanced
{
	/// <summary>
	/// HTML Template parser.
	/// </summary>
	[ToolboxItem(false)]
	public class HtmlTemplateParser : HtmlParser
	{
		private const string ClassBlock = "<#+";
		private const string CodeBlock = "<#";
		private const string Directive = "<#@";

		private const int LessToken = 1;
		private const int CommentStartToken = 3;
		private const int StringToken = 10;
		private const int CommentToken = 11;
		private const int FirstTemplateToken = 17;
		private const int HtmlCommentBeginToken = 21;
		private const int HtmlCommentEndToken = 22;
		private const int TemplateEndToken = 23;

		private const int DirectiveStyle = 8;

		private const int DefaultState = 0;
		private const int TagState = 1;
		private const int StringState = 5;

		private const int TagNodeType = 2;
		private const int UsingsNodeType = 2;
		private const int UsingNodeType = 3;
		private const int AttributeNodeType = 4;
		private const int AttributesNodeType = 5;
		private const int TemplateNodeType = 8;
		private const int ImportListNodeType = 9;
		private const int ImportNodeType = 10;

		/// <summary>
		/// Offset for parsing &lt;#C# code.
		/// </summary>
		protected const int CsOffset = 20;

		/// <summary>
		/// Offset for parsing &lt;#VB code.
		/// </summary>
		protected const int VbOffset = 10;

		/// <summary>
		/// Parser used to parse &lt;#CS code.
		/// </summary>
		protected CsHtmlParser csParser;

		/// <summary>
		/// Parser used to parse &lt;#VB# code.
		/// </summary>
		protected VbHtmlParser vbParser;

		/// <summary>
		/// Current template language
		/// </summary>
		protected TemplateLanguage template = TemplateLanguage.None;

		/// <summary>
		/// Parser is at begin of the string.
		/// </summary>
		protected internal bool StringStart = false;

		/// <summary>
		/// List of templates offered by code completion.
		/// </summary>
		protected IList<string> templates = new List<string>();
		private Color backCodeColor = Color.WhiteSmoke;
		private Color backDirectiveColor = Color.WhiteSmoke;
		private Color foreCommentColor = Color.Green;
		private Color backCommentColor = Color.WhiteSmoke;

		/// <summary>
		/// Creates an instance of the HtmlTemplateParser.
		/// </summary>
		public HtmlTemplateParser()
		{
			vbParser = CreateVbParser();
			csParser = CreateCsParser();
		}

		/// <summary>
		/// Gets or sets the background color of the default &lt;# # block.
		/// </summary>
		public Color BackCodeColor
		{
			get
			{
				return backCodeColor;
			}

			set
			{
				if (backCodeColor != value)
				{
					backCodeColor = value;
					Update();
				}
			}
		}

		/// <summary>
		/// Gets or sets the background color of the &lt;#@ block.
		/// </summary>
		public Color BackDirectiveColor
		{
			get
			{
				return backDirectiveColor;
			}

			set
			{
				if (backDirectiveColor != value)
				{
					backDirectiveColor = value;
					Update();
				}
			}
		}

		/// <summary>
		/// Gets or sets the foreground color of the &lt;#-- --#&gt; comments.
		/// </summary>
		public Color ForeCommentColor
		{
			get
			{
				return foreCommentColor;
			}

			set
			{
				if (foreCommentColor != value)
				{
					foreCommentColor = value;
					Update();
				}
			}
		}

		/// <summary>
		/// Gets or sets the background color of the &lt;#-- --#&gt; comments.
		/// </summary>
		public Color BackCommentColor
		{
			get
			{
				return backCommentColor;
			}

			set
			{
				if (backCommentColor != value)
				{
					backCommentColor = value;
					Update();
				}
			}
		}

		/// <summary>
		/// Gets the multiline comment indicators <c>&lt;#-- --#&gt;</c> to prefix and suffix the selected lines of text. 
		/// When more than one line of text is selected, this method returns a true result.
		/// </summary>
		/// <param name="start">Indicator to place on the start of the &lt;# ## block.</param>
		/// <param name="end">Indicator to place on the end of the &lt;# ## block.</param>
		/// <returns><b>True</b> if the multiline comment indicators are specified; <b>false</b>
		/// otherwise.</returns>
		public override bool GetMultiLineComment(out string start, out string end)
		{
			start = "<#--";
			end = "--#>";

			return true;
		}

		/// <summary>
		/// Method for Code Completion.
		/// </summary>
		/// <param name="text">Text to complete.</param>
		/// <param name="textData">Text data.</param>
		/// <param name="position">Position of completion.</param>
		/// <param name="useThread">If, True method uses thread, otherwise no.</param>
		/// <param name="e">Code completion event arguments.</param>
		public override void CodeCompletion(
			string text,
			StringItemInfo[] textData,
			Point position,
			bool useThread,
			CodeCompletionArgs e)
		{
			ISyntaxParser parser = vbParser;
			ISyntaxNode parent = GetTemplateNode(position, ref parser);
			if (parent != null)
			{
				ReparseText();

				Point pos = new Point(position.X, Math.Max(0, position.Y - parent.Range.StartPoint.Y));
				GetParserText(parser, parent);

				parser.CodeCompletion(text, textData, pos, useThread, e);

				e.StartPosition = position;
				e.DisplayPosition = position;
				e.EndPosition = position;
			}
			else
			{
				CodeCompletionType completionType = GetCompletionType(e);
				if (completionType == CodeCompletionType.AttributeValue)
				{
					e.CompletionType = completionType;
					FillTemplate(e);
				}
				else
				{
					base.CodeCompletion(text, textData, position, useThread, e);
				}
			}
		}

		/// <summary>
		/// Creates code completion repository.
		/// </summary>
		/// <returns>Code completion repository.</returns>
		public override ICodeCompletionRepository CreateRepository()
		{
			return new T4Repository(CaseSensitive, SyntaxTree);
		}

		/// <inheritdoc/>
		public override CodeCompletionType GetCompletionType(char ch)
		{
			switch (ch)
			{
				case '(':
					return CodeCompletionType.MethodParameters;
			}

			return base.GetCompletionType(ch);
		}

		/// <inheritdoc/>
		public override int ParseText(
			int state,
			int line,
			string s,
			ref int pos,
			ref int len,
			ref int token)
		{
			if (state >= CsOffset)
			{
				return csParser.ParseText(state, line, s, ref pos, ref len, ref token);
			}
			else if (state >= VbOffset)
			{
				return vbParser.ParseText(state, line, s, ref pos, ref len, ref token);
			}

			return base.ParseText(state, line, s, ref pos, ref len, ref token);
		}

		/// <inheritdoc/>
		public override void ReparseText()
		{
			template = TemplateLanguage.None;
			base.ReparseText();
		}

		/// <inheritdoc/>
		public override bool ReparseBlock(Point position)
		{
			ISyntaxParser parser = vbParser;
			ISyntaxNode node = GetTemplateNode(position, ref parser);
			if (node != null)
			{
				Reset(node.Position.Y, node.Position.X, 0);
				node.Clear();
				MoveNext();
				ParseTag(node);
			}

			return node != null;
		}

		/// <inheritdoc/>
		public override int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
		{
			StringStart = false;
			return base.ParseText(state, line, str, ref colorData);
		}

		/// <inheritdoc/>
		public override void Reset(int line, int pos, int state)
		{
			StringStart = false;
			base.Reset(line, pos, state);
		}

		/// <inheritdoc/>
		public override void ResetCodeCompletionChars()
		{
			CodeCompletionChars = SyntaxConsts.DefaultHtmlCodeCompletionChars.ToCharArray();
		}

		/// <inheritdoc/>
		public override void ResetOptions()
		{
			Options = SyntaxConsts.DefaultHtmlSyntaxOptions;
		}

		/// <summary>
		/// Registers assembly based on its reference.
		/// </summary>
		/// <param name="assembly">Assembly to register.</param>
		public virtual void RegisterAssembly(Assembly assembly)
		{
			if (CompletionRepository is T4Repository repo)
			{
				repo.RegisterAssembly(assembly);
			}
		}

		/// <summary>
		/// Registers assembly based on its name.
		/// </summary>
		/// <param name="name">Name of the assembly to register.</param>
		/// <returns>
		/// <c>true</c> if the assembly is registered; otherwise, <c>false</c>.
		/// </returns>
		public virtual bool RegisterAssembly(string name)
		{
			return CompletionRepository is T4Repository repo
				&& repo.RegisterAssembly(name);
		}

		/// <summary>
		/// Unregisters a previously registered assembly based on its reference.
		/// </summary>
		/// <param name="assembly">Assembly to unregister.</param>
		/// <param name="removeReferences">
		/// If set to <c>true</c>, updates the assembly list before unregistering.
		/// </param>
		/// <returns><c>true</c> if the assembly is unregistered; otherwise, <c>false</c>.</returns>
		public virtual bool UnregisterAssembly(Assembly assembly, bool removeReferences)
		{
			return CompletionRepository is T4Repository repo
				&& repo.UnregisterAssembly(assembly, removeReferences);
		}

		/// <summary>
		/// Unregisters a previously registered assembly based on its name.
		/// </summary>
		/// <param name="name">Name of the assembly to unregister.</param>
		/// <param name="removeReferences">
		/// If set to <c>true</c>, updates the assembly list before unregistering.
		/// </param>
		/// <returns><c>true</c> if the assembly is unregistered; otherwise, <c>false</c>.</returns>
		public virtual bool UnregisterAssembly(string name, bool removeReferences)
		{
			return CompletionRepository is T4Repository repo
				&& repo.UnregisterAssembly(name, removeReferences);
		}

		/// <inheritdoc/>
		public override bool ShouldSerializeOptions()
		{
			return Options != SyntaxConsts.DefaultHtmlSyntaxOptions;
		}

		/// <inheritdoc/>
		public override bool ShouldSerializeCodeCompletionChars()
		{
			return new string(CodeCompletionChars) != SyntaxConsts.DefaultHtmlCodeCompletionChars;
		}

		/// <summary>
		/// Creates the parser used to parse C# code blocks.
		/// </summary>
		/// <returns>C# block parser.</returns>
		protected virtual CsHtmlParser CreateCsParser()
		{
			return new CsHtmlParser(this);
		}

		/// <summary>
		/// Creates the parser used to parse VB code blocks.
		/// </summary>
		/// <returns>VB block parser.</returns>
		protected virtual VbHtmlParser CreateVbParser()
		{
			return new VbHtmlParser(this);
		}

		/// <summary>
		/// Copies a node of a block parser into the template node, shifting its positions.
		/// </summary>
		/// <param name="parent">Node to add the copy to.</param>
		/// <param name="node">Node to copy.</param>
		/// <param name="pos">Start position of the block.</param>
		protected virtual void AddTemplateNode(ISyntaxNode parent, ISyntaxNode node, Point pos)
		{
			ISyntaxNode copy = new SyntaxNode(ShiftPoint(node.Position, pos), node.Name, node.NodeType, node.Options);
			copy.Range.EndPoint = ShiftPoint(node.Range.EndPoint, pos);
			parent.AddChild(copy);

			if (node.HasAttributes)
			{
				foreach (ISyntaxAttribute attr in node.AttributeList)
					copy.AddAttribute(new SyntaxAttribute(ShiftPoint(attr.Position, pos), attr.Name, attr.Value));
			}

			if (node.HasErrors)
			{
				foreach (ISyntaxError error in node.ErrorList)
					copy.AddError(new SyntaxError(ShiftPoint(error.Position, pos), error.Name, error.Description));
			}

			if (node.HasChildren)
			{
				foreach (ISyntaxNode child in node.ChildList)
					AddTemplateNode(copy, child, pos);
			}
		}

		/// <summary>
		/// Detects the template language from the source text.
		/// </summary>
		protected void CheckTemplate()
		{
			if (source.ToLower().Contains("language=\"vb\""))
			{
				template = TemplateLanguage.Vb;
				vbParser.RegisterAllAssemblies();
			}
			else if (source.ToLower().Contains("language=\"c#\""))
			{
				template = TemplateLanguage.Cs;
				csParser.RegisterAllAssemblies();
			}
		}

		/// <summary>
		/// Sets the lexer state according to the template language.
		/// </summary>
		protected void DefineTemplateLanguage()
		{
			switch (template)
			{
				case TemplateLanguage.Cs:
					State = CsOffset;
					break;
				case TemplateLanguage.Vb:
					State = VbOffset;
					break;
			}
		}

		/// <summary>
		/// Adds the imported namespaces to the specified node.
		/// </summary>
		/// <param name="node">Node to add namespaces to.</param>
		protected void GetUsingList(ISyntaxNode node)
		{
			ISyntaxNode importList = SyntaxTree.Root.FindNode(ImportListNodeType);
			if (importList != null)
			{
				ISyntaxNode usings = new SyntaxNode(Point.Empty, string.Empty, UsingsNodeType);
				if (importList.HasChildren)
				{
					foreach (ISyntaxNode item in importList.ChildList)
					{
						usings.AddChild(new SyntaxNode(Point.Empty, item.Name.Replace("\"", string.Empty), UsingNodeType));
					}
				}

				node.AddChild(usings);
			}
		}

		/// <inheritdoc/>
		protected override bool ParseOpenTag()
		{
			ISyntaxNode node = new SyntaxNode(TokenPosition, string.Empty, TagNodeType);
			AddNode(node);
			node.AddAttribute(new SyntaxAttribute(TokenPosition, "Token", Token));
			bool result = ParseTag(node);
			UpdateUsingList(node);
			return result;
		}

		/// <inheritdoc/>
		protected override bool ParseTag(ISyntaxNode node)
		{
			bool result = true;
			MoveNext();
			bool question = TokenString == "?";
			SyntaxTree.Push(node);
			try
			{
				if (!ParseTagBody())
					result = false;
			}
			finally
			{
				SyntaxTree.Pop();
			}

			node.Range.EndPoint = prevPosition;
			if (!question && node.Range.EndPoint.Y != node.Range.StartPoint.Y)
			{
				node.AddAttribute(new SyntaxAttribute(prevPosition, SyntaxConsts.DefinitionScopeEnd, null));
			}

			return result;
		}

		/// <summary>
		/// Parses the body of a code block with the specified parser.
		/// </summary>
		/// <param name="parser">Parser for the block language.</param>
		/// <param name="startOffset">First lexer state of the block.</param>
		/// <param name="endOffset">Lexer state after the last state of the block.</param>
		/// <param name="language">Language of the block.</param>
		/// <returns><c>True</c> if the block is parsed.</returns>
		protected virtual bool ParseTemplateBody(ISyntaxParser parser, int startOffset, int endOffset, string language)
		{
			ISyntaxNode current = SyntaxTree.Current;
			MoveNext();
			Point start = prevPosition;
			while (!Eof && State >= startOffset && State < endOffset)
				MoveNext();

			parser.Strings.Clear();
			for (int i = start.Y; i <= prevPosition.Y; i++)
			{
				string s = Strings[i];
				if (i == prevPosition.Y)
					s = s.Substring(0, prevPosition.X);
				if (i == start.Y)
					s = s.Substring(start.X);
				parser.Strings.Add(s);
			}

			ISyntaxNode templateNode = new SyntaxNode(start, string.Empty, TemplateNodeType);
			templateNode.AddAttribute(new SyntaxAttribute(Point.Empty, "language", language));
			GetUsingList(templateNode);
			templateNode.AddAttribute(new SyntaxAttribute(start, SyntaxConsts.BlockScope, null));
			AddNode(templateNode);

			parser.ReparseText();
			if (parser.SyntaxTree.Root.HasChildren)
			{
				foreach (ISyntaxNode child in parser.SyntaxTree.Root.ChildList)
					AddTemplateNode(templateNode, child, start);
			}

			if (Token == TemplateEndToken)
				MoveNext();

			templateNode.Range.EndPoint = prevPosition;
			current.Range.EndPoint = prevPosition;
			return true;
		}

		/// <inheritdoc/>
		protected override void ParseToken(
			LexerProc proc, ref int pos, ref int token,
			ref int currentPos, ref int tokenPos, ref int style, ref int state)
		{
			if (State >= CsOffset)
				csParser.DoParseToken(source, proc, ref pos, ref token, ref currentPos, ref tokenPos, ref style, ref state);
			else if (State >= VbOffset)
				vbParser.DoParseToken(source, proc, ref pos, ref token, ref currentPos, ref tokenPos, ref style, ref state);
			else
				base.ParseToken(proc, ref pos, ref token, ref currentPos, ref tokenPos, ref style, ref state);
		}

		/// <summary>
		/// Shifts a position in a code block by the start position of the block.
		/// </summary>
		/// <param name="destPos">Position in the block.</param>
		/// <param name="srcPos">Start position of the block.</param>
		/// <returns>Shifted position.</returns>
		protected Point ShiftPoint(Point destPos, Point srcPos)
		{
			return new Point(destPos.X + (destPos.Y == 0 ? srcPos.X : 0), destPos.Y + srcPos.Y);
		}

		/// <summary>
		/// Adds namespaces imported by the tag to the list of imports.
		/// </summary>
		/// <param name="tagNode">Tag node.</param>
		protected void UpdateUsingList(ISyntaxNode tagNode)
		{
			ISyntaxNode importList = SyntaxTree.Root.FindNode(ImportListNodeType);
			if (importList == null)
			{
				importList = new SyntaxNode(Point.Empty, string.Empty, ImportListNodeType);
				SyntaxTree.Root.AddChild(importList);
			}

			ISyntaxNode attributes = tagNode.FindNode(AttributesNodeType);
			if (attributes != null && attributes.HasChildren)
			{
				foreach (ISyntaxNode item in attributes.ChildList)
				{
					if (item.NodeType == AttributeNodeType && item.Name == "namespace")
					{
						foreach (ISyntaxAttribute attr in item.AttributeList)
						{
							if (attr.Name == XmlNodeType.Text.ToString())
							{
								string name = attr.Value.ToString();
								importList.AddChild(new SyntaxNode(TokenPosition, name, ImportNodeType));
							}
						}
					}
				}
			}
		}

		/// <inheritdoc/>
		protected override int LexString()
		{
			if (StringStart)
			{
				currentPos++;
				State = TagState;
				StringStart = false;
				return StringToken;
			}

			return base.LexString();
		}

		/// <inheritdoc/>
		protected override int LexStringEnd(char endChar)
		{
			StringStart = true;
			int n = source.Length;
			while (currentPos < n)
			{
				if (source[currentPos] == endChar)
				{
					currentPos++;
					if (currentPos < n && endChar == '"' && source[currentPos] == '"')
					{
						currentPos++;
					}
					else
					{
						State = TagState;
						StringStart = false;
						return StringToken;
					}
				}
				else
				{
					if (source.Substring(currentPos).StartsWith(CodeBlock))
					{
						State = TagState;
						return StringToken;
					}

					currentPos++;
				}
			}

			if (endChar == '"')
				State = StringState;

			return StringToken;
		}

		/// <inheritdoc/>
		protected override int LexComment()
		{
			currentPos++;
			return CommentStartToken;
		}

		/// <inheritdoc/>
		protected override int LexCommentEnd()
		{
			int result = CommentToken;

			int n = source.Length;
			int cur = currentPos;
			if (currentPos >= n)
			{
				currentPos++;
			}
			else
			{
				while (currentPos < n)
				{
					if (currentPos < (n - 3) && source[currentPos] == '-' && source[currentPos + 1] == '-' &&
						source[currentPos + 2] == '#' && source[currentPos + 3] == '>')
					{
						if (cur != currentPos)
							return CommentToken;

						currentPos += 4;
						result = HtmlCommentEndToken;
						State = DefaultState;
						break;
					}

					currentPos++;
				}
			}

			return result;
		}

		/// <summary>
		/// Fills in the template for code completion.
		/// </summary>
		/// <param name="e">Code completion event argument.</param>
		protected virtual void FillTemplate(CodeCompletionArgs e)
		{
			IListMembers m = new ListMembers();
			m.ShowDescriptions = true;
			m.ShowResults = false;
			m.ShowQualifiers = false;
			m.UseHtmlFormatting = false;

			foreach (string name in templates)
			{
				IListMember item = m.AddListMember();
				item.Name = name;
			}

			e.Interval = SyntaxConsts.DefaultCompletionDelay;
			e.EndPosition = e.StartPosition;
			e.StartPosition = new Point(e.StartPosition.X - 1, e.StartPosition.Y);
			m.ClosePopup += DoClosePopup;
			e.NeedShow = m.Count > 0;
			e.Provider = m;
			e.ToolTip = false;
		}

		/// <inheritdoc/>
		protected override LexerState GetLexerState(int state)
		{
			if (State >= CsOffset)
			{
				return csParser.GetState(state);
			}
			else if (State >= VbOffset)
			{
				return vbParser.GetState(state);
			}

			return base.GetLexerState(state);
		}

		/// <inheritdoc/>
		protected override int GetLexerStyle(int token)
		{
			if (token >= FirstTemplateToken && token <= TemplateEndToken)
				return DirectiveStyle;

			return base.GetLexerStyle(token);
		}

		/// <summary>
		/// Copies the lines of the template node to the specified parser.
		/// </summary>
		/// <param name="parser">Parser to receive the text.</param>
		/// <param name="node">Template node.</param>
		protected virtual void GetParserText(ISyntaxParser parser, ISyntaxNode node)
		{
			parser.Strings.Clear();

			for (int i = node.Range.StartPoint.Y; i <= node.Range.EndPoint.Y; i++)
			{
				string s = Strings[i];
				parser.Strings.Add(s);
			}
		}

		/// <summary>
		/// Gets the template node at the specified position.
		/// </summary>
		/// <param name="position">Position in syntax tree.</param>
		/// <param name="parser">Parser associated with the template node.</param>
		/// <returns>Node.</returns>
		protected ISyntaxNode GetTemplateNode(Point position, ref ISyntaxParser parser)
		{
			ISyntaxNode node = GetNodeAt(position);

			while (node != null)
			{
				if (IsTemplateNode(node))
				{
					ISyntaxAttribute a = node.FindAttribute("language");
					if (a != null)
					{
						switch (a.Value.ToString())
						{
							case "CS":
								parser = csParser;
								break;
							case "VB":
								parser = vbParser;
								break;
						}
					}

					break;
				}

				node = node.Parent;
			}

			return node;
		}

		/// <inheritdoc/>
		protected override void InitStyles()
		{
			AddStyle(
				StringConsts.IdentsInternalName,
				SyntaxConsts.DefaultIndentsForeColor);
			AddStyle(
				StringConsts.NumbersInternalName,
				SyntaxConsts.DefaultNumbersForeColor);
			AddStyle(
				StringConsts.ReswordsInternalName,
				SyntaxConsts.DefaultReswordForeColor);
			AddStyle(
				StringConsts.CommentsInternalName,
				foreCommentColor,
				backCommentColor,
				LexFontStyle.None,
				true);
			AddStyle(
				StringConsts.XMLCommentsInternalName,
				SyntaxConsts.DefaultXmlCommentsForeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.SymbolsInternalName,
				SyntaxConsts.DefaultSymbolForeColor);
			AddStyle(
				StringConsts.WhiteSpaceInternalName,
				Color.Empty);
			AddStyle(
				StringConsts.StringsInternalName,
				SyntaxConsts.DefaultStringsForeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.DirectivesInternalName,
				Color.Black,
				backDirectiveColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.HTMLParamsInternalName,
				SyntaxConsts.DefaultHtmlParamsForeColor);
			AddStyle(
			   StringConsts.SyntaxErrorsInternalName,
			   SyntaxConsts.DefaultSyntaxErrorsForeColor);
			AddStyle(
			   StringConsts.CodeSnippetsInternalName,
			   Color.Black,
			   SyntaxConsts.DefaultCodeSnippetBackColor,
			   LexFontStyle.None,
			   false);

			AddStyle(
				StringConsts.IdentsInternalName + "VB",
				SyntaxConsts.DefaultIndentsForeColor,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.NumbersInternalName,
				SyntaxConsts.DefaultNumbersForeColor,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.ReswordsInternalName,
				SyntaxConsts.DefaultReswordForeColor,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.CommentsInternalName,
				SyntaxConsts.DefaultCommentsForeColor,
				backCodeColor,
				LexFontStyle.None,
				true);
			AddStyle(
				StringConsts.XMLCommentsInternalName,
				SyntaxConsts.DefaultXmlCommentsForeColor,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.SymbolsInternalName,
				SyntaxConsts.DefaultSymbolForeColor,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.WhiteSpaceInternalName,
				Color.Empty,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.StringsInternalName,
				SyntaxConsts.DefaultStringsForeColor,
				backCodeColor,
				LexFontStyle.None,
				true);
			AddStyle(
				StringConsts.DirectivesInternalName,
				Color.Black,
				backDirectiveColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.HTMLParamsInternalName,
				SyntaxConsts.DefaultHtmlParamsForeColor,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
			   StringConsts.SyntaxErrorsInternalName,
			   SyntaxConsts.DefaultSyntaxErrorsForeColor,
			   backCodeColor,
			   LexFontStyle.None,
			   false);
			AddStyle(
			   StringConsts.CodeSnippetsInternalName,
			   Color.Black,
			   SyntaxConsts.DefaultCodeSnippetBackColor,
			   LexFontStyle.None,
			   false);

			AddStyle(
				StringConsts.IdentsInternalName + "C#",
				SyntaxConsts.DefaultIndentsForeColor,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.NumbersInternalName,
				SyntaxConsts.DefaultNumbersForeColor,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.ReswordsInternalName,
				SyntaxConsts.DefaultReswordForeColor,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.CommentsInternalName,
				SyntaxConsts.DefaultCommentsForeColor,
				backCodeColor,
				LexFontStyle.None,
				true);
			AddStyle(
				StringConsts.XMLCommentsInternalName,
				SyntaxConsts.DefaultXmlCommentsForeColor,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.SymbolsInternalName,
				SyntaxConsts.DefaultSymbolForeColor,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.WhiteSpaceInternalName,
				Color.Empty,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.StringsInternalName,
				SyntaxConsts.DefaultStringsForeColor,
				backCodeColor,
				LexFontStyle.None,
				true);
			AddStyle(
				StringConsts.DirectivesInternalName,
				Color.Black,
				backDirectiveColor,
				LexFontStyle.None,
				false);
			AddStyle(
				StringConsts.HTMLParamsInternalName,
				SyntaxConsts.DefaultHtmlParamsForeColor,
				backCodeColor,
				LexFontStyle.None,
				false);
			AddStyle(
			   StringConsts.SyntaxErrorsInternalName,
			   SyntaxConsts.DefaultSyntaxErrorsForeColor,
			   backCodeColor,
			   LexFontStyle.None,
			   false);
			AddStyle(
			   StringConsts.CodeSnippetsInternalName,
			   Color.Black,
			   SyntaxConsts.DefaultCodeSnippetBackColor,
			   LexFontStyle.None,
			   false);
		}

		/// <summary>
		/// Determines whether node is template node.
		/// </summary>
		/// <param name="node">Node to check.</param>
		/// <returns><c>True</c> if node is template node, otherwise, <c>False</c>.</returns>
		protected virtual bool IsTemplateNode(ISyntaxNode node)
		{
			return node.NodeType == TemplateNodeType;
		}

		private void DoClosePopup(object sender, ClosingEventArgs e)
		{
			if (e.Accepted)
			{
				if (IsTemplate(e.Text, out string endTag))
				{
					e.Text += string.Format(" {0} {1}", SyntaxConsts.DefaultCaretSymbol, endTag);
				}
			}
		}

		private bool IsTemplate(string text, out string suffix)
		{
			suffix = text.StartsWith("<#--") ? "--#>" : "#>";

			return text.StartsWith(CodeBlock);
		}

		/// <summary>
		/// VB Repository extended.
		/// </summary>
		public class VbRepositoryEx : VbRepository
		{
			private ICodeCompletionRepository owner = null;

			/// <summary>
			/// Constructs an instance of the VbRepositoryEx.
			/// </summary>
			/// <param name="owner">Owner of the repository.</param>
			/// <param name="caseSensitive">If <c>true</c>, case sensitive.</param>
			/// <param name="syntaxTree">Syntax tree.</param>
			public VbRepositoryEx(ICodeCompletionRepository owner, bool caseSensitive, ISyntaxTree syntaxTree)
				: base(caseSensitive, syntaxTree)
			{
				this.owner = owner;
			}

			/// <summary>
			/// Gets registered object by object name.
			/// </summary>
			/// <param name="name">Name of object to get.</param>
			/// <returns>Registered object.</returns>
			public override object GetRegisteredObject(string name)
			{
				object ret = base.GetRegisteredObject(name);
				if (ret == null && owner is T4Repository)
					ret = ((T4Repository)owner).GetRegisteredObject(name);

				return ret;
			}

			/// <summary>
			/// Gets registered type by type name.
			/// </summary>
			/// <param name="name">Name of type to get.</param>
			/// <returns>Registered type.</returns>
			public override object GetRegisteredType(string name)
			{
				object ret = base.GetRegisteredType(name);
				if (ret == null && owner is T4Repository)
					ret = ((T4Repository)owner).GetRegisteredType(name);

				return ret;
			}

			/// <summary>
			/// Gets type by type name.
			/// </summary>
			/// <param name="type">Type to get.</param>
			/// <returns>Type.</returns>
			public override object GetTypeByName(string type)
			{
				if (type == null || type == string.Empty)
					return null;

				object ret = GetRegisteredType(type);

				if (ret != null)
					return ret;

				ret = NetTypes.GetTypeByName(FixupArrayType(type), Assemblies, CaseSensitive);

				if (ret == null && owner is T4Repository)
					ret = NetTypes.GetTypeByName(FixupArrayType(type), ((T4Repository)owner).Assemblies, CaseSensitive);

				return ret;
			}

			/// <summary>
			/// Gets list of the available namespaces.
			/// </summary>
			/// <returns>List of the namespaces.</returns>
			protected virtual IList<INetNamespace> GetNamespacesInternal()
			{
				IList<INetNamespace> ret = base.GetNamespaces();

				if (owner is T4Repository t4Repository)
				{
					foreach (string s in NetTypes.GetNamespaces(t4Repository.Assemblies.ToArray()))
						ret.Add(new NetNamespace(s, true));
				}

				return ret;
			}

			/// <inheritdoc/>
			protected override IList<INetNamespace> GetNamespaces()
			{
				return GetNamespacesInternal();
			}

			/// <inheritdoc/>
			protected override IList<INetNamespace> GetNamespaces(ISyntaxNode node, bool system, bool all)
			{
				return GetNamespacesInternal();
			}
		}

		/// <summary>
		/// C# Repository extended.
		/// </summary>
		public class CsRepositoryEx : CsRepository
		{
			private ICodeCompletionRepository owner = null;

			/// <summary>
			/// Constructs an instance of the CsRepositoryEx.
			/// </summary>
			/// <param name="owner">Owner of the repository.</param>
			/// <param name="caseSensitive">If <c>true</c>, case sensitive.</param>
			/// <param name="syntaxTree">Syntax tree.</param>
			public CsRepositoryEx(ICodeCompletionRepository owner, bool caseSensitive, ISyntaxTree syntaxTree)
				: base(caseSensitive, syntaxTree)
			{
				this.owner = owner;
			}

			/// <summary>
			/// Gets registered object by object name.
			/// </summary>
			/// <param name="name">Name of object to get.</param>
			/// <returns>Registered object.</returns>
			public override object GetRegisteredObject(string name)
			{
				object ret = base.GetRegisteredObject(name);
				if (ret == null && owner is T4Repository)
					ret = ((T4Repository)owner).GetRegisteredObject(name);

				return ret;
			}

			/// <summary>
			/// Gets registered type by type name.
			/// </summary>
			/// <param name="name">Name of type to get.</param>
			/// <returns>Registered type.</returns>
			public override object GetRegisteredType(string name)
			{
				object ret = base.GetRegisteredType(name);
				if (ret == null && owner is T4Repository)
					ret = ((T4Repository)owner).GetRegisteredType(name);

				return ret;
			}

			/// <summary>
			/// Gets type by type name.
			/// </summary>
			/// <param name="type">Type to get.</param>
			/// <returns>Type.</returns>
			public override object GetTypeByName(string type)
			{
				if (type == null || type == string.Empty)
					return null;

				object ret = GetRegisteredType(type);

				if (ret != null)
					return ret;

				ret = NetTypes.GetTypeByName(FixupArrayType(type), Assemblies, CaseSensitive);

				if (ret == null && owner is T4Repository)
					ret = NetTypes.GetTypeByName(FixupArrayType(type), ((T4Repository)owner).Assemblies, CaseSensitive);

				return ret;
			}

			/// <summary>
			/// Gets list of the available namespaces.
			/// </summary>
			/// <returns>List of the namespaces.</returns>
			protected virtual IList<INetNamespace> GetNamespacesInternal()
			{
				IList<INetNamespace> ret = base.GetNamespaces();

				if (owner is T4Repository t4Repository)
				{
					foreach (string s in NetTypes.GetNamespaces(t4Repository.Assemblies.ToArray()))
						ret.Add(new NetNamespace(s, true));
				}

				return ret;
			}

			/// <inheritdoc/>
			protected override IList<INetNamespace> GetNamespaces()
			{
				return GetNamespacesInternal();
			}

			/// <inheritdoc/>
			protected override IList<INetNamespace> GetNamespaces(ISyntaxNode node, bool system, bool all)
			{
				return GetNamespacesInternal();
			}
		}

		/// <summary>
		/// VB HTML template parser.
		/// </summary>
		protected class VbHtmlParser : VbParser
		{
			private const int StyleOffset = 12;

			private const int StateHtmlComment = 6;

			private const int HtmlCommentToken = 230;
			/// <summary>
			/// Parser owner.
			/// </summary>
			protected HtmlTemplateParser owner;

			/// <summary>
			/// HTML comment lexer procedure.
			/// </summary>
			protected LexerProc lexHtmlCommentProc;

			/// <summary>
			/// HTML comment end lexer procedure.
			/// </summary>
			protected LexerProc lexHtmlCommentEndProc;

			/// <summary>
			/// Comment end lexer procedure.
			/// </summary>
			protected LexerProc lexCommentEndProc;

			/// <summary>
			/// Constructs an instance of the VbHtmlParser.
			/// </summary>
			/// <param name="owner">Template parser.</param>
			public VbHtmlParser(HtmlTemplateParser owner)
			{
				this.owner = owner;

				Strings = new StringList();
			}

			/// <inheritdoc/>
			public override void Reset()
			{
				base.Reset();
				State = VbOffset;
			}

			/// <inheritdoc/>
			public override ICodeCompletionRepository CreateRepository()
			{
				IReflectionRepository repository = new VbRepositoryEx(owner.CompletionRepository, CaseSensitive, SyntaxTree);

				if ((Options & SyntaxOptions.CreateDefaultItems) > 0)
				{
					repository.RegisterDefaultAssemblies();
					RegisterDefaultItems(repository);
				}

				return repository;
			}

			/// <inheritdoc/>
			public override void RegisterDefaultItems(IReflectionRepository repository)
			{
				RegisterDefaultTypes(repository);
				RegisterDefaultSnippets(repository);
			}

			/// <inheritdoc/>
			public override void RegisterDefaultTypes(IReflectionRepository repository)
			{
				repository.RegisterType("Boolean", typeof(bool));
				repository.RegisterType("Byte", typeof(byte));
				repository.RegisterType("Char", typeof(char));
				repository.RegisterType("Date", typeof(DateTime));
				repository.RegisterType("Decimal", typeof(decimal));
				repository.RegisterType("Double", typeof(double));
				repository.RegisterType("Single", typeof(float));
				repository.RegisterType("Integer", typeof(int));
				repository.RegisterType("Long", typeof(long));
				repository.RegisterType("Object", typeof(object));
				repository.RegisterType("Short", typeof(short));
				repository.RegisterType("String", typeof(string));
				repository.RegisterType("__enum", typeof(Enum));

				InitGlobalModules(repository);
			}

			/// <inheritdoc/>
			public override void RegisterDefaultSnippets(IReflectionRepository repository)
			{
				repository.RegisterSnippet("Int16", false);
				repository.RegisterSnippet("Int32", false);
				repository.RegisterSnippet("Int64", false);
				repository.RegisterSnippet("SByte", false);
				repository.RegisterSnippet("Single", false);
				repository.RegisterSnippet("UInt16", false);
				repository.RegisterSnippet("UInt32", false);
				repository.RegisterSnippet("UInt64", false);
				repository.RegisterSnippet("UInteger", false);
				repository.RegisterSnippet("ULong", false);
				repository.RegisterSnippet("UShort", false);

				repository.RegisterSnippet("#Const", true);
				repository.RegisterSnippet("#Else", true);
				repository.RegisterSnippet("#ElseIf", true);
				repository.RegisterSnippet("#End If", true);
				repository.RegisterSnippet("#End Region", true);
				repository.RegisterSnippet("#If", true);
				repository.RegisterSnippet("#Region", true);
				repository.RegisterSnippet("AddHandler", true);
				repository.RegisterSnippet("AddressOf", true);
				repository.RegisterSnippet("Alias", true);
				repository.RegisterSnippet("And", true);
				repository.RegisterSnippet("AndAlso", true);
				repository.RegisterSnippet("As", true);
				repository.RegisterSnippet("ByRef", true);
				repository.RegisterSnippet("ByVal", true);
				repository.RegisterSnippet("Class", true);
				repository.RegisterSnippet("Const", true);
				repository.RegisterSnippet("Declare", true);
				repository.RegisterSnippet("Default", true);
				repository.RegisterSnippet("Delegate", true);
				repository.RegisterSnippet("Dim", true);
				repository.RegisterSnippet("End", true);
				repository.RegisterSnippet("End AddHandler", true);
				repository.RegisterSnippet("End Class", true);
				repository.RegisterSnippet("End Enum", true);
				repository.RegisterSnippet("End Event", true);
				repository.RegisterSnippet("End Function", true);
				repository.RegisterSnippet("End Get", true);
				repository.RegisterSnippet("End Interface", true);
				repository.RegisterSnippet("End Module", true);
				repository.RegisterSnippet("End Namespace", true);
				repository.RegisterSnippet("End Operator", true);
				repository.RegisterSnippet("End Property", true);
				repository.RegisterSnippet("End RaiseEvent", true);
				repository.RegisterSnippet("End RemoveHandler", true);
				repository.RegisterSnippet("End Set", true);
				repository.RegisterSnippet("End Structure", true);
				repository.RegisterSnippet("End Sub", true);
				repository.RegisterSnippet("Enum", true);
				repository.RegisterSnippet("Event", true);
				repository.RegisterSnippet("Friend", true);
				repository.RegisterSnippet("Function", true);
				repository.RegisterSnippet("Get", true);
				repository.RegisterSnippet("GetType", true);
				repository.RegisterSnippet("Handles", true);
				repository.RegisterSnippet("Implements", true);
				repository.RegisterSnippet("Imports", true);
				repository.RegisterSnippet("In", true);
				repository.RegisterSnippet("Inherits", true);
				repository.RegisterSnippet("Interface", true);
				repository.RegisterSnippet("Is", true);
				repository.RegisterSnippet("IsNot", true);
				repository.RegisterSnippet("Let", true);
				repository.RegisterSnippet("Lib", true);
				repository.RegisterSnippet("Like", true);
				repository.RegisterSnippet("Mid", true);
				repository.RegisterSnippet("Mod", true);
				repository.RegisterSnippet("Module", true);
				repository.RegisterSnippet("MustInherit", true);
				repository.RegisterSnippet("MustOverride", true);
				repository.RegisterSnippet("Namespace", true);
				repository.RegisterSnippet("New", true);
				repository.RegisterSnippet("Not", true);
				repository.RegisterSnippet("Nothing", true);
				repository.RegisterSnippet("NotInheritable", true);
				repository.RegisterSnippet("NotOverridable", true);
				repository.RegisterSnippet("On", true);
				repository.RegisterSnippet("Of", true);
				repository.RegisterSnippet("Operator", true);
				repository.RegisterSnippet("Option", true);
				repository.RegisterSnippet("Optional", true);
				repository.RegisterSnippet("Or", true);
				repository.RegisterSnippet("OrElse", true);
				repository.RegisterSnippet("Overrides", true);
				repository.RegisterSnippet("Overridable", true);
				repository.RegisterSnippet("ParamArray", true);
				repository.RegisterSnippet("Partial", true);
				repository.RegisterSnippet("Private", true);
				repository.RegisterSnippet("Property", true);
				repository.RegisterSnippet("Protected", true);
				repository.RegisterSnippet("Protected Friend", true);
				repository.RegisterSnippet("Public", true);
				repository.RegisterSnippet("RaiseEvent", true);
				repository.RegisterSnippet("ReadOnly", true);
				repository.RegisterSnippet("RemoveHandler", true);
				repository.RegisterSnippet("Select", true);
				repository.RegisterSnippet("Set", true);
				repository.RegisterSnippet("Shadows", true);
				repository.RegisterSnippet("Shared", true);
				repository.RegisterSnippet("Static", true);
				repository.RegisterSnippet("Structure", true);
				repository.RegisterSnippet("Sub", true);
				repository.RegisterSnippet("TypeOf", true);
				repository.RegisterSnippet("With", true);
				repository.RegisterSnippet("WithEvents", true);
				repository.RegisterSnippet("WriteOnly", true);
				repository.RegisterSnippet("Xor", true);
			}

			/// <summary>
			/// Parses tokens.
			/// </summary>
			public void DoParseToken(
				string source, LexerProc proc, ref int pos, ref int token,
				ref int currentPos, ref int tokenPos, ref int style, ref int state)
			{
				this.source = source;
				ParseToken(proc, ref pos, ref token, ref currentPos, ref tokenPos, ref style, ref state);
			}

			/// <summary>
			/// Returns current state.
			/// </summary>
			/// <param name="state">Current state.</param>
			/// <returns>Current lexer state.</returns>
			public SyntaxParser.LexerState GetState(int state)
			{
				return GetLexerState(state);
			}

			/// <inheritdoc/>
			public override bool ReparseBlock(ref Point position, string text, out ISyntaxNode node, CodeCompletionType completionType)
			{
				return base.ReparseBlock(ref position, text, out node, completionType);
			}

			/// <inheritdoc/>
			protected override int GetLexerStyle(int token)
			{
				if (token >= HtmlCommentBeginToken && token <= TemplateEndToken)
					return StyleOffset + DirectiveStyle;

				return StyleOffset + base.GetLexerStyle(token);
			}

			/// <inheritdoc/>
			protected override void InitLexer()
			{
				base.InitLexer();

				lexHtmlCommentProc = new LexerProc(LexHtmlComment);
				lexHtmlCommentEndProc = new LexerProc(LexHtmlCommentEnd);

				RegisterLexerProc(VbOffset, lexWhitespaceProc);
				RegisterLexerProc(VbOffset, '!', 'ÿ', lexSymbolProc);
				RegisterLexerProc(VbOffset, 'a', 'z', lexIdentifierProc);
				RegisterLexerProc(VbOffset, 'A', 'Z', lexIdentifierProc);
				RegisterLexerProc(VbOffset, '_', lexIdentifierProc);
				RegisterLexerProc(VbOffset, '[', lexIdentifierProc);
				RegisterLexerProc(VbOffset, '0', '9', lexNumberProc);
				RegisterLexerProc(VbOffset, new char[] { '.', '&' }, lexNumberProc);
				RegisterLexerProc(VbOffset, new char[] { '+', '-' }, lexSymbolProc);
				RegisterLexerProc(VbOffset, '"', lexStringProc);
				RegisterLexerProc(VbOffset, '<', lexHtmlCommentProc);
				RegisterLexerProc(VbOffset + StateHtmlComment, lexHtmlCommentEndProc);
				RegisterLexerProc(VbOffset, new char[] { '\'', 'r', 'R' }, lexCommentProc);
				RegisterLexerProc(VbOffset, '#', lexDefineProc);
				RegisterLexerProc(VbOffset, '#', lexSymbolProc);
			}

			/// <summary>
			/// Lexes HTML comment.
			/// </summary>
			/// <returns>Lexer token.</returns>
			protected virtual int LexHtmlComment()
			{
				currentPos++;
				if (source.Length > currentPos + 2 && source[currentPos] == '#' &&
					source[currentPos + 1] == '-' && source[currentPos + 2] == '-')
				{
					currentPos += 3;
					State = VbOffset + StateHtmlComment;
					owner.State = VbOffset + StateHtmlComment;
					return HtmlCommentBeginToken;
				}
				else
				{
					return LessToken;
				}
			}

			/// <summary>
			/// Lexes HTML comment end block.
			/// </summary>
			/// <returns>Lexer token.</returns>
			protected virtual int LexHtmlCommentEnd()
			{
				int result = HtmlCommentToken;

				int n = source.Length;
				int cur = currentPos;
				if (currentPos >= n)
				{
					currentPos++;
				}
				else
				{
					while (currentPos < n)
					{
						if (currentPos < (n - 3) && source[currentPos] == '-' && source[currentPos + 1] == '-' &&
							source[currentPos + 2] == '#' && source[currentPos + 3] == '>')
						{
							if (cur != currentPos)
								return HtmlCommentToken;

							currentPos += 4;
							result = HtmlCommentEndToken;
							State = VbOffset;
							owner.State = VbOffset;
							break;
						}

						currentPos++;
					}
				}

				return result;
			}
		}

		/// <summary>
		/// C# HTML template parser.
		/// </summary>
		protected class CsHtmlParser : CsParser
		{
			private const int StyleOffset = 24;

			private const int StateComment = 3;

			private const int StateDefine = 5;

			private const int StateHtmlComment = 6;

			private const int HtmlCommentToken = 164;
			/// <summary>
			/// Parser owner.
			/// </summary>
			protected HtmlTemplateParser owner;

			/// <summary>
			/// HTML comment lexer procedure.
			/// </summary>
			protected LexerProc lexHtmlCommentProc;

			/// <summary>
			/// HTML comment end lexer procedure.
			/// </summary>
			protected LexerProc lexHtmlCommentEndProc;

			/// <summary>
			/// Constructs an instance of the CsHtmlParser.
			/// </summary>
			/// <param name="owner">Template parser.</param>
			public CsHtmlParser(HtmlTemplateParser owner)
			{
				this.owner = owner;

				Strings = new StringList();
			}

			/// <inheritdoc/>
			public override void Reset()
			{
				base.Reset();
				State = CsOffset;
			}

			/// <summary>
			/// Parses tokens.
			/// </summary>
			public void DoParseToken(
				string source, LexerProc proc, ref int pos, ref int token,
				ref int currentPos, ref int tokenPos, ref int style, ref int state)
			{
				this.source = source;
				ParseToken(proc, ref pos, ref token, ref currentPos, ref tokenPos, ref style, ref state);
			}

			/// <summary>
			/// Returns current state.
			/// </summary>
			/// <param name="state">Current state.</param>
			/// <returns>Current lexer state.</returns>
			public SyntaxParser.LexerState GetState(int state)
			{
				return GetLexerState(state);
			}

			/// <inheritdoc/>
			public override bool ReparseBlock(ref Point position, string text, out ISyntaxNode node, CodeCompletionType completionType)
			{
				return base.ReparseBlock(ref position, text, out node, completionType);
			}

			/// <inheritdoc/>
			protected override int GetLexerStyle(int token)
			{
				if (token >= HtmlCommentBeginToken && token <= TemplateEndToken)
					return StyleOffset + DirectiveStyle;

				return StyleOffset + base.GetLexerStyle(token);
			}

			/// <inheritdoc/>
			protected override void InitLexer()
			{
				base.InitLexer();

				lexHtmlCommentProc = new LexerProc(LexHtmlComment);
				lexHtmlCommentEndProc = new LexerProc(LexHtmlCommentEnd);

				RegisterLexerProc(CsOffset, lexWhitespaceProc);
				RegisterLexerProc(CsOffset, '!', 'ÿ', lexSymbolProc);
				RegisterLexerProc(CsOffset, 'a', 'z', lexIdentifierProc);
				RegisterLexerProc(CsOffset, 'A', 'Z', lexIdentifierProc);
				RegisterLexerProc(CsOffset, '_', lexIdentifierProc);
				RegisterLexerProc(CsOffset, '0', '9', lexNumberProc);
				RegisterLexerProc(CsOffset, new char[] { '+', '-' }, lexSymbolProc);
				RegisterLexerProc(CsOffset, new char[] { '@', '"', '\'' }, lexStringProc);
				RegisterLexerProc(CsOffset, '<', lexHtmlCommentProc);
				RegisterLexerProc(CsOffset, '/', lexCommentProc);
				RegisterLexerProc(CsOffset, '#', lexDefineProc);
				RegisterLexerProc(CsOffset + StateDefine, lexStringEndProc);
				RegisterLexerProc(CsOffset + StateComment, lexCommentEndProc);
				RegisterLexerProc(CsOffset + StateHtmlComment, lexHtmlCommentEndProc);
				RegisterLexerProc(CsOffset + StateDefine, lexWhitespaceProc);
				RegisterLexerProc(CsOffset + StateDefine, '!', 'ÿ', lexSymbolProc);
				RegisterLexerProc(CsOffset + StateDefine, 'a', 'z', lexDefineIdentifierProc);
				RegisterLexerProc(CsOffset + StateDefine, 'A', 'Z', lexDefineIdentifierProc);
				RegisterLexerProc(CsOffset + StateDefine, new char[] { '_', '\\' }, lexDefineIdentifierProc);
				RegisterLexerProc(CsOffset + StateDefine, '0', '9', lexNumberProc);
				RegisterLexerProc(CsOffset + StateDefine, new char[] { '+', '-' }, lexSymbolProc);
				RegisterLexerProc(CsOffset + StateDefine, new char[] { '"', '\'' }, lexDefineStringProc);
				RegisterLexerProc(CsOffset, '#', lexSymbolProc);
			}

			/// <summary>
			/// Lexes HTML comment.
			/// </summary>
			/// <returns>Lexer token.</returns>
			protected virtual int LexHtmlComment()
			{
				currentPos++;
				if (source.Length > currentPos + 2 && source[currentPos] == '#' &&
					source[currentPos + 1] == '-' && source[currentPos + 2] == '-')
				{
					currentPos += 3;
					State = CsOffset + StateHtmlComment;
					owner.State = CsOffset + StateHtmlComment;
					return HtmlCommentBeginToken;
				}
				else
				{
					return LessToken;
				}
			}

			/// <summary>
			/// Lexes HTML comment end block.
			/// </summary>
			/// <returns>Lexer token.</returns>
			protected virtual int LexHtmlCommentEnd()
			{
				int result = HtmlCommentToken;

				int n = source.Length;
				int cur = currentPos;
				if (currentPos >= n)
				{
					currentPos++;
				}
				else
				{
					while (currentPos < n)
					{
						if (currentPos < (n - 3) && source[currentPos] == '-' && source[currentPos + 1] == '-' &&
							source[currentPos + 2] == '#' && source[currentPos + 3] == '>')
						{
							if (cur != currentPos)
								return HtmlCommentToken;

							currentPos += 4;
							result = HtmlCommentEndToken;
							State = CsOffset;
							owner.State = CsOffset;
							break;
						}

						currentPos++;
					}
				}

				return result;
			}

			/// <inheritdoc/>
			protected override IReflectionRepository InternalCreateRepository()
			{
				return new CsRepositoryEx(owner.CompletionRepository, CaseSensitive, SyntaxTree);
			}
		}
	}
}
