/*
 * Maps string keys to typed ReactiveProperty instances, stored as object because each key may
 * carry a different T. Every public method goes through GetNotification, which creates a key's
 * property on first use, so a key can be subscribed before it is ever triggered and vice versa.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.DevTools.EventListener
{
    public class ListenerPool
    {
        private readonly Dictionary<string, object> _listeners;

        internal ListenerPool()
        {
            _listeners = new Dictionary<string, object>();
        }

        public ReactiveProperty<T> GetNotification<T>(string key)
        {
            if (_listeners.ContainsKey(key))
            {
                ReactiveProperty<T> reactiveProperty = _listeners[key] as ReactiveProperty<T>;
                // The first use of a key fixes its T. For example, Trigger<int>("score", 1)
                // followed by GetNotification<string>("score") throws here because the cast yields
                // null.
                if(reactiveProperty == null)
                    throw new Exception("The Reactive property you ask is not of the same type.");
                
                return reactiveProperty;
            }
            else
            {
                ReactiveProperty<T> CreatedReactiveProperty = new ReactiveProperty<T>();
                _listeners.Add(key, CreatedReactiveProperty);
                return CreatedReactiveProperty;
            }
        }
        
        public void SubscribeUntilDestroy<T>(string key, GameObject target, Action<T, T> action, Func<T, T, bool> filter = null)
        {
            ReactiveProperty<T> t = GetNotification<T>(key);
            // The returned ActionDef is bound to target, so the listener is dropped at the first
            // notification after that GameObject is destroyed.
            t.Subscribe(action, filter).TakeUntilDestroy(target);
        }
        
        public void SubscribeUntilDestroy<T>(string key, GameObject target, Action<T> action, Func<T, bool> filter = null)
        {
            Func<T, T, bool> func = null;
            if(filter != null)
                func = (newValue, oldValue) => filter(newValue);
            SubscribeUntilDestroy(key, target, (newValue, oldValue) =>
            {
                action(newValue);
            }, func);
        }

        public void SetValueAndForceNotify<T>(string key, T value)
        {
            // Behaves exactly like Trigger and only offers another name for it.
            Trigger(key, value);
        }
        
        public void Trigger<T>(string key, T value)
        {
            ReactiveProperty<T> t = GetNotification<T>(key);
            t.SetValueAndForceNotify(value);
        }
        
        public void ForceNotify<T>(string key)
        {
            // Resends the stored current and previous values without changing them. On a new key
            // it creates an empty property, and NotifyAll returns at once.
            ReactiveProperty<T> t = GetNotification<T>(key);
            t.NotifyAll();
        }
    }
}
