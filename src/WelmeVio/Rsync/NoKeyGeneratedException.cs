using System;
namespace WelmeVio.Rsync
{
	[Serializable]
	public class NoKeyGeneratedException : Exception
	{
		/// <summary>
		/// A public field named Message hides the inherited Message property; the constructor gives
		/// the base message the same text, so code holding an Exception reference reads it too.
		/// </summary>
		public string Message = NoKeyText;

		private const string NoKeyText = "No key pair found.  Register with the RSync server to create a new key pair.";

		public NoKeyGeneratedException()
			: base(NoKeyText)
		{
		}
	}
}
