using System;

namespace Veldevik.Common
{
    /// <summary>
    /// Receives the notifications of an object it has been added to (AddNotifier).
    /// </summary>
    public interface INotifier
    {
        /// <summary>
        /// Called by the sender after it has changed.
        /// </summary>
        void Notification(object sender, EventArgs e);
    }
}
