/*
 * Disposable context exposing backup and storage lists; dispose it once done with it.
 */
using WelmeVio.Data;
using System;
using System.Collections.Generic;
using System.Data.Entity;

namespace WelmeVio.BA.SQLiteEF {
	public interface IBackupAndRestoreDatabaseContext : IDisposable {
		IList<Backup.Backup> Backups { get; }
		IList<Storage> Storages { get; }
	}
}
