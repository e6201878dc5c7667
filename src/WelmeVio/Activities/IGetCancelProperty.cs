/*
 * Cancel state as seen from one side: it writes enabled and acknowledged, and reads Cancelled.
 */
namespace WelmeVio.Activities
{
	public interface IGetCancelProperty
	{
		bool CancelEnabled { set; }
		bool Cancelled { get; }
		bool CancelAcknowledged { set; }
	}
}
