/*
 * Contract for registering and unregistering objects that expose the IGetCancelProperty view.
 */
namespace WelmeVio.Activities
{
	public interface ICancelManager
	{
		void RegisterCanceller(IGetCancelProperty canceller);
		void UnregisterCanceller(IGetCancelProperty canceller);
	}
}
