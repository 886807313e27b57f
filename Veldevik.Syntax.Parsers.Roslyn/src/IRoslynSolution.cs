using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Common;
using Veldevik.Common.DotNet.DefaultAssemblies;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Represents a .NET solution held in a Roslyn workspace: its projects, documents, assembly and project
    /// references, and the options the code is parsed and compiled with.
    /// </summary>
    public interface IRoslynSolution : IDisposable
    {
        /// <summary>
        /// Gets the workspace that holds the solution.
        /// </summary>
        Workspace Workspace { get; }

        /// <summary>
        /// Gets the current solution of the workspace.
        /// </summary>
        Solution Solution { get; }

        /// <summary>
        /// Gets id of the default project.
        /// </summary>
        ProjectId ProjectId { get; }

        /// <summary>
        /// Gets or sets directories to search for referenced scripts.
        /// </summary>
        string[] ScriptSearchPaths { get; set; }

        /// <summary>
        /// Gets or sets language version.
        /// </summary>
        string LanguageVersion { get; set; }

        /// <summary>
        /// Gets or sets preprocessor symbols.
        /// </summary>
        string[] Conditionals { get; set; }

        /// <summary>
        /// Gets or sets path for resolving relative paths to the assemblies.
        /// </summary>
        string BaseDirectory { get; set; }

        /// <summary>
        /// Gets or sets path to custom XML documentation files.
        /// </summary>
        string CustomXMLDocPath { get; set; }

        /// <summary>
        /// Searches a document by its file name.
        /// </summary>
        /// <param name="fileName">The name of the document to find.</param>
        /// <param name="projectId">The project to search in.</param>
        /// <returns>The document found, or <see langword="null"/>.</returns>
        Document FindDocument(string fileName, ProjectId projectId = null);

        /// <summary>
        /// Gets a project by its id.
        /// </summary>
        /// <param name="projectId">The project id.</param>
        /// <returns>The project found, or <see langword="null"/>.</returns>
        Project GetProject(ProjectId projectId);

        /// <summary>
        /// Gets a project by its name.
        /// </summary>
        /// <param name="projectName">The project name.</param>
        /// <returns>The project found, or <see langword="null"/>.</returns>
        Project GetProject(string projectName);

        /// <summary>
        /// Adds a new project to the solution.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="projectPath">Path of the project file.</param>
        /// <returns>Id of the project added.</returns>
        ProjectId AddProject(string projectName, string projectPath);

        /// <summary>
        /// Adds a project described by the specified project info.
        /// </summary>
        /// <param name="projectInfo">The project info.</param>
        /// <returns>Id of the project added.</returns>
        ProjectId AddProject(ProjectInfo projectInfo);

        /// <summary>
        /// Resolves an assembly name or path into the path of a reference file.
        /// </summary>
        /// <param name="name">The assembly name or path.</param>
        /// <param name="defaultAssembliesProvider">The provider of default assemblies.</param>
        /// <param name="targetFramework">The target framework.</param>
        /// <returns>The resolved path, or <see langword="null"/>.</returns>
        string ResolveAssemblyName(string name, IDefaultAssembliesProvider defaultAssembliesProvider = null,
            TargetFramework targetFramework = null);

        /// <summary>
        /// Registers namespaces used in code without using directives or imports.
        /// </summary>
        /// <param name="nameSpaces">Array of namespace names.</param>
        /// <param name="projectId">Project id.</param>
        /// <param name="rootNamespace">Project root namespace name.</param>
        /// <returns><see langword="true"/> if namespaces were registered.</returns>
        bool RegisterNamespaces(string[] nameSpaces, ProjectId projectId = null, string rootNamespace = null);

        /// <summary>
        /// Registers an assembly reference given by name, path or "nuget:" package id.
        /// </summary>
        /// <param name="name">The assembly.</param>
        /// <param name="projectId">Project id.</param>
        /// <param name="targetFramework">The target framework.</param>
        /// <returns><see langword="true"/> if the assembly is referenced.</returns>
        bool RegisterAssembly(string name, ProjectId projectId = null, TargetFramework targetFramework = null);

        /// <summary>
        /// Unregisters an assembly reference.
        /// </summary>
        /// <param name="name">The assembly.</param>
        /// <param name="projectId">Project id.</param>
        /// <param name="targetFramework">The target framework.</param>
        /// <returns><see langword="true"/> if the reference was removed.</returns>
        bool UnregisterAssembly(string name, ProjectId projectId = null, TargetFramework targetFramework = null);

        /// <summary>
        /// Registers references to other projects of the solution.
        /// </summary>
        /// <param name="projectReferences">Project names.</param>
        /// <param name="projectId">Project id.</param>
        /// <returns><see langword="true"/> if the project exists.</returns>
        bool RegisterProjectReferences(string[] projectReferences, ProjectId projectId = null);

        /// <summary>
        /// Unregisters references to other projects, or all of them when <paramref name="projectReferences"/> is null.
        /// </summary>
        /// <param name="projectReferences">Project names.</param>
        /// <param name="projectId">Project id.</param>
        /// <returns><see langword="true"/> if the project exists.</returns>
        bool UnregisterProjectReferences(string[] projectReferences, ProjectId projectId = null);

        /// <summary>
        /// Registers code files.
        /// </summary>
        /// <param name="files">Full names of code files.</param>
        /// <param name="projectId">Project id.</param>
        void RegisterCodeFiles(string[] files, ProjectId projectId = null);

        /// <summary>
        /// Unregisters code files.
        /// </summary>
        /// <param name="files">Full names of code files.</param>
        /// <param name="projectId">Project id.</param>
        void UnregisterCodeFiles(string[] files, ProjectId projectId = null);

        /// <summary>
        /// Registers code given as text.
        /// </summary>
        /// <param name="fileName">File name associated with code.</param>
        /// <param name="text">Text to register.</param>
        /// <param name="projectId">Project id.</param>
        void RegisterCodeText(string fileName, string text, ProjectId projectId = null);

        /// <summary>
        /// Unregisters a code file.
        /// </summary>
        /// <param name="fileName">Full name of code file.</param>
        /// <param name="projectId">Project id.</param>
        void UnregisterCode(string fileName, ProjectId projectId = null);

        /// <summary>
        /// Adds a document to a project.
        /// </summary>
        /// <param name="fileName">File name associated with the document.</param>
        /// <param name="text">Document text.</param>
        /// <param name="projectId">Project id.</param>
        /// <param name="open">Whether to open the document.</param>
        /// <returns>Id of the document added.</returns>
        DocumentId AddDocument(string fileName, SourceText text, ProjectId projectId = null, bool open = true);

        /// <summary>
        /// Replaces the text of a document.
        /// </summary>
        /// <param name="documentId">Id of the document.</param>
        /// <param name="text">New text.</param>
        /// <returns><see langword="true"/> if the solution exists.</returns>
        bool ReplaceDocument(DocumentId documentId, SourceText text);

        /// <summary>
        /// Removes a document from the solution.
        /// </summary>
        /// <param name="documentId">Id of the document.</param>
        /// <returns><see langword="true"/> if the document was removed.</returns>
        bool RemoveDocument(DocumentId documentId);

        /// <summary>
        /// Adds a receiver of notifications about changes of the solution.
        /// </summary>
        /// <param name="sender">The receiver.</param>
        void AddNotifier(INotifier sender);

        /// <summary>
        /// Removes a receiver of notifications.
        /// </summary>
        /// <param name="sender">The receiver.</param>
        void RemoveNotifier(INotifier sender);

        /// <summary>
        /// Starts a bracket of changes sent as one notification.
        /// </summary>
        /// <returns>New update count.</returns>
        int BeginUpdate();

        /// <summary>
        /// Ends a bracket of changes and notifies when the count drops to zero.
        /// </summary>
        /// <returns>New update count.</returns>
        int EndUpdate();

        /// <summary>
        /// Notifies about changes unless notifications are suppressed.
        /// </summary>
        void Update();
    }
}
