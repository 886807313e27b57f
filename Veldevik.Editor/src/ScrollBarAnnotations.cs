/*
 * Paints colored markers over the editor's vertical scroll bar track, one per annotation.
 * Initialize stores the editor, creates a painter and a source, gives the source
 * OnAnnotationsChanged as its change callback, and subscribes to the scroll bar's PaintOver;
 * Dispose reverses the subscription and disposes both. On each paint, the source's annotations are
 * filtered by EnabledAnnotationKinds and given an appearance, custom annotations from
 * CustomAnnotationsRequested are appended, and the painter draws them. An appearance comes from a
 * lazily built per-type dictionary, from per-line-style overrides, or from the editor's line style
 * colors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax;

#nullable disable
namespace Veldevik.Editor
{
    /// <summary>
    /// Manages the painting and behavior of annotations in an editor's vertical scroll bar.
    /// </summary>
    /// <seealso href="https://docs.microsoft.com/en-us/visualstudio/ide/using-color-to-differentiate-the-scroll-bar">Using color to differentiate the scroll bar</seealso>
    public class ScrollBarAnnotations : IScrollBarAnnotations
    {
        /// <summary>
        /// Gets or sets a value indicating which kinds of annotations should be displayed.
        /// By default, all annotations are displayed.
        /// </summary>
        public ScrollBarAnnotationKinds EnabledAnnotationKinds
        {
            get
            {
                return enabledAnnotationKinds;
            }

            set
            {
                // Returning on an unchanged value skips a needless repaint of the whole editor.
                if (enabledAnnotationKinds == value)
                    return;

                enabledAnnotationKinds = value;
                // The null-conditional lets the property be set before Initialize or after
                // Dispose, when edit is null.
                edit?.Refresh();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the control should paint the vertical scroll bar's annotations.
        /// Annotations are painted when the <see cref="ScrollingOptions.VerticalScrollBarAnnotations"/> option is enabled
        /// and the <see cref="ScrollingOptions.SystemScrollbars"/> option is disabled.
        /// </summary>
        /// <seealso href="https://docs.microsoft.com/en-us/visualstudio/ide/using-color-to-differentiate-the-scroll-bar">Using color to differentiate the scroll bar</seealso>
        public bool Enabled
        {
            get
            {
                // Both flags are bits in Scrolling.Options: annotations need the custom-drawn
                // scroll bar, so SystemScrollbars must be clear and VerticalScrollBarAnnotations
                // set. The null check makes the paint and change handlers do nothing once Dispose
                // has cleared edit.
                return (edit is not null) &&
                    ((edit.Scrolling.Options & ScrollingOptions.SystemScrollbars) == 0) &&
                    ((edit.Scrolling.Options & ScrollingOptions.VerticalScrollBarAnnotations) != 0);
            }
        }

        /// <summary>
        /// Fires when custom annotations information is needed to paint.
        /// </summary>
        public event EventHandler<ScrollBarCustomAnnotationsEventArgs> CustomAnnotationsRequested;

        private IDictionary<ScrollBarAnnotationType, ScrollBarAnnotationTypeAppearance> AnnotationAppearance
        {
            get
            {
                // Built on first read rather than in a constructor so the defaults can take the
                // editor's gutter and syntax colors; if read before Initialize, the built-in
                // constants are used and kept, because the dictionary is never rebuilt.
                if (annotationAppearance == null)
                    annotationAppearance = GetDefaultAnnotationAppearance();

                return annotationAppearance;
            }
        }

        private bool disposed = false;

        private IDictionary<ScrollBarAnnotationType, ScrollBarAnnotationTypeAppearance> annotationAppearance;

        private ScrollBarAnnotationKinds enabledAnnotationKinds = ScrollBarAnnotationKinds.All;

        /// <summary>
        /// Overrides set through SetLineStyleAnnotationAppearance, keyed by line style index; they
        /// take precedence over the editor's line style color.
        /// </summary>
        private Dictionary<int, ScrollBarAnnotationTypeAppearance> annotationAppearanceByLineStyleIndex =
            new Dictionary<int, ScrollBarAnnotationTypeAppearance>();

        private ISyntaxEdit edit;

        private IScrollBarAnnotationsPainter painter;

        private IScrollBarAnnotationsSource source;

        /// <inheritdoc/>
        public void Initialize(ISyntaxEdit edit)
        {
            this.edit = edit;
            painter = new ScrollBarAnnotationsPainter();
            source = new ScrollBarAnnotationsSource();
            // The source gets OnAnnotationsChanged so it can ask for a scroll bar repaint when its
            // annotations change.
            source.Initialize(edit, OnAnnotationsChanged);
            edit.Scrolling.VScrollBar.PaintOver += this.ScrollBarPaintOver;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Paints the vertical scroll bar's annotations.
        /// </summary>
        public void ScrollBarPaintOver(object sender, ScrollBarPaintEventArgs e)
        {
            if (!Enabled)
                return;

            // The editor is cast to a Windows Forms Control to read its DPI scale. The annotation
            // sequence is lazy, so CustomAnnotationsRequested is raised only when the painter
            // enumerates it.
            painter.Paint(new ScrollBarAnnotationsPaintRequest(e, GetAnnotationsPaintData(), edit.DisplayLines.Count, edit.LinesInHeight, PlatformUtils.GetDpiScale((System.Windows.Forms.Control)edit)));
        }

        /// <summary>
        /// Gets the appearance of the given annotation kind.
        /// </summary>
        public ScrollBarAnnotationTypeAppearance GetAnnotationTypeAppearance(ScrollBarAnnotationType type)
        {
            // The indexer throws for a type with no entry; the default dictionary holds no
            // LineStyle entry, since line style appearance is resolved per style index instead.
            return AnnotationAppearance[type];
        }

        /// <summary>
        /// Sets the appearance of the given annotation kind.
        /// </summary>
        public void SetAnnotationTypeAppearance(ScrollBarAnnotationType type, ScrollBarAnnotationTypeAppearance appearance)
        {
            // Reading AnnotationAppearance first builds the defaults, so the other types keep
            // their default appearance when one is replaced.
            AnnotationAppearance[type] = appearance;
            edit?.Refresh();
        }

        /// <summary>
        /// Sets the appearance of annotation lines colored with the line style with the given index.
        /// </summary>
        public void SetLineStyleAnnotationAppearance(int lineStyleIndex, ScrollBarAnnotationTypeAppearance appearance)
        {
            annotationAppearanceByLineStyleIndex[lineStyleIndex] = appearance;
            edit?.Refresh();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                // edit is null if Initialize was never called; the source and painter are still
                // disposed.
                if (edit is not null)
                {
                    edit.Scrolling.VScrollBar.PaintOver -= this.ScrollBarPaintOver;
                    edit = null;
                }

                Utilities.Dispose(ref source);
                Utilities.Dispose(ref painter);
            }

            disposed = true;
        }

        private ScrollBarAnnotationPaintData GetAnnotationPaintData(ScrollBarAnnotation annotation)
        {
            var appearance = GetAnnotationAppearance(annotation);
            // The height is passed unscaled; the painter multiplies it by the DPI scale.
            return new ScrollBarAnnotationPaintData(annotation.Type, annotation.TextLineStartIndex,
                appearance.HorizontalAlignment, appearance.VerticalAlignment, appearance.Color, appearance.Height, annotation.TextLinesCount);
        }

        private ScrollBarAnnotationTypeAppearance GetAnnotationAppearance(ScrollBarAnnotation annotation)
        {
            // LineStyle annotations carry a style index, so they are cast to
            // LineStyleScrollBarAnnotation; the cast throws for any other class reporting that
            // type.
            if (annotation.Type == ScrollBarAnnotationType.LineStyle)
                return GetLineStyleAnnotationAppearance((LineStyleScrollBarAnnotation)annotation);

            return AnnotationAppearance[annotation.Type];
        }

        private ScrollBarAnnotationTypeAppearance GetLineStyleAnnotationAppearance(LineStyleScrollBarAnnotation annotation)
        {
            if (annotationAppearanceByLineStyleIndex.TryGetValue(annotation.LineStyleIndex, out var appearance))
                return appearance;

            // With no override, the color is the editor's line style fore color, or Color.Empty
            // when the index is past the list; for example index 3 with two line styles gives
            // Color.Empty. The result is centered with height 6.
            var color = annotation.LineStyleIndex < edit.LineStyles.Count ? edit.LineStyles[annotation.LineStyleIndex].ForeColor : Color.Empty;
            return new(ScrollBarAnnotationHorizontalAlignment.Center, ScrollBarAnnotationVerticalAlignment.Center, color, 6);
        }

        private IEnumerable<ScrollBarAnnotationPaintData> GetAnnotationsPaintData()
        {
            // The order here does not decide overlap, since the painter re-sorts by type before
            // drawing.
            return source.GetAnnotations(EnabledAnnotationKinds)
                .Select(GetAnnotationPaintData)
                .Concat(GetCustomAnnotationsPaintData());
        }

        private IEnumerable<ScrollBarAnnotationPaintData> GetCustomAnnotationsPaintData()
        {
            var noCustomAnnotations = Enumerable.Empty<ScrollBarAnnotationPaintData>();

            // Custom is a flag bit; when it is cleared the event is not raised at all, so handlers
            // do no work.
            if ((EnabledAnnotationKinds & ScrollBarAnnotationKinds.Custom) == 0)
                return noCustomAnnotations;

            var eventArguments = new ScrollBarCustomAnnotationsEventArgs();
            CustomAnnotationsRequested?.Invoke(this, eventArguments);

            // Handlers supply their annotations through the shared arguments object; a null
            // Annotations means no custom annotations are drawn.
            return eventArguments.Annotations ?? noCustomAnnotations;
        }

        private IDictionary<ScrollBarAnnotationType, ScrollBarAnnotationTypeAppearance> GetDefaultAnnotationAppearance()
        {
            // Change markers sit left and stretch over their line, errors and warnings sit right,
            // and the rest are centered. Every height is 6 except the cursor position, 2 across
            // the full width. Colors follow the editor's gutter and syntax colors when available,
            // else the constants.
            return new Dictionary<ScrollBarAnnotationType, ScrollBarAnnotationTypeAppearance>
            {
                {
                    ScrollBarAnnotationType.UnsavedChange,
                    new(
                        ScrollBarAnnotationHorizontalAlignment.Left,
                        ScrollBarAnnotationVerticalAlignment.Stretch,
                        edit?.Gutter.LineModificatorChangedColor ?? EditConsts.DefaultLineModificatorChangedColor,
                        6)
                },
                {
                    ScrollBarAnnotationType.SavedChange,
                    new(
                        ScrollBarAnnotationHorizontalAlignment.Left,
                        ScrollBarAnnotationVerticalAlignment.Stretch,
                        edit?.Gutter.LineModificatorSavedColor ?? EditConsts.DefaultLineModificatorSavedColor,
                        6)
                },
                {
                    ScrollBarAnnotationType.Bookmark,
                    new(
                        ScrollBarAnnotationHorizontalAlignment.Center,
                        ScrollBarAnnotationVerticalAlignment.Center,
                        EditConsts.DefaultAnnotationBookmarkColor,
                        6)
                },
                {
                    ScrollBarAnnotationType.Custom,
                    new(
                        ScrollBarAnnotationHorizontalAlignment.Center,
                        ScrollBarAnnotationVerticalAlignment.Center,
                        EditConsts.DefaultAnnotationCustomColor,
                        6)
                },
                {
                    ScrollBarAnnotationType.SearchResult,
                    new(
                        ScrollBarAnnotationHorizontalAlignment.Center,
                        ScrollBarAnnotationVerticalAlignment.Center,
                        EditConsts.DefaultAnnotationSearchResultColor,
                        6)
                },
                {
                    ScrollBarAnnotationType.SyntaxError,
                    new(
                        ScrollBarAnnotationHorizontalAlignment.Right,
                        ScrollBarAnnotationVerticalAlignment.Center,
                        edit?.SyntaxPaint != null ? edit.SyntaxPaint.SyntaxErrorsForeColor : SyntaxConsts.DefaultSyntaxErrorsForeColor,
                        6)
                },
                {
                    ScrollBarAnnotationType.SyntaxWarning,
                    new(
                        ScrollBarAnnotationHorizontalAlignment.Right,
                        ScrollBarAnnotationVerticalAlignment.Center,
                        edit?.SyntaxPaint != null ? edit.SyntaxPaint.SyntaxWarningForeColor : SyntaxConsts.DefaultSyntaxWarningForeColor,
                        6)
                },
                {
                    ScrollBarAnnotationType.SyntaxInfo,
                    new(
                        ScrollBarAnnotationHorizontalAlignment.Center,
                        ScrollBarAnnotationVerticalAlignment.Center,
                        edit?.SyntaxPaint != null ? edit.SyntaxPaint.InfoForeColor : SyntaxConsts.DefaultInfoForeColor,
                        6)
                },
                {
                    ScrollBarAnnotationType.CursorPosition,
                    new(
                        ScrollBarAnnotationHorizontalAlignment.Stretch,
                        ScrollBarAnnotationVerticalAlignment.Center,
                        EditConsts.DefaultAnnotationCursorPositionColor,
                        2)
                }
            };
        }

        private void OnAnnotationsChanged()
        {
            // The source may report changes while annotations are off or after Dispose; the
            // Enabled check avoids touching a null edit, and only the scroll bar is refreshed, not
            // the whole editor.
            if (!Enabled)
                return;

            edit.Scrolling.VScrollBar.Refresh();
        }
    }
}
