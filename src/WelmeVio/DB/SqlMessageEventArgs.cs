using System;

namespace WelmeVio.DB
{
	/// <summary>
	/// EventArgs for the incoming messages for SqlMessage event on ISqlServer (which is handled by the
	/// container ISqlDb). Contains all relevant info for the message event.
	/// </summary>
	[Serializable]
	public class SqlMessageEventArgs : EventArgs
	{
		/// <summary>
		/// Details of the message which was received.
		/// </summary>
		public readonly SqlMessage Message;

		/// <summary>
		/// Carries one SqlMessage, raised by MSSqlDb after it maps a SqlError class to a severity.
		/// </summary>
		public SqlMessageEventArgs(SqlMessage message)
		{
			this.Message = message;
		}
	}
}
