/*
 * Restores from a zip backup kept on an FTP server by downloading the archive, and an optional
 * auxiliary zip, into a per-instance temp folder and reading that local copy. The server object
 * comes from the backup location info, first in the constructor and again whenever
 * SetBackupLocation runs. OpenStream downloads only once, and the tempZipAvailable flag lets later
 * calls reopen the cached file. Dispose, or the finalizer, deletes the temp folder and everything
 * downloaded into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.FileCatalogue;
using WelmeVio.Traverser;
using WelmeVio.Zip;
using System.Linq;
using Path = System.IO.Path;

namespace WelmeVio.Restore
{
	class ZipFTPRestorer : ZipRestorer, IDisposable
	{	
		#region Constructors

		public ZipFTPRestorer(RestoreSelections selections, IPasswordPrompter<CatalogueID> passwordPrompter)
			: base(selections, passwordPrompter)
		{			
			ftpServer = (FTPServerForFile) this.BackupLocationInfo.BackupDestination;
		}
		
		#endregion
		
		#region Fields

		string tempPathZip = "";
		/// <summary>
		/// A random subfolder of the system temp path, fixed for the instance, so that Dispose can
		/// delete every download with one recursive call.
		/// </summary>
		readonly string tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private FTPServerForFile ftpServer;
		/// <summary>
		/// Becomes true only when connect, login, backup-path creation and the main archive
		/// download all succeed. An exception resets it, so the next OpenStream downloads again.
		/// </summary>
		private bool tempZipAvailable;
		bool disposed = false;

		#endregion

		#region Properties

		public override void SetBackupLocation(FileCatalogueTraverser fcTrav)
		{
			backupTraverser = fcTrav;
			if (Catalogue.BackupLocationInfo.BackupDestination != null) {
				ftpServer = (FTPServerForFile) Catalogue.BackupLocationInfo.BackupDestination;
			}
		}

		/// <summary>
		/// Steps run in order and stop at the first failure, and the client is disconnected only
		/// after all three succeed. The returned details are always empty.
		/// </summary>
		public override sealed bool TestConnection(out IEnumerable<string> notUsedErrorDetails) {
			notUsedErrorDetails = Enumerable.Empty<string>();
			string errorMessage = "";
			
			if (!ftpServer.Client.Connect(ref errorMessage))
				return false;
			if (!ftpServer.Client.Login(ref errorMessage))
				return false;
			if (!ftpServer.Client.CreateBackupPath(ref errorMessage))
				return false;
            ftpServer.Client.Disconnect(ref errorMessage);
			return true;
		}

		public override sealed Traverser.Traverser BackupLocationTraverser {
			get {
				return new EmptyTraverser();
			}
		}

		#endregion

		#region helper methods

		protected override sealed Stream OpenStream() {

			bool success = true;
			string errorMessage = "";
			string zipFilename = Catalogue.Name + ".zip";
			string auxZipFilename = zipFilename + AuxiliaryZip.Extension;
			string pathAuxZip = Path.Combine(tempFolder, auxZipFilename);
			try {
				// Later calls skip the download and reopen the archive already in tempPathZip.
				if (!tempZipAvailable)
				{
					Directory.CreateDirectory(tempFolder);
					if (success)
						success = ftpServer.Client.Connect(ref errorMessage);
					if (success)
						success = ftpServer.Client.Login(ref errorMessage);
					if (success)
						success = ftpServer.Client.CreateBackupPath(ref errorMessage);

					// A failed auxiliary download leaves success unchanged, so the restore goes on
					// without the auxiliary zip.
					if (success)
						auxZipDetected = ftpServer.Client.GetSingleFile(auxZipFilename, pathAuxZip, ref errorMessage);
					if (auxZipDetected)
						auxZip = new AuxiliaryZipRead(pathAuxZip);

					// tempPathZip is set here to the full archive path inside the download folder.
					tempPathZip = Path.Combine(tempFolder, zipFilename);
					if (success)
						success = ftpServer.Client.GetSingleFile(zipFilename, tempPathZip, ref errorMessage);

					// Runs whether or not the earlier steps succeeded.
					ftpServer.Client.Disconnect(ref errorMessage);

					tempZipAvailable = success;
				}
			} catch (Exception) {
				tempZipAvailable = false;
			}
			return new FileStream(tempPathZip, FileMode.Open);
		}

		protected override sealed ZipFile OpenZipFile(Stream stream) {
			ZipFile zipFile = new ZipFile(stream, 1, false, false);
			return zipFile;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		void Dispose(bool disposing)
		{
			if (!disposed) {
				try {
					// The recursive delete removes both downloaded files, and any exception is
					// ignored so that disposal never throws.
					Directory.Delete(tempFolder, true);
				} catch (Exception)
				{ }

				disposed = true; 
			}
		}

		~ZipFTPRestorer()
		{
			Dispose(false);
		}

		protected override GenericMedium getExpectedMedium(BackupLocationInfo backupLocationInfo, string label)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		protected override bool CheckIsBackupAttached(BackupLocationInfo backupLocationInfo, string label)
		{
			// Always reports the backup as attached, with no check of any medium.
			return true;
		}
		#endregion
	}
}
