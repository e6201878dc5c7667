using System;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Summary description for SynchronizationException.
	/// </summary>
	public class SynchronizationException : Exception
	{
		public SynchronizationException(string message) : base(message)
		{
		}
	}
}
