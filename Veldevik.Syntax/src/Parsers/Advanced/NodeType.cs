namespace Veldevik.Syntax.Parsers.Advanced
{
	/// <summary>
	/// Node types (<see cref="ISyntaxNode.NodeType"/>) of the trees built by the advanced parsers.
	/// </summary>
	public static class NodeType
	{
		/// <summary>
		/// Attribute of a tag.
		/// </summary>
		public const int Attribute = 4;

		/// <summary>
		/// Parameter or argument list.
		/// </summary>
		public const int Params = 5;

		/// <summary>
		/// Function call in an expression.
		/// </summary>
		public const int Function = 11;

		/// <summary>
		/// Initializer of a declaration ('=' and its value).
		/// </summary>
		public const int Initialization = 12;

		/// <summary>
		/// Compilation unit (the root).
		/// </summary>
		public const int Unit = 13;

		/// <summary>
		/// Variable declaration.
		/// </summary>
		public const int Variable = 14;

		/// <summary>
		/// Constant declaration.
		/// </summary>
		public const int Constant = 15;

		/// <summary>
		/// Parameter declaration.
		/// </summary>
		public const int Parameter = 16;

		/// <summary>
		/// Sub declaration.
		/// </summary>
		public const int Sub = 17;

		/// <summary>
		/// Function declaration.
		/// </summary>
		public const int FunctionDeclaration = 18;

		/// <summary>
		/// Property declaration.
		/// </summary>
		public const int Property = 19;

		/// <summary>
		/// Class declaration.
		/// </summary>
		public const int Class = 20;

		/// <summary>
		/// Name, or member access, in an expression.
		/// </summary>
		public const int Identifier = 21;

		/// <summary>
		/// Literal in an expression.
		/// </summary>
		public const int Literal = 22;

		/// <summary>
		/// Unary or binary operator in an expression; its operands are its children.
		/// </summary>
		public const int Operator = 23;

		/// <summary>
		/// Object creation (New) in an expression.
		/// </summary>
		public const int New = 24;

		/// <summary>
		/// List of the usings (imports) of a block; its children are <see cref="Using"/> nodes.
		/// </summary>
		public const int Usings = 2;

		/// <summary>
		/// Imported namespace.
		/// </summary>
		public const int Using = 3;

		/// <summary>
		/// End tag of an element.
		/// </summary>
		public const int CloseTag = 6;

		/// <summary>
		/// Text between tags.
		/// </summary>
		public const int Text = 7;

		/// <summary>
		/// Namespace declaration.
		/// </summary>
		public const int Namespace = 25;

		/// <summary>
		/// Structure declaration.
		/// </summary>
		public const int Struct = 26;

		/// <summary>
		/// Interface declaration.
		/// </summary>
		public const int Interface = 27;

		/// <summary>
		/// Enumeration declaration.
		/// </summary>
		public const int Enum = 28;

		/// <summary>
		/// Module declaration.
		/// </summary>
		public const int Module = 29;
	}
}
