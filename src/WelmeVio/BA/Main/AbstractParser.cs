using System;
using WelmeVio.BA.Exmerge.Exbackup;
using WelmeVio.Logging;

namespace WelmeVio.BA.Main
{
	/// <summary>
	/// Base of the line parsers of a tool's output: a parser moves through the states of a run
	/// (StateEnum, in order), tells listeners of each change, and can be finished when the output
	/// stops before the run's end.
	/// </summary>
	[Serializable]
	public abstract class AbstractParser
	{
		private StateEnum currentState = StateEnum.NotStarted;

		/// <summary>
		/// Raised on every change of state.
		/// </summary>
		[field: NonSerialized]
		public event StateChangedEventHandler StateChanged;

		public virtual StateEnum CurrentState
		{
			get { return this.currentState; }
		}

		/// <summary>
		/// Moves to the given state; setting the state it is already in changes nothing.
		/// </summary>
		protected void SetState(StateEnum newState)
		{
			StateEnum previousState = this.currentState;
			if (previousState == newState)
				return;
			this.currentState = newState;
			OnStateChanged(previousState, newState);
		}

		protected virtual void OnStateChanged(StateEnum previousState, StateEnum newState)
		{
			if (this.StateChanged != null)
				this.StateChanged(this, new StateChangedEventArgs(previousState, newState));
		}

		/// <summary>
		/// A line the parser doesn't use in its current state: written to the debug log.
		/// </summary>
		protected virtual void OnIgnoredMessage(string message)
		{
			EventLog.LogDebug(GetType().Name, "Ignored line", message);
		}

		/// <summary>
		/// Ends the run where the output stopped.
		/// </summary>
		public abstract void ForceFinish();
	}
}
