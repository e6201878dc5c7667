using System.Threading;

namespace WelmeVio.Threading
{
	public static class InterlockedExtensions
	{
		/// <summary>
		/// Sets target to value when value is greater, atomically (a running maximum several
		/// threads update).
		/// </summary>
		public static void AssignIfNewValueGreater(ref this long target, long value)
		{
			long current;
			while (value > (current = Interlocked.Read(ref target)))
			{
				if (Interlocked.CompareExchange(ref target, value, current) == current)
				{
					return;
				}
			}
		}
	}
}
