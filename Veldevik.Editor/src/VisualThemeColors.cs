using System;
using System.Drawing;

namespace Veldevik.Editor
{
    /// <summary>
    /// Item colors.
    /// </summary>
    public class VisualThemeColors : ICloneable
    {
        /// <summary>
        /// Symbols color.
        /// </summary>
        public Color Symbols { get; set; }

        /// <summary>
        /// Identifiers color.
        /// </summary>
        public Color Identifiers { get; set; }

        /// <summary>
        /// Numbers color.
        /// </summary>
        public Color Numbers { get; set; }

        /// <summary>
        /// Reswords color.
        /// </summary>
        public Color Reswords { get; set; }

        /// <summary>
        /// Comment color.
        /// </summary>
        public Color Comments { get; set; }

        /// <summary>
        /// Strings color.
        /// </summary>
        public Color Strings { get; set; }

        /// <summary>
        /// Directives color.
        /// </summary>
        public Color Directives { get; set; }

        /// <summary>
        /// XML comments color.
        /// </summary>
        public Color XmlComments { get; set; }

        /// <summary>
        /// HTML parameters color.
        /// </summary>
        public Color HtmlParams { get; set; }

        /// <summary>
        /// White space color.
        /// </summary>
        public Color WhiteSpace { get; set; }

        /// <summary>
        /// Line numbers color.
        /// </summary>
        public Color LineNumbers { get; set; }

        /// <summary>
        /// HTML text color.
        /// </summary>
        public Color HyperText { get; set; }

        /// <summary>
        /// Incorrectly spelled words color.
        /// </summary>
        public Color MisspelledWords { get; set; }

        /// <summary>
        /// Methods name color.
        /// </summary>
        public Color Methods { get; set; }

        /// <summary>
        /// Reswords control color.
        /// </summary>
        public Color ReswordsControl { get; set; }

        /// <summary>
        /// Local name color.
        /// </summary>
        public Color LocalsName { get; set; }

        /// <summary>
        /// Guide lines pen color.
        /// </summary>
        public Color GuideLinesForeground { get; set; }

        /// <summary>
        /// Background color for references highlighting.
        /// </summary>
        public Color ReferenceHighlightBackground { get; set; }

        /// <summary>
        /// Explicit backing field, unlike the auto-properties around it. MemberwiseClone copies it
        /// the same way, so Clone carries this colour over too. Until assigned it holds
        /// default(Color), which equals Color.Empty. No constructor here sets any colour, so every
        /// colour property of a new instance starts out empty.
        /// </summary>
        Color searchResultsHighlightBackground;

        /// <summary>
        /// Background color for search results highlighting.
        /// </summary>
        public Color SearchResultsHighlightBackground
        {
            // Plain pass-through with no validation and no change notification, so assigning a new
            // colour does not by itself trigger a repaint.
            get => searchResultsHighlightBackground;
            set => searchResultsHighlightBackground = value;
        }

        /// <summary>
        /// Paired with the background colour above but stored separately, so setting one never
        /// changes the other.
        /// </summary>
        Color searchResultsHighlightForeground;

        /// <summary>
        /// Foreground color for search results highlighting.
        /// </summary>
        public Color SearchResultsHighlightForeground
        {
            get => searchResultsHighlightForeground;
            set => searchResultsHighlightForeground = value;
        }

        /// <summary>
        /// Background color for selected words highlighting.
        /// </summary>
        public Color SelectedWordsHighlightBackground { get; set; }

        /// <summary>
        /// Window background color.
        /// </summary>
        public Color WindowBackground { get; set; }

        /// <summary>
        /// Braces foreground.
        /// </summary>
        public Color BracesForeground { get; set; }

        /// <summary>
        /// Braces background.
        /// </summary>
        public Color BracesBackground { get; set; }

        /// <summary>
        /// Gutter foreground.
        /// </summary>
        public Color GutterForeground { get; set; }

        /// <summary>
        /// Gutter background.
        /// </summary>
        public Color GutterBackground { get; set; }

        /// <summary>
        /// Line modificator changed color.
        /// </summary>
        public Color LineModificatorChanged { get; set; }

        /// <summary>
        /// Line modificator saved color.
        /// </summary>
        public Color LineModificatorSaved { get; set; }

        /// <summary>
        /// Line separator.
        /// </summary>
        public Color LineSeparator { get; set; }

        /// <summary>
        /// Line separator backcolor.
        /// </summary>
        public Color LineSeparatorBackColor { get; set; }

        /// <summary>
        /// Color to draw the filled square indicating level collapsed but not visible at the end
        /// of <see cref="SyntaxEditor.CollapsibleLevel"/>.
        /// </summary>
        public Color OutlinePen { get; set; }

