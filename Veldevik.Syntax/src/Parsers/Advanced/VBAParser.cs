/*
 * Extends the VBScript parser with VBA typed declarations: reserved words for built-in types, "As"
 * type clauses, "As New" initializers, parenthesized bounds and "=" initializers.
 * ParseVariableDeclaration reads a comma-separated list of identifiers, and ParseFieldDeclaration
 * builds the node for each declarator and attaches any extra names as children. ParseTypeName
 * reads built-in type tokens directly and passes other names to the base parser.
 * ParseSimpleExpression turns a built-in type token into a Function node. IsType and IsBuiltInType
 * are virtual hooks that decide which tokens start a type clause or count as built-in types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Common;
using Veldevik.Syntax;
using System.Drawing;
using Veldevik.Syntax.Parsers.Advanced;

namespace Veldevik.Syntax.Parsers.Advanced
{
	/// <summary>
	/// Parser that calculates syntax structures of Visual Basic for Applications source code.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class VBAParser : VbScriptParser
	{
		/// <summary>
		/// Parses a declaration list after its leading keyword and an optional Dim. noErrors stays
		/// true only while no error is reported, and it is the return value.
		/// </summary>
		protected override bool ParseVariableDeclaration(ISyntaxAttributes attrs,
			Point pos, int nodeType)
		{
			bool result = true;
			bool noErrors = true;
			// The first MoveNext skips the leading keyword, and a Dim that follows it is skipped
			// too.
			MoveNext();
			if (Token == (int)VbDeclarationLexerToken.Dim)
				MoveNext();
			while (!Eof)
			{
				if (IsIdentifierToken(Token))
				{
					string name = String.Empty;
					if (ParseVariableIdentifier(out name))
					{
						ISyntaxNodes names = null;
						// Example: for "a, b As Integer", b becomes a child name of a's node, and
						// both share the type that ParseFieldDeclaration reads.
						while (Token == (int)VbDeclarationLexerToken.Comma)
						{
							MoveNext();
							Point namePos = TokenPosition;
							string nextName;
							if (ParseVariableIdentifier(out nextName))
							{
								if (names == null)
									names = new SyntaxNodes();
								names.Add(new SyntaxNode(namePos, nextName,
									nodeType, SyntaxNodeOptions.NoCollapse | SyntaxNodeOptions.NoOutline));
							}
						}
						switch (Token)
						{
							case (int)VbDeclarationLexerToken.Eql:
							case (int)VbDeclarationLexerToken.As:
								if (!ParseFieldDeclaration(attrs, pos, name, names, nodeType))
									noErrors = false;
								break;
							default:
								if (!result)
								{
									SyntaxError((int)VbDeclarationLexerToken.As);
									noErrors = false;
								}
								break;
						}
					}
					else
					{
						SyntaxError();
						noErrors = false;
					}
				}
				else
				{
					// A token that is not an identifier is reported and consumed, and the
					// declaration list stops there.
					SyntaxError();
					MoveNext();
					noErrors = false;
					break;
				}
				// A comma after a finished declarator starts another one, as in "a As Integer, b
				// As String".
				if (Token == (int)VbDeclarationLexerToken.Comma)
					MoveNext();
				else
					break;
			}
			// The statement terminator is checked even after errors.
			if (!ParseStatementTerminator())
				noErrors = false;
			return noErrors;
		}

		/// <summary>
		/// Parses field declaration syntax structure. Returns <b>true</b> if no errors occurred.
		/// </summary>
		/// <param name="attrs">Array of attributes that should be applied to the node.</param>
		/// <param name="pos">Position of the node.</param>
		/// <param name="name">Node name.</param>
		/// <param name="names">Child collection of names.</param>
		/// <param name="nodeType">Node type.</param>
		/// <returns><b>true</b> if no errors occurred.</returns>
		protected override bool ParseFieldDeclaration(ISyntaxAttributes attrs, Point pos,
			string name, ISyntaxNodes names, int nodeType)
		{
			bool result = true;
			// When attributes are present the node starts at the first one, so its range covers
			// the modifiers.
			pos = attrs == null || attrs.Count <= 0 ? pos : attrs[0].Position;
			ISyntaxNode node = new SyntaxNode(pos, name, nodeType,
				SyntaxNodeOptions.NoCollapse | SyntaxNodeOptions.NoOutline);
			if (names != null)
				node.AddChildren(names);
			if (attrs != null)
				node.AddAttributes(attrs);
			// A type is read only when IsType accepts the token, and the text of that token is
			// stored as a TypeModifier attribute.
			if (IsType(Token))
			{
				node.AddAttribute(new SyntaxAttribute(TokenPosition,
					NetNodeType.TypeModifier.ToString(), TokenString));
				MoveNext();
				Point typePos = Point.Empty;
				string type = string.Empty;
				// For "As New T" the type comes from the Type attribute of the initializer node,
				// not from a type name.
				if (Token == (int)VbDeclarationLexerToken.New)
				{
					ISyntaxNode valNode = null;
					if (!ParseVariableInitializer(ref valNode)) result = false;
					if (valNode != null)
						node.AddChild(valNode);
					typePos = prevPosition;
					ISyntaxAttribute attr = valNode?.FindAttribute(NetNodeType.Type.ToString());
					if (attr != null) type = attr.Value.ToString();
				}
				else
				{
					typePos = TokenPosition;
					if (!ParseTypeName(out type)) result = false;
				}
				if (type != string.Empty)
				{
					node.AddAttribute(new SyntaxAttribute(typePos,
						NetNodeType.Type.ToString(), type));
					if (Token == (int)VbDeclarationLexerToken.LeftPar)
					{
						// array declaration
						ISyntaxNode arrNode = null;
						if (!ParseArgumentList(ref arrNode, true))
							result = false;
						if (arrNode != null)
							node.AddChild(arrNode);
					}
				}
				else
				{
					// With no type found, prevPosition is moved to the current token, and the
					// node's range ends there.
					result = false;
					prevPosition = TokenPosition;
				}
			}

			// The node joins the tree before the BeforeDeclaration hook and the initializer are
			// parsed.
			AddNode(node);

			if (!BeforeDeclaration(node)) result = false;

			// parsing initialization
			if (Token == (int)VbDeclarationLexerToken.Eql)
			{
				ISyntaxNode n = new SyntaxNode(TokenPosition,
					TokenString, NodeType.Initialization);
				node.AddChild(n);
				MoveNext();
				ISyntaxNode valNode = null;
				if (!ParseVariableInitializer(ref valNode)) result = false;
				if (valNode != null)
				{
					n.AddChild(valNode);
					Point resPos;
					// A type inferred from the initializer adds a second Type attribute beside any
					// declared type.
					string resType = VbScriptRepository.GetExpressionType(valNode, out resPos);
					if (resType != string.Empty)
						node.AddAttribute(new SyntaxAttribute(resPos,
							NetNodeType.Type.ToString(), resType));
				}
				n.Range.EndPoint = prevPosition;
			}

			if (!AfterDeclaration(node)) result = false;
			node.Range.EndPoint = prevPosition;
			return result;
		}

		/// <summary>
		/// In this class only As starts a type clause.
		/// </summary>
		protected virtual bool IsType(int token)
		{
			return token == (int)VbDeclarationLexerToken.As;
		}

		/// <summary>
		/// Inits reserved word list.
		/// </summary>
		protected override void InitReswords()
		{
			base.InitReswords();

			reswords.Add("as", VbALexerToken.As);
			reswords.Add("byte", VbALexerToken.Byte);
			reswords.Add("boolean", VbALexerToken.Boolean);
			reswords.Add("char", VbALexerToken.Char);
			reswords.Add("date", VbALexerToken.Date);
			reswords.Add("decimal", VbALexerToken.Decimal);
			reswords.Add("double", VbALexerToken.Double);
			reswords.Add("float", VbALexerToken.Float);
			reswords.Add("integer", VbALexerToken.Integer);
			reswords.Add("long", VbALexerToken.Long);
			reswords.Add("object", VbALexerToken.Object);
			reswords.Add("short", VbALexerToken.Short);
			reswords.Add("single", VbALexerToken.Single);
			reswords.Add("string", VbALexerToken.String);
		}

		protected override bool IsReswordToken(int token)
		{
			// Every VbALexerToken value from As through String counts as reserved, so this check
			// depends on those members being contiguous in the enum.
			return base.IsReswordToken(token) || token >= (int)VbALexerToken.As &&
				token <= (int)VbALexerToken.String;
		}

		/// <summary>
		/// Parses a data type name. Returns <b>false</b> if an error occurred.
		/// </summary>
		/// <returns>A data type name.</returns>
		protected override bool ParseTypeName(out string type)
		{
			// A built-in type followed by '?' consumes the '?' as well, but the returned name
			// leaves it out, so "Integer?" yields "Integer".
			bool res = true;
			if (IsBuiltInType(Token))
			{
				type = TokenString;
				res = true;
				char ch = CurChar();
				if (ch == '?')
				{
					bool isNullable = false;
					MoveNext();
					SaveState();
					try
					{
						isNullable =
							TokenString == ch.ToString();
						if (isNullable) MoveNext();
					}
					finally
					{
						RestoreState(!isNullable);
					}
				}
				else MoveNext();
			}
			else res = base.ParseTypeName(out type);
			return res;
		}

		protected override bool ParseSimpleExpression(ref ISyntaxNode node, ref bool post)
		{
			// When the current token is a built-in type, node is replaced by a Function node with
			// that name, and the result is false unless '(' follows.
			bool res = base.ParseSimpleExpression(ref node, ref post);
			switch ((VbALexerToken)Token)
			{
				case VbALexerToken.Boolean:
				case VbALexerToken.Byte:
				case VbALexerToken.Char:
				case VbALexerToken.Date:
				case VbALexerToken.Decimal:
				case VbALexerToken.Double:
				case VbALexerToken.Integer:
				case VbALexerToken.Long:
				case VbALexerToken.Object:
				case VbALexerToken.Short:
				case VbALexerToken.Single:
				case VbALexerToken.String:
					node = new SyntaxNode(TokenPosition, TokenString, NodeType.Function);
					MoveNext();
					if (Token != (int)VbALexerToken.LeftPar) res = false;
					break;
			}
			return res;
		}

		/// <summary>
		/// Accepts twelve type tokens; As and Float are reserved words but are not built-in types
		/// here.
		/// </summary>
		protected virtual bool IsBuiltInType(int token)
		{
			switch ((VbALexerToken)token)
			{
				case VbALexerToken.Boolean:
				case VbALexerToken.Byte:
				case VbALexerToken.Char:
				case VbALexerToken.Date:
				case VbALexerToken.Decimal:
				case VbALexerToken.Double:
				case VbALexerToken.Integer:
				case VbALexerToken.Long:
				case VbALexerToken.Object:
				case VbALexerToken.Short:
				case VbALexerToken.Single:
				case VbALexerToken.String:
					return true;
			}
			return false;
		}
	}
}
