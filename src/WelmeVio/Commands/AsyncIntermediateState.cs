/*
 * Bundles a command's completion callback with its async result so both can travel as one state
 * object; the pair is fixed at construction and exposed read-only.
 */
using System;

namespace WelmeVio.Commands
{
	/// <summary>
	/// Summary description for AsyncIntermediateState.
	/// </summary>
    [Serializable]
    public class AsyncIntermediateState
    {
        private CommandAsyncCallback commandAsyncCallback;
        private CommandAsyncResult commandAsyncResult;

        public CommandAsyncCallback CommandAsyncCallback
        { get { return commandAsyncCallback; } }

        public CommandAsyncResult CommandAsyncResult
        { get { return commandAsyncResult; } }

        /// <summary>
        /// Either argument may be null, since nothing here checks them.
        /// </summary>
        public AsyncIntermediateState(CommandAsyncCallback commandAsyncCallback, CommandAsyncResult commandAsyncResult)
        {
            this.commandAsyncCallback = commandAsyncCallback;
            this.commandAsyncResult = commandAsyncResult;
        }
    }
}
