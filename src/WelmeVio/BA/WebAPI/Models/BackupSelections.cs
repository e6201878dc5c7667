/*
 * Wraps the BackupSelection entries that make up a job's selections.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models
{
	public class BackupSelections
	{
		public IEnumerable<BackupSelection> Selections { get; set; }

	}
}
