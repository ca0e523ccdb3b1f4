using System;
using System.Collections.Generic;

namespace JalmeTro.Util
{

    public class Messenger
    {
        /// <summary>
        /// Handlers are keyed by the exact compile-time T, so a message sent as a base type never
        /// reaches handlers registered for a derived type.
        /// </summary>
        private Dictionary<Type, object> _messageHandlers = new Dictionary<Type, object>();

        /// <summary>
        /// Creates and stores the action object on first request, so later calls for the same T
        /// return that same object.
        /// </summary>
        public ActionObject<T> GetAction<T>()
        {
            ActionObject<T> action = TryGetAction<T>();
            if (action == null)
            {
                action = new ActionObject<T>();
                Type t = typeof(T);

                _messageHandlers[t] = action;
            }

            return action;
        }

        /// <summary>
        /// This is a convenience method for adding specific actions to the action object.
        /// </summary>
        /// <param name="ac"></param>
        /// <typeparam name="T"></typeparam>
        public void AddMessageHandler<T>(Action<T> ac)
        {
            var eventObj = GetAction<T>();
            eventObj += ac;
        }

        /// <summary>
        /// Reverse of the convenience method AddMessageHandler
        /// </summary>
        /// <param name="ac"></param>
        /// <typeparam name="T"></typeparam>
        public void RemoveMessageHandler<T>(Action<T> ac)
        {
            // Uses TryGetAction so that removing a handler never creates an empty entry.
            var eventObj = TryGetAction<T>();
            if (eventObj != null)
            {
                eventObj -= ac;
            }
        }

        /// <summary>
        /// Removes all message handlers of this type for a given owner object.
        /// Typically called when an owner object is being disposed.
        /// </summary>
        /// <param name="owner"></param>
        public void RemoveMessageHandlers(object owner)
        {
            foreach (Type t in _messageHandlers.Keys)
            {
                ((IActionObject) _messageHandlers[t]).RemoveActionsWithTarget(owner);
            }
        }

        /// <summary>
        /// Sends a message that will be captured by any object that has called AddMessageHandler on this messenger instance.
        /// </summary>
        /// <param name="param"></param>
        /// <typeparam name="T"></typeparam>
        public void SendMessage<T>(T param)
        {
            // With no handler ever added for T this does nothing and stores nothing.
            var eventObj = TryGetAction<T>();
            if (eventObj != null)
            {
                eventObj.Invoke(param);
            }
        }

        private ActionObject<T> TryGetAction<T>()
        {
            Type t = typeof(T);
            if (_messageHandlers.ContainsKey(t))
            {
                // The cast holds because only GetAction stores values, always an ActionObject<T>
                // under typeof(T).
                return (ActionObject<T>) _messageHandlers[t];
            }

            return null;
        }
    }

}
