using System;
using System.IO;
using System.Diagnostics;

using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// The base class of all classes that apply the server deployment strategy.
    /// </summary>
    public abstract class ServerLocator
    {
        /// <summary>
        /// Takes an embedded LSP server and deploys it to the file system. Returns the start info of the deployed server.
        /// </summary>
        /// <param name="targetDirectory">A target directory where to deploy the server. This may be null.</param>
        /// <returns>The start info of the server</returns>
        protected abstract System.Diagnostics.ProcessStartInfo DeployEmbeddedServer(string? targetDirectory);
        /// <summary>
        /// Returns the start info of the globally installed LSP server executable.
        /// </summary>
        /// <returns>The start info of the server</returns>
        protected abstract System.Diagnostics.ProcessStartInfo LocateSystemServer();
        /// <summary>
        /// Returns the start info of the LSP server executable in the application-defined directory.
        /// </summary>
        /// <param name="applicationDefinedServerDirectory">The directory where the LSP server is expected to be located.</param>
        /// <returns>The start info of the server</returns>
        protected abstract System.Diagnostics.ProcessStartInfo LocateApplicationDefinedServer(string applicationDefinedServerDirectory);
        /// <summary>
        /// Returns the start info of the LSP server executable using the given server deployment strategy.
        /// </summary>
        /// <param name="options">Setting on how the LSP server should be located and run.</param>
        /// <returns>The start info of the server</returns>
        public virtual ProcessStartInfo GetServerStartInfo(ServerDeploymentOptions options)
        {
            // An override of GetServerExecutablePathCore can still return null; that becomes an
            // InvalidOperationException here.
            var result = this.GetServerExecutablePathCore(options);
            if (result is null) throw new InvalidOperationException();
            return result;
        }
        /// <summary>
        /// Returns the start info of the LSP server executable using the server deployment strategy 
        /// specified in the <paramref name="options"/> parameter.
        /// </summary>
        protected virtual System.Diagnostics.ProcessStartInfo GetServerExecutablePathCore(ServerDeploymentOptions options)
        {
            System.Diagnostics.ProcessStartInfo result;
            // Exactly one strategy runs per mode; a failing mode never falls back to another.
            switch (options.Mode)
            {
                case ServerDeploymentMode.Embedded:
                    // The target directory may be null; the derived class decides where to deploy
                    // in that case.
                    result = this.DeployEmbeddedServer(options.EmbeddedDeploymentTargetDirectory);
                    break;
                case ServerDeploymentMode.System:
                    result = this.LocateSystemServer();
                    break;
                case ServerDeploymentMode.ApplicationDefined:
                    // A null directory throws a bare InvalidOperationException before validation,
                    // so the descriptive message below is only reached for an empty string.
                    result = this.LocateApplicationDefinedServer(this.ValidateApplicationDefinedServerDirectory(options.ApplicationDefinedServerDirectory ?? throw new InvalidOperationException()));
                    break;
                default:
                    // An enum value outside the three defined modes, for example one cast from an
                    // integer, ends here.
                    throw new InvalidOperationException();
            }
            return result;
        }
        /// <summary>
        /// Validates the LSP deployment directory specified under the <see cref="ServerDeploymentOptions.ApplicationDefinedServerDirectory"/> property.
        /// Checks that <paramref name="path"/> is non-empty and exists.
        /// </summary>
        /// <param name="path">
        /// The LSP deployment directory to be validated.
        /// </param>
        /// <returns>The unchanged LSP deployment directory if validation succeeded.</returns>
        protected virtual string ValidateApplicationDefinedServerDirectory(string path)
        {
            // Emptiness is checked first, so an empty path gets InvalidOperationException instead
            // of DirectoryNotFoundException.
            if (string.IsNullOrEmpty(path))
            {
                throw new System.InvalidOperationException(
                    $"In {nameof(ServerDeploymentMode)}.{ServerDeploymentMode.ApplicationDefined} mode, " +
                    $"{nameof(ServerDeploymentOptions)}.{nameof(ServerDeploymentOptions.ApplicationDefinedServerDirectory)} " +
                    $"must be set to a non-empty value.");
            }
            // Directory.Exists is false for a path naming a file, so that case fails here as well.
            if (!Directory.Exists(path))
            {
                throw new System.IO.DirectoryNotFoundException(
                    $"In {nameof(ServerDeploymentMode)}.{ServerDeploymentMode.ApplicationDefined} mode, " +
                    $"{nameof(ServerDeploymentOptions)}.{nameof(ServerDeploymentOptions.ApplicationDefinedServerDirectory)} value " +
                    $"must point to an existing directory.");
            }
            // The path is neither normalized nor made absolute; a relative path was checked
            // against the current working directory.
            return path;
        }
    }
}
