/*
 * Wraps an Action<T> so handlers are added and removed with + and -, which change and return the
 * same instance. Invoke does nothing when no handler is set.
 */
using System;

namespace JalmeTro.Util
{
    public class ActionObject<T> : IActionObject
    {
        private Action<T> Action;

        public void Invoke(T p)
        {
            Action?.Invoke(p);
        }
        
        public static ActionObject<T> operator +(ActionObject<T> acob, Action<T> ac)
        {
            acob.Action += ac;

            return acob;
        }

        public static ActionObject<T> operator -(ActionObject<T> acob, Action<T> ac)
        {
            acob.Action -= ac;

            return acob;
        }

        public void RemoveActionsWithTarget(object obj)
        {
            if (Action == null)
            {
                return;
            }

            // Loops over a snapshot of the invocation list, so removing during the loop is
            // allowed; every handler whose target is obj is removed.
            foreach (var d in Action.GetInvocationList())
            {
                if (d.Target == obj)
                {
                    Action -= (Action<T>)d;
                }
            }
        }
    }
}
