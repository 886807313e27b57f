using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// A repository that completes .NET code by reflection: named types and keywords, and assemblies.
    /// </summary>
    public interface IReflectionRepository : ICodeCompletionRepository
    {
        /// <summary>
        /// Registers a type under a name (e.g. a language keyword such as "int").
        /// </summary>
        void RegisterType(string name, Type type);

        /// <summary>
        /// Registers a word listed by completion without a qualifier.
        /// </summary>
        void RegisterSnippet(string name, bool isKeyword);

        /// <summary>
        /// Registers the assemblies of the base types (mscorlib, System, System.Core).
        /// </summary>
        void RegisterDefaultAssemblies();
    }

    /// <summary>
    /// A namespace known to a repository.
    /// </summary>
    public interface INetNamespace
    {
        string Name { get; }

        /// <summary>
        /// Gets a value indicating whether the types of the namespace are in scope without qualification.
        /// </summary>
        bool Imported { get; }
    }

    /// <summary>
    /// A namespace known to a repository.
    /// </summary>
    public class NetNamespace : INetNamespace
    {
        public NetNamespace(string name, bool imported)
        {
            Name = name;
            Imported = imported;
        }

        public string Name { get; }

        public bool Imported { get; }
    }

    /// <summary>
    /// Finds the public types and namespaces of assemblies.
    /// </summary>
    public static class NetTypes
    {
        private static readonly Dictionary<Assembly, Type[]> Types = new Dictionary<Assembly, Type[]>();

        /// <summary>
        /// Finds a type by its full name, else by its name without namespace (a "[]" suffix gives the array type).
        /// </summary>
        /// <returns>The <see cref="Type"/>, or null.</returns>
        public static object GetTypeByName(string name, IEnumerable<Assembly> assemblies, bool caseSensitive)
        {
            bool array = name.EndsWith("[]");
            if (array)
                name = name.Substring(0, name.Length - 2);
            var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            Type result = null;
            foreach (Type type in assemblies.SelectMany(GetTypes))
            {
                if (string.Equals(type.FullName, name, comparison))
                {
                    result = type;
                    break;
                }

                if (result == null && !type.IsNested && string.Equals(GetName(type), name, comparison))
                    result = type;
            }

            return array ? result?.MakeArrayType() : result;
        }

        /// <summary>
        /// Gets the namespaces of the public types of the assemblies.
        /// </summary>
        public static IEnumerable<string> GetNamespaces(Assembly[] assemblies)
        {
            return assemblies.SelectMany(GetTypes).Select(x => x.Namespace).Where(x => !string.IsNullOrEmpty(x)).Distinct();
        }

        /// <summary>
        /// Gets the public types of an assembly (none when they cannot be loaded).
        /// </summary>
        public static Type[] GetTypes(Assembly assembly)
        {
            lock (Types)
            {
                if (!Types.TryGetValue(assembly, out Type[] result))
                {
                    try
                    {
                        result = assembly.IsDynamic ? assembly.GetTypes().Where(x => x.IsPublic).ToArray() : assembly.GetExportedTypes();
                    }
                    catch (Exception)
                    {
                        result = new Type[0];
                    }

                    if (!assembly.IsDynamic)
                        Types[assembly] = result;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the name of a type without its generic arity ("List" for List`1).
        /// </summary>
        public static string GetName(Type type)
        {
            int tick = type.Name.IndexOf('`');
            return tick < 0 ? type.Name : type.Name.Substring(0, tick);
        }
    }

    /// <summary>
    /// Completes .NET code by reflection over registered assemblies: the members of a type, namespace, or declared
    /// field or property after a dot, else the keywords, registered types and declarations.
    /// </summary>
    public class NetRepository : CodeCompletionRepository, IReflectionRepository
    {
        /// <summary>
        /// The name of the syntax attribute that holds the type of a declaration.
        /// </summary>
        public const string TypeAttribute = "Type";

        private readonly List<Assembly> assemblies = new List<Assembly>();
        private readonly Dictionary<string, object> registered;

        public NetRepository(bool caseSensitive, ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
            registered = new Dictionary<string, object>(caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the registered assemblies.
        /// </summary>
        public IEnumerable<Assembly> Assemblies => assemblies;

        /// <summary>
        /// Registers an assembly.
        /// </summary>
        public virtual void RegisterAssembly(Assembly assembly)
        {
            if (assembly != null && !assemblies.Contains(assembly))
                assemblies.Add(assembly);
        }

        /// <summary>
        /// Loads and registers an assembly by its (partial) name.
        /// </summary>
        /// <returns><c>true</c> if the assembly is registered.</returns>
        public virtual bool RegisterAssembly(string name)
        {
            Assembly assembly = null;
            try
            {
                assembly = Assembly.LoadWithPartialName(name);
            }
            catch (Exception)
            {
            }

            RegisterAssembly(assembly);
            return assembly != null;
        }

        /// <summary>
        /// Unregisters an assembly; with removeReferences also the registered assemblies that only it references.
        /// </summary>
        /// <returns><c>true</c> if the assembly was registered.</returns>
        public virtual bool UnregisterAssembly(Assembly assembly, bool removeReferences)
        {
            if (assembly == null || !assemblies.Remove(assembly))
                return false;
            if (removeReferences)
            {
                foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                {
                    if (!assemblies.Any(x => x.GetReferencedAssemblies().Any(y => y.Name == reference.Name)))
                        assemblies.RemoveAll(x => x.GetName().Name == reference.Name);
                }
            }

            return true;
        }

        /// <summary>
        /// Unregisters an assembly by its name or full name.
        /// </summary>
        /// <returns><c>true</c> if the assembly was registered.</returns>
        public virtual bool UnregisterAssembly(string name, bool removeReferences)
        {
            return UnregisterAssembly(assemblies.FirstOrDefault(x => x.GetName().Name == name || x.FullName == name), removeReferences);
        }

        /// <summary>
        /// Registers the assemblies loaded in the application domain.
        /// </summary>
        public void RegisterAllAssemblies()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDynamic)
                    RegisterAssembly(assembly);
            }
        }

        public void RegisterDefaultAssemblies()
        {
            RegisterAssembly(typeof(object).Assembly);
            RegisterAssembly(typeof(Uri).Assembly);
            RegisterAssembly(typeof(Enumerable).Assembly);
        }

        public void RegisterType(string name, Type type)
        {
            registered[name] = type;
        }

        public void RegisterSnippet(string name, bool isKeyword)
        {
            if (!registered.ContainsKey(name))
                registered[name] = isKeyword ? MemberType.Keyword : MemberType.Class;
        }

        /// <summary>
        /// Gets what is registered under a name: a <see cref="Type"/> or the <see cref="MemberType"/> of a snippet.
        /// </summary>
        public virtual object GetRegisteredObject(string name)
        {
            return name != null && registered.TryGetValue(name, out object result) ? result : null;
        }

        /// <summary>
        /// Gets the type registered under a name, or null.
        /// </summary>
        public virtual object GetRegisteredType(string name)
        {
            return GetRegisteredObject(name) as Type;
        }

        /// <summary>
        /// Gets a registered type, else a type of the registered assemblies by its full or short name.
        /// </summary>
        public virtual object GetTypeByName(string type)
        {
            if (string.IsNullOrEmpty(type))
                return null;
            return GetRegisteredType(type) ?? NetTypes.GetTypeByName(FixupArrayType(type), Assemblies, CaseSensitive);
        }

        /// <summary>
        /// Fills the completion list for a line: after a dot the members of what stands before it, else the words in scope.
        /// </summary>
        /// <param name="line">The line of code.</param>
        /// <param name="position">The position in the line.</param>
        /// <param name="node">The innermost declaration at the position.</param>
        /// <param name="completionType">The completion asked for.</param>
        /// <param name="e">Receives the list and its positions.</param>
        public virtual void CodeCompletion(string line, Point position, ISyntaxNode node, CodeCompletionType completionType, CodeCompletionArgs e)
        {
            int x = Math.Min(position.X, line.Length);
            int start = x;
            while (start > 0 && (char.IsLetterOrDigit(line[start - 1]) || line[start - 1] == '_'))
                start--;
            IListMembers members = new ListMembers();
            if (start > 0 && line[start - 1] == '.')
                FillMembers(GetQualifier(line, start - 1), node, members);
            else if (completionType != CodeCompletionType.ListMembers)
                FillScope(node, members);
            members.Sort();
            e.StartPosition = new Point(start, position.Y);
            e.EndPosition = position;
            e.DisplayPosition = e.StartPosition;
            e.Provider = members;
            e.NeedShow = members.Count > 0;
        }

        /// <summary>
        /// Gets the namespaces of the registered assemblies.
        /// </summary>
        protected virtual IList<INetNamespace> GetNamespaces()
        {
            return NetTypes.GetNamespaces(assemblies.ToArray()).Select(x => (INetNamespace)new NetNamespace(x, false)).ToList();
        }

        /// <summary>
        /// Gets the namespaces in scope at a node: all of them, or those its usings (and "System" with system) import.
        /// </summary>
        protected virtual IList<INetNamespace> GetNamespaces(ISyntaxNode node, bool system, bool all)
        {
            if (all)
                return GetNamespaces();
            var result = new List<INetNamespace>();
            if (system)
                result.Add(new NetNamespace("System", true));
            for (; node != null; node = node.Parent)
            {
                foreach (ISyntaxNode usings in node.ChildList.Where(x => x.NodeType == Parsers.Advanced.NodeType.Usings))
                    result.AddRange(usings.ChildList.Select(x => new NetNamespace(x.Name, true)));
            }

            return result;
        }

        /// <summary>
        /// Gets a type name with an array suffix "()" written "[]", and the element's registered name replaced by its full name.
        /// </summary>
        protected string FixupArrayType(string type)
        {
            if (type.EndsWith("()"))
                type = type.Substring(0, type.Length - 2) + "[]";
            if (type.EndsWith("[]") && GetRegisteredType(type.Substring(0, type.Length - 2)) is Type element)
                return element.FullName + "[]";
            return type;
        }

        private static string GetQualifier(string line, int dot)
        {
            int depth = 0;
            int i = dot;
            var result = new StringBuilder();
            for (; i > 0; i--)
            {
                char ch = line[i - 1];
                if (ch == ')' || ch == ']')
                    depth++;
                else if (ch == '(' || ch == '[')
                    depth--;
                else if (depth == 0 && !char.IsLetterOrDigit(ch) && ch != '_' && ch != '.')
                    break;
                else if (depth == 0)
                    result.Insert(0, ch);
            }

            return result.ToString();
        }

        private void FillMembers(string qualifier, ISyntaxNode node, IListMembers members)
        {
            string[] parts = qualifier.Split('.');
            Type type = null;
            bool isStatic = true;
            int i = 0;
            var declaration = FindDeclaration(SyntaxTree?.Root, parts[0]);
            if (declaration != null)
            {
                type = GetTypeByName(declaration.FindAttribute(TypeAttribute).Value as string) as Type;
                isStatic = false;
                i = 1;
            }
            else
            {
                for (int j = parts.Length; j > 0 && type == null; j--)
                {
                    type = GetTypeByName(string.Join(".", parts, 0, j)) as Type;
                    i = j;
                }
            }

            if (type == null)
            {
                FillNamespace(qualifier, members);
                return;
            }

            var flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | (CaseSensitive ? 0 : BindingFlags.IgnoreCase);
            for (; i < parts.Length && type != null; i++)
            {
                MemberInfo member = type.GetMember(parts[i], flags).FirstOrDefault();
                isStatic = member is Type;
                type = member is PropertyInfo p ? p.PropertyType : member is FieldInfo f ? f.FieldType :
                    member is MethodInfo m ? m.ReturnType : member as Type;
            }

            if (type != null)
                AddMembers(type, isStatic, members);
        }

        private void AddMembers(Type type, bool isStatic, IListMembers members)
        {
            var flags = BindingFlags.Public | BindingFlags.FlattenHierarchy | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            var names = new HashSet<string>();
            foreach (MemberInfo member in type.GetMembers(flags))
            {
                MemberType memberType;
                Type dataType;
                switch (member)
                {
                    case MethodInfo method when !method.IsSpecialName:
                        memberType = MemberType.Method;
                        dataType = method.ReturnType;
                        break;
                    case PropertyInfo property:
                        memberType = MemberType.Property;
                        dataType = property.PropertyType;
                        break;
                    case FieldInfo field:
                        memberType = MemberType.Field;
                        dataType = field.FieldType;
                        break;
                    case EventInfo e:
                        memberType = MemberType.Event;
                        dataType = e.EventHandlerType;
                        break;
                    case Type nested when isStatic:
                        memberType = MemberType.Class;
                        dataType = nested;
                        break;
                    default:
                        continue;
                }

                if (names.Add(member.Name) && AddMember(members, member.Name, (int)memberType) is ListMember item)
                {
                    item.MemberType = (int)memberType;
                    item.DataType = NetTypes.GetName(dataType);
                    item.Description = member.ToString();
                }
            }
        }

        private void FillNamespace(string name, IListMembers members)
        {
            var comparison = CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var names = new HashSet<string>();
            foreach (string child in GetNamespaces().Where(x => x.Name.StartsWith(name + ".", comparison)).Select(x => x.Name.Substring(name.Length + 1).Split('.')[0]))
            {
                if (names.Add(child))
                    AddMember(members, child, (int)MemberType.Namespace);
            }

            foreach (Type type in assemblies.SelectMany(NetTypes.GetTypes).Where(x => string.Equals(x.Namespace, name, comparison) && !x.IsNested))
            {
                string typeName = NetTypes.GetName(type);
                if (names.Add(typeName))
                    AddMember(members, typeName, (int)(type.IsEnum ? MemberType.Enum : type.IsInterface ? MemberType.Interface :
                        type.IsValueType ? MemberType.Struct : MemberType.Class));
            }
        }

        private void FillScope(ISyntaxNode node, IListMembers members)
        {
            var names = new HashSet<string>();
            foreach (var item in registered)
            {
                if (names.Add(item.Key))
                    AddMember(members, item.Key, (int)(item.Value is MemberType type ? type : MemberType.Class));
            }

            foreach (INetNamespace ns in GetNamespaces(node, false, false).Where(x => x.Imported))
                FillNamespace(ns.Name, members);
            for (; node != null; node = node.Parent)
            {
                foreach (ISyntaxNode child in node.ChildList.Where(x => x.FindAttribute(TypeAttribute) != null))
                {
                    if (names.Add(child.Name))
                        AddMember(members, child.Name, (int)MemberType.Field);
                }
            }
        }

        private ISyntaxNode FindDeclaration(ISyntaxNode node, string name)
        {
            if (node == null)
                return null;
            foreach (ISyntaxNode child in node.ChildList)
            {
                if (string.Compare(child.Name, name, !CaseSensitive) == 0 && child.FindAttribute(TypeAttribute)?.Value is string)
                    return child;
                ISyntaxNode result = FindDeclaration(child, name);
                if (result != null)
                    return result;
            }

            return null;
        }
    }

    /// <summary>
    /// The repository of a template parser: the assemblies registered for its code blocks, whose block parsers' repositories also search them.
    /// </summary>
    public class T4Repository : NetRepository
    {
        public T4Repository(bool caseSensitive, ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
        }
    }
}
