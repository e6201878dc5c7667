/*
 * Reports whether content is available yet and signals when it updates.
 */
using WelmeVio.BA.BackupJobs;
using System;

namespace WelmeVio.BA.Poller {
	public interface IRequiresPreload {
		bool ContentAvailable { get; }
		event EventHandler ContentUpdated;
	}
}
