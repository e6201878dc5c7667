/*
 * Command service with one process-wide instance that SetInstance must create before GetInstance
 * or Instance will return it. Execute wraps a delegate in a remotable command, sends it through
 * the inherited Invoke, and returns the delegate's result.
 */
using System;
using WelmeVio.Commands;
using System.Runtime.CompilerServices;
using WelmeVio.Functional;

namespace WelmeVio.Commands.Remoting
{
	[Serializable]
	public class CommandDaemonProxy : CommandService
	{
		static CommandDaemonProxy StaticInstance;

		private CommandDaemonProxy(ICommandInvoker commandInvoker)
			: base(commandInvoker)
		{
		}

		public static CommandDaemonProxy GetInstance()
		{
			return GetInstance(false);
		}

		/// <summary>
		/// Synchronized, like SetInstance, so both lock on the type. With no instance set, passing
		/// true returns null instead of throwing.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static CommandDaemonProxy GetInstance(bool dontCauseException)
		{
			if (StaticInstance == null)
			{
				if (dontCauseException)
					return null;
				else
					throw new InvalidOperationException("Please call SetInstance before calling GetInstance");
			}

			return StaticInstance;
		}

		/// <summary>
		/// Builds a separate proxy over the given invoker each time; the shared instance is left
		/// unchanged.
		/// </summary>
		public static CommandDaemonProxy GetInstance(ICommandInvoker commandInvoker)
		{
			return new CommandDaemonProxy(commandInvoker);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void SetInstance(ICommandInvoker commandInvoker)
		{
			StaticInstance = new CommandDaemonProxy(commandInvoker);
		}

		public static CommandDaemonProxy Instance
		{
			get
			{
				return GetInstance();
			}
		}

		/// <summary>
		/// Executes the provided function as a command and returns its result
		/// </summary>
		public TResult Execute<TResult>(Func<TResult> function)
		{
			// Result is read from the command Invoke returns, not from the one built here, since
			// the returned instance is the one that ran.
			var command = new RemotableCommandWithResult<TResult>(function);
			command = Invoke(command);
			return command.Result;
		}
		/// <summary>
		/// Executes the provided action as a command in the BackgroundAgent
		/// </summary>
		public void Execute(Action action)
        {
            // ToFunc adapts the action so it reuses the function path; the resulting value is
            // discarded.
            Execute(action.ToFunc());
        }


	}
}
