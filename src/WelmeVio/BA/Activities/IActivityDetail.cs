/*
 * Contract for a view that accepts a detail object through a setter only.
 */
namespace WelmeVio.BA.Activities
{
	public interface IActivityDetail
	{
		object ActivityDetail
		{
			set;
		}
	}
}
