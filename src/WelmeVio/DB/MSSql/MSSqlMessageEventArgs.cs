/*
 * Passes a single SqlError to message event handlers through a read-only field.
 */
using System;
using System.Data.SqlClient;

namespace WelmeVio.DB.MSSql
{
	[Serializable]
	public class MSSqlMessageEventArgs : EventArgs
	{
		public readonly SqlError Message;

		public MSSqlMessageEventArgs(SqlError message)
		{
			this.Message = message;
		}
	}
}
