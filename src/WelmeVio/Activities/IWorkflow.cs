/*
 * Contract for building an activity tree under a root collection and for executing a workflow.
 */
namespace WelmeVio.Activities
{
	public interface IWorkflow
	{
		void CreateActivityTree(WelmeVio.Activities.ActivityCollection root, string key, string description);
		void ExecuteWorkflow();
	}
}
