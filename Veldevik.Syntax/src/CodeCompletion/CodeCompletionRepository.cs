using System;
using System.Drawing;
using System.Reflection;
using System.Xml.Schema;

using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax
{
    /// <summary>
    /// The language knowledge a parser completes code from.
    /// </summary>
    public interface ICodeCompletionRepository : IDisposable
    {
        bool CaseSensitive { get; set; }

        ISyntaxTree SyntaxTree { get; set; }

        IDisposable Images { get; }

        IDisposable ImagesHighDpi { get; }

        /// <summary>
        /// Gets the images for completion lists, scaled to the display.
        /// </summary>
        DisplayScaledAlphaImages ScaledImages { get; }

        ICodeSnippetsProvider GetCodeSnippets(string language);

        bool IsStructureGuideNode(ISyntaxNode node, out IRange range);
    }
}

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Base of the code-completion repositories: case sensitivity, the syntax tree, images and snippets.
    /// </summary>
    public class CodeCompletionRepository : ICodeCompletionRepository
    {
        private DisplayScaledAlphaImages scaledImages;

        public CodeCompletionRepository(bool caseSensitive, ISyntaxTree syntaxTree)
        {
            CaseSensitive = caseSensitive;
            SyntaxTree = syntaxTree;
        }

        /// <summary>
        /// Gets or sets how repositories load an image strip from an assembly's resources
        /// (null: no images are loaded).
        /// </summary>
        public static Func<Assembly, string, IDisposable> LoadImagesFunc { get; set; } = AlphaImageListHelper.LoadImageListFromStrip;

        /// <summary>
        /// Gets or sets the suffix of the image resource names, e.g. for a dark theme.
        /// </summary>
        public static string ImagesResourceNameSuffix { get; set; } = string.Empty;

        public bool CaseSensitive { get; set; }

        public ISyntaxTree SyntaxTree { get; set; }

        public virtual IDisposable Images => null;

        public virtual IDisposable ImagesHighDpi => null;

        public DisplayScaledAlphaImages ScaledImages =>
            scaledImages ??= new DisplayScaledAlphaImages(() => Images as AlphaImageList, () => ImagesHighDpi as AlphaImageList);

        public virtual ICodeSnippetsProvider GetCodeSnippets(string language) => new CodeSnippets();

        /// <summary>
        /// Gets a value indicating whether a structure guide line is drawn for the node, and its range.
        /// </summary>
        public virtual bool IsStructureGuideNode(ISyntaxNode node, out IRange range)
        {
            range = node.Range;
            return node.FindAttribute(SyntaxConsts.BlockScope) != null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                scaledImages?.Dispose();
                scaledImages = null;
                Images?.Dispose();
                ImagesHighDpi?.Dispose();
            }
        }

        /// <summary>
        /// Loads the image strips through <see cref="LoadImagesFunc"/> in the repositories that have some; the base has none.
        /// </summary>
        protected virtual void LoadImages()
        {
        }

        /// <summary>
        /// Gets a value indicating whether a member with the given attributes and name may be added to the list.
        /// </summary>
        protected virtual bool CanAddMember(IListMembers members, MemberAttribute attributes, string name, int imageIndex, bool checkExisting)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            if (checkExisting)
            {
                foreach (var member in members)
                {
                    if (string.Compare(member.Name, name, !CaseSensitive) == 0)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a member with the given name and image to the list.
        /// </summary>
        protected virtual IListMember AddMember(IListMembers members, string name, int imageIndex)
        {
            var result = members.AddListMember();
            result.Name = name;
            result.ImageIndex = imageIndex;
            return result;
        }
    }

    /// <summary>
    /// Completes XML from a compiled schema.
    /// </summary>
    public interface IXmlRepository : ICodeCompletionRepository
    {
        XmlSchema Schema { get; set; }

        System.Collections.Generic.IList<string> Templates { get; }

        bool AutoCompleteClosingTags { get; set; }

        void CodeCompletion(string text, Point position, CodeCompletionArgs completionArgs, ISyntaxNode node);
    }
}
