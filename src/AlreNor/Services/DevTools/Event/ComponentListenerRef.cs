/*
 * Unity component that serves as a listener reference. It wraps a ListenerRef and disposes it when
 * its GameObject is destroyed, so EventDispatcher drops its handlers on their next Trigger.
 */
using UnityEngine;

namespace AlreNor.Services.DevTools.Event
{
    public class ComponentListenerRef : MonoBehaviour, IListenerRef
    {
        private ListenerRef _listenerRef;
        public System.Action OnDisposeMethod;

        public ComponentListenerRef()
        {
            _listenerRef = new ListenerRef();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public bool IsDisposed()
        {
            return _listenerRef.IsDisposed();
        }

        public void Dispose(bool disposing)
        {
            // OnDisposeMethod runs only on the first Dispose(true), before the wrapped reference
            // is marked disposed.
            if (disposing && !_listenerRef.IsDisposed()) OnDispose();
            _listenerRef.Dispose(disposing);
        }

        public void OnDispose()
        {
            if (OnDisposeMethod != null) OnDisposeMethod();
        }

        private void OnDestroy()
        {
            Dispose();
        }
    }
}
