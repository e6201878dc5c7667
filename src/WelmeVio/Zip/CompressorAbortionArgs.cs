using System;

namespace WelmeVio.Zip
{
	/// <summary>
	/// A compressor gave up on one file: the error and the file.
	/// </summary>
	public class CompressorAbortionArgs : EventArgs
	{
		public CompressorAbortionArgs(Exception exception, Traverser.Path filename)
		{
			Exception = exception;
			Filename = filename;
		}

		public Exception Exception { get; private set; }
		public Traverser.Path Filename { get; private set; }
	}
}
