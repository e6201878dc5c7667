/*
 * One backup selection: a selection type written by name, lists of included and excluded entries,
 * and flags for bare metal, the entire system and automatic selection.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models
{
	public class BackupSelection : ISelectionInclusions
	{
		public bool BareMetal { get; set; }
		public bool BackupEntireSystem { get; set; }
        public bool ValueWasEverSelectedAutomatically { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public BackupSelectionType SelectionType { get; set; }

		public IEnumerable<string> Inclusions { get; set; }
		public IEnumerable<string> Exclusions { get; set; }
	}
}
