/*
 * Keeps a static registry from event names to handlers and delivers values to them by name. Listen
 * wraps the action in an optional filter and returns a numeric id, and Unlisten removes a handler
 * by event name and id. Trigger calls each handler of the event, giving ICloneable values as a
 * separate copy per handler. Handlers whose listener reference is disposed are removed the next
 * time their event is triggered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.DevTools.Event
{
    class Handler<T> : HandlerId, IHandler
    {
        public readonly Action<T> HandlerAction;

        public Handler(IListenerRef listener, Action<T> action, int id) : base(listener, id)
        {
            this.HandlerAction = action;
        }
    }

    /// <summary>
    /// Untyped base holding the id and listener, which lets Unlisten cast entries without knowing
    /// T.
    /// </summary>
    class HandlerId : IHandler
    {
        public int Id;
        public readonly IListenerRef Listener;

        public HandlerId(IListenerRef listener, int id)
        {
            this.Listener = listener;
            this.Id = id;
        }

        public int GetId()
        {
            return Id;
        }
    }

    public class EventDispatcher
    {
        protected static int _id;

        protected static readonly Dictionary<string, List<object>> _listener =
            new Dictionary<string, List<object>>();

        public static int Listen<T>(IListenerRef listener, string eventName, Action<T> action,
            Func<T, bool> filter = null)
        {
            Action<T> newAction = action;
            if (filter != null)
            {
                newAction = (value) =>
                {
                    if (filter(value)) action(value);
                };
            }

            if (!_listener.ContainsKey(eventName))
            {
                _listener.Add(eventName, new List<object>());
            }

            var handler = new Handler<T>(listener, newAction, GetId());
            _listener[eventName].Add(handler);

            return handler.Id;
        }

        /// <summary>
        /// Returns 1 when removed, -1 when the event has no handlers and -2 when the id is not
        /// found; the event entry is dropped once its list is empty.
        /// </summary>
        public static int Unlisten(string eventName, int idHandler)
        {
            if (!_listener.ContainsKey(eventName))
                return -1;
            for (int i = 0; i < _listener[eventName].Count; i++)
            {
                HandlerId handlerId = (HandlerId) _listener[eventName][i];
                if (handlerId.GetId() == idHandler)
                {
                    _listener[eventName].RemoveAt(i);
                    if (_listener[eventName].Count == 0)
                    {
                        _listener.Remove(eventName);
                    }

                    return 1;
                }
            }

            return -2;
        }

        public static void Trigger<T>(string eventName, T eventValue)
        {
            if (!_listener.ContainsKey(eventName))
            {
                Debug.LogWarning("Event " + eventName + " triggered but there is no body to listen... \n" +
                                 eventName + " is very sad");
                return;
            }

            for (int handlerIt = 0; handlerIt < _listener[eventName].Count; handlerIt++)
            {
                // Entries are cast to Handler<T>, so the T given to Trigger must match the one
                // given to Listen or the cast throws.
                Handler<T> handler = (Handler<T>) _listener[eventName][handlerIt];
                if (handler.Listener.IsDisposed())
                {
                    // Stepping the index back keeps the next handler, which shifts into this slot,
                    // from being skipped.
                    handlerIt--;
                    _listener[eventName].Remove(handler);
                    continue;
                }

                // The value is cloned per handler, so one handler's changes to it do not reach the
                // next.
                T value = GetValue(eventValue);
                handler.HandlerAction(value);
            }
        }

        private static int GetId()
        {
            // Ids start at 1 and go up by one on each Listen, across all events.
            return _id = _id + 1;
        }

        private static T GetValue<T>(T baseValue)
        {
            if (baseValue is ICloneable)
            {
                ICloneable cloneable = baseValue as ICloneable;
                baseValue = (T) cloneable.Clone();
            }

            return baseValue;
        }
    }
}
