using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.FileSystem.Quick;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Quick action session that creates quick action items from the files of an Ftp connection.
	/// </summary>
	internal class QuickFtpTransfer : AbstractQuickAction, IDisposable
	{
		private FtpConnection m_ftpConnection;

		/// <summary>
		/// Creates a new session on an Ftp connection
		/// </summary>
		public QuickFtpTransfer(FtpConnection ftpConnection)
		{
			if (ftpConnection == null) throw new ArgumentNullException("ftpConnection");
			m_ftpConnection = ftpConnection;
        }

		/// <summary>
		/// Creates a list of Items from a path list, starting at the Ftp root folder.
		/// </summary>
		public List<FileSystemItem> CreateItemListFromPath(bool isFromDiskPath, string[] filePaths, bool recursive)
		{
			// The walk starts at the Ftp root folder "\", whatever the local directory separator,
			// which serves as the Ftp root for every given path.
			FtpFolder ftpFolder = new FtpFolder(m_ftpConnection, "\\");

			return base.CreateItemListFromPaths(ftpFolder, isFromDiskPath, filePaths, recursive, null);
		}

		/// <summary>
		/// Closes every connection of the shared Ftp connection, so the session is unusable
		/// afterwards.
		/// </summary>
		void IDisposable.Dispose()
		{
			m_ftpConnection.CloseConnections();
		}

		#region AbstractQuickAction impl
		/// <summary>
		/// Returns null for anything that is not an FtpFile, so folders and other items found
		/// during the walk produce no quick action item.
		/// </summary>
		protected override Data.FileSystem.Quick.AbstractQuickActionItem OnGetFolderContentItemFound(FileSystemItem aFileSystemItem)
		{
			AbstractQuickActionItem newQuickRelation = null;
			if (aFileSystemItem is FtpFile)
			{
				newQuickRelation = new QuickFtpItem((FtpFile)aFileSystemItem);
			}
			return newQuickRelation;
		}
		#endregion
	}
}
