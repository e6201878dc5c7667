/*
 * Remotable command that runs a stored function and keeps its return value for the caller to read.
 */
using System;

namespace WelmeVio.Commands.Remoting
{
	[Serializable]
	public class RemotableCommandWithResult<TResult> : RemotableCommand
	{
		protected Func<TResult> _commandFunction;
		protected TResult _result;

		public RemotableCommandWithResult()
			: base()
		{
		}

		public RemotableCommandWithResult(Func<TResult> function)
			: this()
		{
			_commandFunction = function;
		}

		public TResult Result
		{
			get { return _result; }
			protected set { _result = value; }
		}

		protected override void Execute()
		{
			// Built with the parameterless constructor, Execute leaves Result at default(TResult),
			// for example 0 for int.
			if (_commandFunction != null)
				_result = _commandFunction();
		}
	}
}
