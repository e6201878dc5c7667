using System;
using System.IO;

namespace WelmeVio.Zip.Pipe
{
	/// <summary>
	/// A pipe is based on a model of writing once reading once and then destroying
	/// It is thread safe lock free as it has only one in and one out port
	/// </summary>
	public class DiskPipe : Pipe
	{
		private string tempDirectory;
		private string fullPath;

		/// <summary>
		/// If the tempDirectory is not given then it looks for BasicPreferences Temp Directory
		/// </summary>
		/// <param name="tempDirectory"></param>
		/// <param name="maxLengthExpected"></param>
		public DiskPipe(string tempDirectory, ulong maxLengthExpected)
		{
			pipeType= PipeConstants.PipeType.DiskPipe;
			this.maxLengthExpected = maxLengthExpected;
			if (tempDirectory.Length > 0)
				this.tempDirectory = tempDirectory;
			else
				this.tempDirectory = WelmeVio.Preferences.BasicPreferences.GetInstance().TemporaryWorkDirectory;
			// A random file name under that directory; FileMode.Create truncates any existing file
			// with the same name.
			this.fullPath= Utilities.FormFullPath(this.tempDirectory, WelmeVio.IO.PathHandler.GetRandomFileName("DPp01"));

			stream= new FileStream(this.fullPath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
		}

		public override void Dispose()
		{
			Dispose (true);
			GC.SuppressFinalize(this);
		}

		protected override void Dispose(bool disposing)
		{
			if(!this.disposed)
			{
				// When disposing, the temporary file is removed together with the stream. This also runs from the
				// finalizer, where stream may already be finalized.
				if (disposing && stream != null)
				{
					stream.Close();
					File.Delete(fullPath);
				}
				stream = null;
				disposed= true;
			}
		}

		~DiskPipe()
		{
			Dispose(false);
		}
	}
}
