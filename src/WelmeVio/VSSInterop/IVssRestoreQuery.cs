/*
 * Lists the components recorded as backed up, for a restore session to choose from.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.VSSInterop
{
    public interface IVssRestoreQuery : IVss, IDisposable
    {
        IEnumerable<IBackedUpComponent> BackedUpComponents { get; }
    }
}
