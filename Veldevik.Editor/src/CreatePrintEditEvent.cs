namespace Veldevik.Editor
{
    /// <summary>
    /// Represents a method that will handle the <see cref="TextEdit.CreatePrintPreviewEdit" />
    /// event that should be used to create an instance of the object implements the IFormattableTextPrinter interface.
    /// </summary>
    /// <seealso cref="Veldevik.Editor.TextSource.IFormattableTextPrinter"/>
    /// <seealso cref="Veldevik.Editor.FormattableTextPrinter"/>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">An <see cref="T:Veldevik.Editor.CreatePrintEditEventArgs" />
    /// that contains the event data.</param>
    public delegate void CreatePrintEditEvent(object sender, CreatePrintEditEventArgs e);
}
