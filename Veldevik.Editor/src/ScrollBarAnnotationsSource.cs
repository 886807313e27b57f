/*
 * Builds scroll-bar markers for an editor (errors, cursor, bookmarks, changed regions, search hits
 * and line styles), each placed at the display row its text position maps to. Initialize must run
 * first: it stores the edit and callback, follows source swaps, and registers this object as a
 * notifier on the current source. A notification from the attached source whose state carries any
 * listed flag fires the callback once, so the caller can query GetAnnotations again. Dispose
 * undoes both registrations. The getters read edit and its Source through null-forgiving
 * operators, so they need Initialize to have run and a source to be attached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Editor.TextSource;
using Veldevik.Editor;
using Check = Veldevik.Common.Check;

namespace Veldevik.Editor
{
    public class ScrollBarAnnotationsSource :
        IScrollBarAnnotationsSource, IDisposable, INotifier
    {
        private Action? annotationsChangedAction;
        private ISyntaxEdit? edit;
        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
        }

        public IEnumerable<ScrollBarAnnotation> GetAnnotations(
            ScrollBarAnnotationKinds kinds)
        {
            // Each kind flag maps to the getter that produces its markers.
            var getters = new Dictionary<ScrollBarAnnotationKinds, Func<IEnumerable<ScrollBarAnnotation>>>
            {
                { ScrollBarAnnotationKinds.Error, GetErrors},
                {ScrollBarAnnotationKinds.CursorPosition, GetCursorPosition},
                {ScrollBarAnnotationKinds.Bookmark, GetBookmarks},
                {ScrollBarAnnotationKinds.Change, GetChanges},
                {ScrollBarAnnotationKinds.SearchResult, GetSearchResults},
                {ScrollBarAnnotationKinds.LineStyle, GetLineStyles}
            };

            // A zero-valued member can never pass the mask test below. With kinds = Error |
            // Bookmark, error markers come before bookmark markers because Enum.GetValues orders
            // members by their underlying values.
            var allKinds = (ScrollBarAnnotationKinds[])Enum.GetValues(
                typeof(ScrollBarAnnotationKinds));

            var activeKinds = allKinds.Where(x => (kinds & x) != 0);

            // A member with no map entry, such as a combined value, adds nothing. The query is
            // lazy, so the getters read editor state when the result is enumerated, not when this
            // method returns.
            return activeKinds.Select(x =>
            {
                if (getters.TryGetValue(x, out var g))
                    return g();
                return Enumerable.Empty<ScrollBarAnnotation>();
            })
                .SelectMany(x => x);
        }

        public void Initialize(ISyntaxEdit edit, Action annotationsChangedAction)
        {
            Check.NonNull(edit, nameof(edit));
            Check.NonNull(annotationsChangedAction, nameof(annotationsChangedAction));

            this.edit = edit;
            this.annotationsChangedAction = annotationsChangedAction;

            // Keeps the notifier registration on whichever source the edit holds after a swap.
            edit.SourceChanged += Edit_SourceChanged;
            // If no source is attached yet, registration happens later through Edit_SourceChanged.
            edit.Source?.AddNotifier(this);
        }

        public void Notification(object? sender, EventArgs e)
        {
            if (!ShouldHandleNotification(sender, e))
                return;

            // These are the source states that can move or change a marker.
            var states = new[]
            {
                NotifyState.PositionChanged,
                NotifyState.CountChanged,
                NotifyState.BlockChanged,
                NotifyState.BookMarkChanged,
                NotifyState.Undo,
                NotifyState.Edit,
                NotifyState.Modified,
                NotifyState.ModifiedChanged,
                NotifyState.FirstSearchChanged,
                NotifyState.TextParsed,
                NotifyState.StringsChanged,
                NotifyState.ScrollingOptionsChanged,
                NotifyState.ScrollingOriginChanged,
                NotifyState.TextLineChanged
            };
            // The decision rests on the source's current State, not on the event arguments.
            var state = edit!.Source!.State;
            // The loop breaks on the first match, so several matching flags still produce only one
            // callback.
            foreach (var s in states)
            {
                if ((state & s) != 0)
                {
                    annotationsChangedAction!();
                    break;
                }
            }
        }

        protected virtual bool ShouldHandleNotification(object? sender, EventArgs e)
        {
            // The sender must be a text source; before Initialize, any text source passes the
            // identity check.
            if (sender is not ITextSource source)
                return false;

            if (edit is not null && source != edit.Source)
                return false;

            if (e is PositionChangedEventArgs)
                return false;
            if (e is BlockDeletingEventArgs)
                return false;
            if (e is Syntax.CodeCompletionArgs)
                return false;
            return true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing.
            if (disposed)
                return;
            if (disposing)
            {
                // edit is still null if Initialize never ran.
                if (edit is not null)
                {
                    edit.Source?.RemoveNotifier(this);
                    edit.SourceChanged -= Edit_SourceChanged;
                }
            }
            disposed = true;
        }

        private void Edit_SourceChanged(object? sender,
            PropertyChangedEventArgs<ITextSource?> e)
        {
            // Moves this notifier from the old source to the new one.
            if (e.OldValue is not null)
                e.OldValue.RemoveNotifier(this);
            if (e.NewValue is not null)
                e.NewValue.AddNotifier(this);
        }

        /// <summary>
        /// Converts a text position to its display row; the int overload uses column 0 of the given
        /// line.
        /// </summary>
        private int GetDisplayLine(Point position) => edit!.DisplayLines.PointToDisplayPoint(position).Y;
        private int GetDisplayLine(int line) => edit!.DisplayLines.PointToDisplayPoint(new Point(0, line)).Y;

        private IEnumerable<ScrollBarAnnotation> GetBookmarks()
        {
            return edit!.Source!.BookMarks.Select(
                x => new ScrollBarAnnotation(ScrollBarAnnotationType.Bookmark, GetDisplayLine(x.Line), 1));
        }

        private IEnumerable<ScrollBarAnnotation> GetChanges()
        {
            return edit!.Source!.ModifiedLineRegions.Select(x =>
            {
                var type = x.Saved ?
                    ScrollBarAnnotationType.SavedChange :
                    ScrollBarAnnotationType.UnsavedChange;
                var line1 = GetDisplayLine(x.StartLineIndex);
                // The end is one past the region. For StartLineIndex 10 and LineCount 3, display
                // rows 10 and 13 give a length of 3; if both map to the same row, the length is
                // raised to 1 so the marker still shows.
                var line2 = GetDisplayLine(x.StartLineIndex + x.LineCount);
                var length = Math.Max(line2 - line1, 1);
                return new ScrollBarAnnotation(type, line1, length);
            });
        }

        private IEnumerable<ScrollBarAnnotation> GetCursorPosition()
        {
            // Always yields exactly one marker, at the caret's display row.
            yield return new ScrollBarAnnotation(ScrollBarAnnotationType.CursorPosition,
                GetDisplayLine(edit!.Position), 1);
        }

        private IEnumerable<ScrollBarAnnotation> GetErrors()
        {
            var errors = edit!.Source!.SyntaxErrors.Where(
                x => x.ErrorType != SyntaxErrorType.Hidden);
            // A limit of zero or less means no cap; the cap counts only non-hidden errors.
            if (EditConsts.MaxScrollBarAnnotationsErrorsCount > 0)
                errors = errors.Take(EditConsts.MaxScrollBarAnnotationsErrorsCount);

            return errors.Select(x => new ScrollBarAnnotation(GetErrorAnnotationType(x.ErrorType),
                GetDisplayLine(x.Position), 1));
        }

        private ScrollBarAnnotationType GetErrorAnnotationType(SyntaxErrorType errorType)
        {
            switch (errorType)
            {
                case SyntaxErrorType.Error:
                    return ScrollBarAnnotationType.SyntaxError;
                case SyntaxErrorType.Warning:
                    return ScrollBarAnnotationType.SyntaxWarning;
                case SyntaxErrorType.Info:
                    return ScrollBarAnnotationType.SyntaxInfo;
                default:
                    // Hidden errors are filtered out earlier; any other unmapped type throws while
                    // the result is being enumerated.
                    throw Check.GetEnumValueNotSupportedException(errorType);
            }
        }

        private IEnumerable<ScrollBarAnnotation> GetSearchResults()
        {
            return edit!.Source!.SearchResults.Select(x =>
                new ScrollBarAnnotation(ScrollBarAnnotationType.SearchResult,
                GetDisplayLine(x.StartPoint), 1));
        }

        private IEnumerable<ScrollBarAnnotation> GetLineStyles()
        {
            // Each line-style marker carries its style index alongside its display row.
            return edit!.Source!.LineStyles.Select(x =>
                new LineStyleScrollBarAnnotation(GetDisplayLine(x.Position), x.Index));
        }
    }
}
