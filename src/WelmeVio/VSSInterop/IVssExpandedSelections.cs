/*
 * Selection after expansion: it answers both selection and per-component queries, can be
 * pretty-printed, and lists explicitly selected writers together with system writers.
 */
using System;
using System.Collections.Generic;

using WelmeVio.Functional;

namespace WelmeVio.VSSInterop
{
    public interface IVssExpandedSelections : IVssSelections, IVssQuerySelections, IPrettyPrintable
    {
        IEnumerable<Guid> ExplicitlySelectedAndSystemWriters { get; }
    }
}
