using System;

namespace AGATHA_Resources
{
    /// <summary>
    /// View model that releases what it holds when disposed. Subclasses override OnDispose and
    /// chain to the base.
    /// </summary>
    public abstract class DisposableVM : BaseVM, IDisposable
    {
        /// <summary>
        /// Releases the view model by calling OnDispose.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
        }

        /// <summary>
        /// Override to detach handlers and release resources; the base does nothing.
        /// </summary>
        protected virtual void OnDispose()
        {
        }
    }
}
