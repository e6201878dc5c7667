/*
 * Extends IWorkflow with an ExecuteWorkflow method taking a skip flag.
 */
using WelmeVio.Activities;

namespace WelmeVio.BA.BackupEngines
{
    public interface IWorkflowWithSkip : IWorkflow
    {
        void ExecuteWorkflow(bool skip);
    }
}
