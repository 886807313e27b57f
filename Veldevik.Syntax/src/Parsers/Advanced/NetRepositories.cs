using System;

using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Advanced
{
	/// <summary>
	/// Completes C# code by reflection (see <see cref="NetRepository"/>). It is in this namespace because the Roslyn
	/// parsers import Veldevik.Syntax.CodeCompletion beside their own CsRepository and VbRepository.
	/// </summary>
	public class CsRepository : NetRepository
	{
		public CsRepository(bool caseSensitive, ISyntaxTree syntaxTree)
			: base(caseSensitive, syntaxTree)
		{
		}

		/// <summary>
		/// Gets the C# keyword of a built-in type ("int" for Int32), else its name.
		/// </summary>
		public static string GetAlias(Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: return "bool";
				case TypeCode.Byte: return "byte";
				case TypeCode.SByte: return "sbyte";
				case TypeCode.Char: return "char";
				case TypeCode.Decimal: return "decimal";
				case TypeCode.Double: return "double";
				case TypeCode.Single: return "float";
				case TypeCode.Int32: return "int";
				case TypeCode.UInt32: return "uint";
				case TypeCode.Int64: return "long";
				case TypeCode.UInt64: return "ulong";
				case TypeCode.Int16: return "short";
				case TypeCode.UInt16: return "ushort";
				case TypeCode.String: return "string";
				default: return type == typeof(object) ? "object" : type.Name;
			}
		}
	}

	/// <summary>
	/// Completes Visual Basic code by reflection (see <see cref="NetRepository"/>); names are not case sensitive.
	/// </summary>
	public class VbRepository : NetRepository
	{
		public VbRepository(bool caseSensitive, ISyntaxTree syntaxTree)
			: base(caseSensitive, syntaxTree)
		{
		}

		/// <summary>
		/// Gets the Visual Basic keyword of a built-in type ("Integer" for Int32), else its name.
		/// </summary>
		public static string GetAlias(Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Int32: return "Integer";
				case TypeCode.Single: return "Single";
				case TypeCode.DateTime: return "Date";
				case TypeCode.Int64: return "Long";
				case TypeCode.Int16: return "Short";
				default: return type.Name;
			}
		}
	}
}
