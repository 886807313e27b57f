using System;
using Veldevik.Common;

namespace Veldevik.Editor
{
    /// <summary>
    /// Class for initializing editor.
    /// </summary>
    public static class GlobalEditorInitializer
    {
        /// <summary>
        /// Gets or sets value indicating whether default menu is used.
        /// </summary>
        public static bool UseDefaultMenu { get; set; } = true;

        /// <summary>
        /// Gets or sets value indicating whether editor has line numbers.
        /// </summary>
        public static bool? HasLineNumbers { get; set; } = true;

        /// <summary>
        /// Binds event handlers.
        /// </summary>
        public static void Bind()
        {
            // Removing first keeps one subscription when Bind is called more than once. Removing a
            // handler that is not attached has no effect.
            Unbind();
            // Only editors created after this point are affected, and existing editors keep their
            // settings.
            SyntaxEdit.InstanceCreated += HandleInstanceCreated;
        }

        /// <summary>
        /// Unbinds event handlers.
        /// </summary>
        public static void Unbind()
        {
            SyntaxEdit.InstanceCreated -= HandleInstanceCreated;
        }

        /// <summary>
        /// Handles when editor is created.
        /// </summary>
        /// <param name="s">Object instance.</param>
        /// <param name="e">Event data.</param>
        public static void HandleInstanceCreated(object? s, EventArgs e)
        {
            // Senders that are not SyntaxEdit are ignored.
            if (s is not SyntaxEdit edit)
                return;

            // When the default menu is off, the editor's current ContextMenuStrip is left
            // unchanged.
            if (UseDefaultMenu)
            {
                edit.ContextMenuStrip = edit.DefaultMenu;
            }

            // Only the PaintLineNumbers flag is passed for change. HasLineNumbers is nullable, so
            // it may be null here.
            edit.Gutter.Options = Gutter.ChangeOptionsIfSpecified(
                edit.Gutter.Options,
                GutterOptions.PaintLineNumbers,
                HasLineNumbers);
        }
    }
}
