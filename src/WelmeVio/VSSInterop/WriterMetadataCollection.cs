/*
 * Holds writer metadata in two levels, keyed first by writer id and then by instance id, and
 * offers flattened views of writers and their components. Lookups match an IComponent to a stored
 * component, and can climb to a selectable ancestor or gather its subcomponents. ExpandSelections
 * copies a selection into a mutable ExpandedSelections, then grows it breadth-first with
 * system-state components, required top-level components and resolved dependencies, optionally
 * repeating with a volume set. The expanded result drives the derived lists of required paths and
 * volumes, while critical volumes and volume groups are read from the stored components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Functional;
using WelmeVio.Traverser;

namespace WelmeVio.VSSInterop {
	[System.Serializable()]
	public class WriterMetadataCollection : Dictionary<Guid, Dictionary<Guid, WriterMetadata>>, IPrettyPrintable { // Dictionary keyed on: WriterId, InstanceId
		public WriterMetadataCollection() {}

		/// <summary>
		/// Lazily flattens every instance of every writer, in dictionary enumeration order.
		/// </summary>
		public IEnumerable<WriterMetadata> Writers {
			get { foreach (Dictionary<Guid, WriterMetadata> ms in Values) foreach (WriterMetadata m in ms.Values) yield return m; }
		}

		/// <summary>
		/// SystemStateWriters and NonSystemStateWriters split Writers by the same flag, so each
		/// writer lands in exactly one.
		/// </summary>
		public IEnumerable<WriterMetadata> SystemStateWriters {
			get { foreach (WriterMetadata m in Writers) { if (m.IsSystemStateWriter) yield return m; } }
		}

		public IEnumerable<WriterMetadata> NonSystemStateWriters {
			get { foreach (WriterMetadata m in Writers) { if (!m.IsSystemStateWriter) yield return m; } }
		}

		public IEnumerable<WriterMetadata.Component> Components {
			get { foreach (WriterMetadata m in Writers) foreach (WriterMetadata.Component c in m.Components) yield return c; }
		}

		public IEnumerable<WriterMetadata.Component> SystemStateComponents {
			// Takes SystemComponents, not Components, and only from system-state writers.
			get { foreach (WriterMetadata m in SystemStateWriters) foreach (WriterMetadata.Component c in m.SystemComponents) yield return c; }
		}

		public IEnumerable<WriterMetadata.Component> TopLevelComponents {
			get { foreach (WriterMetadata m in Writers) foreach (WriterMetadata.Component c in m.TopLevelComponents) yield return c; }
		}

		public IEnumerable<WriterMetadata.Component> RealTopLevelComponents {
			get { foreach (WriterMetadata m in Writers) foreach (WriterMetadata.Component c in m.RealTopLevelComponents) yield return c; }
		}

		/// <summary>
		/// Every stored instance whose WriterId matches contributes its children, so a writer with
		/// two instances can yield from both.
		/// </summary>
		public IEnumerable<WriterMetadata.Component> GetChildComponents(IComponent component) {
			foreach (WriterMetadata m in Writers) {
				if (m.WriterId == component.WriterId) {
					foreach (WriterMetadata.Component c in m.GetChildComponents(component)) yield return c;
				}
			}
		}

		/// <summary>
		/// The first instance of a writer creates its inner dictionary; a repeated writer and
		/// instance pair replaces the earlier metadata.
		/// </summary>
		public void Add(WriterMetadata m) {
			if (!ContainsKey(m.WriterId)) this[m.WriterId] = new Dictionary<Guid, WriterMetadata>();
			this[m.WriterId][m.InstanceId] = m;
			m.WriterMetadataCollection = this;
		}

		/// <summary>
		/// Only the writer id is checked; the instance is then read through the indexer, so an
		/// instance id absent under a known writer raises KeyNotFoundException.
		/// </summary>
		public bool AddComponentToExistingWriter(WriterMetadata.Component component) {
			Guid writerId = component.WriterId;
			if (ContainsKey(writerId)) {
				this[writerId][component.InstanceId].Components.Add(component);
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Compared against WriterId in GetCriticalVolumes to give these two writers special rules.
		/// </summary>
		private static Guid VssWriterASR = new Guid("be000cbe-11fe-4426-9c58-531aa6355fc4");
		private static Guid VssWriterDFSR = new Guid("2707761b-2324-473d-88eb-eb007a359533");

		/// <summary>
		/// Returns the first component, across all instances of the writer, that
		/// ComponentUtil.AreSame accepts; an unknown writer id falls into the catch and gives
		/// Nothing.
		/// </summary>
		public Maybe<WriterMetadata.Component> LookupComponent(IComponent i) {
			try {
				foreach (WriterMetadata m in this[i.WriterId].Values) {
					foreach (WriterMetadata.Component c in m.Components) {
						if (ComponentUtil.AreSame(i, c)) {
							return c;
						}
					}
				}
				return Maybe<WriterMetadata.Component>.Nothing;
			} catch (KeyNotFoundException) {
				return Maybe<WriterMetadata.Component>.Nothing;
			}
		}

		/// <summary>
		/// Flattens every instance of the writer into its components and returns the first whose
		/// name matches case-insensitively under the invariant culture, or Nothing if the writer or
		/// name is absent.
		/// </summary>
		public Maybe<WriterMetadata.Component> FindComponentByName(Guid writerId, string componentName) {
			return this.Lookup(writerId).Select(x => x.Values).SelectMany(ms => ms, (ms, m) => new {ms, m}).SelectMany(c => c.m.Components, (c, comp) => new {c.ms, c.m, comp}).Where(c => string.Equals(c.comp.ComponentName, componentName, StringComparison.InvariantCultureIgnoreCase)).Select(c => c.comp).FirstOrNothing();
		}

		/// <summary>
		/// A non-dummy component stands for itself; a dummy is replaced by the real components
		/// beneath it, recursing through nested dummies. Example: dummy A with children dummy B
		/// (child C) and real D yields C, then D.
		/// </summary>
		private IEnumerable<WriterMetadata.Component> getRealChildren(WriterMetadata.Component component) {
			if (!component.IsDummy) {
				yield return component;
			} else {
				foreach (WriterMetadata.Component child in component.Children) {
					foreach (WriterMetadata.Component rChild in getRealChildren(child)) {
						yield return rChild;
					}
				}
			}
		}

		/// <summary>
		/// The Maybe holds at most one element, so this returns the real children of the match, or
		/// an empty array when there is none.
		/// </summary>
		public IEnumerable<WriterMetadata.Component> LookupComponentReal(IComponent i) {
			foreach (WriterMetadata.Component component in LookupComponent(i)) {
				return getRealChildren(component);
			}
			return new WriterMetadata.Component[0];
		}

		/// <summary>
		/// Searches the same writer instance for the first component that the argument IsChildOf; a
		/// missing writer or instance gives Nothing.
		/// </summary>
		private Maybe<WriterMetadata.Component> findParent(WriterMetadata.Component component) {
			try {
				foreach (WriterMetadata.Component c in this[component.WriterId][component.InstanceId].Components) {
					if (ComponentUtil.IsChildOf(component, c)) return c;
				}
			} catch (KeyNotFoundException) {}
			return Maybe<WriterMetadata.Component>.Nothing;
		}

		/// <summary>
		/// Climbs parents until one CanBeExplicitlyIncluded, giving Nothing if a parent is missing
		/// first; this loop ends only if the parent chain has no cycle.
		/// </summary>
		private Maybe<WriterMetadata.Component> findSelectableAncestor(WriterMetadata.Component component) {
			while (!component.CanBeExplicitlyIncluded) {
				Maybe<WriterMetadata.Component> parent = findParent(component);
				if (parent.Count == 0) {
					return Maybe<WriterMetadata.Component>.Nothing;
				}
				foreach (WriterMetadata.Component c in parent) { component = c; } // this loop gets executed exactly once
			}
			return component;
		}

		/// <summary>
		/// Resolves a dependency to its stored component, then to the nearest includable ancestor;
		/// failure at either step gives Nothing.
		/// </summary>
		public Maybe<WriterMetadata.Component> LookupDependency(IComponent d) {
			return LookupComponent(d).Bind(findSelectableAncestor);
		}

		// transforms component into a component set, by including children
		private IEnumerable<WriterMetadata.Component> LookupComponentSet(IComponent component) {
			// Yields the matched component first, then each component of the same writer instance
			// that is its subcomponent.
			foreach (WriterMetadata.Component c in LookupComponent(component)) {
				yield return c;
				foreach (WriterMetadata.Component c2 in this[c.WriterId][c.InstanceId].Components) {
					if (ComponentUtil.IsSubcomponentOf(c2, c)) yield return c2;
				}
			}
		}

		/// <summary>
		/// Every component of every instance of one writer; an unknown writer yields nothing.
		/// </summary>
		private IEnumerable<WriterMetadata.Component> LookupComponents(Guid writerId) {
			if (!ContainsKey(writerId)) yield break;
			foreach (WriterMetadata m in this[writerId].Values) {
				foreach (WriterMetadata.Component c in m.Components) {
					yield return c;
				}
			}
		}

		/// <summary>
		/// Outside AllSelected, whole writers come first, then explicit components with their
		/// subcomponents, so a component can be yielded twice when its writer is also wholly
		/// selected.
		/// </summary>
		public IEnumerable<WriterMetadata.Component> LookupComponents(IVssExpandedSelections selections) {
			if (selections.AllSelected) {
				foreach (WriterMetadata.Component c in Components) yield return c;
			} else {
				foreach (Guid writerId in selections.ExplicitlySelectedAndSystemWriters) {
					foreach (WriterMetadata.Component c in LookupComponents(writerId)) yield return c;
				}
				foreach (IComponent component in selections.ExplicitlySelectedComponents) {
					foreach (WriterMetadata.Component c in LookupComponentSet(component)) yield return c;
				}
			}
		}

		/// <summary>
		/// One path per file, duplicates included.
		/// </summary>
		public IEnumerable<string> LookupRequiredPaths(IVssExpandedSelections selections) {
			return LookupComponents(selections).SelectMany(comp => comp.AllFiles, (comp, file) => file.Path);
		}

		/// <summary>
		/// Removes duplicates with an ordinal case-insensitive comparison, keeping the first
		/// spelling and order of first appearance, so "C:\" and "c:\" give one entry.
		/// </summary>
		public IEnumerable<string> LookupRequiredVolumes(IVssExpandedSelections selections) {
			List<string> result = new List<string>();
			foreach (WriterMetadata.Component comp in LookupComponents(selections)) {
				foreach (string volume in comp.Volumes) {
					if (!result.Contains(volume, StringComparer.OrdinalIgnoreCase)) result.Add(volume);
				}
			}
			return result;
		}

		public bool HasWriter(Guid writerGuid) {
			try {
				return this.ContainsKey(writerGuid);
			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Maps each volume key to the path chosen for it. Components count when they are DFSR's
		/// SYSVOL or non-selectable. ASR components count only for BCD; ASR's non-selectable
		/// "Volumes" entries add their name as a path instead.
		/// </summary>
		public IReadOnlyDictionary<Path, Path> GetCriticalVolumes() {
			Dictionary<Path, Path> ret = new Dictionary<Path, Path>();
			foreach (WriterMetadata.Component component in SystemStateComponents) {
				bool addVolumes = false;
				// ASR components other than BCD and the non-selectable "Volumes" entry add
				// nothing.
				if (component.WriterId == VssWriterASR) {
					// ASR components are NEVER selectable, which isn't very useful, because
					// we still want to protect their volumes.  ASR's BCD component is an exception.
					if (string.Compare(component.LogicalPath, "BCD", true) == 0) {
						addVolumes = true;
					} else if (!component.Selectable && string.Compare(component.LogicalPath, "Volumes", true) == 0) {
						// ASR's component name actually stores a list of volumes
						Path componentPath = Path.FromStringPath(string.Format("\\\\?\\{0}\\", component.ComponentName));
						// The path built above wraps the name as \\?\name\ (name N gives \\?\N\);
						// it is both key and value, and a repeat is ignored.
						if (!ret.ContainsKey(componentPath))
							ret.Add(componentPath, componentPath);
					}
				} else if (component.WriterId == VssWriterDFSR && string.Compare(component.LogicalPath, "SYSVOL", true) == 0) { // DFS-R's SYSVOL component is a id target for the "Windows Active Directory" component (selectable), which also protects the volume
					addVolumes = true;
				} else if (!component.Selectable) { // the rest of the non-selectable components do need to get protected
					addVolumes = true;
				}
				if (addVolumes) {
					// RealVolumes, not Volumes, is read here, and each is keyed by its volume GUID
					// path where GetVolumeGuidOrDefault provides one.
					foreach (string volume in component.RealVolumes) {
						Path volumeGuid = Path.GetVolumeGuidOrDefault(volume);
						Path volumePath = Path.FromStringPath(volume);

						// When two paths share a key, the lower GetVolumeRootPriority wins and a
						// tie keeps the earlier path.
						if (ret.ContainsKey(volumeGuid)) {
							// if we've got that volume in the dictionary already
							if (volumePath.GetVolumeRootPriority() < ret[volumeGuid].GetVolumeRootPriority()) // and if the new one is any better
								ret[volumeGuid] = volumePath; // then replace the old one with better one
						} else {
							ret.Add(volumeGuid, volumePath);
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Dependencies that LookupDependency cannot resolve are dropped silently.
		/// </summary>
		private IEnumerable<WriterMetadata.Component> getComponentDependencies(WriterMetadata.Component component) {
			foreach (WriterMetadata.ComponentIdentifier d in component.Dependencies) {
				foreach (WriterMetadata.Component c in LookupDependency(d)) {
					yield return c;
				}
			}
		}

		/// <summary>
		/// True if any instance of the writer carries the system-state flag.
		/// </summary>
		public bool IsSystemStateWriter(Guid writerId) {
			if (!ContainsKey(writerId)) return false;
			foreach (WriterMetadata m in this[writerId].Values) {
				if (m.IsSystemStateWriter) return true;
			}
			return false;
		}

		/// <summary>
		/// Raised only for top-level components added during expansion; components added as
		/// dependencies do not raise it.
		/// </summary>
		public event Action<IComponentWithCaption> ExpandSelectionsAddedComponent;
		private void onExpandSelectionsAddedComponent(IComponentWithCaption component) {
			if (ExpandSelectionsAddedComponent != null) ExpandSelectionsAddedComponent(component);
		}

		/// <summary>
		/// Checks whether all the volumes required by the component are present in the list
		/// </summary>
		/// <param name="selectedVolumes">Query volumes (eg. ["c:\", "h:\"])</param>
		private static bool componentSetRequiredBySelectedVolumes(WriterMetadata.Component component, ICollection<Path> selectedVolumes) {
			foreach (string volume in component.VolumesRecursive) {
				if (!selectedVolumes.Contains(Path.FromString(volume)))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Without volumes, only the first expansion pass runs.
		/// </summary>
		public IVssExpandedSelections ExpandSelections(IVssSelections selections) {
			return ExpandSelections(selections, Maybe<ICollection<string>>.Nothing);
		}

		/// <param name="selectedVolumes">Query volumes (eg. ["c:\", "h:\"])</param>
		public IVssExpandedSelections ExpandSelections(IVssSelections selections, ICollection<string> selectedVolumes) {
			return ExpandSelections(selections, Maybe<ICollection<string>>.Just(selectedVolumes));
		}

		/// <param name="mSelectedVolumes">Query volumes (eg. ["c:\", "h:\"])</param>
		public IVssExpandedSelections ExpandSelections(IVssSelections selections, Maybe<ICollection<string>> mSelectedVolumes) {
			// Selections that are already expanded are returned unchanged, and any volumes passed
			// are ignored.
			if (selections as IVssExpandedSelections != null) {
				return (IVssExpandedSelections)selections;
			}
			// The first pass uses an empty volume set, so at step 334 only non-selectable or
			// volume-less top-level components are pulled in.
			IVssExpandedSelections expandedSelections = ExpandSelectionsInternal(selections, new Path[]{});
			// If the caller specified some volumes to be backed up
			foreach (ICollection<string> volumes in mSelectedVolumes) {
				// Unites the caller's volumes with those the first pass needs, deduplicated by
				// Path equality. Example: caller ["c:\"], first pass needing c:\ and d:\ gives
				// [c:\, d:\].
				List<Path> selectedVolumePaths = volumes.Select(Path.FromString).ToList();
				foreach (string volume in LookupRequiredVolumes(expandedSelections)) {
					Path volumePath = Path.FromString(volume);
					if (!selectedVolumePaths.Contains(volumePath))
						selectedVolumePaths.Add(volumePath);
				}
				// The copy starts with empty systemWriters and writersToIncludeFilesFor lists, but
				// its delegate is the earlier object's IncludeFilesForWriter, so file inclusions
				// found in the first pass still count.
				expandedSelections = ExpandSelectionsInternal(expandedSelections, selectedVolumePaths);
			}
			return expandedSelections;
		}

		/// <summary>
		/// Works on a fresh copy, so the input selections are never changed.
		/// </summary>
		private ExpandedSelections ExpandSelectionsInternal(IVssSelections selections, ICollection<Path> selectedVolumePaths) {
			ExpandedSelections expandedSelections = new ExpandedSelections(selections);
			if (expandedSelections.AllSelected) return expandedSelections; // Nothing to do. Dealing with this state, in principal, could add more writers
			// A system-state writer is taken whole only when all its components are system-state;
			// otherwise just those components are added, leaving its user components unselected.
			if (expandedSelections.SystemStateSelected) {
				foreach (WriterMetadata m in Writers) {
					if (m.IsSystemStateWriter) {
						List<WriterMetadata.Component> allWriterComponents = new List<WriterMetadata.Component>(LookupComponents(m.WriterId));
						List<WriterMetadata.Component> systemStateComponents = allWriterComponents.FindAll(c => !c.IsNotSystemState);
						if (allWriterComponents.Count == systemStateComponents.Count) { // If there are no "user" components
							expandedSelections.systemWriters.Add(m.WriterId);
						} else { // include just the system components from that writer
							foreach (IComponent c in systemStateComponents) {
								expandedSelections.AddComponent(c);
							}
						}
					}
				}
			}
			// Seeds a queue with everything already selected. AddComponent refuses duplicates, so
			// each added component is queued once and the loop ends.
			Queue<WriterMetadata.Component> search = new Queue<WriterMetadata.Component>(LookupComponents(expandedSelections));
			while (search.Count > 0) {
				WriterMetadata.Component component = search.Dequeue();
				try {
					// A wholly selected writer already covers its top-level components, so only
					// partly selected writers are widened here.
					if (!expandedSelections.writers.Contains(component.WriterId) && !expandedSelections.systemWriters.Contains(component.WriterId)) {
						foreach (WriterMetadata.Component c in this[component.WriterId][component.InstanceId].RealTopLevelComponents) {
							// A non-selectable top-level component is always required; a
							// selectable one is added only if all its volumes are selected.
							if (!c.Selectable || componentSetRequiredBySelectedVolumes(c, selectedVolumePaths)) {
								if (expandedSelections.AddComponent(c)) {
									onExpandSelectionsAddedComponent(c);
									search.Enqueue(c);
								}
							}
						}
					}
					// Dependencies are gathered for the component and each of its subcomponents;
					// those from wholly selected writers are skipped as already covered.
					foreach (WriterMetadata.Component c in LookupComponentSet(component)) {
						foreach (WriterMetadata.Component d in getComponentDependencies(c)) {
							if (!expandedSelections.writers.Contains(d.WriterId) && !expandedSelections.systemWriters.Contains(d.WriterId) && expandedSelections.AddComponent(d)) {
								search.Enqueue(d);
								// Copies file inclusion from the depending writer to the
								// dependency's writer. Because IncludeFilesForWriter consults that
								// list, it spreads along chains: A includes files, A needs B, B
								// needs C, so B and C both get it.
								if (expandedSelections.IncludeFilesForWriter(c.WriterId, this))
									expandedSelections.writersToIncludeFilesFor.Add(d.WriterId);
							}
						}
					}
				} catch (KeyNotFoundException) {}
			}
			return expandedSelections;
		}

		/// <summary>
		/// Keeps only writers whose filtered metadata still has components, keyed as in Add.
		/// </summary>
		public WriterMetadataCollection Filter(IEnumerable<IBackedUpComponent> components, bool successfulComponentsOnly) {
			WriterMetadataCollection ws = new WriterMetadataCollection();
			foreach (WriterMetadata m in Writers) {
				WriterMetadata fMw = m.Filter(components, successfulComponentsOnly);
				if (fMw.Components.Count > 0) {
					if (!ws.ContainsKey(fMw.WriterId)) ws[fMw.WriterId] = new Dictionary<Guid, WriterMetadata>();
					ws[fMw.WriterId][fMw.InstanceId] = fMw;
				}
			}
			return ws;
		}

		public PrettyPrinter PrettyPrint() {
			return PrettyPrinter.Enumerate(Writers, "Writer:");
		}

		/// <summary>
		/// Groups volumes that components use together; each component's distinct volumes join an
		/// existing group or start a new one.
		/// </summary>
		public List<List<string>> GetVolumeSelectionGroups() {
			List<List<string>> backupLists = new List<List<string>>();
			foreach (WriterMetadata.Component component in Components) {
				if (component.Volumes.Any()) {
					// Compares with the current culture ignoring case, unlike the ordinal
					// comparison in LookupRequiredVolumes.
					List<string> volumeList = component.Volumes.Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
					List<string> alreadyAdded = null;
					// A single-volume component already in a group is neither merged nor added. A
					// multi-volume one merges into the first group holding any of its volumes,
					// taken in its own order. Example: groups [c],[e] and component [c,e] make
					// [c,e],[e].
					if (backupLists.Count > 0) {
						foreach (string volume in volumeList) {
							alreadyAdded = backupLists.FirstOrDefault(existingGroup => existingGroup.Contains(volume, StringComparer.CurrentCultureIgnoreCase));
							if (alreadyAdded != null && volumeList.Count > 1) { // When we find a match, we need to merge the lists, because
																				// the same backup selection might have intersecting volumes
																				// that wouldn't in any case intersect with subsequent components
								List<string> previouslyAdded = new List<string>(alreadyAdded);
								alreadyAdded.Clear();
								alreadyAdded.AddRange(volumeList.Concat(previouslyAdded).Distinct(StringComparer.CurrentCultureIgnoreCase)); // Distinct at the end ensures that
																																			 // we won't have duplicates
								break;
							}
						}
					}
					// No overlap was found, so the component's volumes become a new group.
					if (alreadyAdded == null) {
						alreadyAdded = new List<string>(volumeList);
						backupLists.Add(alreadyAdded);
					}
				}
			}
			return backupLists;
		}

		/// <summary>
		/// Mutable copy of a selection that the enclosing class grows through the public fields;
		/// the constructor copies the writer and component lists, and systemWriters starts empty.
		/// </summary>
		private class ExpandedSelections : IVssExpandedSelections, IVssSelections, IVssQuerySelections, IPrettyPrintable {
			public bool allSelected;
			public bool systemStateSelected;
			public List<Guid> writers;
			public List<Guid> systemWriters;
			public List<IComponent> components;
			private bool includeFiles;
			/// <summary>
			/// Taken from the source selection and consulted after the locally propagated writer
			/// list.
			/// </summary>
			private Func<Guid, WriterMetadataCollection, bool> includeFilesForWriter;
			public List<Guid> writersToIncludeFilesFor = new List<Guid>();
			public ExpandedSelections(IVssSelections other) {
				allSelected = other.AllSelected;
				systemStateSelected = other.SystemStateSelected;
				includeFiles = other.IncludeFiles;
				includeFilesForWriter = other.IncludeFilesForWriter;
				writers = new List<Guid>(other.ExplicitlySelectedWriters);
				systemWriters = new List<Guid>();
				components = new List<IComponent>(other.ExplicitlySelectedComponents);
			}
			#region IVssSelections Members

			public bool AllSelected { get { return allSelected; } }

			public bool SystemStateSelected { get { return systemStateSelected; } }

			public bool IncludeFiles { get { return includeFiles; } }

			public bool IncludeFilesForWriter(Guid writerId, WriterMetadataCollection wmc) { return writersToIncludeFilesFor.Contains(writerId) || includeFilesForWriter(writerId, wmc); }

			public IEnumerable<IComponent> ExplicitlySelectedComponents { get { return components; } }

			public IEnumerable<Guid> ExplicitlySelectedWriters { get { return writers; } }

			#endregion

			/// <summary>
			/// Linear duplicate check with ComponentUtil.AreSame; true only when the component is
			/// new, which is what lets the expansion queue terminate.
			/// </summary>
			public bool AddComponent(IComponent component) {
				foreach (IComponent c in components) {
					if (ComponentUtil.AreSame(component, c)) return false;
				}
				// Since we've used the WMC.LookupComponentSet to transform the selection into the explicit list
				// of child components, we can assume (believe) that all the children have been accounted for
				components.Add(component);
				return true;
			}

			/// <summary>
			/// Explicit writers first, then system writers not already among them, so none repeats.
			/// </summary>
			public IEnumerable<Guid> ExplicitlySelectedAndSystemWriters {
				get {
					foreach (Guid guid in writers) yield return guid;
					foreach (Guid guid in systemWriters) if (!writers.Contains(guid)) yield return guid;
				}
			}

			/// <summary>
			/// Selected when everything is, when its writer is wholly selected, or when it matches
			/// or is a subcomponent of an explicit component.
			/// </summary>
			public bool IsComponentSelected(IComponent component) {
				if (AllSelected) return true;
				foreach (Guid writerId in ExplicitlySelectedAndSystemWriters) {
					if (writerId == component.WriterId) return true;
				}
				foreach (IComponent c in ExplicitlySelectedComponents) {
					if (ComponentUtil.AreSame(c, component) || ComponentUtil.IsSubcomponentOf(component, c)) return true;
				}
				return false;
			}

			/// <summary>
			/// Unlike IsComponentSelected, a writer also participates when any explicit component
			/// belongs to it.
			/// </summary>
			public bool IsWriterParticipating(Guid writerId) {
				if (AllSelected) return true;
				foreach (Guid id in ExplicitlySelectedAndSystemWriters) {
					if (id == writerId) return true;
				}
				foreach (IComponent c in ExplicitlySelectedComponents) {
					if (c.WriterId == writerId) return true;
				}
				return false;
			}

			public PrettyPrinter PrettyPrint() {
				IEnumerable<PrettyPrinter> componentList = components.Select(ComponentUtil.PrettyPrint);
				return
					PrettyPrinter.FormatLine("All selected: {0}", allSelected) +
					PrettyPrinter.FormatLine("System state selected: {0}", systemStateSelected) +
					PrettyPrinter.Line("Writers:") + PrettyPrinter.Enumerate(writers, "Writer:").Indent() +
					PrettyPrinter.Line("System writers:") + PrettyPrinter.Enumerate(systemWriters, "Writer:").Indent() +
					PrettyPrinter.Line("Components:") + PrettyPrinter.Enumerate(componentList, "Component:").Indent()
					;

			}
		}
	}
}
