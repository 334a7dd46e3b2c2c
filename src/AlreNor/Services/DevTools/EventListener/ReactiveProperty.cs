/*
 * Holds the latest and previous value of T plus a list of ActionDef listeners.
 * SetValueAndForceNotify shifts the current value into the old slot and then calls every
 * still-live listener with the (new, old) pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.DevTools.EventListener
{
    public class ReactiveProperty<T>
    {
        /// <summary>
        /// Created lazily by Contains, so it stays null until the first Subscribe.
        /// </summary>
        private List<ActionDef<T>> _actions;
        private T _value;
        /// <summary>
        /// Starts as default(T), so the first notification passes default(T) as the old value. For
        /// example, setting 5 on a new int property calls listeners with (5, 0).
        /// </summary>
        private T _oldValue;

        public ReactiveProperty()
        {
        }

        public ActionDef<T> Subscribe(Action<T> action, Func<T, bool> filter = null)
        {
            Func<T,T,bool> func = null;
            if(filter != null)
                func = (v, oldV) => filter(v);
            return  Subscribe( (v, oldV) => action(v), func);
        }

        public ActionDef<T> Subscribe(Action<T, T> action, Func<T, T, bool> filter = null)
        {
            // An existing ActionDef is reused only when its stored Action equals the given
            // delegate; otherwise a new one is appended.
            ActionDef<T> ad = Contains(action);
            if (ad == null)
            {
                ad = new ActionDef<T>(action, filter);
                _actions.Add(ad);
            }
            return ad;
        }

        public void SetValueAndForceNotify(T value)
        {
            // There is no equality check: setting 7 twice notifies twice, the second time with (7,
            // 7).
            _oldValue = _value;
            _value = value;
            NotifyAll();
        }
        
        private ActionDef<T> Contains(Action<T, T> action)
        {
            if (_actions == null)
                _actions = new List<ActionDef<T>>();

            foreach (var ad in _actions)
            {
                if (ad.Action.Equals(action))
                    return ad;
            }

            return null;
        }

        internal void NotifyAll()
        {
            if (_actions == null || _actions.Count == 0)
                return;

            // Walks backwards so removing a dead listener does not shift the ones still to visit.
            // As a result, the most recently added listener is called first.
            for (int i = _actions.Count - 1; i >= 0; i--)
            {
                if (!_actions[i].Subscribable())
                {
                    _actions.Remove(_actions[i]);
                    continue;
                }
                _actions[i].Action(_value, _oldValue);
            }
        }
    }
}
