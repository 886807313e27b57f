namespace Veldevik.Editor
{
    using System;

    /// <summary>
    /// Provides data for ruler events.
    /// </summary>
    public class RulerEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RulerEventArgs"/> class.
        /// </summary>
        public RulerEventArgs(object obj)
        {
            // The object is stored untyped, so handlers must cast it to the type they expect.
            Object = obj;
        }

        /// <summary>
        /// Gets object.
        /// </summary>
        public object Object { get; set; }
    }
}
