using System;

namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// Lets parsers share one <see cref="LspWorkspace"/>, and so one server: the parsers given the same scope
    /// use the workspace the first of them creates.
    /// </summary>
    public class LspWorkspaceScope
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LspWorkspaceScope"/> class.
        /// </summary>
        /// <param name="workspaceInitializer">Called with the workspace of the scope when it is created, before it starts
        /// its server (e.g. to set its <see cref="LspWorkspace.DeploymentOptions"/>).</param>
        public LspWorkspaceScope(Action<LspWorkspace>? workspaceInitializer = null)
        {
            WorkspaceInitializer = workspaceInitializer;
        }

        /// <summary>
        /// Gets or sets the workspace of the scope, or null until a parser creates it.
        /// </summary>
        public LspWorkspace? Workspace { get; set; }

        /// <summary>
        /// Gets the action called with a newly created workspace.
        /// </summary>
        public Action<LspWorkspace>? WorkspaceInitializer { get; }
    }
}
