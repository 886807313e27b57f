using System.Drawing;

namespace Veldevik.Editor
{
    /// <summary>
    /// Default values of the editor.
    /// </summary>
    public class EditConsts
    {
        /// <summary>
        /// Default color of the scroll-bar annotation of a bookmark.
        /// </summary>
        public static Color DefaultAnnotationBookmarkColor = Color.FromArgb(66, 66, 66);

        /// <summary>
        /// Default color of the scroll-bar annotation of the caret line.
        /// </summary>
        public static Color DefaultAnnotationCursorPositionColor = Color.FromArgb(0, 0, 205);

        /// <summary>
        /// Default color of a custom scroll-bar annotation.
        /// </summary>
        public static Color DefaultAnnotationCustomColor = Color.FromArgb(128, 0, 128);

        /// <summary>
        /// Default color of the scroll-bar annotation of a search result.
        /// </summary>
        public static Color DefaultAnnotationSearchResultColor = Color.FromArgb(246, 185, 77);

        /// <summary>
        /// Default color of the mark of changed, unsaved lines.
        /// </summary>
        public static Color DefaultLineModificatorChangedColor = Color.FromArgb(255, 238, 98);

        /// <summary>
        /// Default color of the mark of changed, saved lines.
        /// </summary>
        public static Color DefaultLineModificatorSavedColor = Color.FromArgb(108, 226, 108);

        /// <summary>
        /// Default font family of the code completion box.
        /// </summary>
        public static string DefaultCodeCompletionFont = "Segoe UI";

        /// <summary>
        /// Default font size of the code completion box.
        /// </summary>
        public static float DefaultCodeCompletionFontSize = 9f;

        /// <summary>
        /// Greatest count of syntax errors shown as scroll-bar annotations; zero or less shows all.
        /// </summary>
        public static int MaxScrollBarAnnotationsErrorsCount = 1000;
    }
}
