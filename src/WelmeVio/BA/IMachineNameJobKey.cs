namespace WelmeVio
{
	/// <summary>
	/// Names the machine and the job a backup belongs to: the two parts of the folder its data
	/// goes to and of the identifier it is found by again.
	/// </summary>
	public interface IMachineNameJobKey
	{
		string MachineName { get; }

		string JobKey { get; }
	}
}
