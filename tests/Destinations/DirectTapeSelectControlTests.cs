using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Portable.Controls;
using Xunit;

namespace WelmeVio.Tests.Destinations
{
	/// <summary>
	/// The tape drive picker of the restore dialog: the drives come from devcon, here a script
	/// beside the tests that lists two drives.
	/// </summary>
	public class DirectTapeSelectControlTests : IDisposable
	{
		private readonly string devcon = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devcon.exe");

		public DirectTapeSelectControlTests()
		{
			File.WriteAllText(devcon, "#!/bin/sh\necho 'SCSI\\SEQUENTIAL\\1: IBM ULT3580'\necho 'SCSI\\SEQUENTIAL\\2: Quantum LTO'\necho '2 matching device(s) found.'\n");
			System.Diagnostics.Process.Start("chmod", "+x \"" + devcon + "\"").WaitForExit();
		}

		public void Dispose()
		{
			File.Delete(devcon);
		}

		[Fact]
		public void ClickingTheListKeepsTheDriveTheBackupNamed()
		{
			using (var control = new DirectTapeSelectControl())
			{
				control.DriveName = "HP Ultrium 6";
				control.SymbolicName = @"\\.\tape3";
				ComboBox list = control.Controls.Find("driveNameComboBox", true).OfType<ComboBox>().Single();

				typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });

				Assert.Equal(new[] { "IBM ULT3580", "Quantum LTO" }, list.Items.Cast<string>());
				Assert.Equal("HP Ultrium 6", control.DriveName);
				Assert.Equal(@"\\.\tape3", control.SymbolicName);
			}
		}
	}
}
