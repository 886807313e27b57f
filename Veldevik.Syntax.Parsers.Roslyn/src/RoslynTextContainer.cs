/*
 * Keeps the current SourceText of a buffer and updates it either by replacing the whole text or by
 * applying single edits. UpdateText swaps the text only when the content differs and resets the
 * edit count, without raising TextChanged. OnTextChanged applies one edit and raises TextChanged
 * with the old and new text. Changed is set by every update and cleared only through its setter.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    public class RoslynTextContainer : SourceTextContainer
    {
        public const int MaxChangesCount = 512;

        private SourceText currentText = null;

        private int changesCount; // since last 'UpdateText' call

        public override event EventHandler<TextChangeEventArgs> TextChanged;

        public override SourceText CurrentText => currentText;

        private bool changed = true;

        public bool Changed
        {
            get => changed;
            set => changed = value;
        }

        public void UpdateText(string text)
        {
            var st = new RoslynSourceText(this, text);

            if (currentText == null || !currentText.ContentEquals(st))
            {
                currentText = st;
                changesCount = 0;
                changed = true;
            }
        }

        /// <summary>
        /// Returns false and leaves the text as it is when there is no text yet, after 513 edits
        /// since the last replacement, or when the edit reaches past the end. Start 10, Len 3 and
        /// Text "ab" replace characters 10 to 12 and report a length of 3 becoming 2; a null Text
        /// deletes.
        /// </summary>
        public bool OnTextChanged(object sender, ITextUndo operation)
        {
            if (currentText == null)
                return false;

            if (changesCount > MaxChangesCount)
                return false;

            var oldText = currentText;

            var span = new TextSpan(operation.Start, operation.Len);

            if (operation.Start + operation.Len > currentText.Length)
                return false;

            var change = new TextChangeRange(span, operation.Text?.Length ?? 0);

            currentText = currentText.WithChanges(new TextChange(span,
                operation.Text != null ? operation.Text : string.Empty));

            TextChanged?.Invoke(this,
                new TextChangeEventArgs(
                    oldText, currentText, new List<TextChangeRange>() { change }));

            changesCount++;
            changed = true;
            return true;
        }
    }
}
