using System;
using System.Collections.Generic;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.Facades.Volume;

namespace WelmeVio.Tests.Ransomware
{
	/// <summary>Keeps what the detector logs, in place of the event log.</summary>
	public class ListLoggingFacade : ILoggingFacade
	{
		public List<string> Messages { get; } = new List<string>();

		public void Log(string message)
		{
			Messages.Add(message);
		}

		public void LogError(string message, Exception exception = null)
		{
			Messages.Add(message);
		}
	}

	/// <summary>A plain folder in place of an NTFS volume: nothing to compress.</summary>
	public class PlainVolumeFacade : IVolumeFacade
	{
		public string GetVolumeFileSystem(string volume)
		{
			return "ext4";
		}

		public void EnableNtfsCompression(string directory)
		{
		}
	}
}
