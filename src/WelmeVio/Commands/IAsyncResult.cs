/*
 * Extends the standard IAsyncResult with an operation Guid and a typed Result.
 */
using System;

namespace WelmeVio.Commands
{
    public interface IAsyncResult<TResult> : IAsyncResult
    {
        Guid Id { get; }
        TResult Result { get; }
    }
}
