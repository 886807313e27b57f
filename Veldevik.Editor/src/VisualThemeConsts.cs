/*
 * Gathers the text keys for the visual theme entries, plus four bookmark numbers, as static fields
 * of a class that cannot be instantiated from outside. Most entries come in pairs: a
 * human-readable name with spaces and capitals, and an internal name that is usually lowercase
 * with no spaces. A few keys have only one side of such a pair here. Because every field is a
 * plain static field rather than a const or readonly field, any code can reassign one. All later
 * readers then see the new value, while other fields that hold the same text keep their own.
 */
using System.Windows.Forms;

namespace Veldevik.Editor
{
    /// <summary>
    /// All members are static, so callers read them through the type name. Every initializer is a
    /// string or integer literal, so the order of declaration has no effect on the values.
    /// </summary>
    public class VisualThemeConsts
    {
        // prevent ctor
        private VisualThemeConsts()
        {
        }

        /// <summary>
        /// Display names start here. They hold spaces and mixed case, for example "XML Comments" or
        /// "Line Numbers", and so differ from the matching internal names even when the words
        /// agree.
        /// </summary>
        public static string IdentsName = "Identifiers";
        public static string NumbersName = "Numbers";
        /// <summary>
        /// The value "ResWords" differs from ReswordsInternalName ("reswords") only in case, so an
        /// ordinal, case-sensitive comparison treats the two as different keys.
        /// </summary>
        public static string ReswordsName = "ResWords";
        public static string CommentsName = "Comments";
        public static string StringsName = "Strings";
        public static string WhiteSpaceName = "WhiteSpace";
        public static string DirectivesName = "Directives";
        /// <summary>
        /// IncludeName further down holds the same text, "Includes". The two fields start equal,
        /// but reassigning one does not change the other.
        /// </summary>
        public static string IncludesName = "Includes";
        public static string XMLCommentsName = "XML Comments";
        public static string HTMLParamsName = "HTML Params";
        public static string LineNumbersName = "Line Numbers";
        public static string HyperTextName = "HyperText";
        public static string MisspelledWordsName = "Misspelled Words";
        public static string SymbolsName = "Symbols";
        public static string BracesName = "Braces";
        public static string OperatorsName = "Operators";
        public static string FunctionsName = "Functions";
        public static string ObjectsName = "Objects";
        public static string NewObjectsName = "New Objects";
        public static string SyntaxErrorsName = "Syntax Errors";
        public static string CodeSnippetsName = "Code Snippets";
        public static string IncludeName = "Includes";
        /// <summary>
        /// Unlike most neighbouring display names, this value ends in the word "Color", while the
        /// field name does not.
        /// </summary>
        public static string MethodsName = "Methods Color";
        public static string ReswordsControlName = "ResWordsControl";
        public static string LocalsName = "LocalsName";
        public static string LineModificatorChangedName = "Line Modificator Changed";
        public static string LineModificatorSavedName = "Line Modificator Saved";
        public static string LineSeparatorName = "Line Separator";
        public static string LineSeparatorBackColorName = "Line Back Color Separator";
        public static string WindowColorName = "Window Color";
        public static string CodeCompletionBoxColorName = "Code Completion Box Color";
        public static string CodeCompletionBoxSelectedColorName = "Code Completion Box Selected Color";
        public static string CodeCompletionHintColorName = "Code Completion Hint Color";
        public static string CodeCompletionArrowColorName = "Code Completion Arrow Color";
        public static string HighlightOutlineAreaColorName = "Highlight Outline Area Color";
        public static string HighlightBlockAreaColorName = "Highlight Block Area Color";
        /// <summary>
        /// Braces and brace matching have separate keys here: BracesName ("Braces") and
        /// BraceMatchingName ("Brace Matching").
        /// </summary>
        public static string BraceMatchingName = "Brace Matching";
        public static string GutterPenColorName = "Gutter Pen Color";
        public static string CodeOutlinePenColorName = "Code Outline Pen Color";
        public static string GuideLinePenColorName = "Guide Lines Pen Color";
        public static string CollapsedLineColorName = "Collapsed Line Color";
        public static string ActiveSelectionName = "Active Selection Color";
        public static string InactiveSelectionName = "Inactive Selection Color";
        public static string MinimapBackgroundName = "Minimap Background Color";
        public static string MinimapBorderName = "Minimap Border Color";
        public static string MinimapDragBorderName = "Minimap Drag Border Color";
        public static string MinimapCurrentFrameName = "Minimap Current Frame Color";
        public static string MinimapCurrentFrameBorderName = "Minimap Current Frame Border Color";
        public static string MagnifierHintBorderName = "Magnifier Hint Border Color";
        public static string ThumbNormalColorName = "Thumb Normal Color";
        public static string ThumbHoveredColorName = "Thumb Hovered Color";
        public static string ThumbPressedColorName = "Thumb Pressed Color";
        public static string ScrollBackgroundColorName = "Scroll Background Color";
        /// <summary>
        /// These three highlight names belong with the reference, search-result and selected-word
        /// background colors. None of them has an internal-name counterpart in this class.
        /// </summary>
        public static string ReferencesColorName = "References Highlight Color";
        public static string SearchResultsColorName = "Search Results Highlight Color";
        public static string SelectedWordsColorName = "Selected Words Highlight Color";
        /// <summary>
        /// The internal name that pairs with this entry, ReadOnlyBackColorInternalName, sits at the
        /// end of the string fields rather than next to it.
        /// </summary>
        public static string ReadOnlyBackColorName = "Read Only Back Color";
        /// <summary>
        /// Style keys are lowercase single words, with "syntaxerrors" written without a space.
        /// Several of them hold exactly the same text as an internal name, for example IdentStyle
        /// and IdentsInternalName both hold "idents".
        /// </summary>
        public static string IdentStyle = "idents";
        public static string NumberStyle = "numbers";
        public static string ReswordStyle = "reswords";
        public static string CommentStyle = "comments";
        public static string XmlCommentStyle = "xmlcomments";
        public static string SymbolStyle = "symbols";
        public static string WhitespaceStyle = "whitespace";
        public static string StringStyle = "strings";
        public static string DirectiveStyle = "directives";
        public static string SyntaxErrorStyle = "syntaxerrors";
        /// <summary>
        /// Internal names begin here. Most of them are the display words lowercased with spaces
        /// removed, so "Line Numbers" becomes "linenumbers".
        /// </summary>
        public static string IdentsInternalName = "idents";
        public static string NumbersInternalName = "numbers";
        public static string ReswordsInternalName = "reswords";
        public static string CommentsInternalName = "comments";
        public static string StringsInternalName = "strings";
        public static string WhiteSpaceInternalName = "whitespace";
        public static string DirectivesInternalName = "directives";
        public static string XMLCommentsInternalName = "xmlcomments";
        public static string HTMLParamsInternalName = "htmlparams";
        public static string LineNumbersInternalName = "linenumbers";
        public static string HyperTextInternalName = "hypertext";
        /// <summary>
        /// This internal name is "spelling", which is not taken from the display name "Misspelled
        /// Words" the way most other pairs are.
        /// </summary>
        public static string MisspelledWordsInternalName = "spelling";
        public static string ReswordsControlInternalName = "reswordscontrol";
        public static string LocalsNameInternalName = "localsname";
        /// <summary>
        /// These two internal names keep a space ("syntax errors", "code snippets"), unlike the
        /// other lowercase internal names. SyntaxErrorStyle, by contrast, holds "syntaxerrors"
        /// without a space.
        /// </summary>
        public static string SyntaxErrorsInternalName = "syntax errors";
        public static string CodeSnippetsInternalName = "code snippets";
        public static string IncludeInternalName = "includes";
        public static string SymbolsInternalName = "symbols";
        public static string LineModificatorChangedInternalName = "linemodificatorchanged";
        public static string LineModificatorSavedInternalName = "linemodificatorsaved";
        public static string LineSeparatorInternalName = "lineseparator";
        public static string LineSeparatorBackColorInternalName = "lineseparatorbackcolorinternalname";
        public static string WindowColorInternalName = "windowcolor";
        public static string CodeCompletionBoxColorInternalName = "codecompletionboxcolor";
        public static string CodeCompletionBoxSelectedColorInternalName = "codecompletionboxselectedcolor";
        public static string CodeCompletionHintColorInternalName = "codecompletionhintcolor";
        public static string CodeCompletionArrowColorInternalName = "codecompletionarrowcolor";
        public static string HighlightOutlineAreaColorInternalName = "highlightoutlineareacolor";
        public static string HighlightBlockAreaColorInternalName = "highlightblockareacolor";
        public static string BraceMatchingInternalName = "bracematching";
        public static string GutterPenColorInternalName = "gutterpencolor";
        public static string GuideLinePenColorInternalName = "guidelinepencolor";
        public static string CodeOutlinePenColorInternalName = "codeoutlinepencolor";
        public static string CollapsedLineColorInternalName = "collapsedlinecolor";
        public static string ActiveSelectionInternalName = "activeselectioncolor";
        public static string InactiveSelectionInternalName = "inactiveselectioncolor";
        public static string MinimapBackgroundInternalName = "minimapbackgroundcolor";
        public static string MinimapBorderInternalName = "minimapbbordercolor";
        public static string MinimapDragBorderInternalName = "minimapdragbbordercolor";
        public static string MinimapCurrentFrameInternalName = "minimapcurrentframecolor";
        public static string MinimapCurrentFrameBorderInternalName = "minimapcurrentframebordercolor";
        public static string ThumbNormalColorInternalName = "thumbnormalcolor";
        public static string ThumbHoveredColorInternalName = "thumbhoveredcolor";
        public static string ThumbPressedColorInternalName = "thumbpressedcolor";
        public static string ScrollBackgroundColorInternalName = "scrollbackgroundcolor";
        /// <summary>
        /// From here on each display name is declared next to its internal name. For the
        /// popup-panel keys, the internal name uses a "popuppanel_" prefix and an underscore
        /// separator.
        /// </summary>
        public static string PopupPanelResizeGripperColorName = "Popup Panel Resize Gripper";
        public static string PopupPanelResizeGripperColorInternalName = "popuppanel_resizegripper";
        /// <summary>
        /// Here the internal name is declared before its display name. Since both are literals, the
        /// order changes nothing.
        /// </summary>
        public static string PopupPanelTextNotFoundBorderColorInternalName = "popuppanel_textnotfound";
        public static string PopupPanelTextNotFoundBorderColorName = "Popup Panel Text Not Found";
        public static string PopupPanelFocusHighlightIndicatorNonFocusedColorName = "Popup Panel Focus Highlight Indicator Non-Focused";
        public static string PopupPanelFocusHighlightIndicatorNonFocusedColorInternalName = "popuppanel_focushighlightindicatornonfocused";
        public static string PopupPanelFocusHighlightIndicatorFocusedColorName = "Popup Panel Focus Highlight Indicator Focused";
        public static string PopupPanelFocusHighlightIndicatorFocusedColorInternalName = "popuppanel_focushighlightindicatorfocused";
        /// <summary>
        /// The "VS Controls" keys follow the same pairing. Their internal names are lowercase and
        /// run together with no separator, for example "vscontrolsbuttonhovered".
        /// </summary>
        public static string VsControlsControlBackgroundColorName = "VS Controls Control Background";
        public static string VsControlsControlBackgroundColorInternalName = "vscontrolscontrolbackground";
        public static string VsControlsToggleButtonHoveredColorName = "VS Controls Toggle Button Hovered";
        public static string VsControlsToggleButtonHoveredColorInternalName = "vscontrolstogglebuttonhovered";
        public static string VsControlsToggleButtonPressedBorderColorName = "VS Controls Toggle Button Pressed Border";
        public static string VsControlsToggleButtonPressedBorderColorInternalName = "vscontrolstogglebuttonpressedborder";
        public static string VsControlsPopupBorderColorName = "VS Controls Popup Border";
        public static string VsControlsPopupBorderColorInternalName = "vscontrolspopupborder";
        public static string VsControlsControlTextNormalColorName = "VS Controls Control Text Normal";
        public static string VsControlsControlTextNormalColorInternalName = "vscontrolscontroltextnormal";
        public static string VsControlsButtonHoveredColorName = "VS Controls Button Hovered";
        public static string VsControlsButtonHoveredColorInternalName = "vscontrolsbuttonhovered";
        public static string VsControlsButtonPressedColorName = "VS Controls Button Pressed";
        public static string VsControlsButtonPressedColorInternalName = "vscontrolsbuttonpressed";
        /// <summary>
        /// Display names for the code completion and ComboBox keys are grouped here. Their internal
        /// names are declared together afterwards, not next to each one.
        /// </summary>
        public static string CodeCompletionBoxCategoryFilterToolbarBackgroundColorName = "Code Completion Category Filter Toolbar Background";
        public static string CodeCompletionBoxBorderColorName = "Code Completion Border";
        public static string CodeCompletionBoxItemFocusRectangleColorName = "Code Completion Item Focus Rectangle";
        public static string CodeCompletionBoxCategoryFilterButtonHoveredColorName = "Code Completion Category Filter Button Hovered";
        public static string CodeCompletionBoxCategoryFilterButtonPressedColorName = "Code Completion Category Filter Button Pressed";
        public static string CodeCompletionBoxNoSuggestionsTextColorName = "Code Completion No Suggestions Text";
        public static string ComboBoxButtonColorName = "ComboBox Button Color";
        public static string ComboBoxButtonHoveredColorName = "ComboBox Button Hovered Color";
        public static string ComboBoxButtonPressedColorName = "ComboBox Button Pressed Color";
        public static string ComboBoxBackgroundColorName = "ComboBox Background Color";
        public static string ComboBoxTextColorName = "ComboBox Text Color";
        public static string ComboBoxBorderColorName = "ComboBox Border";
        public static string ComboBoxBorderDisabledColorName = "ComboBox Border Disabled";
        public static string ComboBoxBorderFocusedColorName = "ComboBox Border Focused";
        public static string ComboBoxBorderErrorColorName = "ComboBox Border Error";
        /// <summary>
        /// These internal names differ from the earlier ones. Each value is the field's own
        /// identifier, in mixed case, such as "ComboBoxTextColorInternalName". A case-sensitive
        /// lookup must therefore use exactly this casing.
        /// </summary>
        public static string CodeCompletionBoxCategoryFilterToolbarBackgroundColorInternalName = "CodeCompletionBoxCategoryFilterToolbarBackgroundColorInternalName";
        public static string CodeCompletionBoxBorderColorInternalName = "CodeCompletionBoxBorderColorInternalName";
        public static string CodeCompletionBoxItemFocusRectangleColorInternalName = "CodeCompletionBoxItemFocusRectangleColorInternalName";
        public static string CodeCompletionBoxCategoryFilterButtonHoveredColorInternalName = "CodeCompletionBoxCategoryFilterButtonHoveredColorInternalName";
        public static string CodeCompletionBoxCategoryFilterButtonPressedColorInternalName = "CodeCompletionBoxCategoryFilterButtonPressedColorInternalName";
        public static string CodeCompletionBoxNoSuggestionsTextColorInternalName = "CodeCompletionBoxNoSuggestionsTextColorInternalName";
        public static string ComboBoxButtonColorInternalName = "ComboBoxButtonColorInternalName";
        public static string ComboBoxButtonHoveredColorInternalName = "ComboBoxButtonHoveredColorInternalName";
        public static string ComboBoxButtonPressedColorInternalName = "ComboBoxButtonPressedColorInternalName";
        public static string ComboBoxBackgroundColorInternalName = "ComboBoxBackgroundColorInternalName";
        public static string ComboBoxTextColorInternalName = "ComboBoxTextColorInternalName";
        public static string ComboBoxBorderColorInternalName = "ComboBoxBorderColorInternalName";
        public static string ComboBoxBorderDisabledColorInternalName = "ComboBoxBorderDisabledColorInternalName";
        public static string ComboBoxBorderFocusedColorInternalName = "ComboBoxBorderFocusedColorInternalName";
        public static string ComboBoxBorderErrorColorInternalName = "ComboBoxBorderErrorColorInternalName";
        /// <summary>
        /// Data-tip keys follow, each as a display name and internal name pair. Every internal name
        /// carries the "datatip_" prefix, for example "datatip_popupbordercolor".
        /// </summary>
        public static string PopupBackgroundNormalColorName = "Popup Background Normal";
        public static string PopupBackgroundNormalColorInternalName = "datatip_popupbackgroundnormalcolor";
        public static string PopupBackgroundOverlappedColorName = "Popup Background Overlapped";
        public static string PopupBackgroundOverlappedColorInternalName = "datatip_popupbackgroundoverlappedcolor";
        public static string ItemBackgroundHoveredColorName = "Item Background Hovered";
        public static string ItemBackgroundHoveredColorInternalName = "datatip_itembackgroundhoveredcolor";
        public static string PopupBorderColorName = "Popup Border";
        public static string PopupBorderColorInternalName = "datatip_popupbordercolor";
        public static string ColumnSeparatorColorName = "Column Separator";
        public static string ColumnSeparatorColorInternalName = "datatip_columnseparatorcolor";
        public static string ItemTextNormalColorName = "Item Text Normal";
        public static string ItemTextNormalColorInternalName = "datatip_itemtextnormalcolor";
        public static string ItemTextOverlappedColorName = "Item Text Overlapped";
        public static string ItemTextOverlappedColorInternalName = "datatip_itemtextoverlappedcolor";
        /// <summary>
        /// These four internal names ("trace", "breakpoint", "stack", "breakpointdisabled") have no
        /// display-name field in this class.
        /// </summary>
        public static string TraceInternalName = "trace";
        public static string BreakpointInternalName = "breakpoint";
        public static string StackInternalName = "stack";
        public static string BreakpointDisabledInternalName = "breakpointdisabled";
        /// <summary>
        /// This is the last string key. It is the internal counterpart of ReadOnlyBackColorName,
        /// whose value is "Read Only Back Color".
        /// </summary>
        public static string ReadOnlyBackColorInternalName = "readonlybackcolor";
        /// <summary>
        /// Bookmark numbers.
        /// </summary>
        public static int StackBookmark = 11;
        /// <summary>
        /// The four bookmark values run consecutively from 11 through 14, so each is distinct from
        /// the others. Like the strings, they are mutable static fields, not constants.
        /// </summary>
        public static int TraceBookmark = 12;
        public static int BreakpointBookmark = 13;
        public static int DisabledBookmark = 14;
    }
}
