using System;
using System.Runtime.Serialization;

namespace WelmeVio.DB
{
	/// <summary>
	/// Indicates that an operations was attempted against a set of transactional backups that were executed
	/// against the master system database.
	/// </summary>
	/// <remarks>
	/// Point-in-time restores and certain other functions cannot be performed against the master system database.
	/// </remarks>
	[Serializable]
	public class MasterTransactionalBackupsNotSupportedException : NotSupportedException
	{
		public MasterTransactionalBackupsNotSupportedException()
		{}
		public MasterTransactionalBackupsNotSupportedException(string message)
			: base(message)
		{}
		public MasterTransactionalBackupsNotSupportedException(string message, System.Exception innerException)
			: base(message, innerException)
		{}

		protected MasterTransactionalBackupsNotSupportedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{}
	}
}
