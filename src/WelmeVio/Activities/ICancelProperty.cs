namespace WelmeVio.Activities
{
	/// <summary>
	/// The cancel flags of a piece of work, read and written from both sides: the display sets
	/// Cancelled, the work sets CancelAcknowledged once it has stopped.
	/// </summary>
	public interface ICancelProperty : IGetCancelProperty, ISetCancelProperty
	{
		new bool CancelEnabled { get; set; }
		new bool Cancelled { get; set; }
		new bool CancelAcknowledged { get; set; }
	}
}
