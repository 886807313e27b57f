/*
 * Wraps code-completion column text in HTML font tags so that parts of qualifiers, data types,
 * type names and method names show in configured colors. GetQualifiedName picks type-name or
 * method-name coloring from the member kind, and the ListMember extension overloads ignore the
 * member and forward to the static versions. Colors are read from the shared static Colors array:
 * index 0 for reserved words, 1 for types and 2 for methods. Each falls back to a SyntaxConsts
 * default when the entry is missing or Color.Empty. When formatting is off or the input is null or
 * empty, the text comes back unchanged.
 */
using System;
using Veldevik.Syntax;
using Veldevik.Common;
using System.Drawing;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Extensions for <see cref="ListMember"/> class.
    /// </summary>
    public static class NetListMemberExtensions
    {
        /// <summary>
        /// Represents the HTML format string used to apply color to text.
        /// </summary>
        public const string HtmlColor = "<font color={0}>{1}</font>";

        /// <summary>
        /// Gets or sets array of colors. It may be filled from the outside of the assembly.
        /// </summary>
        public static Color[]? Colors;

        /// <summary>
        /// Gets qualified qualifier.
        /// </summary>
        public static string? GetQualifier(string qualifier, bool useFormatting)
        {
            // Null or empty input and disabled formatting return the argument itself, so null is
            // returned only when null was passed in.
            if (string.IsNullOrEmpty(qualifier) || (!useFormatting))
                return qualifier;

            // Only the text after the last ')' is colored as a type; for example "(a)b" splits
            // into "(a" and "b" and yields "(a)" followed by b in the type color.
            var split = qualifier.Split(')');

            if (split.Length > 1)
            {
                var s = split[split.Length - 1];
                // A qualifier ending in ')' leaves an empty last piece, so the whole qualifier is
                // returned uncolored.
                if (string.IsNullOrEmpty(s))
                    return qualifier;

                return string.Join(")", split, 0, split.Length - 1) + ")" +
                    string.Format(HtmlColor, ColorHelper.ColorToHtml(GetTypeColor(false)), s);
            }

            // With no ')' at all, the whole qualifier is colored as a reserved word.
            return string.Format(HtmlColor, ColorHelper.ColorToHtml(GetReswordColor()),
                qualifier);
        }

        /// <summary>
        /// Gets qualified data type.
        /// </summary>
        public static string? GetDataType(string dataType, bool isBuiltInType,
            bool useFormatting)
        {
            // The built-in flag only selects the color: reserved-word color when true, type color
            // otherwise.
            if (string.IsNullOrEmpty(dataType) || !useFormatting)
                return dataType;

            return string.Format(HtmlColor, ColorHelper.ColorToHtml(GetTypeColor(isBuiltInType)),
                dataType);
        }

        /// <summary>
        /// Gets qualified type name.
        /// </summary>
        public static string? GetQualifiedTypeName(string name, bool isBuiltInType,
            bool useFormatting)
        {
            if (string.IsNullOrEmpty(name) || !useFormatting)
                return name;

            // Built-in names are colored whole in the reserved-word color, because
            // GetTypeColor(true) delegates to GetReswordColor, so dots in them are not split.
            if (isBuiltInType)
                return string.Format(HtmlColor, ColorHelper.ColorToHtml(GetTypeColor(isBuiltInType)), name);

            // Only the last dot-separated segment is colored; "System.String" keeps "System."
            // plain and wraps "String" in the type color.
            var split = name.Split('.');

            if (split.Length > 1)
                return string.Join(".", split, 0, split.Length - 1) + "." +
                    string.Format(HtmlColor, ColorHelper.ColorToHtml(GetTypeColor(isBuiltInType)),
                    split[split.Length - 1]);

            return
                string.Format(HtmlColor,
                ColorHelper.ColorToHtml(GetTypeColor(isBuiltInType)),
                name);
        }

        /// <summary>
        /// Gets qualified method name.
        /// </summary>
        public static string? GetQualifiedMethodName(string name, bool useFormatting)
        {
            if (string.IsNullOrEmpty(name) || !useFormatting)
                return name;

            // Same split as for type names: only the final segment after the last dot gets the
            // method color.
            var split = name.Split('.');

            if (split.Length > 1)
                return string.Join(".", split, 0, split.Length - 1) + "." +
                    string.Format(HtmlColor, ColorHelper.ColorToHtml(GetMethodColor()),
                    split[split.Length - 1]);

            return
                string.Format(HtmlColor,
                ColorHelper.ColorToHtml(GetMethodColor()),
                name);
        }

        /// <summary>
        /// Gets qualified name.
        /// </summary>
        public static string? GetQualifiedName(string name, int memberType,
            bool isBuiltInType, bool useFormatting)
        {
            // The built-in flag takes priority over the member kind, so a built-in name is
            // formatted as a type even when memberType says method.
            bool needsQualified = isBuiltInType ||
                memberType == (int)MemberType.Class2 ||
                memberType == (int)MemberType.Delegate2 ||
                memberType == (int)MemberType.Interface2 ||
                memberType == (int)MemberType.Enum2 ||
                memberType == (int)MemberType.Struct2 ||
                (memberType == (int)MemberType.Record2);

            bool methodMember = memberType == (int)MemberType.Method2 ||
                memberType == (int)MemberType.Method;

            // Members that are neither types nor methods, such as other kinds, are returned
            // without any formatting.
            return needsQualified ? GetQualifiedTypeName(name, isBuiltInType, useFormatting) :
                (methodMember ? GetQualifiedMethodName(name, useFormatting) : name);
        }

        /// <summary>
        /// Gets qualified data type.
        /// </summary>
        public static string? GetDataType(this ListMember member, string dataType,
            bool isBuiltInType, bool useFormatting)=>
            GetDataType(dataType, isBuiltInType, useFormatting);

        /// <summary>
        /// Gets qualifier with color.
        /// </summary>
        public static string? GetQualifier(this ListMember member, string qualifier,
            bool useFormatting) => GetQualifier(qualifier, useFormatting);

        /// <summary>
        /// Gets the name of the qualified as specified member.
        /// </summary>
        public static string? GetQualifiedName(this ListMember member, string name,
            int memberType, bool isBuiltInType, bool useFormatting) =>
            GetQualifiedName(name, memberType, isBuiltInType, useFormatting);

        /// <summary>
        /// Colors[0] is used only when the array exists, has that index and the entry is not
        /// Color.Empty.
        /// </summary>
        private static Color GetReswordColor()
        {
            return
                (Colors is not null && Colors.Length > 0 && Colors[0] != Color.Empty) ? Colors[0] :
                SyntaxConsts.DefaultReswordForeColor;
        }

        /// <summary>
        /// Built-in types share the reserved-word color; other types use Colors[1] under the same
        /// checks.
        /// </summary>
        private static Color GetTypeColor(bool isBuiltInType)
        {
            if (isBuiltInType)
                return GetReswordColor();

            return
                (Colors is not null && Colors.Length > 1 && Colors[1] != Color.Empty) ? Colors[1] :
                SyntaxConsts.DefaultKnownTypesColor;
        }

        /// <summary>
        /// Methods use Colors[2], falling back to the default method color.
        /// </summary>
        private static Color GetMethodColor()
        {
            return
                (Colors is not null && Colors.Length > 2 && Colors[2] != Color.Empty) ? Colors[2] :
                SyntaxConsts.DefaultMethodForeColor;
        }
    }
}
