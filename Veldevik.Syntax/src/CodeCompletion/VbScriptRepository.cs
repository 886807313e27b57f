using System;
using System.Drawing;
using Veldevik.Syntax.Parsers.Advanced;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Type information for VBScript code.
    /// </summary>
    public static class VbScriptRepository
    {
        /// <summary>
        /// Conversion functions and the types they return.
        /// </summary>
        private static readonly string[,] conversions =
        {
            { "CBool", "Boolean" }, { "CByte", "Byte" }, { "CCur", "Currency" }, { "CDate", "Date" },
            { "CDbl", "Double" }, { "CInt", "Integer" }, { "CLng", "Long" }, { "CSng", "Single" },
            { "CStr", "String" }
        };

        /// <summary>
        /// Built-in type names that Visual Basic for Applications also calls as conversion functions.
        /// </summary>
        private static readonly string[] typeFunctions =
        {
            "Boolean", "Byte", "Char", "Date", "Decimal", "Double", "Integer", "Long", "Object",
            "Short", "Single", "String"
        };

        /// <summary>
        /// Returns the data type of an expression node built by <see cref="VbScriptParser"/>, or an
        /// empty string when it is not known.
        /// </summary>
        /// <param name="node">Expression node.</param>
        /// <param name="pos">Receives the position where the type is given.</param>
        /// <returns>Type name or an empty string.</returns>
        public static string GetExpressionType(ISyntaxNode node, out Point pos)
        {
            pos = node.Position;
            ISyntaxAttribute attr = node.FindAttribute(NetNodeType.Type.ToString());
            if (attr != null && attr.Value != null)
            {
                pos = attr.Position;
                return attr.Value.ToString();
            }

            switch (node.NodeType)
            {
                case NodeType.Function:
                    for (int i = 0; i < conversions.GetLength(0); i++)
                    {
                        if (string.Equals(conversions[i, 0], node.Name, StringComparison.OrdinalIgnoreCase))
                            return conversions[i, 1];
                    }

                    foreach (string type in typeFunctions)
                    {
                        if (string.Equals(type, node.Name, StringComparison.OrdinalIgnoreCase))
                            return type;
                    }

                    break;
                case NodeType.Operator:
                    switch (node.Name.ToLowerInvariant())
                    {
                        case "&":
                            return "String";
                        case "=":
                        case "<>":
                        case "<":
                        case ">":
                        case "<=":
                        case ">=":
                        case "is":
                            return "Boolean";
                        case "/":
                            return "Double";
                    }

                    // Arithmetic and logical operators keep the type of their first operand.
                    if (node.HasChildren)
                    {
                        foreach (ISyntaxNode child in node.ChildList)
                            return GetExpressionType(child, out pos);
                    }

                    break;
            }

            return string.Empty;
        }
    }
}
