/*
 * Keeps the backup job's selection groups, one BackupSelectionsBase per kind, in a persisted list
 * exposed as a plain collection. Callers find a group by type, create it on first request, or
 * replace it by exact type. It can run the runtime test on every group. It also strips a backup
 * destination out of file, volume and VSS writer selections, turning off bare-metal system options
 * when a bare-metal volume was dropped, and reports what it removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.BA.IO.RecoveryType;
using WelmeVio.Globalization;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.BackupSelections
{
	[ClassSetting(ClassSectionType.BackupSetting)]
	[Serializable]
	public class SelectionsCollection : SettingsBase, ICollection
	{

		/// <summary>
		/// Every entry is cast to BackupSelectionsBase when enumerated, so it must hold only groups
		/// of that type.
		/// </summary>
		[Setting]
		protected ArrayList mySelections;

#region Public methods

		/// <summary>
		/// True as soon as any group reports an active selection; false for an empty list.
		/// </summary>
		public virtual bool HasActiveSelections(){
			foreach (BackupSelectionsBase selection in mySelections) {
				if (selection.HasActiveSelections) {
					return true;
				}
			}
			return false;
		}

#endregion

#region Construction

		public SelectionsCollection() {
			mySelections = new ArrayList();
		}

		public SelectionsCollection(BackupSelectionsBase[] selectionses) : this() {
			mySelections.AddRange(selectionses);
		}

		public SelectionsCollection(SerializationInfo info, StreamingContext context) : base(info,context) {}

#endregion

#region Localized Settings

		[LocalizedSetting()]
		private static string lsBareMetalSelection = "Bare metal selection"; // don't put const to have it localized

		static SelectionsCollection() {
			LocalizedSettings.Load(typeof(SelectionsCollection));
		}

#endregion

#region Protected methods

		protected void AddSelections(BackupSelectionsBase selections) {
			mySelections.Add(selections);
		}

		protected void RemoveSelections(BackupSelectionsBase selections) {
			mySelections.Remove(selections);
		}

		/// <summary>
		/// IsInstanceOfType also matches subclasses of the given type.
		/// </summary>
		public BackupSelectionsBase[] GetSelections(Type selectionType) {
			ArrayList ret = new ArrayList();
			foreach (BackupSelectionsBase sel in mySelections) {
				if (selectionType.IsInstanceOfType(sel)) {
					ret.Add(sel);
				}
			}
			return (BackupSelectionsBase[])ret.ToArray(typeof(BackupSelectionsBase));
		}

		public BackupSelectionsBase[] GetSelections() {
			return (BackupSelectionsBase[])mySelections.ToArray(typeof(BackupSelectionsBase));
		}

		public bool HasSelection<T>() where T : BackupSelectionsBase
		{
			bool hasSelection = mySelections.OfType<T>().Any();
			return hasSelection;
		}

		/// <summary>
		/// Reading creates and stores an empty group of type T when none exists, so this call can
		/// change the collection.
		/// </summary>
		public T GetSelection<T>() where T : BackupSelectionsBase, new()
		{
			T selection = mySelections.OfType<T>().FirstOrDefault();
			if (selection == null)
			{
				selection = new T();
				AddSelections(selection);
			}

			return selection;
		}

		/// <summary>
		/// Conditions are discarded; the call only leaves each group's valid and invalid runtime
		/// lists set.
		/// </summary>
		public void TestRuntimeSelections() {
			foreach (BackupSelectionsBase selection in mySelections) {
				BackupCondition[] conditions;
				selection.TestRuntimeSelections(out conditions);
			}
		}

		public void ClearSelections() {
			mySelections = new ArrayList();
		}

		/// <summary>
		/// Returns true if any file, volume or writer selection was removed; selectionsRemoved
		/// lists them joined by ", ".
		/// </summary>
		public bool ExcludeDestinationFromSelections(string destPath, out string selectionsRemoved)
		{
			var removed = new List<string>();
			var bareMetalRemoved = false;
			var normalRemoved = false;
			var destPathLd = Traverser.Path.FromString(destPath);
			// Volume and VSS selections are only touched when the destination is a whole volume
			// root.
			var wholeVolume = destPathLd.IsVolumeRoot;

			foreach (var backupSelection in GetSelections())
			{
				// remove normal selections
				if (backupSelection is FileSelections && backupSelection.HasActiveSelections)
				{
					var fileSelection = backupSelection as FileSelections;
					// Builds an included-directory selection for the destination's logical path
					// and removes it only when the group already contains an equal one.
					var selection = new FileSelection(new PathInfo(destPathLd.LogicalPath), isInclude: true, isDirectory: true);
					if (fileSelection.Contains(selection))
					{
						fileSelection.RemoveSelection(selection);
						normalRemoved = true;
					}
				}
				// remove volumes selections
				if (wholeVolume && backupSelection is VolumeSelections && backupSelection.HasActiveSelections)
				{
					var volSel = backupSelection as VolumeSelections;
					var volume = new VolumeSelection(destPath);
					if (volSel.Contains(volume))
					{
						volSel.RemoveSelection(volume);
						normalRemoved = true;
						// Bare-metal handling below applies only if the removed volume is one the
						// bare-metal volume list knows.
						if (BareMetalVolumesInfo.Instance.IsBareMetalVolume(Traverser.Path.FromString(volume.VolumeName)))
						{
							bareMetalRemoved = true;
						}
					}
				}
				// vss selections
				if (wholeVolume && backupSelection is VssSelections && backupSelection.HasActiveSelections)
				{
					var appSupport = VssFactory.VssApplicationSupport.MetadataCollection;
					var vssSel = backupSelection as VssSelections;
					// Keeps explicitly selected writers whose metadata has a component volume
					// containing the destination path.
					var writersToRemove = vssSel
						.ExplicitlySelectedWriters
						.Join(appSupport.Writers, selectedWriter => selectedWriter, metaWriter => metaWriter.WriterId, 
							(selectedWriter, metaWriter) => new { selectedWriter, metaWriter })
						.Where(a => a.metaWriter.Components.Any(component => component.Volumes.Any(vol => vol.Contains(destPath))))
						.Select(a => a.metaWriter)
						.ToList();
					foreach (var writer in writersToRemove)
					{
						vssSel.RemoveWriter(writer.WriterId);
						removed.Add(writer.DisplayWriterName);
					}
				}
			}
			// System bare-metal, entire-system and system-state flags are all cleared, but only if
			// bare metal was actually on.
			if (bareMetalRemoved)
			{
				var sysSelection = GetSelections(typeof(SystemSelections)).FirstOrDefault() as SystemSelections;
				if (sysSelection != null && sysSelection.BareMetal)
				{
					sysSelection.BareMetal = false;
					sysSelection.BackupEntireSystem = false;
					sysSelection.SystemState = false;
				}
				else
				{
					// Nothing changed on the system group, so the bare-metal label is left out of
					// the report.
					bareMetalRemoved = false;
				}
			}
			// Report order: destination path, writer names, then the bare-metal label, e.g. "E:\,
			// Writer A, Bare metal selection".
			var result = new List<string>();
			if (normalRemoved)
			{
				result.Add(destPath);
			}
			result.AddRange(removed);
			if (bareMetalRemoved)
			{
				result.Add(lsBareMetalSelection);
			}
			selectionsRemoved = string.Join(", ", result);
			return normalRemoved || removed.Any();
		}

		/// <summary>
		/// Replaces the first group of exactly the same runtime type, not a subclass; otherwise
		/// appends.
		/// </summary>
		protected void SetSelection(BackupSelectionsBase value) {
			for (int i = 0; i < mySelections.Count; i++) {
				if (mySelections[i].GetType() == value.GetType()) {
					mySelections[i] = value;
					return;
				}
			}
			mySelections.Add(value);
		}
#endregion
#region Implementation of ICollection

		/// <summary>
		/// The ICollection members pass straight through to the inner list.
		/// </summary>
		public void CopyTo(Array array, int index) {
			mySelections.CopyTo(array, index);
		}

		public int Count {
			get { return mySelections.Count; }
		}

		public bool IsSynchronized {
			get { return mySelections.IsSynchronized; }
		}

		public object SyncRoot {
			get { return mySelections.SyncRoot; }
		}

		public IEnumerator GetEnumerator() {
			return mySelections.GetEnumerator();
		}

#endregion
	}
}
