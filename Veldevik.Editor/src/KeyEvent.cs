namespace Veldevik.Editor
{
    /// <summary>
    /// An action bound to a key.
    /// </summary>
    public delegate void KeyEvent();

    /// <summary>
    /// An action bound to a key, run with the binding's parameter.
    /// </summary>
    public delegate void KeyEventEx(object param);
}
