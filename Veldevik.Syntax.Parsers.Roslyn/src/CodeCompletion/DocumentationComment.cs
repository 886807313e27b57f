using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents the parts of an XML documentation comment of a symbol.
    /// </summary>
    public class DocumentationComment
    {
        /// <summary>
        /// Gets an empty documentation comment.
        /// </summary>
        public static DocumentationComment Empty { get; } = new DocumentationComment();

        /// <summary>
        /// Gets the text of the summary element.
        /// </summary>
        public string SummaryText { get; private set; } = string.Empty;

        /// <summary>
        /// Parses a documentation comment given as XML text, with or without an enclosing element.
        /// </summary>
        /// <param name="xml">The XML text.</param>
        /// <returns>The documentation comment; empty if the text is not well formed.</returns>
        public static DocumentationComment FromXmlFragment(string xml)
        {
            XElement root;
            try
            {
                root = XElement.Parse("<doc>" + xml + "</doc>", LoadOptions.PreserveWhitespace);
            }
            catch (XmlException)
            {
                return Empty;
            }

            return new DocumentationComment { SummaryText = GetText(root.Descendants("summary").FirstOrDefault()) };
        }

        private static string GetText(XElement element)
        {
            if (element == null)
                return string.Empty;
            string text = string.Concat(element.Nodes().Select(GetNodeText));
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        private static string GetNodeText(XNode node)
        {
            if (node is XText text)
                return text.Value;
            if (node is XElement element)
            {
                string reference = (string)element.Attribute("cref") ?? (string)element.Attribute("name") ??
                    (string)element.Attribute("langword");
                if (reference != null && !element.Nodes().Any())
                    return reference.Contains(":") ? reference.Substring(reference.IndexOf(':') + 1) : reference;
                return string.Concat(element.Nodes().Select(GetNodeText));
            }

            return string.Empty;
        }
    }
}
