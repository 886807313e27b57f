namespace Veldevik.Editor
{
    /// <summary>
    /// AutoCorrect event handler.
    /// </summary>
    public delegate void AutoCorrectEvent(object sender, AutoCorrectEventArgs e);
}
