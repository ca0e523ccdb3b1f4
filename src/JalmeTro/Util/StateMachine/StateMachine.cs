/*
 * Keeps optional Enter, Update and Exit callbacks per state id in a generic state machine whose
 * other parts supply SetState.
 */
using System;
using System.Collections.Generic;

namespace JalmeTro.Util.StateMachine
{
	public class SimpleStateMachineState
	{
		public Action Enter = null;
		public Action Update = null;
		public Action Exit = null;
	}


	public partial class SimpleStateMachine<T>
	{

		Dictionary<T, SimpleStateMachineState> _actions = new Dictionary<T, SimpleStateMachineState>();
		T _nextSt;
		bool _initialized = false;

		private T _stId
		{
			get; set;
		}

		public void AddState(T id)
		{
			AddState(id, new SimpleStateMachineState());
		}
		public void AddState(T id, Action Enter)
		{
			AddState(id, Enter, null);
		}
		public void AddState(T id, Action Enter, Action Update)
		{
			AddState(id, Enter, Update, null);
		}
		public void AddState(T id, Action Enter, Action Update, Action Exit)
		{
			AddState(id, new SimpleStateMachineState
			{
				Enter = Enter,
				Update = Update,
				Exit = Exit
			});
		}
		/// <summary>
		/// Lets the caller fill a fresh state's callbacks before it is registered.
		/// </summary>
		public void AddState(T id, Action<SimpleStateMachineState> initializer)
		{
			SimpleStateMachineState st = new SimpleStateMachineState();
			initializer.Invoke(st);
			AddState(id, st);
		}
		/// <summary>
		/// Every overload ends here; the indexer replaces any state already registered under the
		/// same id instead of throwing.
		/// </summary>
		public void AddState(T id, SimpleStateMachineState st)
		{
			_actions[id] = st;
		}

		public void Initialize(T stateId)
		{
			// Cleared before SetState so the start state is handled as a first entry.
			_initialized = false;
			SetState(stateId);
		}
	}
}
