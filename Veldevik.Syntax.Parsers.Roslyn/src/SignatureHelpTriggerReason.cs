namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Specifies why signature help was triggered; ordered as Roslyn's own reasons.
    /// </summary>
    public enum SignatureHelpTriggerReason
    {
        /// <summary>
        /// Signature help was invoked by a command.
        /// </summary>
        InvokeSignatureHelpCommand,

        /// <summary>
        /// A character was typed.
        /// </summary>
        TypeCharCommand,

        /// <summary>
        /// Signature help is updated while it is shown.
        /// </summary>
        RetriggerCommand,
    }
}
