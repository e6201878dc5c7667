/*
 * The mirror of IGetCancelProperty: it reads enabled and acknowledged, and writes Cancelled.
 */
namespace WelmeVio.Activities
{
	public interface ISetCancelProperty
	{
		bool CancelEnabled { get; }
		bool Cancelled { set; }
		bool CancelAcknowledged { get; }
	}
}
