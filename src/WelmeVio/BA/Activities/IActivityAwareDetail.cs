/*
 * Contract for a detail view bound to an activity and told of its status changes.
 */
using WelmeVio.Activities;

namespace WelmeVio.BA.Activities
{
	public interface IActivityAwareDetail
	{
		void BindActivity(Activity activity, bool isRoot);

		void OnActivityStatusChanged(Activity activity);
	}
}