        /// <summary>
        /// Color to draw the collapsible number blocks.
        /// </summary>
        public Color CollapsedLine { get; set; }

        /// <summary>
        /// Selected text foreground color when control is focused.
        /// </summary>
        public Color ActiveSelectionForeground { get; set; }

        /// <summary>
        /// Selected text background color when control is focused.
        /// </summary>
        public Color ActiveSelectionBackground { get; set; }

        /// <summary>
        /// Selected text foreground color when control is not focused.
        /// </summary>
        public Color InactiveSelectionForeground { get; set; }

        /// <summary>
        /// Selected text background color when control is not focused.
        /// </summary>
        public Color InactiveSelectionBackground { get; set; }

        /// <summary>
        /// Minimap background color.
        /// </summary>
        public Color MinimapBackground { get; set; }

        /// <summary>
        /// Minimap border color.
        /// </summary>
        public Color MinimapBorder { get; set; }

        /// <summary>
        /// Minimap drag border color.
        /// </summary>
        public Color MinimapDragBorder { get; set; }

        /// <summary>
        /// Background color of the rectangle representing
        /// the visible part of the code visible on the screen on the minimap.
        /// </summary>
        public Color MinimapCurrentFrame { get; set; }

        /// <summary>
        /// Minimap visible area border color.
        /// </summary>
        public Color MinimapCurrentFrameBorder { get; set; }

        /// <summary>
        /// Minimap magnifier border color.
        /// </summary>
        public Color MagnifierHintBorder { get; set; }

        /// <summary>
        /// Color for an area surrounding the outline area
        /// specified by the current cursor position.
        /// </summary>
        public Color HighlightOutlineAreaBackground { get; set; }

        /// <summary>
        /// Color for the area of the given text block.
        /// </summary>
        public Color HighlightBlockAreaBackground { get; set; }

        /// <summary>
        /// Autocomplete box background color.
        /// </summary>
        public Color CodeCompletionBoxBackground { get; set; }

        /// <summary>
        /// Autocomplete box selected item background color.
        /// </summary>
        public Color CodeCompletionBoxSelectedBackground { get; set; }

        /// <summary>
        /// Autocomplete box selected item foreground color.
        /// </summary>
        public Color CodeCompletionBoxSelectedForeground { get; set; }

        /// <summary>
        /// Code hints background color.
        /// </summary>
        public Color CodeCompletionHintBackground { get; set; }

        /// <summary>
        /// Code hints arrow background color.
        /// </summary>
        public Color CodeCompletionArrowBackground { get; set; }

        /// <summary>
        /// Code snippet background color.
        /// </summary>
        public Color CodeSnippetBackground { get; set; }

        /// <summary>
        /// Code snippet text color.
        /// </summary>
        public Color CodeSnippetForeground { get; set; }

        /// <summary>
        /// Scroll thumb normal color.
        /// </summary>
        public Color ScrollThumbNormal { get; set; }

        /// <summary>
        /// Scroll thumb when mouse is over it.
        /// </summary>
        public Color ScrollThumbHovered { get; set; }

        /// <summary>
        /// Scroll thumb when mouse is pressed over it.
        /// </summary>
        public Color ScrollThumbPressed { get; set; }

        /// <summary>
        /// Scroll background color.
        /// </summary>
        public Color ScrollBarBackground { get; set; }

        /// <summary>
        /// Find panel resize border color.
        /// </summary>
        public Color PopupPanelResizeGripper { get; set; }

        /// <summary>
        /// Color for not found text in find panel.
        /// </summary>
        public Color PopupPanelTextNotFound { get; set; }

        /// <summary>
        /// Color for highlight indicator of non focused editor.
        /// </summary>
        public Color PopupPanelFocusHighlightIndicatorNonFocused { get; set; }

        /// <summary>
        /// Color for highlight indicator of focused editor.
        /// </summary>
        public Color PopupPanelFocusHighlightIndicatorFocused { get; set; }

        /// <summary>
        /// Color for control background.
        /// </summary>
        public Color VsControlsControlBackground { get; set; }

        /// <summary>
        /// Color for toggle button border when cursor is over it.
        /// </summary>
        public Color VsControlsToggleButtonHovered { get; set; }

        /// <summary>
        /// Color for toggle button border when toggle is pressed.
        /// </summary>
        public Color VsControlsToggleButtonPressedBorder { get; set; }

        /// <summary>
        /// Color for popup border.
        /// </summary>
        public Color VsControlsPopupBorder { get; set; }

        /// <summary>
        /// Color for control text in normal state.
        /// </summary>
        public Color VsControlsControlTextNormal { get; set; }

        /// <summary>
        /// Color for button with cursor over it.
        /// </summary>
        public Color VsControlsButtonHovered { get; set; }

