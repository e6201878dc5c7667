using System;
using System.Threading;

namespace WelmeVio.FileCatalogue.BackupManagement
{
	/// <summary>
	/// A lock held for the life of the token Lock returns (using (x.Lock()) { ... }). Unlike
	/// Monitor it is not re-entrant and may be released from another thread.
	/// </summary>
	public class SemLock
	{
		readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

		public IDisposable Lock()
		{
			semaphore.Wait();
			return new Token(semaphore);
		}

		sealed class Token : IDisposable
		{
			SemaphoreSlim semaphore;

			public Token(SemaphoreSlim semaphore)
			{
				this.semaphore = semaphore;
			}

			public void Dispose()
			{
				var held = Interlocked.Exchange(ref semaphore, null);
				if (held != null)
					held.Release();
			}
		}
	}
}
