using System;

namespace WelmeVio.Data.Zip.Sfx
{
	/// <summary>
	/// Exception that is thrown when the framwork is unable to process the module.
	/// </summary>
	public class InvalidSfxModuleException : ZipException
	{
		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		public InvalidSfxModuleException() : base( m_defaultMessage )
		{
		}

		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		/// <param name="message">Detailed exception message.</param>
		public InvalidSfxModuleException(string message) : base(message)
		{
		}

		/// <summary>
		/// Used when no message is given.
		/// </summary>
		private const string m_defaultMessage = "The binary could was not recognized as an Xceed SFX binary.";
	}
}
