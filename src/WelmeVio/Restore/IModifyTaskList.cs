/*
 * Exposes TaskListChanged for listeners interested in changes to the task list.
 */
using System;

namespace WelmeVio.Restore
{
    public interface IModifyTaskList
    {
        event EventHandler TaskListChanged;
    }
}
