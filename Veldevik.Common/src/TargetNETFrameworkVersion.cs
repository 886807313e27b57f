namespace Veldevik.Common
{
    /// <summary>
    /// Specifies the .NET Framework version whose reference assemblies are used.
    /// </summary>
    public enum TargetNETFrameworkVersion
    {
        /// <summary>
        /// The highest version whose reference assemblies are found on the machine.
        /// </summary>
        Default,

        /// <summary>
        /// .NET Framework 4.5.
        /// </summary>
        Framework45,

        /// <summary>
        /// .NET Framework 4.5.1.
        /// </summary>
        Framework451,

        /// <summary>
        /// .NET Framework 4.5.2.
        /// </summary>
        Framework452,

        /// <summary>
        /// .NET Framework 4.6.
        /// </summary>
        Framework46,

        /// <summary>
        /// .NET Framework 4.6.1.
        /// </summary>
        Framework461,

        /// <summary>
        /// .NET Framework 4.6.2.
        /// </summary>
        Framework462,

        /// <summary>
        /// .NET Framework 4.7.
        /// </summary>
        Framework47,

        /// <summary>
        /// .NET Framework 4.7.1.
        /// </summary>
        Framework471,

        /// <summary>
        /// .NET Framework 4.7.2.
        /// </summary>
        Framework472,

        /// <summary>
        /// .NET Framework 4.8.
        /// </summary>
        Framework48,

        /// <summary>
        /// .NET Framework 4.8.1.
        /// </summary>
        Framework481,
    }
}
