/*
 * Supplies XML code completion: the constructor fills the template list and loads the icon strips,
 * and assigning a schema rebuilds a map from backslash-joined element paths to schema types. When
 * the editor asks for completion, CodeCompletion finds the enclosing element and looks up its type
 * by path. It then uses the node kind, the completion trigger and the caret to decide whether the
 * caret is in a tag's attribute area or inside an attribute value. It fills a list with
 * closing-tag text, enumeration values, attributes, elements or templates, and element candidates
 * must pass a check of the schema's occurrence rules against the sibling elements already written.
 * Snippets are read per language from resources and cached until a different language is
 * requested.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml;
using System.Xml.Schema;
using Veldevik.Common;
using Veldevik.Syntax.Parsers.Advanced;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// It provides XML specific data (such as icons, schemas, snippets etc.) for code completion.
    /// </summary>
    /// <remarks>
    /// It contains icons to be display and provides information about what should be displayed when code completion
    /// is being performed.
    /// </remarks>
    public class XmlRepository : CodeCompletionRepository, IXmlRepository
    {
        /// <summary>
        /// Gets or sets the value indicating whether to complete closing tag automatically or it will be complete
        /// by the user.
        /// </summary>
        /// <value>
        ///   <see langword="true" /> if to complete closing tag automatically; otherwise, false.
        ///   The default value is <see langword="true" />.</value>
        public bool AutoCompleteClosingTags { get; set; } = true;

        /// <summary>
        /// Cached snippet provider and the language it was built for; GetCodeSnippets rebuilds it
        /// only when the requested language differs.
        /// </summary>
        private ICodeSnippetsProvider codeSnippets;
        private string codeSnippetsLanguage;
        private System.Xml.Schema.XmlSchema schema;
        private IDisposable internalImages;
        private IDisposable internalImagesHighDpi;
        private IList<string> templates = new List<string>();
        /// <summary>
        /// Maps element paths, which are names joined with backslashes from the root down such as
        /// "catalog\book", to their schema types; UpdateSchemaTypes rebuilds it and GetSchemaType
        /// reads it with the path that GetNodePath produces.
        /// </summary>
        private IDictionary<string, XmlSchemaType> schemaTypes = new Dictionary<string, XmlSchemaType>();

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlRepository"/> class.
        /// </summary>
        /// <param name="caseSensitive">The case sensitive.</param>
        /// <param name="syntaxTree">The syntax tree.</param>
        public XmlRepository(bool caseSensitive, Syntax.ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
            // Both calls are virtual, so an override runs before the body of a derived
            // constructor.
            InitTemplates();
            LoadImages();
        }

        /// <summary>
        /// Gets the images.
        /// </summary>
        /// <value>The image source.</value>
        public override IDisposable Images => internalImages;

        /// <summary>
        /// Gets the images.
        /// </summary>
        /// <value>The image source.</value>
        public override IDisposable ImagesHighDpi => internalImagesHighDpi;

        /// <summary>
        /// Gets current schema.
        /// </summary>
        public virtual XmlSchema Schema
        {
            get
            {
                return schema;
            }

            set
            {
                // Assigning the same schema object again skips the rebuild of the path map;
                // assigning null leaves the map empty.
                if (schema == value)
                    return;
                schema = value;
                UpdateSchemaTypes();
            }
        }

        /// <summary>
        /// Gets a list of template strings.
        /// </summary>
        public virtual IList<string> Templates => templates;

        /// <summary>
        /// Gets a schema types list.
        /// </summary>
        protected IDictionary<string, XmlSchemaType> SchemaTypes => schemaTypes;

        /// <summary>
        /// Loads all predefined xml code snippets from the embedded resource file.
        /// </summary>
        public override ICodeSnippetsProvider GetCodeSnippets(string language)
        {
            // The cached provider is reused only when it was built for the same language;
            // otherwise a new empty provider replaces it, even if no resource exists for that
            // language.
            if (codeSnippets != null && codeSnippetsLanguage == language)
                return codeSnippets;
            codeSnippets = new CodeSnippets();
            codeSnippetsLanguage = language;

            // Snippet text is looked up in the resources tied to XmlParserWithSchema under
            // "CodeSnippets." plus the language; when no such string exists the provider stays
            // empty.
            var manager = new ResourceManager(typeof(XmlParserWithSchema));
            var docs = manager.GetObject($"CodeSnippets.{language}") as string;
            if (docs is not null)
                codeSnippets.LoadStream(new
                    System.IO.StringReader(docs.Replace("lt;", "&lt;", StringComparison.OrdinalIgnoreCase, false)));
            return codeSnippets;
        }

        /// <summary>
        /// Completes the code.
        /// </summary>
        /// <param name="text">The text to complete.</param>
        /// <param name="position">The position.</param>
        /// <param name="completionArgs">The code completion arguments.</param>
        /// <param name="node">The node.</param>
        public virtual void CodeCompletion(
            string text,
            System.Drawing.Point position,
            CodeCompletionArgs completionArgs,
            ISyntaxNode node)
        {
            if (node is null)
                return;

            // The type lookup uses the nearest element at or above the node, so an attribute or
            // value node resolves to the type of the element that owns it; with no such element,
            // the node's own name serves as the path.
            ISyntaxNode openTagNode = FindOpenTagNode(node);
            string nodePath = openTagNode is not null
                                  ? GetNodePath(openTagNode)
                                  : node.Name;
            string nodeName = node.Name;
            bool hasValue = false;
            bool attrValue = false;

            // Sets whether the caret is in the attribute area, whether a value exists, whether the
            // caret is inside that value, and the value attribute itself.
            bool posInsideParameter = PosInsideParameter(position, node, out hasValue, out attrValue, out var valueAttr);
            // True when the character just before the caret is '<': for the text "ab<" with the
            // caret at X 3, text[2] is '<', so element and template insert texts later leave out
            // their leading '<'.
            bool beginTag = position.X > 0 && position.X - 1 < text.Length && text[position.X - 1] == '<';
            var startPosition = position;
            // (-1, -1) means no explicit end was computed; it is tested before EndPosition is set.
            var endPosition = new System.Drawing.Point(-1, -1);
            IListMembers listMembers = null;

            // Get the schema type based on the node path.
            XmlSchemaType schemaType = GetSchemaType(nodePath);

            switch (node.NodeType)
            {
            // On a closing tag, completion continues only when the caret sits exactly at the
            // node's start.
            case (int)XmlNodeType.CloseTag:
                if (!position.Equals(node.Position))
                    return;
                break;

            // For a value node, the range that gets replaced starts at the node rather than at the
            // caret.
            case (int)XmlNodeType.Value:
                startPosition = node.Position;
                break;

            case (int)XmlNodeType.DocumentType:
                // An empty trim array strips leading white space, so the start skips it: a name "
                // html" at X 10 starts at X 12.
                string str = node.Name.TrimStart(new char[] { });
                if (!string.IsNullOrEmpty(str))
                    startPosition = new Point(node.Position.X + node.Name.Length - str.Length, node.Position.Y);
                break;
            }

            bool typeChecked = false;

            switch (completionArgs.CompletionType)
            {
            // An explicit complete-word request shows nothing while the caret is in a tag's
            // attribute area.
            case CodeCompletionType.CompleteWordPressed:

                // Show Template
                if (posInsideParameter)
                    return;
                break;

            case CodeCompletionType.CharsTyped:
                switch (completionArgs.KeyChar)
                {
                // After '>', a closing tag is offered only for a named element that is not
                // self-closed, whose name token lies one column before the caret on the same line,
                // and whose last child is not already a matching close tag.
                case '>':
                    if (posInsideParameter || string.IsNullOrEmpty(nodeName) || node.NodeType != (int)XmlNodeType.Element)
                        return;
                    var lexTokenAttribute = node.FindAttribute(XmlLexerToken.OpenCloseTag.ToString());
                    if (lexTokenAttribute is not null)
                        return;
                    lexTokenAttribute = node.FindAttribute(XmlLexerToken.ElementName.ToString());
                    if (lexTokenAttribute is null || lexTokenAttribute.Position.Y != position.Y ||
                        lexTokenAttribute.Position.X != position.X - 1)
                            return;
                    var lastChild = node.HasChildren ? node.ChildList.LastOrDefault() : null;
                    if (lastChild is not null && lastChild.NodeType == (int)XmlNodeType.CloseTag &&
                        string.Compare(lastChild.Name, nodeName, !CaseSensitive) == 0)
                            return;
                    typeChecked = true;
                    break;
                // After '/', nothing is offered when '>' already follows, or when the slash
                // directly follows '<' as in "</".
                case '/':
                    if (position.X < text.Length && text[position.X] == '>')
                        return;
                    if (position.X > 1 && position.X - 2 < text.Length && text[position.X - 2] == '<')
                        return;
                    // A '/' typed at the very end of an attribute node leaves typeChecked false,
                    // so the attribute completion further below runs instead.
                    if (posInsideParameter && !attrValue &&
                        node.NodeType == (int)XmlNodeType.Attribute &&
                        node.Range.EndPoint == position)
                    {
                        break;
                    }
                    if (posInsideParameter || string.IsNullOrEmpty(nodeName) || node.NodeType !=
                        (int)XmlNodeType.Element)
                            return;
                    typeChecked = true;
                    break;
                }

                // One entry is preselected and shown with no delay, and the rest of the method is
                // skipped; '>' offers the closing tag, while '/' offers the text that ends the
                // tag.
                if (typeChecked)
                {
                    listMembers = CreateListMembers();
                    CompleteClosingTag(listMembers, completionArgs.KeyChar, nodeName);
                    completionArgs.Provider = listMembers;
                    completionArgs.SelIndex = 0;
                    completionArgs.NeedShow = true;
                    completionArgs.Interval = 0;
                    return;
                }

                break;

            case CodeCompletionType.Invoke:
                // Invoke completion works only in the attribute area, and not when a space is
                // typed inside an attribute value.
                if (!posInsideParameter || (completionArgs.KeyChar == ' ' && attrValue))
                    return;
                break;
            }

            if (posInsideParameter)
            {
                if (attrValue)
                {
                    // For a value node, node.Name is the attribute name, so the values offered
                    // come from the enumeration facets of that attribute's simple type.
                    var simpleType = GetAttributeType(schemaType, node.Name) as XmlSchemaSimpleType;
                    if (simpleType is not null)
                    {
                        listMembers = CreateListMembers();
                        FillRestrictions(listMembers, simpleType, node);

                        if (valueAttr is not null)
                        {
                            startPosition = valueAttr.Position;
                            var valueAttrStr = valueAttr.Value.ToString();
                            // For a quoted value, the range starts after the opening quote and
                            // covers the identifier characters that follow: for "abc" in quotes at
                            // X 20, the start becomes 21, idIndex counts a, b and c to 3, and the
                            // end is 24.
                            if (valueAttrStr.StartsWith("\""))
                            {
                                startPosition.X++;
                                int idIndex = 0;
                                while (idIndex < valueAttrStr.Length - 1 && IsIdentifierChar(valueAttrStr[idIndex + 1]))
                                    idIndex++;

                                if (idIndex > 0)
                                    endPosition = new(startPosition.X + idIndex, startPosition.Y);
                            }
                        }
                    }
                }
                else
                {
                    // Attribute names need both a type for the element path and the element node,
                    // so that attributes already written can be left out.
                    if (schemaType is not null && openTagNode is not null)
                    {
                        listMembers = CreateListMembers();
                        FillAttributes(listMembers, schemaType, openTagNode, hasValue);
                    }
                }
            }
            else
            {
                // With simple content, FillElements passes the type on to FillElement, which
                // offers its enumeration values.
                if (schemaType is XmlSchemaSimpleType)
                {
                    listMembers = CreateListMembers();
                    FillElements(listMembers, schemaType, node, position, beginTag);
                }
                else
                {
                    listMembers = CreateListMembers();
                    // With no type for the path at a root-level node, the schema's top-level
                    // elements are offered.
                    if (schemaType is null && (node is null || node.Parent is null))
                        FillSchemaElements(listMembers, schema, beginTag);
                    else
                        FillElements(listMembers, schemaType, openTagNode, position, beginTag);

                    // Templates are appended after the element entries.
                    FillTemplates(listMembers, beginTag);
                }
            }

            if (listMembers is not null)
            {
                completionArgs.StartPosition = startPosition;
                completionArgs.DisplayPosition = startPosition;

                // Without a computed end, the end is the start plus the node name's length; when
                // the start is the caret itself, that length is added only if
                // completionArgs.SelIndex is not negative. For a value node "ab" at X 7 with the
                // caret at X 8, the end is X 9.
                if (endPosition.X >= 0 && endPosition.Y >= 0)
                    completionArgs.EndPosition = endPosition;
                else
                {
                    if (startPosition.Equals(position))
                        completionArgs.EndPosition = new Point(
                            startPosition.X + (completionArgs.SelIndex >= 0 ? nodeName.Length : 0),
                            startPosition.Y);
                    else
                        completionArgs.EndPosition = new Point(
                            startPosition.X + nodeName.Length,
                            startPosition.Y);
                }

                // The list's own selection is cleared, and Members_ClosePopup is attached so that
                // a typed '>' can be dropped.
                listMembers.Images = ScaledImages;
                listMembers.SelIndex = -1;
                listMembers.ClosePopup += Members_ClosePopup;
                completionArgs.Provider = listMembers;
                // The popup is shown only when at least one entry was added.
                completionArgs.NeedShow = listMembers != null && listMembers.Count > 0;
            }
        }

        /// <summary>
        /// When the popup closes on a typed '&gt;' and the inserted text already contains '&gt;',
        /// the key press is dropped so that a second '&gt;' does not appear.
        /// </summary>
        protected void Members_ClosePopup(object sender, ClosingEventArgs e)
        {
            if (e.InsertText is not null && e.InsertText.Contains(">") && e.KeyChar == '>')
                e.SkipKeyChar = true;
        }

        protected virtual IListMembers CreateListMembers() => new XmlListMembers();

        /// <summary>
        /// Gets a value indicating whether character can be included into identifier.
        /// </summary>
        protected virtual bool IsIdentifierChar(char ch) => char.IsLetterOrDigit(ch) || ch == '_';

        /// <summary>
        /// Rebuilds the path map from the schema's top-level items; the Schema setter calls it.
        /// </summary>
        protected virtual void UpdateSchemaTypes()
        {
            schemaTypes.Clear();
            if (schema is not null)
                LoadRootSchemaTypes(schema.Items);
        }

        /// <summary>
        /// Templates are listed by their full text, but when '&lt;' is already typed the inserted
        /// text drops it, so "&lt;!--" inserts "!--".
        /// </summary>
        protected virtual void FillTemplates(IListMembers members, bool hasOpenTag)
        {
            foreach (string template in templates)
            {
                var listMember = members.CreateListMember();
                string name = template;
                listMember.Name = members.UseHtmlFormatting ? name.ToHtml() : name;
                if (hasOpenTag && !string.IsNullOrEmpty(name) && name[0] == '<')
                    name = name.Substring(1);
                listMember.InsertText = name;
                listMember.ImageIndex = 43;
                members.Add(listMember);
            }
        }

        protected virtual void FillSchemaElements(IListMembers members, System.Xml.Schema.XmlSchema schema, bool hasOpenTag)
        {
            if (schema is null)
                return;

            foreach (XmlSchemaObject item in schema.Items)
                FillSchemaElement(members, item, hasOpenTag);
        }

        /// <summary>
        /// A complex type is walked through its declared particle, falling back to its compiled
        /// content particle; only group particles contribute entries, and each item is checked
        /// against that group.
        /// </summary>
        protected virtual void FillElements(IListMembers members, XmlSchemaType schemaType, ISyntaxNode node,
            System.Drawing.Point position, bool hasOpenTag)
        {
            var simpleType = schemaType as XmlSchemaSimpleType;
            if (simpleType is not null)
            {
                FillElement(members, null, simpleType, node, position, hasOpenTag);
                return;
            }

            var complexType = schemaType as XmlSchemaComplexType;
            if (complexType is null)
                return;

            var groupBase = complexType.Particle as XmlSchemaGroupBase;
            if (groupBase is null)
                groupBase = complexType.ContentTypeParticle as XmlSchemaGroupBase;
            if (groupBase is null)
                return;

            foreach (XmlSchemaObject item in groupBase.Items)
                FillElement(members, groupBase, item, node, position, hasOpenTag);
        }

        protected virtual void FillRestrictions(IListMembers members, XmlSchemaSimpleType simpleType, ISyntaxNode node)
        {
            // Only enumeration facets produce entries; other facets, such as patterns or lengths,
            // add nothing.
            var restriction = simpleType.Content as XmlSchemaSimpleTypeRestriction;
            if (restriction is not null && restriction.Facets is not null)
            {
                foreach (XmlSchemaObject item in restriction.Facets)
                {
                    var facet = (XmlSchemaFacet)item;
                    if (facet is XmlSchemaEnumerationFacet)
                        FillFacetElement(members, facet, node);
                }
            }
        }

        protected virtual void FillGroupElements(IListMembers members, XmlSchemaGroupBase groupBase, ISyntaxNode node,
            System.Drawing.Point position, bool hasOpenTag)
        {
            if (groupBase is null)
                return;

            foreach (XmlSchemaObject item in groupBase.Items)
                FillElement(members, groupBase, item, node, position, hasOpenTag);
        }

        /// <summary>
        /// FillAttribute leaves out attributes already present on the element, and the list is
        /// sorted after all attributes have been added.
        /// </summary>
        protected virtual void FillAttributes(IListMembers members, XmlSchemaType schemaType, ISyntaxNode node,
            bool hasValue)
        {
            var complexType = schemaType as XmlSchemaComplexType;
            if (complexType is null)
                return;

            foreach (object item in complexType.AttributeUses.Values)
            {
                var attribute = item as XmlSchemaAttribute;
                FillAttribute(members, attribute, node, hasValue);
            }

            members.Sort();
        }

        /// <summary>
        /// Handles one schema item: simple types add their enumeration values, nested groups and
        /// group references recurse with the inner group as the new parent, and an element is added
        /// only when CanOccurHere allows it within its parent group; other item kinds add nothing.
        /// </summary>
        protected virtual void FillElement(IListMembers members, XmlSchemaGroupBase parent,
            XmlSchemaObject schemaObject, ISyntaxNode node, System.Drawing.Point position,
            bool hasOpenTag)
        {
            var simpleType = schemaObject as XmlSchemaSimpleType;
            if (simpleType is not null)
            {
                FillRestrictions(members, simpleType, node);
                return;
            }

            var groupBase = schemaObject as XmlSchemaGroupBase;
            if (groupBase is not null)
            {
                FillGroupElements(members, groupBase, node, position, hasOpenTag);
            }
            else
            {
                var groupRef = schemaObject as XmlSchemaGroupRef;
                if (groupRef is not null)
                {
                    FillGroupElements(members, groupRef.Particle, node, position, hasOpenTag);
                    return;
                }

                var element = schemaObject as XmlSchemaElement;
                if (element is null)
                    return;
                if (!CanOccurHere(node, position, parent, element))
                    return;
                FillSchemaElement(members, schemaObject, hasOpenTag);
            }
        }

        /// <summary>
        /// The insert text depends on AutoCompleteClosingTags and on whether '&lt;' is typed: for
        /// "item" with both true it is "item&gt;", the caret marker, then "&lt;/item&gt;", and
        /// without the typed '&lt;' it gains a leading '&lt;'; without auto-closing only the name,
        /// with or without '&lt;', is inserted.
        /// </summary>
        protected virtual void FillSchemaElement(IListMembers members, XmlSchemaObject schemaObject, bool hasOpenTag)
        {
            var element = schemaObject as XmlSchemaElement;
            string name = GetElementName(element);
            if (string.IsNullOrEmpty(name))
                return;
            var listMember = members.CreateListMember();
            listMember.Name = name;
            if (AutoCompleteClosingTags)
                listMember.InsertText = string.Format(
                    hasOpenTag ? "{0}>{1}</{0}>" : "<{0}>{1}</{0}>",
                    name,
                    SyntaxConsts.DefaultCaretSymbol);
            else
                listMember.InsertText = string.Format(
                    hasOpenTag ? "{0}" : "<{0}",
                    name);
            listMember.ImageIndex = 11;
            members.Add(listMember);
        }

        protected virtual void FillFacetElement(IListMembers members, XmlSchemaFacet facet, ISyntaxNode node)
        {
            // Facet entries set no insert text.
            var listMember = members.CreateListMember();
            listMember.Name = facet.Value;
            listMember.ImageIndex = 8;
            members.Add(listMember);
        }

        /// <summary>
        /// When the attribute already has a value, only its name is inserted; otherwise the text is
        /// name="" with the caret marker between the quotes.
        /// </summary>
        protected virtual void FillAttribute(IListMembers members, XmlSchemaAttribute attribute, ISyntaxNode node,
            bool hasValue)
        {
            if (attribute is null)
                return;

            if (AttributeAlreadyDefined(node, attribute))
                return;

            var listMember = members.CreateListMember();
            listMember.Name = attribute.Name;
            if (!hasValue)
                listMember.InsertText =
                    string.Format("{0}=\"{1}\"", attribute.Name, SyntaxConsts.DefaultCaretSymbol);
            listMember.ImageIndex =
                12;
            members.Add(listMember);
        }

        /// <summary>
        /// For '&gt;' the entry is the caret marker followed by "&lt;/" + tagName + "&gt;"; for any
        /// other key, such as '/', it is the marker followed by '&gt;'. The entry is preselected.
        /// </summary>
        protected virtual void CompleteClosingTag(IListMembers members, char keyChar,
            string tagName)
        {
            var listMember = members.CreateListMember();
            listMember.Name = keyChar == '>'
                                  ? $"{SyntaxConsts.DefaultCaretSymbol.ToString()}</{tagName}>"
                                  : SyntaxConsts.DefaultCaretSymbol.ToString() + ">";
            members.Add(listMember);
            members.SelIndex = 0;
        }

        /// <summary>
        /// Falls back to the qualified name when Name is empty; a null element gives null.
        /// </summary>
        protected string GetElementName(XmlSchemaElement element)
        {
            string rslt = element?.Name;
            if (string.IsNullOrEmpty(rslt))
                rslt = element?.QualifiedName?.Name;

            return rslt;
        }

        /// <summary>
        /// Exact key lookup in the path map; a path with no entry gives null.
        /// </summary>
        protected XmlSchemaType GetSchemaType(string path)
        {
            if (schemaTypes.TryGetValue(path, out var rslt))
                return rslt;
            return null;
        }

        /// <summary>
        /// Finds the attribute by exact name among the complex type's attribute uses; an inline
        /// type is preferred over a named global type from the schema. Returns null for types that
        /// are not complex or for unknown names.
        /// </summary>
        protected XmlSchemaType GetAttributeType(XmlSchemaType schemaType, string name)
        {
            var complexType = schemaType as XmlSchemaComplexType;
            if (complexType is null)
                return null;

            foreach (object item in complexType.AttributeUses.Values)
            {
                var attribute = item as XmlSchemaAttribute;
                if (attribute is not null && attribute.Name == name)
                {
                    if (attribute.SchemaType is not null)
                        return attribute.SchemaType;
                    if (attribute.SchemaTypeName != null && schema.SchemaTypes.Contains(attribute.SchemaTypeName))
                        return schema.SchemaTypes[attribute.SchemaTypeName] as XmlSchemaType;
                }
            }

            return null;
        }

        /// <summary>
        /// An element resolves to its inline type, then its compiled type, then its named global
        /// type; a type object resolves to itself. For any other item the name stays empty and null
        /// is returned.
        /// </summary>
        protected XmlSchemaType GetSchemaType(XmlSchemaObject item, out string name)
        {
            name = string.Empty;

            if (item is XmlSchemaElement)
            {
                var element = item as XmlSchemaElement;
                name = element?.Name;
                var schemaType = element != null
                                     ? element.SchemaType is not null
                                           ? element.SchemaType
                                           : element.ElementSchemaType
                                     : null;
                if (schemaType is null && element.SchemaTypeName is not null
                                       && schema.SchemaTypes.Contains(element.SchemaTypeName))
                    schemaType = schema.SchemaTypes[element.SchemaTypeName] as XmlSchemaType;
                return schemaType;
            }

            if (item is XmlSchemaType)
            {
                var schemaType = item as XmlSchemaType;
                name = schemaType.Name;
                return schemaType;
            }

            return null;
        }

        /// <summary>
        /// Only top-level elements start paths, beginning at an empty path; global types and groups
        /// are reached only through them.
        /// </summary>
        protected virtual void LoadRootSchemaTypes(XmlSchemaObjectCollection schemaObjects)
        {
            var elements = new XmlSchemaObjectCollection();

            foreach (XmlSchemaObject item in schemaObjects)
            {
                var element = item as XmlSchemaElement;
                if (element is not null)
                    elements.Add(element);
            }

            LoadSchemaTypes(string.Empty, elements, null);
        }

        /// <summary>
        /// Walks the schema depth first and stores each element's type under its path: a root
        /// "catalog" containing "book" gives the keys "catalog" and "catalog\book". The set holds
        /// the complex types on the current branch, adding each before descending and removing it
        /// afterwards. When a type recurs on its own branch, descent continues only while level is
        /// below SyntaxParserConsts.MaxRecursionLevel, which bounds recursive schemas.
        /// </summary>
        protected virtual void LoadSchemaTypes(string path, XmlSchemaObjectCollection schemaObjects,
            HashSet<XmlSchemaType> list = null, int level = 0)
        {
            foreach (XmlSchemaObject item in schemaObjects)
            {
                string name;
                var schemaType = GetSchemaType(item, out name);
                // A later item with the same path overwrites an earlier one.
                string nodePath = !string.IsNullOrEmpty(path) ? path + "\\" + name : name;
                if (schemaType is not null)
                    schemaTypes[nodePath] = schemaType;

                var complexType = schemaType as XmlSchemaComplexType;
                if (complexType is null)
                    continue;
                var groupBase = complexType.Particle as XmlSchemaGroupBase;
                if (groupBase is null)
                    groupBase = complexType.ContentTypeParticle as XmlSchemaGroupBase;
                if (groupBase is null)
                    continue;

                if (list is null)
                    list = new HashSet<XmlSchemaType>();

                bool has = list.Contains(schemaType);

                if (!has)
                {
                    list.Add(schemaType);
                    try
                    {
                        LoadSchemaTypes(nodePath, groupBase.Items, list, level + 1);
                    }
                    finally
                    {
                        list.Remove(schemaType);
                    }
                }
                else if (level < SyntaxParserConsts.MaxRecursionLevel)
                    LoadSchemaTypes(nodePath, groupBase.Items, list, level + 1);
            }
        }

        protected virtual void InitTemplates()
        {
            templates.Add("<!--");
            templates.Add("<![CDATA[");
        }

        /// <summary>
        /// Joins non-empty node names from the root down with backslashes: a node "b" under "a"
        /// under an unnamed root gives "a\b", which is the same key format LoadSchemaTypes builds.
        /// </summary>
        protected virtual string GetNodePath(ISyntaxNode node)
        {
            if (node is null)
                return string.Empty;

            string path = string.Empty;
            for (; node is not null; node = node.Parent)
            {
                if (!string.IsNullOrEmpty(node.Name))
                    path = string.IsNullOrEmpty(path) ? node.Name : $"{node.Name}\\{path}";
            }

            return path;
        }

        /// <summary>
        /// Both strips are loaded from this assembly's resources; when no LoadImagesFunc is set,
        /// the image properties stay null.
        /// </summary>
        protected override void LoadImages()
        {
            if (LoadImagesFunc is null)
                return;
            var assembly = typeof(XmlRepository).Assembly;
            internalImages = LoadImagesFunc.Invoke(assembly,
                "Veldevik.Syntax.Parsers.Advanced.Images.DotNetImagesAlpha" +
                ImagesResourceNameSuffix +
                ".png");
            internalImagesHighDpi = LoadImagesFunc.Invoke(assembly,
                "Veldevik.Syntax.Parsers.Advanced.Images.DotNetImagesAlphaHighDpi" +
                ImagesResourceNameSuffix +
                ".png");
        }

        /// <summary>
        /// Looks in the node's attribute list for a child with the same name; the comparison is
        /// exact and case sensitive.
        /// </summary>
        private bool AttributeAlreadyDefined(ISyntaxNode node, XmlSchemaAttribute attribute)
        {
            var n = node.FindNode((int)XmlNodeType.Attribute);
            var defAttr = n?.ChildList?.FirstOrDefault(x => x.Name == attribute.Name);
            return defAttr is not null;
        }

        /// <summary>
        /// currentCount counts child elements that have the candidate's name, ignoring case,
        /// anywhere in the node; nodes collects the names of child elements that start before the
        /// caret; current counts all child elements when the group is a choice.
        /// </summary>
        private bool CanOccurHere(ISyntaxNode node, System.Drawing.Point position, XmlSchemaGroupBase parent, XmlSchemaElement element)
        {
            if (parent is null)
                return true;

            int currentCount = 0;
            int current = 0;
            bool choice = parent is XmlSchemaChoice;
            bool sequence = parent is XmlSchemaSequence;
            var nodes = new HashSet<string>();

            if (node.NodeType == (int)XmlNodeType.Element && node.HasChildren)
            {
                foreach (var child in node.ChildList)
                {
                    if (child.NodeType == (int)XmlNodeType.Element)
                    {
                        if (choice)
                            current++;
                        if (string.Compare(GetElementName(element), child.Name, true) == 0)
                            currentCount++;
                        if (child.Position.Y > position.Y ||
                            (child.Position.Y == position.Y && child.Position.X >= position.X))
                            continue;
                        if (!nodes.Contains(child.Name))
                            nodes.Add(child.Name);
                    }
                }
            }

            decimal maxOccurs = element.MaxOccurs;

            // For a choice, any element is allowed while the child count is below the choice's
            // MaxOccurs; beyond that, only a repeatable element is allowed, and only while its
            // copies make up all of the children and stay below its own limit. For other groups
            // that are not sequences, only the element's MaxOccurs counts.
            if (!sequence)
            {
                if (choice)
                {
                    if (current < parent.MaxOccurs)
                        return true;
                    if (element.MaxOccurs > 1M)
                        return currentCount < element.MaxOccurs && currentCount == current;
                    return false;
                }

                return currentCount < maxOccurs;
            }

            // In a sequence, every required element declared before the candidate must already
            // appear before the caret: in a sequence (a required, then b), b is refused until an a
            // precedes the caret.
            foreach (var item in parent.Items)
            {
                var itemElement = item as XmlSchemaElement;

                if (itemElement is not null)
                {
                    if (itemElement == element)
                        break;
                    if (itemElement.MinOccurs > 0 && !nodes.Contains(GetElementName(itemElement)))
                        return false;
                }
            }

            // Scanning back from the end of the sequence, any element declared after the candidate
            // that already precedes the caret rules the candidate out.
            for (int i = parent.Items.Count - 1; i >= 0; i--)
            {
                var item = parent.Items[i];
                var itemElement = item as XmlSchemaElement;

                if (itemElement is not null)
                {
                    if (itemElement == element)
                        break;
                    if (nodes.Contains(GetElementName(itemElement)))
                        return false;
                }
            }

            // An unbounded MaxOccurs is decimal.MaxValue, so that limit is never reached.
            return currentCount < maxOccurs;
        }

        /// <summary>
        /// Climbs from the node through its parents to the first element node, or returns null.
        /// </summary>
        private ISyntaxNode FindOpenTagNode(ISyntaxNode node)
        {
            var n = node;
            while (n is not null)
            {
                if (n.NodeType == (int)XmlNodeType.Element)
                    break;
                n = n.Parent;
            }

            return n;
        }

        /// <summary>
        /// Attribute nodes always count as inside; value nodes also count, and report whether a
        /// value attribute exists and whether the caret is after its start and either before its
        /// end column or on an earlier line than its end.
        /// </summary>
        private bool PosInsideParameter(System.Drawing.Point position, ISyntaxNode node, out bool hasValue, out bool insideValue, out ISyntaxAttribute valueAttr)
        {
            hasValue = false;
            insideValue = false;
            valueAttr = null;

            switch (node.NodeType)
            {
            case (int)XmlNodeType.Attribute:
                return true;

            case (int)XmlNodeType.Value:
                valueAttr = node.FindAttribute(XmlNodeType.Value.ToString());
                hasValue = valueAttr is not null;
                if (valueAttr is not null)
                    insideValue = position.X > valueAttr.Position.X &&
                                  (position.X < valueAttr.Range.EndPoint.X ||
                                  position.Y < valueAttr.Range.EndPoint.Y);
                return true;

            // For an element, the first token found among the name, OpenCloseTag and
            // close-tag-expected tokens decides: the caret must be on that token's line at or
            // before its column, and the close-tag-expected token also accepts any earlier line.
            case (int)XmlNodeType.Element:
                var attr = node.FindAttribute(XmlLexerToken.ElementName.ToString());
                if (attr is not null)
                {
                    return position.Y == attr.Range.StartPoint.Y &&
                           position.X <= attr.Range.StartPoint.X;
                }

                attr = node.FindAttribute(XmlLexerToken.OpenCloseTag.ToString());
                if (attr is not null)
                {
                    return position.Y == attr.Range.StartPoint.Y &&
                           position.X <= attr.Range.StartPoint.X;
                }

                attr = node.FindAttribute(SyntaxConsts.CloseTagExpectedAttribute);
                if (attr is not null)
                    return position.Y == attr.Range.StartPoint.Y && position.X <= attr.Range.StartPoint.X ||
                           position.Y < attr.Range.StartPoint.Y;
                break;
            }

            return false;
        }
    }
}
