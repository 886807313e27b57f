using System.Drawing;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Represents a category of completion items, shown as a filter button of the completion box.
    /// </summary>
    public class CodeCompletionCategory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeCompletionCategory"/> class without an image index.
        /// </summary>
        public CodeCompletionCategory(string name, string displayName)
        {
            Id = name;
            Name = name;
            DisplayName = displayName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeCompletionCategory"/> class.
        /// </summary>
        public CodeCompletionCategory(string id, string name, string displayName, int imageIndex)
            : this(name, displayName)
        {
            Id = id;
            ImageIndex = imageIndex;
        }

        /// <summary>
        /// Gets the identifier of the category.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the name of the category.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the name shown to the user.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets or sets the image of the category; it takes precedence over <see cref="ImageIndex"/>.
        /// </summary>
        public Image? Image { get; set; }

        /// <summary>
        /// Gets or sets the index of the category's image in the completion box's images, or null.
        /// </summary>
        public int? ImageIndex { get; set; }
    }
}
