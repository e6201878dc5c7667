/*
 * Warning-level exception for garbage collection that adds a warning category, unsafe chunks found
 * or other, to the message and optional cancellation token passed to the base class.
 */
using System;
using System.Threading;

namespace WelmeVio.CloudDirectories
{
	[Serializable]
	public class GarbageCollectorWarningException : WarningException
	{
		public GarbageCollectorWarningType WarningType { get; set; }

		public GarbageCollectorWarningException(GarbageCollectorWarningType warningType, string message, CancellationToken cancellationToken=default(CancellationToken))
			: base(message, cancellationToken)
		{
			WarningType=warningType;
		}

		public enum GarbageCollectorWarningType
		{
			UnsafeChunksIdentified,
			Other
		}
	}
}
