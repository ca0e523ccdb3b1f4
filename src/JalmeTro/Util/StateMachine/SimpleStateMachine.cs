using System.Collections.Generic;

namespace JalmeTro.Util.StateMachine
{
	public partial class SimpleStateMachine<T>
	{
		bool _hasState = false;

		public void SetState(T id)
		{
			_nextSt = id;
		}

		/// <summary>
		/// Switches to the next state when it differs from the current one or the machine was just
		/// initialized, then runs the current state's Update.
		/// </summary>
		public void Update()
		{
			if (!_initialized || !EqualityComparer<T>.Default.Equals(_nextSt, _stId))
			{
				if (_hasState)
				{
					_actions[_stId].Exit?.Invoke();
				}
				_stId = _nextSt;
				_hasState = true;
				_initialized = true;
				_actions[_stId].Enter?.Invoke();
			}
			_actions[_stId].Update?.Invoke();
		}
	}
}
