/*
 * Describes one writer component by its writer id, logical path and name, with an error value
 * callers can set.
 */
using System;

namespace WelmeVio.VSSInterop
{
    public interface IComponent
    {
        Guid WriterId { get; }

        string LogicalPath { get; }

        string ComponentName { get; }

        ComponentError Error { get; set; }
    }
}
