/*
 * Keeps named ListenerPool instances in one process-wide dictionary and forwards the convenience
 * Subscribe and TriggerEvent calls to the pool named "default". Pools are created on first
 * request, so subscribing and triggering need no setup step and can happen in either order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.DevTools.EventListener
{
    public static class EventListenerCenter
    {
        /// <summary>
        /// Shared by all callers with no locking. Pools live until DestroyPool removes them.
        /// </summary>
        private static readonly Dictionary<string, ListenerPool> Pools = new Dictionary<string, ListenerPool>();
        
        /// <summary>
        /// Goes through GetPool on every access, so the "default" pool is created the first time it
        /// is read.
        /// </summary>
        public static ListenerPool Default { get { return GetPool(); } }

        public static void Subscribe<T>(string key, GameObject target, Action<T, T> action, Func<T, T, bool> filter = null)
        {
            Default.SubscribeUntilDestroy(key, target, action, filter);
        }
        
        public static void Subscribe<T>(string key, GameObject target, Action<T> action, Func<T, bool> filter = null)
        {
            // Adapts the single-value callback and filter to the (new, old) form by ignoring the
            // old value.
            Func<T, T, bool> func = null;
            if(filter != null)
                func = new Func<T, T, bool>( (T newValue, T oldValue) => filter(newValue) );
            Subscribe(key, target, (T newValue, T oldValue) =>
            {
                action(newValue);
            }, func);
        }

        public static void TriggerEvent<T>(string key, T value)
        {
            // Notifies even when the value equals the previous one, because the pool calls
            // ReactiveProperty.SetValueAndForceNotify.
            Default.Trigger(key, value);
        }
        
        #region Public Func
        public static ListenerPool GetPool(string key = "default")
        {
            if (Pools.ContainsKey(key))
                return Pools[key];

            ListenerPool newPool = new ListenerPool();
            Pools.Add(key, newPool);
            return newPool;
        }
        
        /// <summary>
        /// Subscribers in a removed pool go with it, and a later GetPool with the same key returns
        /// a new empty pool. Unknown keys are ignored.
        /// </summary>
        public static void DestroyPool(string key)
        {
            if (Pools.ContainsKey(key))
                Pools.Remove(key);
        }
        #endregion
    }
}
