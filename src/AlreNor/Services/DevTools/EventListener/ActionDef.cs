/*
 * Wraps a listener callback for ReactiveProperty, folding the optional filter into the stored
 * Action delegate so callers only ever invoke Action. It can also tie the listener's lifetime to a
 * Unity object, which ReactiveProperty.NotifyAll checks before each call.
 */
using System;
using UnityEngine;

namespace AlreNor.Services.DevTools.EventListener
{
    public class ActionDef<T>
    {
        internal Func<T, T, bool> Filter;
        /// <summary>
        /// Set only by TakeUntilDestroy. Without it Target is never consulted, so an unbound
        /// listener stays subscribed for the life of its property.
        /// </summary>
        private bool TargetSet;

        internal ActionDef(Action<T, T> action, Func<T, T, bool> filter = null)
        {
            // The filter sees the same (new, old) pair first, and a false result skips the
            // callback for that one notification only.
            Action = (param, oldParam) =>
            {
                if (filter != null)
                {
                    if (filter(param, oldParam))
                        action(param, oldParam);
                }
                else
                    action(param, oldParam);
            };
            Filter = filter;
        }
        
        internal ActionDef(Action<T> action, Func<T, bool> filter = null) : this((newValue, oldValue) => action(newValue),
            filter == null ? null : (Func<T, T, bool>)((newValue, oldValue) => filter(newValue)))
        {
        }

        internal Action<T, T> Action { get; private set; }
        internal UnityEngine.Object Target { get; private set; }

        internal bool Subscribable()
        {
            // Unity's overloaded == treats destroyed objects as null. Once the bound object is
            // destroyed this returns false and NotifyAll drops the listener. Binding to null has
            // the same effect on the next notification.
            if (TargetSet && Target == null)
                return false;
            return true;
        }

        public void TakeUntilDestroy(UnityEngine.Object target)
        {
            TargetSet = true;
            Target = target;
        }
    }
}
