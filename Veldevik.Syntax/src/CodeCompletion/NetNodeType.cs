namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Names (by <c>ToString()</c>) of the syntax attributes that describe a declaration.
    /// </summary>
    public enum NetNodeType
    {
        /// <summary>
        /// Data type of a declaration or an expression.
        /// </summary>
        Type,

        /// <summary>
        /// Keyword that introduces the type, such as As.
        /// </summary>
        TypeModifier,

        /// <summary>
        /// Access or passing modifier, such as Private or ByVal.
        /// </summary>
        Modifier
    }
}
