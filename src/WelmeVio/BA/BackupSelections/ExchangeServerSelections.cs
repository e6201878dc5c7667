/*
 * Groups Exchange server selections on the shared selection base and turns the valid ones into one
 * block of backup text. Each server's lines are followed by an extra newline. ToNTBackupString
 * reads ValidRuntimeSelections, so TestRuntimeSelections must run first whenever any server is
 * active, or the base throws NotSupportedException.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSelections {
	[ClassSetting(ClassSectionType.BackupSetting)]
	[Serializable]
	public class ExchangeServerSelections : BackupSelectionsBase, INTBackupSelection {
		[NonSetting] public static readonly ExchangeServerSelections Empty = new ExchangeServerSelections();

		public ExchangeServerSelections() {}

		public ExchangeServerSelections(SerializationInfo info, StreamingContext context) : base(info, context) {}

		/// <summary>
		/// Runs the test once on the shared empty instance so its runtime lists exist. With no
		/// servers both lists stay empty, and CurrentSelections then reads them instead of
		/// Selections.
		/// </summary>
		static ExchangeServerSelections() {
			BackupCondition[] conditions;
			Empty.TestRuntimeSelections(out conditions);
		}

		#region Public Functions

		/// <summary>
		/// Always returns true. AddSelection first drops an equal server (same name ignoring case,
		/// same logon domain), so an incoming copy replaces it and moves to the end.
		/// </summary>
		public bool AddSelections(ExchangeServerSelections selections) {
			foreach (ExchangeServerSelection selection in selections.Selections)
				AddSelection(selection);
			return true;
		}

		#endregion

		#region INTBackupSelection implementation

		public string ToNTBackupString() {
			var ret = new StringBuilder(String.Empty);
			foreach (ExchangeServerSelection selection in ValidRuntimeSelections) {
				ret.Append(selection.ToNTBackupString());
				ret.Append("\n");
			}
			return ret.ToString();
		}

		#endregion

		#region Print

		public void Print() {
			Console.WriteLine("-------------------------------");
			Console.WriteLine("number of servers = " + Selections.Count);
			Console.WriteLine(ToNTBackupString());
			Console.WriteLine("-------------------------------");
		}

		#endregion
	}
}