        /// <summary>
        /// Color for pressed button.
        /// </summary>
        public Color VsControlsButtonPressed { get; set; }

        /// <summary>
        /// Background color of the toolbar with category buttons.
        /// </summary>
        public Color CodeCompletionBoxCategoryFilterToolbarBackground { get; set; }

        /// <summary>
        /// Code completion box border color.
        /// </summary>
        public Color CodeCompletionBoxBorder { get; set; }

        /// <summary>
        /// The focus rectangle color of the code completion item.
        /// </summary>
        public Color CodeCompletionBoxItemFocusRectangle { get; set; }

        /// <summary>
        /// The background color of the category filter button when cursor is over the button.
        /// </summary>
        public Color CodeCompletionBoxCategoryFilterButtonHovered { get; set; }

        /// <summary>
        /// The background color of the pressed category filter button.
        /// </summary>
        public Color CodeCompletionBoxCategoryFilterButtonPressed { get; set; }

        /// <summary>
        /// The text color of the no-suggestions item.
        /// </summary>
        public Color CodeCompletionBoxNoSuggestionsText { get; set; }

        /// <summary>
        /// The background color of popup control.
        /// </summary>
        public Color PopupBackgroundNormalColor { get; set; }

        /// <summary>
        /// The background color of popup control overlapping by another control.
        /// </summary>
        public Color PopupBackgroundOverlappedColor { get; set; }

        /// <summary>
        /// The background color of the item under cursor.
        /// </summary>
        public Color ItemBackgroundHoveredColor { get; set; }

        /// <summary>
        /// The border color of the popup control.
        /// </summary>
        public Color PopupBorderColor { get; set; }

        /// <summary>
        /// The color of the column separator.
        /// </summary>
        public Color ColumnSeparatorColor { get; set; }

        /// <summary>
        /// The text color of the item when popup control is not overlapped.
        /// </summary>
        public Color ItemTextNormalColor { get; set; }

        /// <summary>
        /// The text color of the item when popup control is overlapped by another control.
        /// </summary>
        public Color ItemTextOverlappedColor { get; set; }

        /// <summary>
        /// Color for element of <see cref="SyntaxEditor.TraceBar"/>.
        /// </summary>
        public Color TraceColor { get; set; }

        /// <summary>
        /// Background color for element of <see cref="SyntaxEditor.TraceBar"/>.
        /// </summary>
        public Color TraceBackgroundColor { get; set; }

        /// <summary>
        /// Color for element of <see cref="SyntaxEditor.BreakpointBar"/>.
        /// </summary>
        public Color BreakpointColor { get; set; }

        /// <summary>
        /// Background color for element of <see cref="SyntaxEditor.BreakpointBar"/>.
        /// </summary>
        public Color BreakpointBackgroundColor { get; set; }

        /// <summary>
        /// Color for element of <see cref="SyntaxEditor.StackBar"/>.
        /// </summary>
        public Color StackColor { get; set; }

        /// <summary>
        /// Background color for element of <see cref="SyntaxEditor.StackBar"/>.
        /// </summary>
        public Color StackBackgroundColor { get; set; }

        /// <summary>
        /// Color for *disabled* element of <see cref="SyntaxEditor.BreakpointBar"/>.
        /// </summary>
        public Color BreakpointDisabledColor { get; set; }

        /// <summary>
        /// Background color for *disabled* element of <see cref="SyntaxEditor.BreakpointBar"/>.
        /// </summary>
        public Color BreakpointDisabledBackgroundColor { get; set; }

        /// <summary>
        /// Pen color for *disabled* element of <see cref="SyntaxEditor.BreakpointBar"/>.
        /// </summary>
        public Color BreakpointDisabledPenColor { get; set; }

        /// <summary>
        /// The colors of images that draw in UI of control.
        /// </summary>
        public VisualThemeImagesColor ImagesColor { get; set; }

        /// <summary>
        /// The Read Only text back color.
        /// </summary>
        public Color ReadOnlyBackColor { get; set; }

        /// <summary>
        /// Clones current color set to a new instance.
        /// </summary>
        /// <returns></returns>
        public VisualThemeColors Clone() => (VisualThemeColors)this.MemberwiseClone();

        /// <summary>
        /// Explicit implementation lets the public Clone return VisualThemeColors while ICloneable
        /// still gets its object-returning member. Callers holding the interface receive the same
        /// copy, only typed as object.
        /// </summary>
        object ICloneable.Clone()
        {
            // This resolves to the public typed Clone, not to this method: an explicitly
            // implemented member cannot be called by its simple name, so there is no recursion.
            // MemberwiseClone copies every field at once. Color values are structs and become
            // independent in the copy, while any member of reference type is copied as a
            // reference, so both instances point at the same object.
            return this.Clone();
        }
    }
}
