/*
 * Declares a disposable listener reference that reports and handles its own disposal, and a
 * handler that exposes an integer id.
 */
using System;

namespace AlreNor.Services.DevTools.Event
{
    public interface IListenerRef : IDisposable
    {
        bool IsDisposed();
        void Dispose(bool disposing);
        void OnDispose();
    }

    interface IHandler
    {
        int GetId();
    }
}
