using System;

namespace WelmeVio.Commands.Remoting
{
	/// <summary>
	/// How a command parameter travels: in, out or both, and whether its value stays a remote
	/// reference whose lifetime is sponsored while the command runs.
	/// </summary>
	[Flags]
	[Serializable]
	public enum CommandParameterOptions
	{
		IsInput = 1,
		IsOutput = 2,
		InputOutput = IsInput | IsOutput,
		OutputOnly = IsOutput,
		ByRef = InputOutput,
		Remote = 4,
		SponsorRemoteBeforeExecution = 8,
		UnsponsorRemoteOnCompletion = 16
	}
}
