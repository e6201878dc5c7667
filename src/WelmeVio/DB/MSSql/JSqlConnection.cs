/*
 * Wraps a SqlConnection behind IDbConnection and gives each wrapper a sequence number taken from a
 * shared static counter. Every member forwards straight to the inner connection, so commands,
 * transactions and state behave as SqlConnection's own.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WelmeVio.DB.MSSql
{
	/// <summary>
	/// Wrapper class for SqlConnection so that we can track the object IDs of the connections.
	/// </summary>
	[Serializable]
	public class JSqlConnection : IDbConnection
	{
		SqlConnection conn; 

		private int myId;

		static int id;
		/// <summary>
		/// Guards the shared counter so that two threads building wrappers at once never receive
		/// the same number.
		/// </summary>
		static object lockMe;

		static JSqlConnection()
		{
			lockMe = new object();
		}

		/// <summary>
		/// Returns the current value and then advances it, so the first wrapper gets 0 and the next
		/// gets 1; the counter is never reset.
		/// </summary>
		static int AssignAndIncrementID()
		{
			lock (lockMe)
			{
				return id++;
			}
		}

		#region passed thru to SqlConnection
		public JSqlConnection()
		{
			conn = new SqlConnection();
			myId = AssignAndIncrementID();
		}
		public JSqlConnection(string connectionString)
		{
			conn = new SqlConnection(connectionString);
			myId = AssignAndIncrementID();
		}

		#region IDbConnection Members

		public IDbTransaction BeginTransaction (IsolationLevel il)
		{
			return conn.BeginTransaction(il);
		}

		public IDbTransaction BeginTransaction ()
		{
			return conn.BeginTransaction();
		}

		public void ChangeDatabase (string databaseName)
		{
			conn.ChangeDatabase(databaseName);
		}

		public void Close ()
		{
			conn.Close();
		}

		public string ConnectionString {
			get {
				return conn.ConnectionString;
			}
			set {
				conn.ConnectionString = value;
			}
		}

		public int ConnectionTimeout {
			get {
				return conn.ConnectionTimeout;
			}
		}

		public IDbCommand CreateCommand ()
		{
			return conn.CreateCommand();
		}

		public string Database {
			get {
				return conn.Database;
			}
		}

		public void Open ()
		{
			conn.Open();
		}

		public ConnectionState State {
			get {
				return conn.State;
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose ()
		{
			conn.Dispose();
		}

		#endregion

		#endregion
	}
}
