using WelmeVio.Commands;

namespace WelmeVio.Daemons {
	/// <summary>
	/// A daemon proxy invoker that performs no invocation.
	/// </summary>
	public class NoOpProxyInvoker : IDaemonProxyInvoker {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoOpProxyInvoker"/> class.
        /// </summary>
		public NoOpProxyInvoker() {
		}

        /// <summary>
        /// Begins an asynchronous command invocation.
        /// </summary>
        /// <param name="command">The <see cref="DaemonCommand"/> to invoke.</param>
        /// <param name="blocksAtServerOverride">An overridden invocation version of <see cref="WelmeVio.Commands.Command.BlocksAtServer"/>.</param>
        /// <param name="commandAsyncCallback">The <see cref="CommandAsyncCallback"/> delegate.</param>
        /// <param name="asyncState">An object that contains state information for this request.</param>
        /// <returns>An <see cref="ICommandAsyncResult"/> that represents the asynchronous invocation.</returns>
		public ICommandAsyncResult BeginInvoke(DaemonCommand command, TriState blocksAtServerOverride, CommandAsyncCallback commandAsyncCallback, object asyncState){
			// No call is made. Only the command and state reach the result. The callback is not
			// passed on, so it is never invoked here, and blocksAtServerOverride is ignored.
			return new FakedCommandAsyncResult(command, asyncState);
		}
	}
}
