namespace WelmeVio.Windows.Forms.Popups
{
	/// <summary>
	/// This delegate is used to report the processing task's progress. 
	/// The receiver is expected to handle the ProgressPercent and 
	/// the ProgressString yielded by the ProgressEventArgs.
	/// </summary>
	public delegate void ProgressEventHandler(object sender, ProgressEventArgs args);
}
