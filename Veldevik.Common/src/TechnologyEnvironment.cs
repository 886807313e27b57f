namespace Veldevik.Common
{
    /// <summary>
    /// Specifies the development technology that decides the default assembly references
    /// and namespaces of code.
    /// </summary>
    public enum TechnologyEnvironment
    {
        /// <summary>
        /// Native Windows desktop code: Windows Forms and WPF on the .NET Framework.
        /// </summary>
        Native,

        /// <summary>
        /// Cross-platform .NET code.
        /// </summary>
        DotNetCore,

        /// <summary>
        /// Windows Forms code.
        /// </summary>
        WinForms,

        /// <summary>
        /// Windows Presentation Foundation code.
        /// </summary>
        WPF,
    }
}
