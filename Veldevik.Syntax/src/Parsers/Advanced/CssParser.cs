using System;
using System.Drawing;

using Veldevik.Common;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Represents a CSS2 syntax parser.
    /// </summary>
    public class CssParser : SyntaxParser
    {
        /// <summary>
        /// <see cref="SyntaxParser.Styles"/> index of property name style.
        /// </summary>
        private const int PropertyNameStyle = 12;

        /// <summary>
        /// <see cref="SyntaxParser.Styles"/> index of property value style.
        /// </summary>
        private const int PropertyValueStyle = 13;

        /// <summary>
        /// <see cref="SyntaxParser.Styles"/> index of identifier style.
        /// </summary>
        private const int IdentifierStyle = 14;

        /// <summary>
        /// Holds the last position analyzed.
        /// </summary>
        protected Point prevPosition;

        /// <summary>
        /// Current nesting level.
        /// </summary>
        private int nestingLevel;

        /// <summary>
        /// Lexer procedure for symbols.
        /// </summary>
        protected LexerProc lexSymbolProc;

        /// <summary>
        /// Lexer procedure for spaces.
        /// </summary>
        protected LexerProc lexWhitespaceProc;

        /// <summary>
        /// Lexer procedure for identifiers.
        /// </summary>
        protected LexerProc lexIdentifierProc;

        /// <summary>
        /// Lexer procedure for strings.
        /// </summary>
        protected LexerProc lexStringProc;

        /// <summary>
        /// Lexer procedure for the end of strings.
        /// </summary>
        protected LexerProc lexStringEndProc;

        /// <summary>
        /// Lexer procedure for comments.
        /// </summary>
        protected LexerProc lexCommentProc;

        /// <summary>
        /// Lexer procedure for the end of comments.
        /// </summary>
        protected LexerProc lexCommentEndProc;

        /// <summary>
        /// Lexer procedure for properties.
        /// </summary>
        protected LexerProc lexPropertyProc;

        /// <summary>
        /// Lexer procedure for property values.
        /// </summary>
        protected LexerProc lexPropertyValueProc;
    
        /// <summary>
        /// Normal state, entered on startup and after closing '}' below level 0.
        /// </summary>
        protected int stateNormal = 0;
        
        /// <summary>
        /// Entered when reading a property name.
        /// </summary>
        protected int stateProperty = 1;
    
        /// <summary>
        /// Entered when reading a property value.
        /// </summary>
        protected int statePropertyValue = 2;
    
        /// <summary>
        /// Entered when reading a comment.
        /// </summary>
        protected int stateComment = 3;

        /// <summary>
        /// Entered when reading a string.
        /// </summary>
        protected int stateString = 4;

        /// <summary>
        /// Previous state. Set on entering a comment state.
        /// </summary>
        private int prevState = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="CssParser"/> class.
        /// </summary>
        public CssParser()
        {
        }
      
        /// <inheritdoc/>
        public override void ReparseText()
        {
            this.Reset();
            this.nestingLevel = 0;
            this.prevState = -1;

            this.MoveNext();

            this.ParseUnit();
            
            base.ReparseText();
        }

        /// <summary>
        /// Parses a compilation unit.
        /// </summary>
        /// <returns><c>true</c> on success, otherwise <c>false</c></returns>
        protected virtual bool ParseUnit()
        {
            var result = true;

            var rootNode = this.SyntaxTree.Root;

            rootNode.NodeType = CssParserTag.Unit;

            rootNode.Position = Point.Empty;

            result = this.ParseUnitBody();

            this.SyntaxTree.Root.Range.EndPoint = this.CurrentPosition;

            if (!this.ClearStack())
                result = false;

            return result;
        }

        /// <summary>
        /// Removes all syntax nodes from the processed parse tree.
        /// </summary>
        /// <returns><c>true</c> on success, otherwise <c>false</c></returns>
        protected virtual bool ClearStack()
        {
            var result = true;

            var curNode = this.SyntaxTree.Current;

            while (curNode != this.SyntaxTree.Root)
            {
                this.SyntaxError(
                  curNode.Position,
                  new Point(curNode.Position.X + 1, curNode.Position.Y),
                  curNode.Name,
                  StringConsts.ErrEndOfFileFound);

                curNode.Range.EndPoint = this.prevPosition;

                this.SyntaxTree.Pop();

                curNode = this.SyntaxTree.Current;

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Handle error.
        /// </summary>
        /// <param name="token">Expected token.</param>
        protected virtual void SyntaxError(int token)
        {
            if (this.Stack.Count == 0)
            {
                ISyntaxError error = new SyntaxError(
                  this.TokenPosition,
                  this.TokenString,
                  ((CssLexerToken)token).ToString() + " " +
                  StringConsts.ErrExpected);

                if (this.prevPosition.Y != this.TokenPosition.Y)
                {
                    error.Position = this.prevPosition;
                    error.Range.EndPoint = new Point(this.prevPosition.X + 1, this.prevPosition.Y);
                }

                this.SyntaxTree.Current.AddError(error);
            }
        }

        /// <summary>
        /// Handle error.
        /// </summary>
        /// <param name="position">Error token position.</param>
        /// <param name="endPos">End range point of error.</param>
        /// <param name="name">Error token name.</param>
        /// <param name="error">Error description.</param>
        protected virtual void SyntaxError(
            Point position,
            Point endPos,
            string name,
            string error)
        {
            if (this.Stack.Count == 0)
            {
                ISyntaxError tmpError = new SyntaxError(
                  position,
                  name,
                  error);

                tmpError.Range.EndPoint = endPos;

                this.SyntaxTree.Current.AddError(tmpError);
            }
        }

        /// <summary>
        /// Parse a compilation unit body.
        /// </summary>
        /// <returns>
        /// <c>true</c> on success, otherwise <c>false</c>
        /// </returns>
        protected virtual bool ParseUnitBody()
        {
            var result = true;

            var curNode = this.SyntaxTree.Current;

            curNode.AddAttribute(
              new SyntaxAttribute(this.TokenPosition, SyntaxConsts.BlockScope, null));

            result = this.ParseDefaultBlock();

            return result;
        }

        /// <summary>
        /// Parse a default block.
        /// </summary>
        /// <returns>
        /// <c>true</c> on success, otherwise <c>false</c>
        /// </returns>
        protected virtual bool ParseDefaultBlock()
        {
            var result = true;

            while (!this.Eof)
            {
                switch ((CssLexerToken)this.Token)
                {
                    case CssLexerToken.AtSymbol:
                        this.MoveNext();
                        if (!this.ParseObjectDeclaration(false))
                            result = false;
                        break;
                      
                    case CssLexerToken.Identifier_Literal:
                        if (!this.ParseObjectDeclaration())
                            result = false;
                        break;
  
                    default:
                        this.MoveNext();
                        break;
              }
            }

            return result;
        }

        /// <summary>
        /// Parses a selector.
        /// </summary>
        /// <returns>
        /// <c>true</c> on success, otherwise <c>false</c>
        /// </returns>
        protected virtual bool ParseSelector()
        {
            var result = true;

            ISyntaxNode curNode  = new SyntaxNode(this.TokenPosition, string.Empty, CssParserTag.Selector);

            if (this.Token == (int)CssLexerToken.AtSymbol)
            {
                this.MoveNext();

                while (!this.Eof)
                {
                    if (this.TokenEquals(new CssLexerToken[] { CssLexerToken.Comma, CssLexerToken.Op_ptr, CssLexerToken.Colon }))
                        this.MoveNext();
                    else
                        break;
                }
            }

            if (this.ParseObjectIdentifier(out string identifier))
            {
                curNode.Name = identifier;

                this.AddNode(curNode);

                if (this.Token == (int)CssLexerToken.Op_ptr)
                    this.MoveNext();

                if (this.Token == (int)CssLexerToken.Identifier_Literal)
                {
                    this.SyntaxTree.Push(curNode);

                    try
                    {
                        while (!this.Eof && this.Token != (int)CssLexerToken.Open_brace)
                        {
                            if (!this.ParseSelector())
                                result = false;

                            if (this.Token == (int)CssLexerToken.Comma)
                                this.MoveNext();
                            else
                                break;
                        }
                    }
                    finally
                    {
                        this.SyntaxTree.Pop();
                    }
                }
            }
            else
                result = false;

            curNode.Range.EndPoint = prevPosition;

            return result;
        }

        /// <summary>
        /// Parses a list of selectors.
        /// </summary>
        /// <returns>
        /// <c>true</c> on success, otherwise <c>false</c>
        /// </returns>
        protected virtual bool ParseSelectorList()
        {
            var result = true;

            ISyntaxNode curNode = new SyntaxNode(this.TokenPosition, string.Empty, CssParserTag.SelectorList);

            this.AddNode(curNode);

            this.SyntaxTree.Push(curNode);

            try
            {
                while (!this.Eof && this.Token != (int)CssLexerToken.Open_brace)
                {
                    if (!this.ParseSelector())
                        result = false;

                    if (this.Token == (int)CssLexerToken.Comma)
                        this.MoveNext();
                    else
                        break;
                }
            }
            finally
            {
                this.SyntaxTree.Pop();
            }

            curNode.Range.EndPoint = this.prevPosition;

            return result;
        }

        /// <summary>
        /// Parses an object declaration.
        /// </summary>
        /// <param name="bodyRequired">
        /// If <c>true</c> and declaration has no body an error would be raised;
        /// otherwise no error would be raised.
        /// </param>
        /// <returns>
        /// <c>true</c> on success, otherwise <c>false</c>
        /// </returns>
        protected virtual bool ParseObjectDeclaration(bool bodyRequired = true)
        {
            var result = true;

            ISyntaxNode curNode = new SyntaxNode(this.TokenPosition, string.Empty, CssParserTag.ObjectDeclaration);

            this.AddNode(curNode);

            this.SyntaxTree.Push(curNode);

            try
            {
                if (!this.ParseSelectorList())
                    result = false;

                if (!this.ParseObjectBody(bodyRequired))
                {
                    if (bodyRequired)
                        result = false;
                }
            }
            finally
            {
                this.SyntaxTree.Pop();
            }

            curNode.Range.EndPoint = this.prevPosition;

            return result;
        }

        /// <summary>
        /// Parses an object body.
        /// </summary>
        /// <param name="bodyRequired">
        /// If <c>true</c> and object body was not found an error would be raised;
        /// otherwise no error would be raised.
        /// </param>
        /// <returns>
        /// <c>true</c> on success, otherwise <c>false</c>
        /// </returns>
        protected virtual bool ParseObjectBody(bool bodyRequired = true)
        {
            var result = true;

            var startPosition = this.TokenPosition;

            bool canParse;

            if (bodyRequired)
                canParse = this.Expected(CssLexerToken.Open_brace);
            else
                canParse = this.Optional(CssLexerToken.Open_brace);

            if (canParse)
            {
                this.AddAttribute(
                  new SyntaxAttribute(
                    startPosition,
                    SyntaxConsts.BlockScope,
                     null));

                this.AddAttribute(
                  new SyntaxAttribute(
                     startPosition,
                     SyntaxConsts.DefinitionScope,
                     null));

                if (this.Token != (int)CssLexerToken.Close_brace)
                {
                    if (!this.ParsePropertyList())
                        result = false;
                }

                if (this.Expected(CssLexerToken.Close_brace))
                {
                    this.AddAttribute(
                      new SyntaxAttribute(
                        this.prevPosition,
                        SyntaxConsts.DefinitionScopeEnd,
                        null));
                }
                else
                    result = false;
            }
            else
                result = false;

            return result;
        }

        /// <summary>
        /// Parses a list of properties.
        /// </summary>
        /// <returns>
        /// <c>true</c> on success, otherwise <c>false</c>
        /// </returns>
        protected virtual bool ParsePropertyList()
        {
            var result = true;

            while (!this.Eof && this.Token != (int)CssLexerToken.Close_brace)
            {
                if (!this.ParseProperty())
                    result = false;
            }

            return result;
        }

        /// <summary>
        /// Parses an object identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>
        /// <c>true</c> on success, otherwise <c>false</c>
        /// </returns>
        protected virtual bool ParseObjectIdentifier(out string identifier)
        {
            var result = this.ParseQualifiedIdentifier(out identifier);

            if (this.Token == (int)CssLexerToken.Colon)
            {
                this.MoveNext();

                if (this.ParseQualifiedIdentifier(out string value))
                {
                    identifier = identifier + ": " + value;
                }
            }

            return result;
        }

        /// <summary>
        /// Parses a qualified identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>
        /// <c>true</c> on success, otherwise <c>false</c>
        /// </returns>
        protected virtual bool ParseQualifiedIdentifier(out string identifier)
        {
            var result = this.ParseIdentifier(out identifier);

            if (result)
            {
                while (this.Token == (int)CssLexerToken.Dot)
                {
                    identifier = identifier + this.TokenString;

                    this.MoveNext();

                    if (this.ParseIdentifier(out string identBuffer))
                        identifier = identifier + identBuffer;
                    else
                        result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Determine if this is a nested declaration.
        /// </summary>
        /// <returns>
        /// <c>true</c> if it is a nested declaration; otherwise <c>false</c>.
        /// </returns>
        protected virtual bool IsNestedDeclaration()
        {
            var result = false;

            this.SaveState();

            try
            {
                if (this.ParseSelectorList())
                {
                    result = this.Token == (int)CssLexerToken.Open_brace;
                }
            }
            finally
            {
                this.RestoreState(true);
            }

            return result;
        }

        /// <summary>
        /// Parses a property.
        /// </summary>
        /// <returns>
        /// <c>true</c> on success, otherwise <c>false</c>
        /// </returns>
        protected virtual bool ParseProperty()
        {
            if (this.Token == (int)CssLexerToken.Ampersand)
            {
                this.MoveNext();
                return this.ParseObjectDeclaration(false);
            }
            else
            {
                if (IsNestedDeclaration())
                    return this.ParseObjectDeclaration();

                var result = true;

                var startPosition = this.TokenPosition;

                if (this.ParseIdentifier(out string identifier))
                {
                    ISyntaxNode curNode = new SyntaxNode(
                      startPosition,
                      identifier,
                      CssParserTag.Property,
                      SyntaxNodeOptions.BeginPositionAsName |
                      SyntaxNodeOptions.EndsWithSemicolon);

                    this.AddNode(curNode);
                    this.SyntaxTree.Push(curNode);

                    try
                    {
                        if (this.Token == (int)CssLexerToken.Colon)
                        {
                            this.MoveNext();

                            ISyntaxNode value = new SyntaxNode(
                              this.TokenPosition,
                              string.Empty,
                              CssParserTag.PropertyValue);

                            var valBuffer = string.Empty;

                            var line = this.lineIndex;

                            while (!this.Eof)
                            {
                                if (this.lineIndex > line || this.Token == (int)CssLexerToken.Close_brace)
                                {
                                    break;
                                }

                                if (this.Token == (int)CssLexerToken.Semicolon)
                                {
                                    this.MoveNext();
                                    break;
                                }

                                valBuffer = this.source.Substring(value.Position.X, this.CurrentPosition.X - value.Position.X);
                                this.MoveNext();
                            }

                            value.Name = valBuffer;

                            this.AddNode(value);

                            value.Range.EndPoint = prevPosition;
                        }
                    }
                    finally
                    {
                        this.SyntaxTree.Pop();
                    }

                    curNode.Range.EndPoint = prevPosition;
                }
                else
                {
                    this.MoveNext();
                    result = false;
                }

                return result;
            }
        }

        /// <summary>
        /// Parses an identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>
        /// <c>true</c> on success, otherwise <c>false</c>
        /// </returns>
        protected virtual bool ParseIdentifier(out string identifier)
        {
            identifier = this.TokenString;
            return this.IdentifierExpected();
        }

        /// <summary>
        /// Try parse identifier.
        /// </summary>
        /// <param name="identifier">Parsed identifier.</param>
        /// <returns>
        /// Try parse success
        /// </returns>
        protected virtual bool TryParseIdentifier(out string identifier)
        {
            identifier = this.TokenString;
            return IdentifierOptional();
        }

        /// <summary>
        /// Determines if token is an identifier.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>
        /// Determines if token is an identifier.
        /// </returns>
        protected virtual bool IsIdentifierToken(int token)
        {
            return token == (int)CssLexerToken.Identifier_Literal
                || token == (int)CssLexerToken.PropertyName
                || token == (int)CssLexerToken.PropertyValue;
        }

        /// <summary>
        /// Identifier expected.
        /// If current token not a LITERAL an error is raised.
        /// </summary>
        /// <returns><c>true</c> if the current token is an identifier; otherwise <c>false</c>.</returns>
        protected bool IdentifierExpected()
        {
            return this.Expected(
                        CssLexerToken.Identifier_Literal,
                        CssLexerToken.PropertyName,
                        CssLexerToken.PropertyValue);
        }

        /// <summary>
        /// Optional identifier.
        /// If current token is LITERAL - just ignore it, or not otherwise.
        /// </summary>
        /// <returns>
        /// Identifier exists.
        /// </returns>
        protected bool IdentifierOptional()
        {
            return this.Optional(
                CssLexerToken.Identifier_Literal,
                CssLexerToken.PropertyName,
                CssLexerToken.PropertyValue);
        }

        /// <summary>
        /// Expected.
        /// </summary>
        /// <param name="token1">The <see cref="CssLexerToken"/>.</param>
        /// <param name="token2">The <see cref="CssLexerToken"/>.</param>
        /// <param name="token3">The <see cref="CssLexerToken"/>.</param>
        /// <returns><c>true</c> on success, otherwise <c>false</c></returns>
        protected bool Expected(
            CssLexerToken token1,
            CssLexerToken token2,
            CssLexerToken token3)
        {
            var result = (this.Token == (int)token1)
              || (this.Token == (int)token2)
              || (this.Token == (int)token3);

            if (!result)
                this.SyntaxError((int)token1);

            if (result)
                this.MoveNext();

            return result;
        }

        /// <summary>
        /// Determine if current token equals any of argument tokens.
        /// </summary>
        /// <param name="tokens">Tokens to test.</param>
        /// <returns>
        /// <c>true</c> if current token equals any of argument tokens;
        /// otherwise <c>false</c>.
        /// </returns>
        protected bool TokenEquals(params CssLexerToken[] tokens)
        {
            foreach (var current in tokens)
            {
                if (this.Token == (int)current)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Optional token.
        /// </summary>
        /// <param name="token1">The <see cref="CssLexerToken"/>.</param>
        /// <param name="token2">The <see cref="CssLexerToken"/>.</param>
        /// <param name="token3">The <see cref="CssLexerToken"/>.</param>
        /// <returns><c>true</c> on success, otherwise <c>false</c></returns>
        protected bool Optional(
            CssLexerToken token1,
            CssLexerToken token2,
            CssLexerToken token3)
        {
            var result = this.Token == (int)token1 ||
                  this.Token == (int)token2 || this.Token == (int)token3;

            if (result)
                this.MoveNext();

            return result;
        }

        /// <summary>
        /// Adds a syntax attribute.
        /// </summary>
        /// <param name="attr">The syntax attribute.</param>
        protected virtual void AddAttribute(ISyntaxAttribute attr)
        {
            this.SyntaxTree.Current.AddAttribute(attr);
        }

        /// <summary>
        /// Optional.
        /// </summary>
        /// <param name="token">The <see cref="CssLexerToken"/>.</param>
        /// <returns><c>true</c> on success, otherwise <c>false</c></returns>
        protected bool Optional(CssLexerToken token)
        {
            var result = this.Token == (int)token;

            if (result)
                this.MoveNext();

            return result;
        }

        /// <summary>
        /// Expected.
        /// </summary>
        /// <param name="token">The <see cref="CssLexerToken"/>.</param>
        /// <returns><c>true</c> on success, otherwise <c>false</c></returns>
        protected bool Expected(CssLexerToken token)
        {
            var result = this.Token == (int)token;

            if (!result)
                this.SyntaxError((int)token);

            if (result)
                this.MoveNext();

            return result;
        }

        /// <summary>
        /// Adds a node to the syntax tree.
        /// </summary>
        /// <param name="node">The <see cref="ISyntaxNode"/>.</param>
        protected virtual void AddNode(ISyntaxNode node)
        {
            this.SyntaxTree.Current.AddChild(node);
        }

        /// <summary>
        /// Read next token.
        /// </summary>
        /// <returns>
        /// The token.
        /// </returns>
        protected virtual int MoveNext()
        {
            this.prevPosition = this.CurrentPosition;

            var tokVal = this.NextToken();

            while (!this.Eof && !this.IsValidToken(tokVal))
            {
                if (this.IsComment(this.Token))
                {
                    this.ParseComment();
                    tokVal = this.Token;
                }
                else
                    tokVal = this.NextToken();
            }

            return tokVal;
        }

        /// <summary>
        /// Initialize styles.
        /// </summary>
        protected override void InitStyles()
        {
            AddStyle(StringConsts.IdentsInternalName, SyntaxConsts.DefaultIndentsForeColor);
            AddStyle(StringConsts.NumbersInternalName, SyntaxConsts.DefaultNumbersForeColor);
            AddStyle(StringConsts.ReswordsInternalName, SyntaxConsts.DefaultReswordForeColor);
            AddStyle(StringConsts.CommentsInternalName, Color.Gray, LexFontStyle.None, true);
            AddStyle(StringConsts.XMLCommentsInternalName, SyntaxConsts.DefaultXmlCommentsForeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.SymbolsInternalName, SyntaxConsts.DefaultSymbolForeColor);
            AddStyle(StringConsts.WhiteSpaceInternalName, Color.Empty);
            AddStyle(StringConsts.StringsInternalName, Color.Green, LexFontStyle.None, true);
            AddStyle(StringConsts.DirectivesInternalName, SyntaxConsts.DefaultDirectivesForeColor);
            AddStyle(StringConsts.HTMLParamsInternalName, SyntaxConsts.DefaultHtmlParamsForeColor);

            AddStyle(StringConsts.SyntaxErrorsInternalName, SyntaxConsts.DefaultSyntaxErrorsForeColor);
            AddStyle(StringConsts.CodeSnippetsInternalName, Color.Black, SyntaxConsts.DefaultCodeSnippetBackColor, LexFontStyle.None, false);

            AddStyle("Property Name", Color.Red);
            AddStyle("Property Value", Color.Blue);
            AddStyle("Css Identifier", Color.Maroon);
        }

        /// <summary>
        /// Parses a comment.
        /// </summary>
        /// <returns><c>true</c> on success, otherwise <c>false</c></returns>
        protected virtual bool ParseComment()
        {
            ISyntaxNode commentNode = new SyntaxNode(
              this.TokenPosition,
              SyntaxParserConsts.OutlineCommentText,
              CssParserTag.Comment,
              this.SyntaxTree.Current == this.SyntaxTree.Root ?
                SyntaxNodeOptions.CollapsedByDefault : SyntaxNodeOptions.None);

            commentNode.AddAttribute(
              new SyntaxAttribute(
                commentNode.Position,
                SyntaxConsts.OutlineText,
                commentNode.Name));

            var endPos = this.CurrentPosition;

            while (this.Token == (int)CssLexerToken.Comment || this.Token == (int)CssLexerToken.Whitespace_Literal)
            {
                if (this.Token != (int)CssLexerToken.Whitespace_Literal)
                    endPos = this.CurrentPosition;

                this.NextToken();
            }

            commentNode.Range.EndPoint = endPos;
            this.AddNode(commentNode);

            return true;
        }

        /// <summary>
        /// Determines if token is valid for node parsing.
        /// </summary>
        /// <param name="tok">The token.</param>
        /// <returns>
        /// Determines if token is valid for node parsing.
        /// </returns>
        protected override bool IsValidToken(int tok)
        {
            return (tok != (int)CssLexerToken.Whitespace_Literal) && !this.IsComment(tok);
        }

        /// <summary>
        /// Determines if token is a comment.
        /// </summary>
        /// <param name="tok">The token.</param>
        /// <returns>
        /// Determines if token is a comment.
        /// </returns>
        protected virtual bool IsComment(int tok)
        {
            return tok == (int)CssLexerToken.Comment;
        }

        /// <summary>
        /// Lex symbol.
        /// </summary>
        /// <returns>
        /// Token
        /// </returns>
        protected virtual int LexSymbol()
        {
            var result = CssLexerToken.Whitespace_Literal;
            var ch = this.source[this.currentPos];

            this.currentPos++;

            switch (ch)
            {
                case '{':
                    result = CssLexerToken.Open_brace;
                    this.nestingLevel = this.State == this.stateNormal ? 1 : this.nestingLevel + 1;
                    if (this.State == this.stateNormal)
                        this.State = this.stateProperty;
                    break;

                case '}':
                    result = CssLexerToken.Close_brace;
                    this.nestingLevel--;
                    if (this.nestingLevel <= 0)
                    {
                        if (this.State == this.stateProperty || this.State == this.statePropertyValue)
                            this.State = this.stateNormal;
                    }

                    break;

                case '&':
                    result = CssLexerToken.Ampersand;
                    break;

                case '@':
                    result = CssLexerToken.AtSymbol;
                    break;

                case '.':
                    result = CssLexerToken.Dot;
                    break;

                case ',':
                    result = CssLexerToken.Comma;
                    break;

                case '>':
                    result = CssLexerToken.Op_ptr;
                    break;

                case ':':
                    result = CssLexerToken.Colon;
                    if (this.State == this.stateProperty)
                        this.State = this.statePropertyValue;
                    break;

                case ';':
                    result = CssLexerToken.Semicolon;
                    if (this.State == this.statePropertyValue)
                        this.State = this.stateProperty;
                    break;
            }

            return (int)result;
        }

        /// <summary>
        /// Lex possible comment start.
        /// </summary>
        /// <returns>
        /// Token.
        /// </returns>
        protected virtual int LexComment()
        {
            currentPos++;

            var len = this.source.Length;

            if (this.currentPos < len)
            {
                switch (this.source[this.currentPos])
                {
                    case '*':
                        this.currentPos++;
                        return this.LexCommentEnd();
                }
            }

            this.currentPos--;

            return this.LexSymbol();
        }

        /// <summary>
        /// Lex possible comment end.
        /// </summary>
        /// <returns>
        /// Token.
        /// </returns>
        protected virtual int LexCommentEnd()
        {
            var len = this.source.Length;
            if (this.prevState < 0)
                this.prevState = this.State != this.stateComment ? this.State : (this.nestingLevel > 0 ? this.stateProperty : this.stateNormal);

            while (this.currentPos < len)
            {
                var ch = this.source[this.currentPos];
                if (ch == '*')
                {
                    this.currentPos++;
                    if (this.currentPos < len && this.source[this.currentPos] == '/')
                    {
                        this.State = this.prevState;
                        this.prevState = -1;
                        this.currentPos++;
                        return (int)CssLexerToken.Comment;
                    }
                }
                else
                    this.currentPos++;
            }

            this.State = this.stateComment;

            return (int)CssLexerToken.Comment;
        }

        /// <summary>
        /// Lexes the string end.
        /// </summary>
        /// <returns>Token.</returns>
        protected virtual int LexStringEnd()
        {
            return this.LexStringEnd(this.stateNormal);
        }

        /// <summary>
        /// Lexes the string end.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>Token.</returns>
        protected virtual int LexStringEnd(int state)
        {
            var len = this.source.Length;

            while (this.currentPos < len)
            {
                var ch = this.source[this.currentPos];

                if (ch == '"')
                {
                    this.currentPos++;
                    if (this.currentPos < len && this.source[this.currentPos] == '"')
                        this.currentPos++;
                    else
                    {
                        this.State = state;
                        return (int)CssLexerToken.Literal;
                    }
                }
                else
                    this.currentPos++;
            }

            this.State = this.stateString;

            return (int)CssLexerToken.Literal;
        }

        /// <summary>
        /// Lexes the string.
        /// </summary>
        /// <returns>Token.</returns>
        protected virtual int LexString()
        {
            var startChar = this.source[this.currentPos];

            this.currentPos++;

            return LexString(startChar);
        }

        /// <summary>
        /// Lexes the string.
        /// </summary>
        /// <param name="startChar">The start char.</param>
        /// <returns>
        /// Token.
        /// </returns>
        protected virtual int LexString(char startChar)
        {
            var lineLen = this.source.Length;

            var isSlash = false;

            while (this.currentPos < lineLen)
            {
                var ch = this.source[this.currentPos];

                if (ch == startChar && !isSlash)
                {
                    this.currentPos++;
                    break;
                }

                if (ch == '\\')
                    isSlash = !isSlash;
                else
                    isSlash = false;

                this.currentPos++;
            }

            return startChar == '\'' ? (int)CssLexerToken.Char_Literal : (int)CssLexerToken.Literal;
        }

        /// <summary>
        /// Lex whitespace.
        /// </summary>
        /// <returns>
        /// Token.
        /// </returns>
        protected virtual int LexWhitespace()
        {
            this.LexSpace();

            return (int)CssLexerToken.Whitespace_Literal;
        }

        /// <summary>
        /// Determines if char is first char in identifier.
        /// </summary>
        /// <param name="ch">The char.</param>
        /// <returns>
        /// <c>true</c> if char is first identifier char; otherwise, <c>false</c>.
        /// </returns>
        protected override bool IsFirstIdentChar(char ch)
        {
            return ch >= 'a' && ch <= 'z'
              || ch >= 'A' && ch <= 'Z'
              || ch >= '0' && ch <= '9'
              || ch == '_' || ch == '.' || ch == '-'
              || ch >= 192 && ch <= 590
              || ch >= 223 && ch <= 687;
        }

        /// <summary>
        /// Lex identifier.
        /// </summary>
        /// <returns>
        /// Token.
        /// </returns>
        protected virtual int LexIdentifier()
        {
            this.LexIdent();
            return (int)CssLexerToken.Identifier_Literal;
        }

        /// <summary>
        /// Initialize language.
        /// </summary>
        protected override void InitLanguage()
        {
            this.Scheme.FileType = "css";
        }

        /// <summary>
        /// Initialize lexer procedures.
        /// </summary>
        protected override void InitLexer()
        {
            base.InitLexer();

            this.lexWhitespaceProc = new LexerProc(this.LexWhitespace);
            this.lexSymbolProc = new LexerProc(this.LexSymbol);
            this.lexIdentifierProc = new LexerProc(this.LexIdentifier);
            this.lexStringProc = new LexerProc(this.LexString);
            this.lexStringEndProc = new LexerProc(this.LexStringEnd);

            this.lexCommentProc = new LexerProc(this.LexComment);
            this.lexCommentEndProc = new LexerProc(this.LexCommentEnd);
            this.lexPropertyProc = new LexerProc(this.LexProperty);
            this.lexPropertyValueProc = new LexerProc(this.LexPropertyValue);

            this.RegisterLexerProc(this.stateNormal, this.lexWhitespaceProc);
            this.RegisterLexerProc(this.stateNormal, '!', (char)255, this.lexSymbolProc);
            this.RegisterLexerProc(this.stateNormal, 'a', 'z', this.lexIdentifierProc);
            this.RegisterLexerProc(this.stateNormal, 'A', 'Z', this.lexIdentifierProc);
            this.RegisterLexerProc(this.stateNormal, '_', this.lexIdentifierProc);
            this.RegisterLexerProc(this.stateNormal, '.', this.lexIdentifierProc);
            this.RegisterLexerProc(this.stateNormal, '0', '9', this.lexIdentifierProc);
            this.RegisterLexerProc(this.stateNormal, new char[] { '+', '-' }, this.lexSymbolProc);
            this.RegisterLexerProc(this.stateNormal, new char[] { '"', '\'' }, this.lexStringProc);
            this.RegisterLexerProc(this.stateNormal, '/', this.lexCommentProc);
            this.RegisterLexerProc(this.stateString, this.lexStringEndProc);

            this.RegisterLexerProc(this.stateProperty, this.lexWhitespaceProc);
            this.RegisterLexerProc(this.stateProperty, '!', (char)255, this.lexSymbolProc);
            this.RegisterLexerProc(this.stateProperty, 'A', 'Z', this.lexPropertyProc);
            this.RegisterLexerProc(this.stateProperty, '_', this.lexPropertyProc);
            this.RegisterLexerProc(this.stateProperty, '.', this.lexPropertyProc);
            this.RegisterLexerProc(this.stateProperty, 'a', 'z', this.lexPropertyProc);
            this.RegisterLexerProc(this.stateProperty, '0', '9', this.lexPropertyProc);
            this.RegisterLexerProc(this.stateProperty, '/', this.lexCommentProc);
            this.RegisterLexerProc(this.stateProperty, '&', this.lexPropertyProc);

            this.RegisterLexerProc(this.statePropertyValue, this.lexWhitespaceProc);
            this.RegisterLexerProc(this.statePropertyValue, '!', (char)255, this.lexSymbolProc);
            this.RegisterLexerProc(this.statePropertyValue, 'A', 'Z', this.lexPropertyValueProc);
            this.RegisterLexerProc(this.statePropertyValue, '_', this.lexPropertyValueProc);
            this.RegisterLexerProc(this.statePropertyValue, new char[] { '"', '\'' }, this.lexStringProc);
            this.RegisterLexerProc(this.statePropertyValue, new char[] { '#', '%', '-', '+', '(', ')', '!', '*', '=' }, this.lexPropertyValueProc);
            this.RegisterLexerProc(this.statePropertyValue, 'a', 'z', this.lexPropertyValueProc);
            this.RegisterLexerProc(this.statePropertyValue, '0', '9', this.lexPropertyValueProc);
            this.RegisterLexerProc(this.statePropertyValue, '/', this.lexCommentProc);

            this.RegisterLexerProc(this.stateComment, this.lexCommentEndProc);
        }

        /// <summary>
        /// Converts TokenType to syntax style number.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>
        ///   <see cref="SyntaxParser.Styles"/> index for given token type.
        /// </returns>
        protected override int GetLexerStyle(int token)
        {
            if (token >= (int)CssLexerToken.Open_brace && token <= (int)CssLexerToken.Semicolon)
                return 5;

            switch ((CssLexerToken)token)
            {
                case CssLexerToken.Identifier_Literal:
                    return IdentifierStyle;
                case CssLexerToken.Comment:
                    return 3; // comments
                case CssLexerToken.Char_Literal:
                case CssLexerToken.Literal:
                    return 7; // strings
                case CssLexerToken.PropertyName:
                    return PropertyNameStyle;
                case CssLexerToken.PropertyValue:
                    return PropertyValueStyle;
                default:
                    return 6;
            }
        }

        /// <summary>
        /// Creates a new Parse state.
        /// </summary>
        /// <returns>
        ///  Returns a new Parser State.
        /// </returns>
        protected override ParserState CreateParserState()
        {
            return new CssParserState();
        }

        /// <summary>
        /// Save Lexer and Parser state.
        /// </summary>
        /// <param name="pstate">Where to save state info.</param>
        protected override void SaveState(ParserState pstate)
        {
            base.SaveState(pstate);

            if (pstate is CssParserState cssState)
                cssState.NestingLevel = this.nestingLevel;
            else
                throw new Exception("Expected CssParserState in SaveState");
        }

        /// <summary>
        /// Restore Lexer and Parser state.
        /// </summary>
        /// <param name="pstate">State info saved with SaveState.</param>
        protected override void RestoreState(ParserState pstate)
        {
            base.RestoreState(pstate);

            if (pstate is CssParserState cssState)
                this.nestingLevel = cssState.NestingLevel;
            else
                throw new Exception("Expected CssParserState in RestoreState");
        }

        /// <summary>
        /// Lexes the properties.
        /// </summary>
        /// <returns>
        /// Token.
        /// </returns>
        protected virtual int LexProperty()
        {
            if (this.CurChar() == '&')
            {
                this.LexChars(ch =>
                    (ch > '\0' && ch <= ' ')
                    || this.IsIdentChar(ch) || ch == ',' || ch == '.' || ch == ':'
                    || ch == '>');
                this.State = this.stateProperty;
                return (int)CssLexerToken.Identifier_Literal;
            }

            this.LexIdent();

            var pos = this.currentPos;

            if (this.CurChar() > '\0' && this.CurChar() <= ' ')
                this.LexSpace();

            if (this.CurChar() == ':')
            {
                this.State = this.stateProperty;
                this.currentPos = pos;
                return (int)CssLexerToken.PropertyName;
            }

            this.State = this.stateProperty;

            this.currentPos = pos;

            return (int)CssLexerToken.Identifier_Literal;
        }

        /// <summary>
        /// Lexes the property values.
        /// </summary>
        /// <returns>
        /// Token.
        /// </returns>
        protected virtual int LexPropertyValue()
        {
            this.LexIdent();
            this.State = this.statePropertyValue;

            return (int)CssLexerToken.PropertyValue;
        }

        /// <summary>
        /// Represents CSS parser state.
        /// </summary>
        protected class CssParserState : ParserState
        {
            /// <summary>
            /// Nested declaration nesting level.
            /// </summary>
            public int NestingLevel { get; set; }
        }
    }
}
