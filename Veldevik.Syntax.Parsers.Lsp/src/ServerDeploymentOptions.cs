namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// A class for configuring LSP server deployment options.
    /// </summary>
    public class ServerDeploymentOptions
    {
        /// <summary>
        /// Delegate that indicates whether the LSP client is connected to the LSP server.
        /// </summary>
        private System.Func<bool> isConnectedToServer;
        /// <summary>
        /// Backing field for the <see cref="Mode"/> property
        /// whose default value is <see cref="ServerDeploymentMode.Embedded"/>.
        /// </summary>
        private ServerDeploymentMode mode = ServerDeploymentMode.Embedded;
        /// <summary>
        /// Backing field for the <see cref="ApplicationDefinedServerDirectory"/> property
        /// whose default value is null.
        /// </summary>
        private string? applicationDefinedServerDirectory = null;
        /// <summary>
        /// Backing field for the <see cref="EmbeddedDeploymentTargetDirectory"/> property
        /// whose default value is null.
        /// </summary>
        private string? embeddedDeploymentTargetDirectory = null;
        /// <summary>
        /// Create an instance of this class.
        /// </summary>
        /// <param name="isConnectedToServer">
        /// Pass a delegate that returns true if the LSP client is currently connected to a LSP server.
        /// </param>
        public ServerDeploymentOptions(System.Func<bool> isConnectedToServer)
        {
            if (isConnectedToServer is null) throw new System.ArgumentNullException(nameof(isConnectedToServer));
            this.isConnectedToServer = isConnectedToServer;
        }
        /// <summary>
        /// Gets or sets the LSP server deployment mode.
        /// </summary>
        /// <remarks>
        /// If the client is currently connected to the LSP server, setting this property will throw an exception.
        /// Set it before connecting to the server.
        /// </remarks>
        public ServerDeploymentMode Mode
        {
            get => this.mode;
            set
            {
                if (this.mode == value) return;
                if (this.isConnectedToServer())
                {
                    throw new System.Exception(
                        $"Setting {nameof(ServerDeploymentOptions)}.{nameof(this.Mode)} property is allowed " +
                        $"only before the connection to LSP server has been made. " +
                        $"Please set this property earlier in the initialization process.");
                }
                this.mode = value;
            }
        }
        /// <summary>
        /// Gets or sets the directory where the LSP server is deployed in <see cref="ServerDeploymentMode.ApplicationDefined"/> mode.
        /// </summary>
        /// <remarks>
        /// If the client is currently connected to the LSP server, setting this property will throw an exception.
        /// Set it before connecting to the server.
        /// </remarks>
        public string? ApplicationDefinedServerDirectory
        {
            get => this.applicationDefinedServerDirectory;
            set
            {
                if (this.applicationDefinedServerDirectory == value) return;
                if (this.isConnectedToServer())
                {
                    throw new System.Exception(
                        $"Setting {nameof(ServerDeploymentOptions)}.{nameof(this.ApplicationDefinedServerDirectory)} property is allowed " +
                        $"only before the connection to LSP server has been made. " +
                        $"Please set this property earlier in the initialization process.");
                }
                this.applicationDefinedServerDirectory = value;
            }
        }
        /// <summary>
        /// Gets or sets the directory where the LSP server is deployed in <see cref="ServerDeploymentMode.Embedded"/> mode.
        /// </summary>
        /// <remarks>
        /// If the client is currently connected to the LSP server, setting this property will throw an exception.
        /// Set it before connecting to the server.
        /// </remarks>
        public string? EmbeddedDeploymentTargetDirectory
        {
            get => this.embeddedDeploymentTargetDirectory;
            set
            {
                if (this.embeddedDeploymentTargetDirectory == value) return;
                if (this.isConnectedToServer())
                {
                    throw new System.Exception(
                        $"Setting {nameof(ServerDeploymentOptions)}.{nameof(this.EmbeddedDeploymentTargetDirectory)} property is allowed " +
                        $"only before the connection to LSP server has been made. " +
                        $"Please set this property earlier in the initialization process.");
                }
                this.embeddedDeploymentTargetDirectory = value;
            }
        }
    }
}
