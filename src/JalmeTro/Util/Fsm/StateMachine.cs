/*
 * Finite state machine keyed by a struct, where each state lists behaviour types and the machine
 * holds live behaviour instances. A transition runs as a coroutine on the CoroutineRunner: it
 * keeps instances the new state still lists, exits the rest, and creates and enters new ones in
 * the order TransitionType picks. It then updates the lists and fires OnStateChanged. While a
 * transition runs, Update skips every behaviour and ChangeState drops requests. Transient
 * behaviours live beside the state's own and are updated and notified of changes; a typed data
 * store lets behaviours share objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalmeTro.Util.Components;
using UnityEngine;

namespace JalmeTro.Util.Fsm
{
	[System.Serializable]
	public class StateMachine<E> where E : struct
	{
		public Action OnStateChanged;
		/// <summary>
		/// Dictionary.Add throws on a duplicate key, so each state key can be added once.
		/// </summary>
		private Dictionary<E, StateDefinition<E>> _stateDictionary;
		private MonoBehaviour _coroutineRunner;
		private List<StateBehaviour<E>> _currentBehaviours;
		private List<StateBehaviour<E>> _transientBehaviours;
		/// <summary>
		/// Transient behaviours queued by RemoveTransientBehaviour; their OnExit runs during the
		/// next transition, not immediately.
		/// </summary>
		private List<StateBehaviour<E>> _transientToRemove;
		private E _currentState;
		private E _previousState;
		/// <summary>
		/// Holds one object per type key, so storing under the same type again replaces the earlier
		/// value.
		/// </summary>
		private Dictionary<Type, object> _dataDictionary;
		/// <summary>
		/// True from the start of TransitionToState until its final step; it gates both Update and
		/// ChangeState.
		/// </summary>
		private bool _transitioning = false;
		private TransitionType _defaultTransitionType;

		public E CurrentState => _currentState;
		public E PreviousState => _previousState;
		
		public bool IsTransitioning => _transitioning;

		public string[] CurrentBehaviourNames => _currentBehaviours.Select(b => b.GetType().Name).ToArray();
		public string[] TransientBehaviourNames => _transientBehaviours.Select(b => b.GetType().Name).ToArray();

		public StateMachine()
		{
			_stateDictionary = new Dictionary<E, StateDefinition<E>>();
			_dataDictionary = new Dictionary<Type, object>();
			_currentBehaviours = new List<StateBehaviour<E>>();
			_transientBehaviours = new List<StateBehaviour<E>>();
			_transientToRemove = new List<StateBehaviour<E>>();
		}

		/// <summary>
		/// Must run before ChangeState or AddTransientBehaviour, which use the runner. The initial
		/// transition starts here, with _previousState recorded as default(E).
		/// </summary>
		public void Initialize(CoroutineRunner coroutineRunner, E initialState, TransitionType transitionType)
		{
			_coroutineRunner = coroutineRunner;
			_defaultTransitionType = transitionType;
			// Lets behaviours fetch the runner with GetData<CoroutineRunner>().
			SetData<CoroutineRunner>(_coroutineRunner);
			
			coroutineRunner.StartCoroutine(TransitionToState(initialState, transitionType));
		}

		/// <summary>
		/// Returns the new definition so the caller can list its behaviour types; a transition to a
		/// key never added throws KeyNotFoundException.
		/// </summary>
		public StateDefinition<E> Add(E stateKey)
		{
			var def = new StateDefinition<E>();
			_stateDictionary.Add(stateKey, def);
			return def;
		}

		/// <summary>
		/// The key is the type argument T, not data's runtime type, so a value stored with
		/// SetData&lt;IFoo&gt; is found only by GetData&lt;IFoo&gt;. Passing null removes the
		/// entry.
		/// </summary>
		public void SetData<T>(object data)
		{
			var type = typeof(T);
			if (data == null)
			{
				_dataDictionary.Remove(type);
				return;
			}
			if (_dataDictionary.ContainsKey(type))
			{
				_dataDictionary[type] = data;
				return;
			}
			_dataDictionary.Add(type, data);
		}

		/// <summary>
		/// Returns default(T), null for reference types, when nothing is stored under T; a stored
		/// value of an incompatible type makes the cast throw InvalidCastException.
		/// </summary>
		public T GetData<T>()
		{
			var type = typeof(T);
			if (_dataDictionary.ContainsKey(type))
			{
				return (T)_dataDictionary[typeof(T)];
			}
		
			return default;
		}

		/// <summary>
		/// Creates T through its parameterless constructor and starts OnEnter at once, without
		/// waiting for a transition; Update reaches it even while that OnEnter is still running.
		/// </summary>
		public void AddTransientBehaviour<T>() where T : StateBehaviour<E>
		{
			var b = Activator.CreateInstance<T>();
			b.stateMachine = this;
			
			_transientBehaviours.Add(b);
			_coroutineRunner.StartCoroutine(TransitionTransient(b, true));
		}

		/// <summary>
		/// Updates stop at once, but OnExit is deferred to the end of the next transition and does
		/// not run until one happens.
		/// </summary>
		public void RemoveTransientBehaviour<T>(T behaviour) where T : StateBehaviour<E>
		{
			_transientBehaviours.Remove(behaviour);
			_transientToRemove.Add(behaviour);
		}
		
		/// <summary>
		/// Wraps OnEnter or OnExit so the runner can drive it as its own coroutine.
		/// </summary>
		private IEnumerator TransitionTransient(StateBehaviour<E> newBh, bool enter)
		{
			if (enter)
			{
				yield return newBh.OnEnter();
			}
			else
			{
				yield return newBh.OnExit();
			}
		}
		
		/// <summary>
		/// Must be called from outside each frame; kept behaviours update first, then transient
		/// ones.
		/// </summary>
		public void Update()
		{
			if (_transitioning)
			{
				return;
			}

			foreach (var state in _currentBehaviours)
			{
				state.Update();
			}

			foreach (var state in _transientBehaviours)
			{
				state.Update();
			}
		}

		/// <summary>
		/// Requests made during a transition are dropped with a warning, not queued; a null type
		/// falls back to the one given to Initialize.
		/// </summary>
		public void ChangeState(E state, TransitionType? transitionType = null)
		{
			if (_transitioning)
			{
				Debug.LogWarning($"Cannot change state to {state}. State machine is already transitioning.");
				return;
			}
			transitionType ??= _defaultTransitionType;
			_coroutineRunner.StartCoroutine(TransitionToState(state, transitionType.Value));
		}

		/// <summary>
		/// _previousState is set immediately, but _currentState changes only partway through, once
		/// exits have finished or been started.
		/// </summary>
		private IEnumerator TransitionToState(E newState, TransitionType transitionType)
		{
			_transitioning = true;
			_previousState = _currentState;
			
			// Reuse any existing state
			var existingBehaviours = new List<StateBehaviour<E>>();
			var newBehaviours = new List<StateBehaviour<E>>();
			// For each listed type, the first current instance assignable to it is kept, and
			// unmatched types get a fresh instance. Example: current {A, B} and a new state
			// listing {B, C} keep B, create C and exit A.
			foreach (var behaviourType in _stateDictionary[newState].BehaviourTypes)
			{
				var found = false;
				for (var index = 0; index < _currentBehaviours.Count; index++)
				{
					var existing = _currentBehaviours[index];
					// IsInstanceOfType also matches subclasses, so a listed base type keeps a
					// derived instance.
					if (behaviourType.IsInstanceOfType(existing))
					{
						existingBehaviours.Add(existing);
						found = true;
						break;
					}
				}

				if (found == false)
				{
					// The as-cast gives null for a type not derived from StateBehaviour<E>, and
					// the next line then throws NullReferenceException.
					var newBh = Activator.CreateInstance(behaviourType) as StateBehaviour<E>;
					newBh!.stateMachine = this;
					newBehaviours.Add(newBh);
				}
			}

			// Everything current that was not kept is exited.
			var cameOut = new List<StateBehaviour<E>>(_currentBehaviours);
			cameOut.RemoveAll(state => existingBehaviours.Contains(state));

			var enterExitRoutines = new List<Coroutine>();

			// EnterThenExit runs each exit and then each enter one at a time.
			// EnterParallelThenExitParallel starts all exits together and waits, then does the
			// same for all enters. EnterThenExitParallel starts exits and enters together and
			// waits for all of them. Any other value skips exits and enters and leaves
			// _currentState unchanged.
			switch (transitionType)
			{
				case TransitionType.EnterThenExit:
					foreach (var bh in cameOut)
					{
						// Yielding an IEnumerator inside a coroutine makes Unity run it as a
						// nested coroutine and wait for it to finish.
						yield return bh.OnExit();
					}

					_currentState = newState;
					// Enter new behaviours
					foreach (var bh in newBehaviours)
					{
						yield return bh.OnEnter();
					}
					break;
				case TransitionType.EnterParallelThenExitParallel:
					foreach (var bh in cameOut)
					{
						enterExitRoutines.Add(_coroutineRunner.StartCoroutine(bh.OnExit()));
					}

					// The routines started together, so waiting on each in turn ends only when all
					// have finished.
					foreach (var co in enterExitRoutines)
					{
						yield return co;
					}

					_currentState = newState;
					enterExitRoutines.Clear();
					// Enter new behaviours
					foreach (var bh in newBehaviours)
					{
						enterExitRoutines.Add(_coroutineRunner.StartCoroutine(bh.OnEnter()));
					}
					
					foreach (var co in enterExitRoutines)
					{
						yield return co;
					}
					break;
				case TransitionType.EnterThenExitParallel:
					enterExitRoutines = new List<Coroutine>();
					foreach (var bh in cameOut)
					{
						enterExitRoutines.Add(_coroutineRunner.StartCoroutine(bh.OnExit()));
					}
					_currentState = newState;
					// Enter new behaviours
					foreach (var bh in newBehaviours)
					{
						enterExitRoutines.Add(_coroutineRunner.StartCoroutine(bh.OnEnter()));
					}
					
					foreach (var co in enterExitRoutines)
					{
						yield return co;
					}
					break;
			}

			// Kept behaviours hear of the change only after new ones have entered; newly entered
			// behaviours get no ChangedState call.
			foreach (var state in existingBehaviours)
			{
				state.ChangedState();
			}
			
			// Transients queued for removal were already taken out of this list, so they are not
			// notified.
			foreach (var state in _transientBehaviours)
			{
				state.ChangedState();
			}

			// Deferred transient exits run one after another here while _transitioning is still
			// true.
			foreach (var state in _transientToRemove)
			{
				yield return state.OnExit();
				_transientBehaviours.Remove(state);
			}
			_transientToRemove.Clear();
			
			// The live list changes only here, so during the exit and enter phases
			// _currentBehaviours still holds the old set.
			foreach (var state in cameOut)
			{
				_currentBehaviours.Remove(state);
			}

			// New instances go after the kept ones, so Update runs kept behaviours first in their
			// earlier order.
			_currentBehaviours.AddRange(newBehaviours);
			_transitioning = false;
			// Fires after _transitioning is cleared, so a handler can call ChangeState at once.
			OnStateChanged?.Invoke();
		}
	}
}
