using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.CodeAnalysis;
using System.Xml;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Provides documenations using Roslyn API.
    /// </summary>
    public class RoslynDocumentationProvider : DocumentationProvider
    {
        private string assemblyName = null;
        private string fullPath = null;
        private string systemPath = null;
        private string customXMLDocPath = null;

        private IDictionary<CultureInfo, DescriptionInfo> descriptions =
            new Dictionary<CultureInfo, DescriptionInfo>();

        /// <summary>
        /// Create a new instance of documentation provider.
        /// </summary>
        public RoslynDocumentationProvider(string systemPath, string fullPath,
            string assemblyName, string customXMLDocPath)
        {
            this.fullPath = fullPath;
            this.systemPath = systemPath;
            this.assemblyName = assemblyName;
            this.customXMLDocPath = customXMLDocPath;
        }

        /// <summary>
        /// Gets assembly name.
        /// </summary>
        public string AssemblyName
        {
            get
            {
                return assemblyName;
            }
        }

        /// <summary>
        /// Gets full path.
        /// </summary>
        public string FullPath
        {
            get
            {
                return fullPath;
            }
        }

        /// <summary>
        /// Gets system path.
        /// </summary>
        public string SystemPath
        {
            get
            {
                return systemPath;
            }
        }

        /// <summary>
        /// Gets custom XML documentation path.
        /// </summary>
        public string CustomXMLDocPath
        {
            get
            {
                return customXMLDocPath;
            }
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return assemblyName.GetHashCode();
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            RoslynDocumentationProvider p = obj as RoslynDocumentationProvider;
            return p != null && assemblyName.Equals(p.AssemblyName);
        }

        /// <summary>
        /// Finds the docuemntation by symbol name.
        /// </summary> 
        /// <param name="documentationMemberID">
        /// The documentation member identifier. The format for this string is defined in the DocId-
        /// specification.
        /// </param>
        /// <param name="cultureInfo">
        /// Information describing the culture.
        /// </param>
        /// <returns>
        /// The found documentation.
        /// </returns>
        protected string FindDescription(string documentationMemberID, CultureInfo cultureInfo)
        {
            DescriptionInfo info = LoadDescriptions(cultureInfo);
            string description;
            return info.Descriptions.TryGetValue(documentationMemberID, out description) ? description : null;
        }

        /// <inheritdoc/>
        protected override string GetDocumentationForSymbol(
            string documentationMemberID,
            CultureInfo preferredCulture,
            CancellationToken cancellationToken)
        {
            string description;
            if (preferredCulture != null)
            {
                description = FindDescription(documentationMemberID, preferredCulture);
                if (!string.IsNullOrEmpty(description))
                    return description;
            }
            if (preferredCulture != CultureInfo.CurrentCulture)
            {
                description = FindDescription(documentationMemberID, CultureInfo.CurrentCulture);
                if (!string.IsNullOrEmpty(description))
                    return description;
            }
            if (CultureInfo.CurrentCulture != CultureInfo.InvariantCulture)
            {
                description = FindDescription(documentationMemberID, CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(description))
                    return description;
            }
            return null;
        }

        /// <summary>
        /// Load a XML document.
        /// </summary>
        /// <param name="cultureInfo">
        /// Information describing the culture.
        /// </param>
        /// <returns>
        /// Loaded XML document.
        /// </returns>
        private DescriptionInfo LoadDescriptions(CultureInfo cultureInfo)
        {
            lock (descriptions)
            {
                if (descriptions.ContainsKey(cultureInfo))
                    return descriptions[cultureInfo];
                DescriptionInfo info = new DescriptionInfo(cultureInfo, systemPath, fullPath, assemblyName,
                    customXMLDocPath);
                descriptions.Add(cultureInfo, info);
                return info;
            }
        }

        /// <summary>
        /// Used to store XML documentation.
        /// </summary>
        protected internal class DescriptionInfo
        {
            private CultureInfo cultureInfo;
            private string assemblyName;
            private string assemblyPath;
            private string systemPath;
            private string customXMLDocPath;

            private IList<string> systemPaths;
            private IDictionary<string, string> descriptions =
                new Dictionary<string, string>();
            private static string[] netFrameworkVersions = new string[] { "v4.5", "v4.5.1", "v4.5.2",
                "v4.6", "v4.6.1", "v4.6.2", "v4.7.1", "v4.7.2" };

            /// <summary>
            /// Initializes a new instance of the <see cref="DescriptionInfo"/> class.
            /// </summary>
            /// <param name="cultureInfo">
            /// Information describing the culture.
            /// </param>
            /// <param name="systemPath">
            /// Full pathname of the system file.
            /// </param>
            /// <param name="fullPath">
            /// Full pathname of the file.
            /// </param>
            /// <param name="assemblyName">
            /// Name of the assembly.
            /// </param>
            public DescriptionInfo(CultureInfo cultureInfo, string systemPath, string fullPath,
                string assemblyName, string customXMLDocPath)
            {
                this.cultureInfo = cultureInfo;
                this.assemblyName = assemblyName;
                this.systemPath = systemPath;
                this.customXMLDocPath = customXMLDocPath;
                this.assemblyPath = ResolveAssemblyPath(fullPath, assemblyName);
                LoadDescriptions();
            }

            /// <summary>
            /// Access to the documentation dictionary.
            /// </summary>
            public IDictionary<string, string> Descriptions
            {
                get
                {
                    return descriptions;
                }
            }

            /// <summary>
            /// Gets the paths to the system.
            /// </summary>
            protected IList<string> SystemPaths
            {
                get
                {
                    if (systemPaths == null)
                    {
                        systemPaths = new List<string>();

                        string systemPath = (!string.IsNullOrEmpty(this.systemPath) ?
                            this.systemPath : string.Format("{0}\\", Path.GetDirectoryName(typeof(object).Assembly.Location)));

                        string locale = cultureInfo.TwoLetterISOLanguageName;
                        if (!string.IsNullOrEmpty(systemPath))
                        {
                            AddSystemPath(systemPath, locale);

                            if (systemPath.IndexOf("framework64\\", StringComparison.OrdinalIgnoreCase) >= 0)
                                AddSystemPath(System.Text.RegularExpressions.Regex.Replace(systemPath, @"framework64\\", @"framework\", System.Text.RegularExpressions.RegexOptions.IgnoreCase), locale);
                        }

                        AddFrameworkPath(locale);
                    }

                    return systemPaths;
                }
            }

            /// <summary>
            /// Lookups the localized XML document.
            /// </summary>
            /// <param name="fileName">
            /// Filename of the file.
            /// </param>
            /// <returns>
            /// The found localized XML document.
            /// </returns>
            public string LookupLocalizedXmlDoc(string fileName)
            {
                string xmlFileName = Path.ChangeExtension(fileName, ".xml");
                string culture = cultureInfo.TwoLetterISOLanguageName;
                string localizedFileName = GetLocalizedName(xmlFileName, culture);

                if (File.Exists(localizedFileName))
                {
                    return localizedFileName;
                }
                else if (File.Exists(xmlFileName))
                {
                    return xmlFileName;
                }
                else
                {
                    if (culture != "en")
                    {
                        string englishFileName = GetLocalizedName(xmlFileName, "en");
                        if (File.Exists(englishFileName))
                        {
                            // no localized XML doc, but English found
                            return englishFileName;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// Gets the redirection target.
            /// </summary>
            /// <param name="xmlFileName">
            /// The XML file name.
            /// </param>
            /// <param name="target">
            /// Target for the.
            /// </param>
            /// <returns>
            /// The redirection target.
            /// </returns>
            private string GetRedirectionTarget(string xmlFileName, string target)
            {
                string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                programFiles = AppendDirectorySeparator(programFiles);

                string corSysDir = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
                corSysDir = AppendDirectorySeparator(corSysDir);

                string result = target.Replace("%PROGRAMFILESDIR%", programFiles).Replace("%CORSYSDIR%", corSysDir);

                if (!Path.IsPathRooted(result))
                    result = Path.Combine(Path.GetDirectoryName(xmlFileName), result);

                return LookupLocalizedXmlDoc(result);
            }

            /// <summary>
            /// Appends a directory separator.
            /// </summary>
            /// <param name="dir">
            /// The dir to process.
            /// </param>
            /// <returns>
            /// A string.
            /// </returns>
            private string AppendDirectorySeparator(string dir)
            {
                if (dir.EndsWith("\\", StringComparison.Ordinal) || dir.EndsWith("/", StringComparison.Ordinal))
                    return dir;

                return dir + Path.DirectorySeparatorChar;
            }

            private string GetLocalizedName(string fileName, string language)
            {
                string path = Path.GetDirectoryName(fileName);
                path = Path.Combine(path, language);
                path = Path.Combine(path, Path.GetFileName(fileName));
                return path;
            }

            /// <summary>
            /// Adds a framework path described by locale.
            /// </summary>
            /// <param name="locale">
            /// The locale.
            /// </param>
            private void AddFrameworkPath(string locale)
            {
                string path = AssemblyReferenceResolver.GetPathToDotNetFrameworkReferenceAssemblies(
                                    Veldevik.Common.TargetNETFrameworkVersion.Framework472);
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    AddSystemPath(path, locale);

                string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string referenceAssembliesPath = Path.Combine(
                    programFiles, @"Reference Assemblies\Microsoft\Framework\.NETFramework\");

                AddSystemPaths(referenceAssembliesPath, locale);

                programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                referenceAssembliesPath = Path.Combine(
                    programFiles, @"Reference Assemblies\Microsoft\Framework\.NETFramework\");

                AddSystemPaths(referenceAssembliesPath, locale);
            }

            /// <summary>
            /// Adds system paths described by path and locale.
            /// </summary>
            /// <param name="path">
            /// Full pathname of the file.
            /// </param>
            /// <param name="locale">
            /// The locale.
            /// </param>
            private void AddSystemPaths(string path, string locale)
            {
                foreach (string version in netFrameworkVersions)
                    AddSystemPath(Path.Combine(path, version + "\\"), locale);
            }

            /// <summary>
            /// Adds a system path described by path and locale.
            /// </summary>
            /// <param name="path">
            /// Full pathname of the file.
            /// </param>
            /// <param name="locale">
            /// The locale.
            /// </param>
            private void AddSystemPath(string path, string locale)
            {
                if (systemPaths.Contains(path))
                    return;
                if (new DirectoryInfo(path).Exists)
                {
                    if (!string.IsNullOrEmpty(locale))
                    {
                        if (new DirectoryInfo(Path.Combine(path, locale)).Exists)
                            systemPaths.Add(Path.Combine(path, locale));
                        if (string.Compare(locale, "en", true) != 0)
                            // Allways add default english version for fallback
                        {
                            if (new DirectoryInfo(Path.Combine(path, "en")).Exists)
                                systemPaths.Add(Path.Combine(path, "en"));
                        }
                    }
                    systemPaths.Add(path);
                }
            }

            /// <summary>
            /// Gets node by XML path.
            /// </summary>
            /// <param name="node">
            /// The node.
            /// </param>
            /// <param name="nodeName">
            /// Name of the node.
            /// </param>
            /// <returns>
            /// The node by XML path.
            /// </returns>
            private XmlNode GetNodeByName(XmlNode node, string nodeName)
            {
                if (node != null)
                {
                    XmlNode result = (node.Name == nodeName) ? node : null;
                    if (result != null) return result;

                    if (node.HasChildNodes)
                    {
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            result = GetNodeByName(child, nodeName);
                            if (result != null) return result;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Gets the name of the node.
            /// </summary>
            /// <param name="node">
            /// The node.
            /// </param>
            /// <returns>
            /// The node name.
            /// </returns>
            private string GetNodeName(XmlNode node)
            {
                if (node.Attributes != null)
                {
                    foreach (XmlAttribute attr in node.Attributes)
                    {
                        if (attr.Name == "name") return attr.InnerText;
                    }
                }
                return string.Empty;
            }

            /// <summary>
            /// Resolve assembly path described by fullPath and assemblyName.
            /// </summary>
            /// <param name="fullPath">
            /// Full pathname of the file.
            /// </param>
            /// <param name="assemblyName">
            /// Name of the assembly.
            /// </param>
            /// <returns>
            /// Path to the assembly.
            /// </returns>
            private string ResolveAssemblyPath(string fullPath, string assemblyName)
            {
                if (!string.IsNullOrEmpty(fullPath))
                {
                    FileInfo info = new FileInfo(fullPath);
                    if (info.Exists)
                        return Path.GetDirectoryName(fullPath);
                }

                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    AssemblyName name = assembly.GetName();
                    if (name != null && string.Compare(name.Name, assemblyName, true) == 0)
                        return string.Format("{0}\\", Path.GetDirectoryName(assembly.Location));
                }

                return string.Empty;
            }

            /// <summary>
            /// Loads XML file.
            /// </summary>
            /// <param name="fileName">
            /// Filename of the file.
            /// </param>
            private void LoadXmlFile(string fileName)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(fileName);
                CheckRedirect(fileName, doc);
                LoadXmlDoc(doc);
            }

            /// <summary>
            /// Check redirect path in XML file.
            /// </summary>
            /// <param name="fileName">
            /// Filename of the file.
            /// </param>
            /// <param name="doc">
            /// The document.
            /// </param>
            private void CheckRedirect(string fileName, XmlDocument doc)
            {
                XmlNode mainNode = GetNodeByName(doc, "doc");
                if (mainNode != null && mainNode.Attributes != null)
                {
                    foreach (XmlAttribute attr in mainNode.Attributes)
                    {
                        if (string.Compare(attr.Name, "redirect", true) == 0)
                        {
                            string newTarget = GetRedirectionTarget(fileName, attr.Value);
                            if (!string.IsNullOrEmpty(newTarget))
                                doc.Load(newTarget);
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Loads XML document.
            /// </summary>
            /// <param name="doc">
            /// The document.
            /// </param>
            private void LoadXmlDoc(XmlDocument doc)
            {
                XmlNode memberNode = GetNodeByName(doc, "members");
                if (memberNode != null)
                {
                    foreach (XmlNode node in memberNode.ChildNodes)
                    {
                        string name = GetNodeName(node);
                        descriptions[name] = node.InnerXml;
                    }
                }
            }

            /// <summary>
            /// Loads a descriptions.
            /// </summary>
            private void LoadDescriptions()
            {
                try
                {
                    string xmlDocName = string.Empty;

                    string assemblyExt = Path.GetExtension(assemblyName);
                    if (string.Compare(assemblyExt, ".dll", true) == 0 ||
                        string.Compare(assemblyExt, ".exe", true) == 0)
                        xmlDocName = Path.ChangeExtension(assemblyName, "xml");
                    else
                        xmlDocName = assemblyName + ".xml";

                    FileInfo fi = new FileInfo(Path.IsPathRooted(xmlDocName) ? xmlDocName : Path.Combine(assemblyPath, xmlDocName));
                    if (fi.Exists)
                        LoadXmlFile(fi.FullName);
                    else
                    {
                        string name = Path.GetFileName(xmlDocName);
                        if (!string.IsNullOrEmpty(customXMLDocPath))
                        {
                            fi = new FileInfo(Path.Combine(customXMLDocPath, name));
                            if (fi.Exists)
                            {
                                LoadXmlFile(fi.FullName);
                                return;
                            }
                        }

                        foreach (string path in SystemPaths)
                        {
                            fi = new FileInfo(Path.Combine(path, name));
                            if (fi.Exists)
                            {
                                LoadXmlFile(fi.FullName);
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}
