/*
 * Disposal flag for a listener: Dispose(true) runs OnDispose once and sets the flag,
 * Dispose(false) clears it, and the finalizer disposes the object if nothing else did.
 */
using System;

namespace AlreNor.Services.DevTools.Event
{
    public class ListenerRef : IListenerRef
    {
        private bool disposed;

        public ListenerRef()
        {
        }

        public bool IsDisposed()
        {
            return disposed;
        }

        public void Dispose(bool disposing)
        {
            if (!disposing)
            {
                disposed = false;
                return;
            }


            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                OnDispose();
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Hook for subclasses; it runs before the flag is set.
        /// </summary>
        public virtual void OnDispose()
        {
        }

        ~ListenerRef()
        {
            Dispose();
        }
    }
}
