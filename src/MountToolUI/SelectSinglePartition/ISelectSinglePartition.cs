/*
 * Contract for a partition picker: callers set or read the partition array and read back the
 * selected entry.
 */
using System.Windows.Forms;

using WelmeVio.Core;
using MountToolLib;

namespace MountToolUI.SelectSinglePartition {
	public interface ISelectSinglePartition {

		IMountablePartition[] PartitionList { get; set; }

		IMountablePartition SelectedPartition { get; }
	}
}
