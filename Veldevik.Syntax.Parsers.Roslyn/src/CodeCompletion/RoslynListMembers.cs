using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.Tags;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents a code completion list filled from Roslyn.
    /// </summary>
    public class RoslynListMembers : ListMembers
    {
        /// <summary>
        /// Gets or sets how the list chooses the item it focuses.
        /// </summary>
        public ItemFocusMode FocusMode { get; set; } = ItemFocusMode.Selection;

        /// <inheritdoc/>
        public override bool NeedSort => false;
    }

    /// <summary>
    /// Represents an item of the Roslyn completion list; its description is asked for when first read.
    /// </summary>
    public class RoslynListMember : ListMember
    {
        private static readonly string[] Tags =
        {
            WellKnownTags.EnumMember, WellKnownTags.Namespace, WellKnownTags.Class, WellKnownTags.Constant,
            WellKnownTags.Delegate, WellKnownTags.Enum, WellKnownTags.Event, WellKnownTags.Field,
            WellKnownTags.Interface, WellKnownTags.Method, WellKnownTags.Property, WellKnownTags.Structure,
            WellKnownTags.Local, WellKnownTags.Keyword, WellKnownTags.Snippet,
        };

        private static readonly int[] Images =
        {
            ParserConsts.EnumMemberIndex, ParserConsts.NamespaceIndex, ParserConsts.ClassIndex, ParserConsts.ConstIndex,
            ParserConsts.DelegateIndex, ParserConsts.EnumIndex, ParserConsts.EventIndex, ParserConsts.FieldIndex,
            ParserConsts.InterfaceIndex, ParserConsts.MethodIndex, ParserConsts.PropertyIndex, ParserConsts.StructIndex,
            ParserConsts.LocalIndex, ParserConsts.KeywordIndex, ParserConsts.SnippetIndex,
        };

        private readonly CompletionService service;

        private readonly Document document;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynListMember"/> class.
        /// </summary>
        /// <param name="item">The Roslyn completion item.</param>
        /// <param name="service">The completion service that gave the item.</param>
        /// <param name="document">The document the item was given for.</param>
        public RoslynListMember(CompletionItem item, CompletionService service, Document document)
        {
            Item = item;
            this.service = service;
            this.document = document;
            Name = item.DisplayTextPrefix + item.DisplayText + item.DisplayTextSuffix;
            InsertText = item.DisplayText;
            int index = Array.FindIndex(Tags, x => item.Tags.Contains(x));
            ImageIndex = index >= 0 ? Images[index] : -1;
        }

        /// <summary>
        /// Gets the Roslyn completion item.
        /// </summary>
        public CompletionItem Item { get; }

        /// <inheritdoc/>
        public override string Description
        {
            get
            {
                if (base.Description == null && service != null)
                    base.Description = service.GetDescriptionAsync(document, Item, CancellationToken.None).Result?.Text ?? string.Empty;
                return base.Description;
            }

            set => base.Description = value;
        }
    }

    /// <summary>
    /// Represents an item that inserts a text of its own at a position of its own, such as an event handler.
    /// </summary>
    public class RoslynSpecialListMember : ListMember
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynSpecialListMember"/> class.
        /// </summary>
        /// <param name="data">The data the item stands for.</param>
        public RoslynSpecialListMember(object data)
        {
            Data = data;
        }

        /// <summary>
        /// Gets the data the item stands for.
        /// </summary>
        public object Data { get; }

        /// <summary>
        /// Gets or sets the position the <see cref="ListMember.InsertText"/> is inserted at.
        /// </summary>
        public Point InsertPosition { get; set; }
    }
}
