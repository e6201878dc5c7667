/*
 * Async result that is already completed when constructed, for calls that return without real
 * asynchronous work; a failure inside SetCompleted is swallowed.
 */
using System;

namespace WelmeVio.Commands
{
    /// <summary>
    /// Summary description for FakeCommandAsyncResult.
    /// </summary>
    [Serializable]
    public class FakedCommandAsyncResult : CommandAsyncResult
    {
        public FakedCommandAsyncResult(ICommand asyncCommand, object asyncState)
            : base(asyncCommand, asyncState)
        {
            try { SetCompleted(); } catch {}
        }
    }
}
