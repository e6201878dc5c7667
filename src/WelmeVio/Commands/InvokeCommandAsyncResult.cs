/*
 * Placeholder async result handed out before the real one exists; once SetActualResult supplies
 * that result, EndInvoke forwards to the result's own command.
 */
using System;
using System.Security.Permissions;

namespace WelmeVio.Commands
{
    /// <summary>
    /// Summary description for InvokeCommandAsyncResult.
    /// </summary>
    [Serializable]
    public class InvokeCommandAsyncResult : CommandAsyncResult, INeedEndInvoking
    {
        private ICommandAsyncResult actualResult;

        public InvokeCommandAsyncResult(ICommand asyncCommand, object asyncState)
            : base(asyncCommand, asyncState)
        {}

        public void SetActualResult(ICommandAsyncResult actualResult)
        {
            this.actualResult = actualResult;
        }

        public void EndInvoke()
        {
            // Before SetActualResult has been called there is nothing to end, so the call does
            // nothing.
            if (actualResult == null)
            {
                return;
            }
            actualResult.AsyncCommand.EndInvoke(actualResult);
            return;
        }
    }
}
