using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.BA.Activities.Controls;
using WelmeVio.BA.BackupEngines.FileCopy;
using WelmeVio.BA.BackupEngines.FileCopy.Controls;
using WelmeVio.Replicator;
using WelmeVio.Text;
using Xunit;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.BA
{
	/// <summary>
	/// The activity monitor's detail panel (as the EBS add-in's monitor and the SQL restore wizard
	/// bind it to a job's activity) shows an engine's status in the display its
	/// ActivityDetailDisplay attribute names; the names give the parts' own assemblies, which are
	/// all built into one here.
	/// </summary>
	public class ActivityDetailPanelTests
	{
		[Fact]
		public void AnEnginesStatusShowsInTheDisplayItsAttributeNames()
		{
			// A file copy job at its volume, two files copied and one not, as the engine updates it.
			var copy = new ActivityCollection(Guid.NewGuid().ToString("N"), "File copy");
			var status = new FileCopyEngineStatus("copyexecution");
			status.StartVolume(copy, @"C:\");
			status.UpdateFileCopied(this, new FileEventArgs(Path.FromString("/data/report.txt"), Path.FromString("/backups/report.txt"), 3000));
			status.UpdateFileCopied(this, new FileEventArgs(Path.FromString("/data/notes.txt"), Path.FromString("/backups/notes.txt"), 2000));
			status.UpdateFileNotCopied(this, new FileNotCopiedEventArgs(Path.FromString("/backups/locked.db"), null, false, new WelmeVio.Traverser.FileInfo(512, DateTime.UtcNow, DateTime.UtcNow, FileAttributes.Normal), new Options()));
			status.CancelEnabled = true;
			copy.Detail = status;
			using (var panel = new ActivityDetailPanel())
			{
				panel.BindToActivity(copy);
				var display = panel.Controls.OfType<FileCopyEngineStatusDisplay>().Single();
				Func<string, Control> shown = name => display.Controls.Find(name, true).Single();
				Assert.Equal(@"C:\", shown("currentDriveBox").Text);
				Assert.Equal("In progress", shown("currentStatusBox").Text);
				Assert.Equal("2", shown("filesCopiedBox").Text);
				Assert.Equal("1", shown("filesNotCopiedBox").Text);
				Assert.Equal(SimpleByteSizeFormatter.FormatSize(5000UL), shown("bytesCopiedBox").Text);
				Assert.Equal(SimpleByteSizeFormatter.FormatSize(512UL), shown("bytesNotCopiedBox").Text);
				Assert.True(shown("cancelButton").Enabled);
			}
		}
	}
}
