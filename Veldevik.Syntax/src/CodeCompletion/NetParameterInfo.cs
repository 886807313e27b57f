using Veldevik.Common;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Contains parameter info for code completion to use in .NET.
    /// </summary>
    public class NetParameterInfo : ParameterInfo
    {
        /// <summary>
        /// Returns text displayed at the specified column. 
        /// </summary>
        public override string? GetColumnText(int index, int column)
        {
            // Only columns 0 to 2 are coloured, and then only with UseHtmlFormatting set. Columns
            // 3 to 5 are returned raw, and other columns give an empty string.
            switch (column)
            {
                case 0:
                    return NetListMemberExtensions.GetQualifier(this[index].Qualifier,
                        UseHtmlFormatting);
                case 1:
                    // The built-in check uses DataType here but Name in column 2.
                    return NetListMemberExtensions.GetDataType(this[index].DataType, IsBuiltInType(this[
                        index].DataType),
                        UseHtmlFormatting);
                case 2:
                    return NetListMemberExtensions.GetQualifiedName(this[index].Name,
                        this[index].MemberType,
                        IsBuiltInType(this[index].Name), UseHtmlFormatting);
                case 3:
                    return this[index].DisplayText;
                case 4:
                    return this[index].ParamText;
                case 5:
                    return this[index].Description;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets if specified dataType is built in reserved type with special color
        /// in HTML formatting.
        /// </summary>
        protected virtual bool IsBuiltInType(string dataType)
        {
            // Without an override, every type is coloured as a known type and never as a reserved
            // word.
            return false;
        }
    }
}
