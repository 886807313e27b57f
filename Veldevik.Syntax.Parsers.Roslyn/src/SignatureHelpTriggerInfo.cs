namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Describes the context in which a signature help provider was triggered.
    /// </summary>
    public struct SignatureHelpTriggerInfo
    {
        /// <summary>
        /// The reason why signature help was triggered.
        /// </summary>
        public SignatureHelpTriggerReason TriggerReason { get; set; }

        /// <summary>
        /// The character, if any, that triggered signature help.
        /// </summary>
        public char? TriggerCharacter { get; set; }
    }
}
