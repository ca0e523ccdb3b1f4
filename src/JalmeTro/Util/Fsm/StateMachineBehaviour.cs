using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeTro.Util.Fsm
{

    /// <summary>
    /// Implementation of the basic state machine behavior 
    /// </summary>
    /// <typeparam name="E"></typeparam>
    public class StateBehaviour<E> where E : struct
    {
        /// <summary>
        /// Must be assigned before any member below is used, since each one forwards to it.
        /// </summary>
        internal StateMachine<E> stateMachine;

        /// <summary>
        /// The default enter and exit yield once and end. Overrides can yield more to stretch a
        /// transition.
        /// </summary>
        internal virtual IEnumerator OnEnter()
        {
            yield return null;
        }
        internal virtual IEnumerator OnExit()
        {
            yield return null;
        }

        internal virtual void ChangedState()
        {
        }

        internal virtual void Update()
        {
        }

        public E CurrentState
        {
            get
            {
                return stateMachine.CurrentState;
            }
        }

        public void ChangeState(E state, TransitionType? transitionType = null)
        {
            stateMachine.ChangeState(state, transitionType);
        }

        public void SetData<T>(object data)
        {
            stateMachine.SetData<T>(data);
        }
        public T GetData<T>()
        {
            return stateMachine.GetData<T>();
        }
    }


    /// <summary>
    /// A state machine behaviour config
    /// </summary>
    public class StateDefinition<E> where E : struct
    {

        private List<Type> _behaviourTypes;
        /// <summary>
        /// List of types of sub behaviours that will be created for this state
        /// </summary>
        public List<Type> BehaviourTypes
        {
            get { return _behaviourTypes; }
        }

        public StateDefinition()
        {
            this._behaviourTypes = new List<Type>();
        }

        /// <summary>
        /// Adds behaviour to this state
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public StateDefinition<E> AddBehaviour<T>() where T : StateBehaviour<E>
        {
            // Duplicates are kept in order. Returns this so calls chain, e.g.
            // AddBehaviour<A>().AddBehaviour<B>().
            this._behaviourTypes.Add(typeof(T));
            return this;
        }
    }
}
