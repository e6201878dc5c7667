using System;
using System.IO;

namespace WelmeVio.Zip.Pipe
{
	/// <summary>
	/// A pipe is written and then read; the position rewinds to 0 on the first write and on the
	/// first read, and again after Reset.
	/// </summary>
	public abstract class Pipe : IDisposable
	{
		protected bool firstRead   = true;
		protected bool firstWrite  = true;
		
		protected bool lastBlockDone = true;

		protected int defaultPipeLength;
		protected ulong maxLengthExpected;
		protected ulong serial;
		protected Stream stream;
		
		protected bool disposed;
		protected long length; // Length of written bytes in Pipe
		protected bool writeCompleted;

		protected PipeConstants.PipeType pipeType;
		public PipeConstants.PipeType PipeType
		{
			get { return pipeType; }
		}

		public bool readyFlag1;

		public bool LastBlockDone
		{
			set {lastBlockDone = value;}
			get { return lastBlockDone;}
		}

		public bool WriteCompleted
		{
			get { return writeCompleted; }
			set { writeCompleted= value; }
		}

		public long Length
		{
			get
			{				
				return length;
			}
		}

		public ulong Serial
		{
			get
			{				
				return serial;
			}
			set
			{
				serial= value;
			}
		}
		
		public virtual void  Write(byte [] buffer)
		{
			// Only the first write rewinds; later writes append, and length counts every write,
			// including writes made again after Reset.
			if (firstWrite == true)
				stream.Seek(0, SeekOrigin.Begin);

			stream.Write(buffer, 0, buffer.Length);
			length+= buffer.Length;
			
			firstWrite = false;
		}

		public virtual void Write(byte[] buffer, int n)
		{
			if (firstWrite == true)
				stream.Seek(0, SeekOrigin.Begin);

			stream.Write(buffer, 0, n);
			length+= n;
			
			firstWrite = false;
		}

		public virtual void Write(byte[] buffer, int n, bool lastBlock)
		{
			if (firstWrite == true)
				stream.Seek(0, SeekOrigin.Begin);

			// The flag records the caller's last-block marker; for reading, end of stream is
			// computed from the position instead.
			lastBlockDone= lastBlock;
			stream.Write(buffer, 0, n);
			length += n;
			
			firstWrite = false;
		}


		public virtual int Read(byte[] buffer, int numberOfBytes, ref bool lastBlock)
		{
			if (firstRead == true)
				stream.Seek(0, SeekOrigin.Begin);

			int bytesCount = stream.Read(buffer, 0, numberOfBytes);
			// True once the read reaches the current end of the stream, so a reader that overtakes
			// the writer sees a false end.
			lastBlock=  stream.Position == stream.Length;

			firstRead = false;

			return bytesCount;
		}

		
		public virtual byte[] Read(int numberOfBytes, ref bool lastBlock)
		{
			byte [] buffer= new byte[numberOfBytes];

			if (firstRead == true)
				stream.Seek(0, SeekOrigin.Begin);

			int bytesCount= stream.Read(buffer, 0, numberOfBytes);
			lastBlock=  stream.Position == stream.Length;

			firstRead = false;

			// A short read returns a trimmed copy, so the array length equals the bytes read; it
			// is empty at end of stream.
			if (bytesCount == numberOfBytes)
				return buffer;
			else 
			{
				byte[] temp= new byte[bytesCount];
				Array.Copy(buffer, temp, bytesCount);
				return temp;
			}
		}

		// Reset the Stream Postions to 0
		public void Reset()
		{
			firstRead = true;
			firstWrite = true;
			stream.Seek(0, SeekOrigin.Begin);
		}

		public virtual void Dispose()
		{
			Dispose(true);
			// Take this object off the finalization queue
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if(!this.disposed)
			{
				// If disposing equals true, dispose all managed
				// and unmanaged resources.
				if(disposing)
				{
					// Dispose managed resources.
					if (stream != null)
					{
						stream.Close();
						stream.Dispose();
					}
				}

				// Call the appropriate methods to clean up
				// unmanaged resources here.
				// If disposing is false,
				// only the following code is executed.       
				stream= null;
				// Note disposing has been done.
				disposed = true;
			}
		}

		~Pipe()
		{
			Dispose(false);
		}
	}
}
