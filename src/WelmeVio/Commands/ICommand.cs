/*
 * Command contract with a Guid and a settable priority, invoked either synchronously through
 * Invoke or asynchronously through BeginInvoke paired with EndInvoke.
 */
using System;

namespace WelmeVio.Commands
{
    public interface ICommand
    {
        Guid Guid { get; }
        PriorityType Priority { get; set; }

        ICommand          Invoke();
        ICommandAsyncResult BeginInvoke(AsyncCallback commandAsyncCallback, object asyncState);
        ICommand EndInvoke(ICommandAsyncResult result);
    }
}
