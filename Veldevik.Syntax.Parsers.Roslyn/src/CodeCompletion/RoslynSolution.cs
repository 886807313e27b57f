using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.FindSymbols;

using Veldevik.Common;
using Veldevik.Common.DotNet.DefaultAssemblies;
using Veldevik.Common.DotNet;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents .NET solution which can contain project with assembly references
    /// or collection of scripts.
    /// </summary>
    public class RoslynSolution : IRoslynSolution
    {
        /// <summary>
        /// This is shared by all instances and keyed by technology, framework version and language.
        /// Entries are never removed.
        /// </summary>
        private static IDictionary<string, IEnumerable<MetadataReference>>?
            metadataReferences = new Dictionary<string, IEnumerable<MetadataReference>>();

        private Workspace? workspace = null;
        private ProjectId? projectId = null;
        private string? customXMLDocPath = null;
        private SourceCodeKind sourceKind = SourceCodeKind.Regular;
        private string[] assemblySearchPaths = new string[0];
        private string[] scriptSearchPaths = new string[0];
        private string[] conditionals = new string[0];
        private string languageVersion = string.Empty;
        private string? baseDirectory = null;
        private TargetNETFrameworkVersion targetFrameworkVersion
            = TargetNETFrameworkVersion.Default;
        private string? frameworkPath = null;
        private int updateCount = 0;
        private Type? scriptGlobalsType = null;
        /// <summary>
        /// This lock guards only workspace creation.
        /// </summary>
        private object workspaceLock = new();
        /// <summary>
        /// Per-project preprocessor symbols are kept outside the Roslyn solution. RemoveProject
        /// drops the entry.
        /// </summary>
        private IDictionary<ProjectId, string[]> projectConditionals
            = new Dictionary<ProjectId, string[]>();
        /// <summary>
        /// Per-project option strings, such as flags and "LanguageVersion=…", are kept outside the
        /// Roslyn solution. RemoveProject drops the entry.
        /// </summary>
        private IDictionary<ProjectId, string[]> projectOptions
            = new Dictionary<ProjectId, string[]>();
        private Lazy<IDefaultAssembliesProvider> defaultAssembliesProvider
            = new Lazy<IDefaultAssembliesProvider>(
                DefaultAssembliesProviderFactory.CreateDefaultAssembliesProvider);
        /// <summary>
        /// This is a per-instance cache of providers by target framework and is not locked.
        /// </summary>
        private IDictionary<TargetFramework, IDefaultAssembliesProvider>
            assembliesProviders = new Dictionary<
                TargetFramework, IDefaultAssembliesProvider>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynSolution"/> class.
        /// </summary>
        /// <param name="sourceKind">The kind of source code solution works with.</param>
        /// <param name="scriptGlobalsType">The globals variables for C# scripts.</param>
        public RoslynSolution(
            SourceCodeKind sourceKind = SourceCodeKind.Regular,
            Type? scriptGlobalsType = null)
        {
            this.sourceKind = sourceKind;
            // The globals type is kept only for scripts. For regular code it stays null, and no
            // reference for its assembly is added.
            if (sourceKind == SourceCodeKind.Script)
                this.scriptGlobalsType = scriptGlobalsType;
        }

        private event EventHandler? NotifyHandler;

        /// <summary>
        /// Gets or sets the target .NET framework version to provide assembly references.
        /// </summary>
        public TargetNETFrameworkVersion TargetFrameworkVersion
        {
            get => targetFrameworkVersion;
            set
            {
                // Changing the version does not rebuild assemblySearchPaths. Only the
                // FrameworkPath setter and InitWorkspace do that.
                targetFrameworkVersion = value;
            }
        }

        /// <summary>
        /// Gets the kind of source code solution works with.
        /// </summary>
        public SourceCodeKind SourceKind => sourceKind;

        /// <summary>
        /// Gets or sets reference assemblies path.
        /// </summary>
        public string FrameworkPath
        {
            get
            {
                // An explicitly set path always takes precedence over the one derived from
                // TargetFrameworkVersion.
                if (frameworkPath is not null)
                    return frameworkPath;

                return AssemblyReferenceResolver.GetPathToDotNetFrameworkReferenceAssemblies
                    (targetFrameworkVersion);
            }

            set
            {
                // After assignment, FrameworkPath returns the new value. Setting null therefore
                // rebuilds the search paths from the resolver's reference assembly path.
                if (frameworkPath != value)
                {
                    frameworkPath = value;
                    assemblySearchPaths = new string[]
                    {
                        FrameworkPath, Path.Combine(FrameworkPath, "WPF"),
                    };

                }
            }
        }

        /// <summary>
        /// Gets <see cref="Workspace"/> used for resolving symbols.
        /// </summary>
        public Workspace? Workspace
        {
            get
            {
                EnsureWorkspaceCreated();
                return workspace;
            }

        }

        /// <summary>
        /// Gets id of the default project.
        /// </summary>
        public ProjectId? ProjectId
        {
            get
            {
                EnsureWorkspaceCreated();
                return projectId;
            }
        }

        /// <summary>
        /// Gets <see cref="Solution"/> used for resolving symbols.
        /// </summary>
        public Solution? Solution
        {
            get
            {
                EnsureWorkspaceCreated();
                return workspace?.CurrentSolution;
            }
        }

        /// <summary>
        /// Gets or sets search paths for assemblies.
        /// </summary>
        public virtual string[] AssemblySearchPaths
        {
            get => assemblySearchPaths;
            set
            {
                assemblySearchPaths = value;
                // Only script projects get their compilation options rebuilt, because those
                // options are expected to use the search paths. Reading ProjectId creates the
                // workspace first.
                if (SourceKind == SourceCodeKind.Script && ProjectId != null)
                    ApplySolutionChanges(s => s.WithProjectCompilationOptions(
                        ProjectId, GetCompilationOptions(ProjectId)));
            }
        }

        /// <summary>
        /// Gets or sets directories to search for referenced scripts.
        /// </summary>
        public virtual string[] ScriptSearchPaths
        {
            get => scriptSearchPaths;
            set
            {
                scriptSearchPaths = value;
                // Only script projects get their compilation options rebuilt when the script
                // directories change. Reading ProjectId creates the workspace first.
                if (SourceKind == SourceCodeKind.Script && ProjectId != null)
                    ApplySolutionChanges(s => s.WithProjectCompilationOptions(
                        ProjectId, GetCompilationOptions(ProjectId)));
            }
        }

        /// <summary>
        /// Gets or sets language version.
        /// </summary>
        public string LanguageVersion
        {
            get => languageVersion;
            set
            {
                languageVersion = value;
                // Reading ProjectId creates the workspace if needed, and the new version is
                // applied to the default project right away.
                SetProjectLanguageVersion(value, ProjectId);
            }
        }

        /// <summary>
        /// Gets or sets preprocessor symbols.
        /// </summary>
        public virtual string[] Conditionals
        {
            get => conditionals;
            set
            {
                conditionals = value;
                // The value is kept both as the solution-wide fallback and as the default
                // project's own conditionals.
                SetProjectConditionals(value, ProjectId);
            }
        }

        /// <summary>
        /// Gets or sets path for resolving relative paths to the assemblies.
        /// </summary>
        public string? BaseDirectory
        {
            get => baseDirectory;

            set
            {
                baseDirectory = value;
            }
        }

        /// <summary>
        /// Gets current update count.
        /// </summary>
        public int UpdateCount => updateCount;

        /// <summary>
        /// Gets or sets path to custom XML documentation assemblies.
        /// </summary>
        public string? CustomXMLDocPath
        {
            get => customXMLDocPath;

            set
            {
                customXMLDocPath = value;
            }
        }

        /// <summary>
        /// Gets default project.
        /// </summary>
        protected Project? Project
        {
            get
            {
                var solution = Solution;
                if (solution is null)
                    return null;
                var id = ProjectId;
                if (id is null)
                    return null;
                return solution.GetProject(id);
            }
        }

        /// <summary>
        /// Gets globals type for C# scripts. Used when <see cref="SourceKind"/> is
        /// set to <see cref="SourceCodeKind.Script"/>.
        /// Default value is <see langword="null"/>.
        /// </summary>
        protected Type? ScriptGlobalsType => scriptGlobalsType;

        /// <summary>
        /// Searches document in specified <paramref name="solution"/>.
        /// </summary>
        /// <param name="solution">The solution to search document.</param>
        /// <param name="projectId">The project id to search first.</param>
        /// <param name="fileName">The name of the document to find.</param>
        /// <returns>
        /// Found document which matches file name. If document is from scripts
        /// then such document may not be indexed and does not have document id.
        /// And such cases reflection is used to create document via GetDocumentState method.
        /// Document index and id is not null if document is from concrete project.
        /// </returns>
        public static Document? FindDocument(Solution? solution, ProjectId? projectId, string fileName)
        {
            if (solution is null)
                return null;

            Document? document = null;

            // An exact file-path lookup comes first and spans all projects. The name scan below
            // runs only when no document has that path.
            var idsToSearch = solution.GetDocumentIdsWithFilePath(fileName);
            if (idsToSearch.Any())
            {
                // When several projects hold the same path, the first id returned wins.
                var id = idsToSearch.First();
                var project = solution.GetProject(id.ProjectId);
                document = project?.GetDocument(id);
            }
            else
            {
                var main = projectId != null ? solution.GetProject(projectId) : null;
                if (main != null)
                    foreach (var project in solution.Projects.OrderByDescending(p => p == main))
                    {
                        // SingleOrDefault throws if one project holds two documents whose names
                        // match case-insensitively.
                        document = project.Documents.SingleOrDefault(
                            x => string.Compare(x.Name, fileName, true) == 0);
                        if (document != null)
                            break;
                    }
            }

            return document;
        }

        /// <summary>
        /// Searches document in <see cref="Solution"/>.
        /// </summary>
        /// <param name="fileName">The name of the document to find.</param>
        /// <param name="projectId">The project id to search first.</param>
        /// <returns>
        /// Found document which matches file name. If document is from scripts
        /// then such document may not be indexed and does not have document id.
        /// And such cases reflection is used to create document via GetDocumentState method.
        /// Document index and id is not null if document is from concrete project.
        /// </returns>
        public Document? FindDocument(string fileName, ProjectId? projectId = null)
        {
            if(projectId is not null)
            {
                // With an explicit project, only that project is searched, and only by document
                // name, case-insensitively. The path lookup is not used here.
                return GetProject(projectId)?.Documents.SingleOrDefault(x => string.Compare(x.Name, fileName, true) == 0);
            }
            else
                return FindDocument(
                    Solution, projectId != null ? projectId : this.projectId, fileName);
        }

        /// <inheritdoc/>
        public virtual Project? GetProject(ProjectId? projectId)
        {
            if (projectId is null)
                return null;
            return Solution?.GetProject(projectId);
        }

        /// <inheritdoc/>
        public virtual Project? GetProject(string? projectName)
        {
            if (string.IsNullOrEmpty(projectName))
                return null;
            return Solution?.Projects.FirstOrDefault(x => x.Name == projectName);
        }

        /// <inheritdoc/>
        public virtual ProjectId? AddProject(string projectName, string projectPath)
        {
            return null;
        }

        /// <inheritdoc/>
        public virtual bool RemoveProject(ProjectId projectId)
        {
            var solution = Solution;
            if (solution is null)
                return false;
            var project = GetProject(projectId);
            if (project is null)
                return false;
            // Open documents are closed before the project is removed from the solution.
            foreach (var id in project.DocumentIds)
            {
                // A non-null solution implies the workspace exists.
                if (workspace!.IsDocumentOpen(id))
                    workspace.CloseDocument(id);
            }

            ApplySolutionChanges(s => s.RemoveProject(projectId));
            // The per-project symbol and option entries are dropped together with the project.
            projectConditionals.Remove(projectId);
            projectOptions.Remove(projectId);
            Update();
            return true;
        }

        /// <summary>
        /// Creates new default project.
        /// </summary>
        /// <returns>Created project id.</returns>
        public virtual ProjectId? CreateDefaultProject()
        {
            return null;
        }

        /// <inheritdoc/>
        public virtual ProjectInfo? CreateProjectInfo(string projectName, string projectPath)
        {
            return null;
        }

        /// <inheritdoc/>
        public virtual ProjectId AddProject(ProjectInfo projectInfo)
        {
            var result = projectInfo.Id;
            ApplySolutionChanges(solution => solution.AddProject(projectInfo));
            return result;
        }

        /// <inheritdoc/>
        public virtual string? ResolveAssemblyName(string name,
            IDefaultAssembliesProvider? defaultAssembliesProvider = null,
            TargetFramework? targetFramework = null)
        {
            // The workspace must exist before the search paths are read, because InitWorkspace
            // sets them.
            EnsureWorkspaceCreated();
            // A new resolver is built on every call, so it always sees the current search paths
            // and base directory.
            var resolver = new AssemblyReferenceResolver(assemblySearchPaths, null, baseDirectory);
            return resolver.ResolveAssemblyName(
                name, defaultAssembliesProvider ?? this.defaultAssembliesProvider.Value,
                targetFramework, false);
        }

        /// <inheritdoc/>
        public virtual ProjectId? ResolveProjectId(string reference)
        {
            EnsureWorkspaceCreated();
            var solution = Solution;
            if (solution is null)
                return null;
            // Projects are matched by exact, case-sensitive name, and the first match wins.
            return solution.Projects.FirstOrDefault(
                x => x.Name == reference)?.Id;
        }

        /// <summary>
        /// Registers namespaces used in code.
        /// </summary>
        /// <param name="nameSpaces">Array of namespace names.</param>
        /// <param name="projectId">Project id.</param>
        /// <param name="rootNamespace">Project root namespace name.</param>
        /// <returns>True if namespaces were registered.</returns>
        public virtual bool RegisterNamespaces(
            string[] nameSpaces, ProjectId? projectId = null, string? rootNamespace = null)
        {
            EnsureWorkspaceCreated();
            return false;
        }

        /// <inheritdoc/>
        public virtual bool RegisterAssembly(string name, ProjectId? projectId = null,
            TargetFramework? targetFramework = null)
        {
            var project = GetProjectOrDefault(projectId);
            var provider = GetDefaultAssembliesProvider(targetFramework);
            // Names starting with the "nuget:" prefix, compared case-sensitively, go through the
            // package resolver. All other names are resolved as assembly names or paths.
            if (IsPackageReference(name))
            {
                if (project is null)
                    return false;
                var newReferences = new List<MetadataReference>();
                var list = new List<string>();
                list.Add(name);
                var packageAssemblies = NuGetReferenceResolver.ResolveReferences(
                    GetFrameworkVersion(targetFramework),
                    GetProjectOption(project.Id, "IsWPF"),
                    GetProjectOption(project.Id, "IsMAUI"),
                    list,null);
                // Only packages the resolver returns are turned into file references, and all of
                // them are added in one change.
                if (packageAssemblies.Count > 0)
                    InternalResolveReferences(provider, project, targetFramework,
                        packageAssemblies, newReferences);
                if (newReferences.Count > 0)
                    ApplySolutionChanges(s => s.AddMetadataReferences(project.Id, newReferences));
                return newReferences.Count > 0;
            }
            else
            {
                var path = ResolveAssemblyName(name, provider, targetFramework);
                if (string.IsNullOrEmpty(path))
                    return false;
                // A reference already present counts as success and is not added twice.
                if (FindReference(project, path) is not null)
                    return true;
                AddReference(CreateMetadataReference(path, name), projectId);
                return true;
            }
        }

        /// <inheritdoc/>
        public bool UnregisterAssembly(
            string name, ProjectId? projectId = null, TargetFramework? targetFramework = null)
        {
            var provider = GetDefaultAssembliesProvider(targetFramework);
            var path = ResolveAssemblyName(name, provider, targetFramework);
            if (string.IsNullOrEmpty(path))
                return false;
            var project = GetProjectOrDefault(projectId);
            if (project is null)
                return false;
            // Paths are compared with each reference's Display text, ignoring case.
            var reference = project!.MetadataReferences.FirstOrDefault(
                meta => meta.Display.ToLower() == path.ToLower());
            if (reference is null)
            {
                return false;
            }
            ApplySolutionChanges(s => s.RemoveMetadataReference(project.Id, reference));
            Update();
            return true;
        }

        /// <summary>
        /// Adds reference to specified project.
        /// </summary>
        /// <param name="reference">The reference to add.</param>
        /// <param name="projectId">Id of the project which should contain reference.</param>
        public virtual void AddReference(MetadataReference reference, ProjectId? projectId = null)
        {
            EnsureWorkspaceCreated();
            var project = GetProjectOrDefault(projectId);
            if (project is null)
                return;
            if (FindReference(project, reference.Display) is null)
            {
                ApplySolutionChanges(s => s.AddMetadataReference(project.Id, reference));
                Update();
            }
        }

        /// <inheritdoc/>
        public virtual bool RegisterAssemblies(string[] references,
            ProjectId? projectId = null, TargetFramework? targetFramework = null)
        {
            var project = GetProjectOrDefault(projectId);
            if (project is null)
                return false;
            BeginUpdate();
            try
            {
                IList<string> assemblyNames = new List<string>();
                IList<string> packageReferences = new List<string>();
                foreach (var reference in references)
                {
                    // References are split so that plain names and package names are resolved
                    // separately.
                    if (IsPackageReference(reference))
                        packageReferences.Add(reference);
                    else
                        assemblyNames.Add(reference);
                }

                var newReferences = new List<MetadataReference>();
                var provider = GetDefaultAssembliesProvider(targetFramework);
                // Plain names are resolved first and package references after them. Both sets end
                // up in one list applied in a single change.
                InternalResolveReferences(provider, project, targetFramework,
                        assemblyNames, newReferences);
                if (packageReferences.Count > 0)
                {
                    var packageAssemblies = NuGetReferenceResolver.ResolveReferences(
                        GetFrameworkVersion(targetFramework),
                        GetProjectOption(project.Id, "IsWPF"),
                        GetProjectOption(project.Id, "IsMAUI"),
                        packageReferences, null);
                    if (packageAssemblies.Count > 0)
                        InternalResolveReferences(provider, project, targetFramework,
                            packageAssemblies, newReferences);
                }
                if (newReferences.Count > 0)
                    ApplySolutionChanges(s => s.AddMetadataReferences(project.Id, newReferences));
            }
            finally
            {
                EndUpdate();
            }
            // The result is true whenever the project exists, even if nothing was resolved or
            // added.
            return true;
        }

        /// <inheritdoc/>
        public bool UnregisterAssemblies(string[] references, ProjectId? projectId = null,
            TargetFramework? targetFramework = null)
        {
            var project = GetProjectOrDefault(projectId);
            if (project is null)
                return false;
            BeginUpdate();
            try
            {
                var referencesToRemove = new List<MetadataReference>();
                var provider = GetDefaultAssembliesProvider(targetFramework);
                foreach (var reference in references)
                {
                    var path = ResolveAssemblyName(reference, provider, targetFramework);
                    if (!string.IsNullOrEmpty(path))
                    {
                        var metaRef = FindReference(project, path);
                        if (metaRef is not null)
                            referencesToRemove.Add(metaRef);
                    }
                }

                if (referencesToRemove.Count > 0)
                {
                    // Each removal is applied separately. The surrounding Begin and End calls
                    // still produce one notification.
                    foreach (var reference in referencesToRemove)
                        ApplySolutionChanges(s => s.RemoveMetadataReference(
                            project.Id, reference));
                }
            }
            finally
            {
                EndUpdate();
            }
            return true;
        }

        /// <inheritdoc/>
        public virtual bool RegisterProjectReferences(
            string[] projectReferences, ProjectId? projectId = null)
        {
            EnsureWorkspaceCreated();
            var project = GetProjectOrDefault(projectId);
            if (project is null)
                return false;
            BeginUpdate();
            try
            {
                var newReferences = new List<ProjectReference>();
                foreach (var reference in projectReferences)
                {
                    // Names are resolved to projects by exact project name, and names with no
                    // matching project are skipped.
                    var id = ResolveProjectId(reference);
                    if (id is not null)
                    {
                        // Projects the target already references are skipped.
                        if (FindProjectReference(project, id) is null)
                            newReferences.Add(CreateProjectReference(id));
                    }
                }

                if (newReferences.Count > 0)
                    ApplySolutionChanges(s => s.AddProjectReferences(
                        project.Id, newReferences));
            }
            finally
            {
                EndUpdate();
            }
            return true;
        }

        /// <summary>
        /// Registers projects references used in specified project.
        /// </summary>
        /// <param name="projectReferences">Project names.</param>
        /// <param name="projectId">Project id.</param>
        /// <returns>True if references were registered.</returns>
        public virtual bool RegisterProjectReferences(
            ProjectId[] projectReferences, ProjectId? projectId = null)
        {
            EnsureWorkspaceCreated();
            var project = GetProjectOrDefault(projectId);
            if (project is null)
                return false;
            BeginUpdate();
            try
            {
                var newReferences = new List<ProjectReference>();
                foreach (var reference in projectReferences)
                {
                    if (FindProjectReference(project, reference) is null)
                        newReferences.Add(CreateProjectReference(reference));
                }

                if (newReferences.Count > 0)
                    ApplySolutionChanges(s => s.AddProjectReferences(
                        project.Id, newReferences));
            }
            finally
            {
                EndUpdate();
            }
            return true;
        }

        /// <summary>
        /// Unregisters projects referenced in specified project. Or removes
        /// all project references if <paramref name="projectReferences"/>
        /// is <see langword="null"/>.
        /// </summary>
        /// <param name="projectReferences">Project names to remove.</param>
        /// <param name="projectId">Project id.</param>
        /// <returns>True if references were unregistered.</returns>
        public virtual bool UnregisterProjectReferences(
            string[]? projectReferences, ProjectId? projectId = null)
        {
            var project = GetProjectOrDefault(projectId);
            if (project is null)
                return false;
            BeginUpdate();
            try
            {
                var referencesToRemove = new List<ProjectReference>();
                
                if (projectReferences is null)
                {
                    // A null list clears every project reference by setting an empty list.
                    ApplySolutionChanges(s => s.WithProjectReferences(
                            project.Id, referencesToRemove));
                }
                else
                {
                    foreach (var reference in projectReferences)
                    {
                        var id = ResolveProjectId(reference);
                        if (id is not null)
                        {
                            var projectReference = FindProjectReference(project, id);
                            if (projectReference is not null)
                                referencesToRemove.Add(projectReference);
                        }
                    }

                    if (referencesToRemove.Count > 0)
                    {
                        foreach (var reference in referencesToRemove)
                            ApplySolutionChanges(s => s.RemoveProjectReference(
                                project.Id, reference));
                    }

                }
            }
            finally
            {
                EndUpdate();
            }
            return true;
        }

        /// <summary>
        /// Registers code files.
        /// </summary>
        /// <param name="files">Full names of code files which contains code to register.</param>
        /// <param name="projectId">Id of project where code is used.</param>
        /// <remarks>Registers documents using its file name.</remarks>
        public void RegisterCodeFiles(string[] files, ProjectId? projectId = null)
        {
            EnsureWorkspaceCreated();
            BeginUpdate();
            try
            {
                foreach (var file in files)
                {
                    // Files that do not exist are skipped silently.
                    if (File.Exists(file))
                    {
                        // An existing document gets its text replaced, keeping its id. Otherwise a
                        // new, unopened document is added.
                        var document = FindDocument(file, projectId);
                        if (document is not null)
                            ReplaceDocument(document.Id, File.ReadAllText(file));
                        else
                            AddDocument(file, File.ReadAllText(file), projectId, false);
                    }
                }
            }
            finally
            { 
                EndUpdate();
            }
        }

        /// <summary>
        /// Registers code file or specified text. Overwrites text in previously
        /// registered file.
        /// </summary>
        /// <param name="fileName">Full name of code file.</param>
        /// <param name="text">Text to register.</param>
        /// <param name="projectId">Id of project where code is used.</param>
        /// Registers documents using its file name.
        public bool RegisterCode(string fileName, string? text, ProjectId? projectId = null)
        {
            // Null text means the file is read from disk. The method fails only when there is
            // neither text nor a file.
            if (text is null && !File.Exists(fileName))
                return false;
            EnsureWorkspaceCreated();
            BeginUpdate();
            try
            {
                var document = FindDocument(fileName, projectId);
                if (document is not null)
                    ReplaceDocument(document.Id, text is not null ? text : File.ReadAllText(fileName));
                else
                    AddDocument(fileName, text is not null ? text : File.ReadAllText(fileName), projectId, false);
            }
            finally
            { 
                EndUpdate();
            }
            return true;
        }

        /// <summary>
        /// Registers code that is specified via string.
        /// </summary>
        /// <param name="fileName">File name associated with code.</param>
        /// <param name="text">Text to register.</param>
        /// <param name="projectId">Id of project where code is used.</param>
        /// Registers documents using its file name.
        public void RegisterCodeText(string fileName, string text, ProjectId? projectId = null)
        {
            // Unlike RegisterCode, null text is rejected here instead of falling back to the file
            // on disk.
            if (text is null)
                throw new ArgumentNullException(nameof(text));
            EnsureWorkspaceCreated();
            BeginUpdate();
            try
            {
                var document = FindDocument(fileName, projectId);
                if (document is not null)
                    ReplaceDocument(document.Id, text);
                else
                    AddDocument(fileName, text, projectId, false);
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Unregisters code file. Removes document from <see cref="Workspace" /> associated
        /// with <see cref="Solution" />.
        /// </summary>
        /// <param name="fileName">Full name of code file to unregister.</param>
        /// <param name="projectId">Id of project where code is used.</param>
        /// <remarks>Uses file name to find document.</remarks>
        public void UnregisterCode(string fileName, ProjectId? projectId = null)
        {
            BeginUpdate();
            try
            {
                RemoveDocument(fileName, projectId);
            }
            finally
            { 
                EndUpdate();
            }
        }

        /// <summary>
        /// Replaces code file in solution.
        /// </summary>
        /// <param name="file">Path to the code file.</param>
        /// <param name="text">Content of the code.</param>
        /// <param name="projectId">Id for the project context.</param>
        public void ReplaceCodeFile(string file, string? text, ProjectId projectId)
        {
            // Null text means the file is read from disk. With neither text nor a file, nothing
            // changes.
            if (text is null && !File.Exists(file))
                return;
            EnsureWorkspaceCreated();
            BeginUpdate();
            try
            {
                var document = FindDocument(file, projectId);
                if (document is not null)
                    ReplaceDocument(document.Id, text is not null ? text : File.ReadAllText(file));
                else
                    AddDocument(file, text is not null ? text : File.ReadAllText(file), projectId, false);
            }
            finally
            { 
                EndUpdate();
            }
        }

        /// <summary>
        /// Unregisters code files.
        /// </summary>
        /// <param name="files">Full names of code files to unregister.</param>
        /// <param name="projectId">Id of project where code is used.</param>
        /// <remarks>Uses file name to find document.</remarks>
        public void UnregisterCodeFiles(string[] files, ProjectId? projectId = null)
        {
            BeginUpdate();
            try
            {
                foreach (var file in files)
                {
                    RemoveDocument(file, projectId);
                }
            }
            finally
            { 
                EndUpdate();
            }
        }

        /// <summary>
        /// Gets default technology environment.
        /// </summary>
        /// <returns>The default technology environment for the current platform.</returns>
        public virtual TechnologyEnvironment GetDefaultTechnologyEnvironment()
        {
            // On Windows the result is Native unless Consts.IsVeldevikUI or Consts.IsMaui is set.
            // On every other platform it is DotNetCore.
            if (Consts.IsWindows)
            {
                if(Consts.IsVeldevikUI || Consts.IsMaui)
                    return TechnologyEnvironment.DotNetCore;
                else
                    return TechnologyEnvironment.Native;
            }
            return TechnologyEnvironment.DotNetCore;
        }

        /// <summary>
        /// Adds default assembly references.
        /// </summary>
        /// <param name="technology">Development technology.</param>
        /// <param name="keepExisting">
        /// <see langword="true"/> to keep existing resolved assemblies and add to them.
        /// <see langword="false"/> to remove previously registered assembly references,
        /// and replace it with default ones for specified development technology.
        /// </param>
        /// <param name="projectId">
        /// Id for the project context which controls registered references.
        /// Default value is <see langword="null"/>.
        /// </param>
        /// <param name="targetFramework">
        /// Target frameworks for which default assembly resolved.
        /// Default value is <see langword="null"/>.
        /// </param>
        /// <param name="minimal">
        /// <see langword="true"/> to resolve minimal dependencies set for given technology.
        /// </param>
        /// <returns>
        /// Current instance.
        /// </returns>
        public virtual IRoslynSolution? WithDefaultAssemblies(
            TechnologyEnvironment? technology = null, bool keepExisting = false,
            ProjectId? projectId = null,
            TargetFramework? targetFramework = null, bool minimal = false)
        {
            // The technology is chosen before the workspace is touched. With no argument it comes
            // from GetDefaultTechnologyEnvironment.
            var tech = technology ?? GetDefaultTechnologyEnvironment();
            EnsureWorkspaceCreated();
            var project = GetProjectOrDefault(projectId);
            if (project is null)
                return null;
            BeginUpdate();
            try
            {
                var provider = GetDefaultAssembliesProvider(targetFramework);
                var references = new List<MetadataReference>();
                IEnumerable<MetadataReference>? defaultReferences = null;
                // The minimal set is used only when running on .NET Framework. Elsewhere the
                // cached default references for the technology are used.
                if (minimal && Consts.IsNetFramework)
                {
                    var assemblies = GetDefaultAssemblies(tech, targetFramework, provider);
                    var minimals = MinimalDotNetCoreDependenciesService
                        .GetReferences(assemblies, tech).ToArray();
                    defaultReferences = GetDefaultReferences(minimals, provider,
                        targetFramework);
                }

                if (defaultReferences is null)
                    defaultReferences = GetDefaultReferences(tech, targetFramework, provider);

                foreach (var reference in defaultReferences)
                {
                    // With keepExisting, references already in the project, matched by file path,
                    // are skipped. A reference that is not a PortableExecutableReference has no
                    // path, so FindReference returns null and it is always added.
                    if (!keepExisting
                        || FindReference(project, (reference as PortableExecutableReference)?.FilePath) is null)
                        references.Add(reference);
                }

                if (scriptGlobalsType is not null)
                {
                    var assembly = scriptGlobalsType.Assembly;
                    // Dynamic assemblies have no file location to resolve, so no reference is
                    // added for them.
                    if (!assembly.IsDynamic)
                    {
                        // The assembly's full location is resolved like any other name, so the
                        // search paths and provider still apply.
                        var path = ResolveAssemblyName(assembly.Location, provider, targetFramework);
                        if (!string.IsNullOrEmpty(path))
                        {
                            if (!keepExisting
                                || FindReference(project, path) is null)
                                references.Add(CreateMetadataReference(path, assembly.GetName().Name!));
                        }
                    }
                }

                // Existing references are appended after the new ones. Without keepExisting they
                // are left out, and WithProjectMetadataReferences below drops them from the
                // project.
                if (keepExisting)
                {
                    if (project is not null)
                    {
                        foreach (var reference in project.MetadataReferences)
                            references.Add(reference);
                    }
                }

                // This replaces the project's whole metadata reference list in one change, not
                // adding to it.
                ApplySolutionChanges(
                    s => s.WithProjectMetadataReferences(project.Id, references))
                    ;
            }
            finally
            {
                EndUpdate();
            }
            return this;
        }

        /// <summary>
        /// Removes document from <see cref="Workspace"/>. If document was
        /// added from scripts its closes.
        /// </summary>
        /// <param name="documentId">Document id of document to remove.</param>
        /// <returns>True if document removed or false if document with corresponding id
        /// was not found.</returns>
        public virtual bool RemoveDocument(DocumentId documentId)
        {
            if (Solution is null)
                return false;
            var removed = false;
            // This runs before the removal while the document is still in the solution.
            // ResolveEmbeddedDocuments returns early for a document it cannot find.
            if (sourceKind == SourceCodeKind.Script)
                ResolveEmbeddedDocuments(documentId);
            CloseDocument(documentId);
            ApplySolutionChanges(s =>
            {
                // The flag is assigned inside the delegate. Because ApplySolutionChanges may run
                // the delegate again, the value that remains is the one from the attempt that was
                // applied.
                return (removed = s.ContainsDocument(documentId))
                    ? s.RemoveDocument(documentId) : s;
            });
            if (removed)
                Update();
            return removed;
        }

        /// <summary>
        /// Opens the specified document.
        /// </summary>
        /// <param name="documentId">The document id to open.</param>
        public virtual void OpenDocument(DocumentId documentId)
        {
            // These members do not create the workspace. It must already exist from an earlier
            // call.
            if (!workspace!.IsDocumentOpen(documentId))
                workspace.OpenDocument(documentId, true);
        }

        /// <summary>
        /// Returns <see langword="true"/> if the text contents of the given documentId
        /// is currently controlled by the host.
        /// </summary>
        /// <param name="documentId">The document id to query.</param>
        /// <returns>
        /// True if document is open or false if document does not exists.
        /// </returns>
        public bool IsDocumentOpen(DocumentId documentId)
        {
            return workspace!.IsDocumentOpen(documentId);
        }

        /// <summary>
        /// Closes document.
        /// </summary>
        /// <param name="documentId">Document id of document to close.</param>
        /// <returns>True if document closed or false if document with corresponding id
        /// was not found.</returns>
        public virtual bool CloseDocument(DocumentId documentId)
        {
            if (workspace!.IsDocumentOpen(documentId))
            {
                workspace.CloseDocument(documentId);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes document from <see cref="Workspace"/> where its file name is
        /// <paramref name="fileName"/>.
        /// If document was added from scripts its closes.
        /// </summary>
        /// <param name="fileName">Name of file of document to remove.</param>
        /// <param name="projectId">Id of project which contains document.</param>
        /// <returns>True if document removed or false if document with corresponding id
        /// was not found.</returns>
        public virtual bool RemoveDocument(string fileName, ProjectId? projectId = null)
        {
            var document = FindDocument(fileName, projectId);
            return document is not null
                ? RemoveDocument(document.Id) : false;
        }

        /// <summary>
        /// Add document in specified project.
        /// </summary>
        /// <param name="fileName">File name associated with added document.</param>
        /// <param name="text">Document text.</param>
        /// <param name="projectId">Id of project which should contain new document.
        /// Default project is used if not specified.</param>
        /// <param name="open">True to open the document after adding else False.</param>
        /// <returns>Id of created document.</returns>
        public virtual DocumentId? AddDocument(string fileName, SourceText text,
            ProjectId? projectId = null, bool open = true)
        {
            if (Solution is null)
                return null;

            var project = GetProjectOrDefault(projectId);
            if (project is null)
                return null;
            if (text is null)
                return null;

            // A new id is created for each call, so adding the same file twice gives two
            // documents.
            var documentId = DocumentId.CreateNewId(project.Id, fileName);

            // The file name is used as both the document name and its file path. The path lets
            // FindDocument locate the document later through GetDocumentIdsWithFilePath, and the
            // name lets it match by name. The document is added with no folders and is not marked
            // as generated.
            ApplySolutionChanges(s => s.AddDocument(documentId, fileName, text, null, fileName, false));
            // This runs after the document has been applied, so the lookup inside
            // ResolveEmbeddedDocuments can find it.
            if (sourceKind == SourceCodeKind.Script)
                ResolveEmbeddedDocuments(documentId);
            // The document is opened only after it exists in the applied solution.
            if (open)
                workspace!.OpenDocument(documentId, true);
            // Inside a Begin and End bracket this sends nothing, and the closing EndUpdate
            // notifies once.
            Update();
            return documentId;
        }

        /// <inheritdoc cref="AddDocument(string, SourceText, ProjectId, bool)"/>
        public virtual DocumentId? AddDocument(string fileName, string text,
            ProjectId? projectId = null, bool open = true)
        {
            return AddDocument(fileName, SourceText.From(text), projectId, open);
        }

        /// <summary>
        /// Replaces document text.
        /// </summary>
        /// <param name="documentId">Document which text will be replaced.</param>
        /// <param name="text">Text which will be set to document.</param>
        /// <returns>True if document's text was replaced else false which indicates
        /// that it was not able to acquire text source by file name of the document.</returns>
        public virtual bool ReplaceDocument(DocumentId documentId, string text)
        {
            return ReplaceDocument(documentId, SourceText.From(text));
        }

        /// <summary>
        /// Replaces document text.
        /// </summary>
        /// <param name="documentId">Document which text will be replaced.</param>
        /// <param name="text">Text which will be set to document.</param>
        /// <returns>True if document's text was replaced else false which indicates
        /// that it was not able to acquire text source by file name of the document.</returns>
        public virtual bool ReplaceDocument(DocumentId documentId, SourceText text)
        {
            if (Solution is null)
                return false;
            try
            {
                // PreserveIdentity keeps the document's id and identity. An exception from
                // applying the text gives false.
                ApplySolutionChanges(s => s.WithDocumentText(documentId, text,
                    PreservationMode.PreserveIdentity));
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The document belongs to project using projectId.
        /// </summary>
        /// <param name="documentId">Document id which should belong to project.</param>
        /// <returns>True if document belongs to project else false.</returns>
        public bool DocumentBelongsToDefaultProject(
            DocumentId documentId)
        {
            var document = Solution.GetDocument(documentId);
            // The document is compared with the default project only, not with an arbitrary
            // project.
            return document is not null
                && document.Project.Id == projectId;
        }

        /// <summary>
        /// Sets project conditionals.
        /// </summary>
        /// <param name="conditionals">The conditional array.</param>
        /// <param name="projectId">Id of project.</param>
        public virtual bool SetProjectConditionals(
            string[] conditionals, ProjectId? projectId = null)
        {
            EnsureWorkspaceCreated();
            var project = GetProjectOrDefault(projectId);
            if (project is null)
                return false;
            // The conditionals are stored before the parse options are rebuilt, because
            // GetParserOptions reads them for this project.
            projectConditionals[project.Id] = conditionals;
            ApplySolutionChanges(s => s.WithProjectParseOptions(
                project.Id, GetParserOptions(project.Id)));
            return true;
        }

        /// <summary>
        /// Sets project language version.
        /// </summary>
        /// <param name="languageVersion">
        /// The language version to set. See in <see cref="ParserOptions"/> samples what
        /// language versions are valid.
        /// </param>
        /// <param name="projectId">Id of project.</param>
        public virtual bool SetProjectLanguageVersion(
            string languageVersion, ProjectId? projectId = null)
        {
            EnsureWorkspaceCreated();
            var project = GetProjectOrDefault(projectId);
            if (project is null)
                return false;
            var options = GetProjectOptions(project.Id);
            var newOptions = options is not null ? options.ToList()
                : new List<string>();
            // Worked example: with stored options "IsWPF" and version "9.0", the list becomes
            // "IsWPF" and "LanguageVersion=9.0". An existing LanguageVersion entry is overwritten
            // in place, so there is never more than one.
            var languageVersionToSet = "LanguageVersion=" + languageVersion;
            var index = newOptions.IndexOfFirst(x => x.StartsWith(
                "LanguageVersion="));
            if (index >= 0)
                newOptions[index] = languageVersionToSet;
            else
                newOptions.Add(languageVersionToSet);
            // The options are stored before the parse options are rebuilt, because
            // GetParserOptions reads them back from this dictionary.
            projectOptions[project.Id] = newOptions.ToArray();
            ApplySolutionChanges(s => s.WithProjectParseOptions(
                project.Id, GetParserOptions(project.Id)));
            return true;
        }

        /// <summary>
        /// Sets project option. See in <see cref="ParserOptions"/> samples what
        /// language options are valid.
        /// </summary>
        /// <param name="options">The options to set.</param>
        /// <param name="projectId">Id of project.</param>
        public virtual bool SetProjectOptions(string?[] options, ProjectId? projectId = null)
        {
            EnsureWorkspaceCreated();
            var project = GetProjectOrDefault(projectId);
            if (project is null)
                return false;
            // This replaces the whole option array, including any LanguageVersion entry, unless
            // the caller includes one.
            projectOptions[project.Id] = options;
            ApplySolutionChanges(s => s.WithProjectParseOptions(
                project.Id, GetParserOptions(project.Id)));
            return true;
        }

        /// <summary>
        /// Send notification.
        /// </summary>
        /// <param name="e">An object that contains the event data.</param>
        public virtual void Notify(EventArgs e)
        {
            // Handlers run synchronously on the thread that made the change.
            NotifyHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Adds a handler of <see cref="INotify.Notify" /> notification.
        /// </summary>
        /// <param name="sender">The notifier that will send nitification.</param>
        public virtual void AddNotifier(INotifier sender)
        {
            // Adding the same notifier twice makes it receive each notification twice. Each
            // removal drops one subscription.
            NotifyHandler += sender.Notification;
        }

        /// <summary>
        /// Removes a handler of <see cref="INotify.Notify" /> notification.
        /// </summary>
        /// <param name="sender">The notifier that will send nitification.</param>
        public virtual void RemoveNotifier(INotifier sender)
        {
            NotifyHandler -= sender.Notification;
        }

        /// <summary>
        /// Must be called when changes start. If <see cref="UpdateCount" /> equals zero
        /// then notification must be sent.
        /// </summary>
        /// <returns>New <see cref="UpdateCount" />.</returns>
        public virtual int BeginUpdate()
        {
            ++updateCount;
            return updateCount;
        }

        /// <summary>
        /// Must be called when changes ended.
        /// </summary>
        /// <returns>New <see cref="UpdateCount" />.</returns>
        public virtual int EndUpdate()
        {
            // Begin and End calls nest on one counter. Only the End that brings the count back to
            // zero triggers Update, so many changes inside one bracket produce a single
            // notification.
            --updateCount;
            if (updateCount == 0)
                Update();
            return updateCount;
        }

        /// <inheritdoc/>
        public int DisableUpdate()
        {
            // This shares the counter with BeginUpdate, which suppresses notifications in the same
            // way.
            ++updateCount;
            return updateCount;
        }

        /// <inheritdoc/>
        public int EnableUpdate()
        {
            // Unlike EndUpdate, reaching zero here sends no notification. Callers must call Update
            // themselves if listeners should hear about changes made meanwhile.
            --updateCount;
            return updateCount;
        }

        /// <inheritdoc/>
        public void Update()
        {
            // Calls made while any Begin or Disable is outstanding send nothing. Direct Update
            // calls inside a bracket are therefore folded into the notification from the closing
            // EndUpdate.
            if (updateCount == 0)
                Notify(EventArgs.Empty);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Protect methods

        /// <summary>
        /// Resolves specified <paramref name="references"/> and registers them within
        /// specified <paramref name="project"/>. Keeps results to
        /// <paramref name="newReferences"/>.
        /// </summary>
        /// <param name="provider">Default assembly provider.</param>
        /// <param name="project">Project.</param>
        /// <param name="targetFramework">Target .NET Framework.</param>
        /// <param name="references">References which should be resolved (full names).</param>
        /// <param name="newReferences">References which will be registered.</param>
        protected virtual void InternalResolveReferences(IDefaultAssembliesProvider provider,
            Project project, TargetFramework? targetFramework,
            IList<string> references, IList<MetadataReference> newReferences)
        {
            foreach (var reference in references)
            {
                var path = ResolveAssemblyName(reference, provider, targetFramework);
                if (!string.IsNullOrEmpty(path))
                {
                    if (FindReference(project, path) is null)
                        newReferences.Add(CreateMetadataReference(path, reference));
                }
            }
        }

        /// <summary>
        /// Gets default assembly provider for specified <paramref name="targetFramework"/>.
        /// </summary>
        /// <param name="targetFramework">
        /// The target framework. For <see langword="null"/> value is returned <see cref="defaultAssembliesProvider"/>.
        /// </param>
        /// <returns>The default assemblies provider for the target framework.</returns>
        protected virtual IDefaultAssembliesProvider
            GetDefaultAssembliesProvider(TargetFramework? targetFramework)
        {
            // A null framework uses the lazily created default provider. Other frameworks each get
            // one provider, created on first request and reused afterwards.
            if (targetFramework == null)
                return defaultAssembliesProvider.Value;
            IDefaultAssembliesProvider? result = null;
            if (!assembliesProviders.TryGetValue(targetFramework, out result))
            {
                result = DefaultAssembliesProviderFactory.CreateDefaultAssembliesProvider(targetFramework);
                assembliesProviders.Add(targetFramework, result);
            }
            return result;
        }

        /// <summary>
        /// Returns necessary assemblies references for selected development technology.
        /// </summary>
        /// <param name="technology">Development technology.</param>
        /// <param name="defaultAssembliesProvider">
        /// Default assembly provider used for resolving default dependencies.
        /// Default value is <see langword="null"/>.
        /// </param>
        /// <param name="targetFramework">
        /// Target frameworks for which default assembly resolved.
        /// Default value is <see langword="null"/>.
        /// </param>
        /// <returns>Array with full assembly names.</returns>
        protected virtual string[] GetDefaultAssemblies(
            TechnologyEnvironment technology, TargetFramework? targetFramework,
            IDefaultAssembliesProvider? defaultAssembliesProvider = null)
        {
            var provider = defaultAssembliesProvider ?? this.defaultAssembliesProvider.Value;
            return provider.GetDefaultAssemblies(technology, targetFramework, false);
        }

        /// <summary>
        /// Gets language which is used.
        /// </summary>
        /// <returns>Language name or empty string if not used.</returns>
        protected virtual string GetLanguage() => string.Empty;

        /// <summary>
        /// Resolves references according to specified <paramref name="assemblies"/>
        /// using provider.
        /// </summary>
        /// <param name="assemblies">Names of the assemblies to resolve.</param>
        /// <param name="provider">Default assemblies provider.</param>
        /// <param name="targetFramework">Target .NET Framework. Default
        /// is <see langword="null"/>.</param>
        /// <returns>
        /// Enumeration with resolved references.
        /// </returns>
        protected virtual IEnumerable<MetadataReference> GetDefaultReferences(string[] assemblies,
            IDefaultAssembliesProvider provider,
            TargetFramework? targetFramework)
        {
            IList<MetadataReference> references = new List<MetadataReference>();
            if (assemblies is not null)
            {
                // Names that cannot be resolved are skipped without error.
                foreach (var s in assemblies)
                {
                    var path = ResolveAssemblyName(s, provider, targetFramework);
                    if (!string.IsNullOrEmpty(path))
                    {
                        references.Add(CreateMetadataReference(path, s));
                    }
                }
            }
            return references;
        }

        /// <summary>
        /// Gets default references for specified <paramref name="technology"/>.
        /// </summary>
        /// <param name="technology">The technology.</param>
        /// <param name="targetFramework">Target .NET Framework. Default
        /// is <see langword="null"/>.</param>
        /// <param name="provider">Default assemblies provider (optional).</param>
        /// <returns>Enumeration with default references.</returns>
        protected virtual IEnumerable<MetadataReference> GetDefaultReferences(
            TechnologyEnvironment technology, TargetFramework? targetFramework,
            IDefaultAssembliesProvider provider)
        {
            IEnumerable<MetadataReference>? result = null;
            // The cache is static, so every instance shares it, and it is guarded by locking on
            // the dictionary itself. The provider is not part of the key. For a given key, the
            // provider passed on the first call decides the cached references for all later
            // callers.
            lock (metadataReferences!)
            {
                // Key layout is technology, framework version and language joined by dashes. With
                // no target framework and an empty GetLanguage result, both trailing slots are
                // empty and the key ends in "--". Subclasses that return a language get their own
                // entries.
                var key = string.Format("{0}-{1}-{2}", technology.ToString(),
                    targetFramework?.Version.ToString(), GetLanguage());
                if (!metadataReferences!.TryGetValue(key, out result))
                {
                    var assemblies = GetDefaultAssemblies(technology, targetFramework, provider);
                    result = GetDefaultReferences(assemblies, provider, targetFramework);
                    metadataReferences[key] = result;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets project specified by <paramref name="projectId"/> or default project
        /// if <paramref name="projectId"/> is <see langword="null"/>.
        /// </summary>
        /// <param name="projectId">The project id.</param>
        /// <returns>
        /// Project by id or default project if id is <see langword="null"/>.
        /// </returns>
        protected Project? GetProjectOrDefault(ProjectId? projectId)
        {
            return GetProject(projectId != null ? projectId : this.projectId);
        }

        /// <summary>
        /// Determines whether <paramref name="fileName"/> is referenced as script
        /// in specified syntax <paramref name="root"/>.
        /// </summary>
        /// <param name="root">The syntax root to analyze.</param>
        /// <param name="fileName">Script full file name to check.</param>
        /// <returns>
        ///   <c>true</c> if syntax contains references to script.; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool IsScriptFileReferenced(SyntaxNode root, string fileName)
        {
            // The base class reports no references, so ResolveEmbeddedDocuments changes nothing
            // unless a subclass overrides this.
            return false;
        }

        /// <summary>
        /// Resolves embedded documents which may tracked only when editing throw
        /// proposal system. And its necessary to reload documents which uses included
        /// script file to make it work.
        /// </summary>
        /// <param name="documentId">The document id for which embedded
        /// documents should be resolved.</param>
        protected virtual void ResolveEmbeddedDocuments(DocumentId documentId)
        {
            // This global switch turns off the whole embedded-script pass.
            if (!ParserConsts.ProcessEmbeddedScriptDocuments)
                return;
            var document = Solution.GetDocument(documentId);
            if (document is null || string.IsNullOrEmpty(document.FilePath))
                return;
            var project = document.Project;
            if (project is null)
                return;
            foreach (var d in project.Documents)
            {
                // The changed document is skipped, and only the other documents of its project are
                // checked for references to it.
                if (d == document)
                    continue;
                // This blocks the calling thread until the syntax tree is available.
                var syntaxTree = d.GetSyntaxTreeAsync().Result;
                if (syntaxTree is not null)
                {
                    var root = syntaxTree.GetRoot();
                    if (IsScriptFileReferenced(root, document.FilePath))
                    {
                        // Adding an annotation with a time-of-day text yields a root that differs
                        // from the current one. WithDocumentSyntaxRoot then replaces the
                        // referencing document in the solution, even though its source text is
                        // unchanged.
                        var newRoot = root.WithAdditionalAnnotations(
                            new SyntaxAnnotation(DateTime.Now.TimeOfDay.ToString()));
                        ApplySolutionChanges(s => s.WithDocumentSyntaxRoot(d.Id, newRoot));
                    }
                }
            }
        }

        /// <summary>
        /// Gets necessary <see cref="CompilationOptions"/> for project.
        /// </summary>
        /// <param name="projectId">Desired project for which
        /// compilation options should be returned.</param>
        /// <returns>Compilation options which are specific for project.</returns>
        protected virtual CompilationOptions? GetCompilationOptions(ProjectId projectId) => null;

        /// <summary>
        /// Gets necessary <see cref="ParseOptions"/> for project.
        /// </summary>
        /// <param name="projectId">Desired project for which
        /// compilation options should be returned.</param>
        /// <returns>Parse options which are specific for project.</returns>
        protected virtual ParseOptions? GetParserOptions(ProjectId projectId) => null;

        /// <summary>
        /// Gets preprocessor symbols for specifior project.
        /// </summary>
        /// <param name="projectId">Desired project for which preprocessor
        /// symbols needed.</param>
        /// <returns>Preprocessor symbols which are specific for project.</returns>
        protected string[]? GetConditionals(ProjectId? projectId)
        {
            // A project with no conditionals of its own falls back to the solution-wide
            // Conditionals.
            if(projectId is not null && projectConditionals.TryGetValue(
                projectId, out var conditionals))
                return conditionals;
            return Conditionals;
        }

        /// <summary>
        /// Gets C# language version for specified project.
        /// </summary>
        /// <param name="projectId">Desired project for which
        /// language version needed.</param>
        /// <returns>Language version which is specific for project or default one.
        /// Default version is empty string which means defaults.</returns>
        protected string GetLanguageVersion(ProjectId projectId)
        {
            var options = GetProjectOptions(projectId);
            if (options is null)
                return string.Empty;
            var languageVersion = options.FirstOrDefault(
                x => x.StartsWith("LanguageVersion="));
            if (!string.IsNullOrEmpty(languageVersion))
                return languageVersion.Substring(
                    "LanguageVersion".Length + 1);
            return string.Empty;
        }

        /// <summary>
        /// Gets project options for specifior project.
        /// </summary>
        /// <param name="projectId">Desired project for which
        /// options are needed.</param>
        /// <returns>Project options which are specific for project.</returns>
        protected string[]? GetProjectOptions(ProjectId? projectId)
        {
            if (projectId is not null && projectOptions.TryGetValue(
                projectId, out var options))
                return options;
            return null;
        }

        /// <summary>
        /// Gets if project option optionName is set.
        /// </summary>
        /// <param name="projectId">Desired project to check.</param>
        /// <param name="optionName">Option name.</param>
        /// <returns>True if option name is found or False otherwise.</returns>
        protected bool GetProjectOption(ProjectId? projectId, string optionName)
        {
            var options = GetProjectOptions(projectId);
            if (options is null)
                return false;
            // Flags such as IsWPF and IsMAUI are looked up among the stored option entries. A
            // project with no stored options reports false for every flag.
            return options.IndexOf(optionName) >= 0;
        }

        /// <summary>
        /// Finds loaded assembly in specified project with corresponding location.
        /// </summary>
        /// <param name="project">The project to search for reference.</param>
        /// <param name="path">The path to search in add project's metadata references.</param>
        /// <returns>Found reference with specified location or <see langword="null"/>
        /// if reference is not found.</returns>
        protected virtual MetadataReference? FindReference(Project? project, string? path)
        {
            if (project is null)
                return null;
            if (string.IsNullOrEmpty(path))
                return null;
            // The comparison ignores case and uses the Display text of each reference.
            return project.MetadataReferences.FirstOrDefault(
                meta => meta.Display.ToLower() == path.ToLower());
        }

        /// <summary>
        /// Finds loaded project in specified project with corresponding project id.
        /// </summary>
        /// <param name="project">The project to search for project reference.</param>
        /// <param name="projectId">The project id to search in add project's project references.</param>
        /// <returns>Found project reference assembly with specified project id or <see langword="null"/>
        /// if reference is not found.</returns>
        protected virtual ProjectReference? FindProjectReference(Project? project, ProjectId? projectId)
        {
            if (project is null)
                return null;
            if (projectId is null)
                return null;
            return project.ProjectReferences.FirstOrDefault(x => x.ProjectId == projectId);
        }

        /// <summary>
        /// Applies specified changes to solution using workspace.
        /// </summary>
        /// <param name="action">Function which takes as parameter solution
        /// and should return new solution which will be set to workspace.</param>
        /// <remarks>This function will checks for successful result and repeat
        /// operation if failed. Hence, should increase possibilit to apply action
        /// successfully.
        /// </remarks>
        protected virtual void ApplySolutionChanges(Func<Solution, Solution> action)
        {
            // Reading Solution creates the workspace on first use. Without a solution the change
            // is dropped silently.
            if (Solution is null)
                return;
            Solution solution;
            // Each attempt rebuilds the change from the workspace's current solution, so an edit
            // made elsewhere between attempts is not lost. The loop repeats until TryApplyChanges
            // accepts a result. The delegate can therefore run more than once, and any variable it
            // assigns keeps the value from the last attempt.
            do
            {
                solution = action(Solution);
            }
            while (!workspace!.TryApplyChanges(solution));
        }

        /// <summary>
        /// Creates <see cref="MetadataReference" /> using specified
        /// <paramref name="path" /> and <paramref name="name" />.
        /// </summary>
        /// <param name="path">Full path to reference assembly.</param>
        /// <param name="name">Name of reference assembly.</param>
        /// <returns>Created reference</returns>
        protected MetadataReference CreateMetadataReference(string path, string name)
        {
            // The documentation provider captures FrameworkPath and the custom XML path as they
            // are at creation time. Later changes do not affect references already created.
            var provider = new RoslynDocumentationProvider(
                FrameworkPath, path, name, customXMLDocPath);
            return MetadataReference.CreateFromFile(path, MetadataReferenceProperties.Assembly, provider);
        }

        /// <summary>
        /// Creates <see cref="ProjectReference"/> using specified
        /// <paramref name="projectId" />.
        /// </summary>
        /// <param name="projectId">Project Id of project to referenced.</param>
        /// <returns>Created reference.</returns>
        protected ProjectReference CreateProjectReference(ProjectId projectId)
        {
            return new ProjectReference(
                projectId);
        }

        /// <summary>
        /// Handles specified exception which is thrown during operation.
        /// </summary>
        /// <param name="exception">The exception to handle.</param>
        protected virtual void HandleException(Exception exception)
        {

        }

        /// <summary>
        /// Initializes default project id and default assemblies.
        /// </summary>
        protected virtual void InitDefaultProject()
        {
            // The base class returns null here, so WithDefaultAssemblies finds no project and
            // returns without adding references. Subclasses supply the project.
            projectId = CreateDefaultProject();
            WithDefaultAssemblies(keepExisting: false);
        }

        /// <summary>
        /// Initializes <see cref="Workspace" />.
        /// </summary>
        protected virtual void InitWorkspace()
        {
            // Re-entry happens because InitDefaultProject calls EnsureWorkspaceCreated again on
            // the same thread. The lock is reentrant, and the workspace field is already set at
            // that point, so this check returns.
            if (workspace is not null)
                return;

            try
            {
                var host = GetRoslynCompositionHost();
                // The workspace is assigned before the default project is created, so that
                // re-entrant calls see it and do not build a second one.
                workspace = new AdhocWorkspace(host, "Custom");

                // Search paths and base directory set before the workspace exists are replaced
                // here. For FrameworkPath "/ref" the list becomes "/ref" and "/ref/WPF", using the
                // platform's separator.
                assemblySearchPaths = new string[]
                {
                    FrameworkPath, Path.Combine(FrameworkPath, "WPF"),
                };

                baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // This must run last because WithDefaultAssemblies resolves names against the
                // search paths and base directory set just above.
                InitDefaultProject();
            }
            catch (Exception e)
            {
                // Any failure is passed to HandleException, which does nothing in the base class.
                // The workspace field may already be set while projectId stays null.
                HandleException(e);
            }
        }

        /// <summary>
        /// Gets <see cref="MefHostServices" /> to create new <see cref="Workspace" />.
        /// </summary>
        /// <returns>Composition host.</returns>
        protected virtual MefHostServices GetRoslynCompositionHost()
        {
            return null;
        }

        /// <summary>
        /// Ensures the <see cref="Workspace" /> has been created.
        /// </summary>
        protected void EnsureWorkspaceCreated()
        {
            // This lock serializes creation so concurrent first accesses build a single workspace.
            // It does not guard later changes to the solution.
            lock (workspaceLock)
            {
                InitWorkspace();
            }
        }

        /// <summary>
        /// Releases the resources used by the solution and optionally
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true" /> to release both managed and unmanaged resources;
        /// <see langword="false" /> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (workspace is not null)
                {
                    workspace.Dispose();
                    // Clearing the field lets the next call to Workspace, Solution or ProjectId
                    // build a new workspace through EnsureWorkspaceCreated.
                    workspace = null;
                }
            }
        }
        #endregion

        #region Private methods
        private string GetFrameworkVersion(TargetFramework? targetFramework)
        {
            // A null framework means the framework of the current runtime.
            if (targetFramework == null)
                targetFramework = TargetFramework.CurrentRuntimeFramework;
            return targetFramework.Moniker;
        }

        private bool IsPackageReference(string reference)
        {
            return reference.StartsWith("nuget:");
        }
        #endregion
    }
}
