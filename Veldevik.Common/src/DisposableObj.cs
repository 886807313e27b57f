using System;

namespace Veldevik.Common
{
    /// <summary>
    /// Base class for objects that own disposable resources. <see cref="Dispose"/> runs
    /// <see cref="DisposeManaged"/> at most once.
    /// </summary>
    public abstract class DisposableObj : IDisposable
    {
        private bool disposed;

        /// <summary>
        /// Releases the managed resources of this object; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;

            disposed = true;
            DisposeManaged();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Override to release managed resources; overrides should call the base method.
        /// </summary>
        protected virtual void DisposeManaged()
        {
        }
    }
}
