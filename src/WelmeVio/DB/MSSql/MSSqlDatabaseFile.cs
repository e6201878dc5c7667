/*
 * Holds one database file description, built either from explicit values or from one reader row
 * with columns such as LogicalName, PhysicalName and Type. The single-character type code drives
 * DatabaseFileType: 'L' maps to Log and any other code to Data, while FilePath returns the
 * physical name.
 */
using System;
using System.Data.SqlClient;

namespace WelmeVio.DB.MSSql
{
	/// <summary>
	/// Describes a database file.
	/// </summary>
	[Serializable]
	public class MSSqlDatabaseFile : DatabaseFile
	{
		string logicalName;
		public string LogicalName{get{return this.logicalName;}}

		string physicalName;
		public string PhysicalName{get{return this.physicalName;}}

		char type;
		public char Type{get{return this.type;}}

		string fileGroupName;
		public string FileGroupName{get{return this.fileGroupName;}}

		long size;
		public long Size{get{return this.size;}}

		long maxSize;
		public long MaxSize{get{return this.maxSize;}}

		bool isReadOnly;
		public bool IsReadOnly{get{return this.isReadOnly;}}

		bool isPresent;
		public bool IsPresent{get{return this.isPresent;}}

        public override DatabaseFileType DatabaseFileType
        {
            get
            {
                if (this.type == 'L')
                    return DatabaseFileType.Log;
                else
                    return DatabaseFileType.Data;
            }
        }

        public override string FilePath
        {
            get
            {
                return this.PhysicalName;
            }
        }

		public MSSqlDatabaseFile(SqlDataReader reader)
		{
			this.PopulateFromRestoreFilelistOnlyRecord(reader);
		}
		/// <summary>
		/// IsReadOnly and IsPresent stay false on this path, and the int sizes widen to long.
		/// </summary>
		public MSSqlDatabaseFile(string logicalName, string physicalName, char type, string fileGroupName, int size, int maxSize)
		{
			this.logicalName = logicalName;
			this.physicalName = physicalName;
			this.type = type;
			this.fileGroupName = fileGroupName;
			this.size = size;
			this.maxSize = maxSize;
		}

		/// <summary>
		/// The reader must already sit on a row, and each column is looked up by name, so a missing
		/// column makes GetOrdinal throw.
		/// </summary>
		private void PopulateFromRestoreFilelistOnlyRecord(SqlDataReader reader)
		{
			logicalName = reader.GetString(reader.GetOrdinal("LogicalName"));
			physicalName = reader.GetString(reader.GetOrdinal("PhysicalName"));
			char[] c = new char[1];
			// Copies only the first character of the Type column into a one-element buffer.
			reader.GetChars(reader.GetOrdinal("Type"), 0, c, 0, 1);
			this.type = c[0];

			// Only 'D' and 'L' are accepted here, so a row of any other type makes the constructor
			// throw instead of producing an object.
			if (this.type != 'D' && this.type != 'L')
				throw new ArgumentException("Invalid file type for backup");

			int fileGroupNameOrdinal = reader.GetOrdinal("FileGroupName");
			// A NULL file group becomes null rather than making GetString throw.
			fileGroupName = reader.IsDBNull(fileGroupNameOrdinal) ? null : reader.GetString(fileGroupNameOrdinal);

            // Size and MaxSize are converted to 64-bit values, so numeric or bigint columns are accepted.
            size = Convert.ToInt64(reader.GetValue(reader.GetOrdinal("Size")));
            maxSize = Convert.ToInt64(reader.GetValue(reader.GetOrdinal("MaxSize")));
			
            isReadOnly = reader.GetBoolean(reader.GetOrdinal("IsReadOnly"));
			isPresent = reader.GetBoolean(reader.GetOrdinal("IsPresent"));
		}
	}
}
