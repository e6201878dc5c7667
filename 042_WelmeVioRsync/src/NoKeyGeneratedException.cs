using System;
namespace WelmeVio.Rsync
{
	[Serializable]
	public class NoKeyGeneratedException : Exception
	{
		/// <summary>
		/// A public field named Message hides the inherited Message property, so code holding an
		/// Exception reference reads the base message instead.
		/// </summary>
		public string Message = "No key pair found.  Register with the RSync server to create a new key pair.";
	}
}
