/*
 * Finds the cluster shared volumes that a VSS backup selection touches. detectCSVs walks the
 * Hyper-V writer's components in the writer metadata. For each selected component it records the
 * caption and file paths per VM, puts the component in the on-CSV or not-on-CSV list, and adds
 * every CSV that holds one of its files. Later queries such as GetCSVFromPath and IsComponentOnCSV
 * only read what detectCSVs stored. FindVmMissedBackup reloads the metadata, builds a fresh
 * collection from the same selections and reports the VMs this instance lacks. CleanUpDestination
 * deletes destination directories whose names match no CSV.
 */
using System;
using System.Collections.Generic;
using System.Collections;		// IEnumerable
using System.Text;
using System.IO;
using System.Threading;
using WelmeVio.Globalization;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using WelmeVio.SupportedApplications;
using WelmeVio.Logging;
using WelmeVio.VSSInterop;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Replicator.ClusterSharedVolume
{
	/// <summary>
	/// Each non-default constructor sets alreadyPopulated after filling the lists; the
	/// parameterless constructor leaves it false.
	/// </summary>
	[Serializable]
	public class ClusterSharedVolumeCollection
	{
		/// <summary>
		/// Duplicates are kept out with List.Contains, which relies on ClusterSharedVolume.Equals
		/// comparing CSVPath.
		/// </summary>
		private List<ClusterSharedVolume> csvList;
		private bool alreadyPopulated;
		/// <summary>
		/// There is one entry per added component that has at least one file, so two components
		/// with the same caption give two entries with the same key.
		/// </summary>
		private List<KeyValuePair<string, IEnumerable<Path>>> allGuestFiles;
		/// <summary>
		/// Keyed by component name, so a later component with the same name overwrites the earlier
		/// caption.
		/// </summary>
		private Dictionary<string, string> componentCaptions;
		/// <summary>
		/// Only the two selection constructors set this, so it stays null for the path constructor.
		/// FindVmMissedBackup then passes null to detectCSVs, which returns early, and no VMs are
		/// reported.
		/// </summary>
		private IVssBackupSelections vssBackupSelections;
		private List<IComponent> componentsOnCSV;
		private List<IComponent> componentsNotOnCSV;
		
		public ClusterSharedVolumeCollection()
		{
			csvList = new List<ClusterSharedVolume>();
			alreadyPopulated = false;
			allGuestFiles = new List<KeyValuePair<string, IEnumerable<Path>>>();
			componentCaptions = new Dictionary<string, string>();
			componentsOnCSV = new List<IComponent>();
			componentsNotOnCSV = new List<IComponent>();
		}
		
		/// <summary>
		/// detectCSVs gets the selections as a parameter, so it does not matter that the field is
		/// assigned afterwards.
		/// </summary>
		public ClusterSharedVolumeCollection(IVssBackupSelections vssBackupSelections, WriterMetadataCollection wmc) : this()
		{
			detectCSVs(vssBackupSelections,wmc);
			alreadyPopulated  = true;
			this.vssBackupSelections = vssBackupSelections;
		}
		
		public ClusterSharedVolumeCollection(IVssBackupSelections vssBackupSelections): this()
		{
			// Uses whatever metadata is cached right now without refreshing it, unlike
			// FindVmMissedBackup.
			WriterMetadataCollection wmc = VssFactory.VssApplicationSupport.MetadataCollection;
			detectCSVs(vssBackupSelections,wmc);
			alreadyPopulated  = true;
			this.vssBackupSelections = vssBackupSelections;
		}
		
		/// <summary>
		/// Every path is wrapped without filtering, so entries whose IsCSV is false stay in the
		/// list. No captions, guest files or components are recorded.
		/// </summary>
		public ClusterSharedVolumeCollection(IEnumerable<Path> csvPaths):this()
		{
			foreach (Path path in csvPaths)
			{
				csvList.Add(new ClusterSharedVolume(path));
			}

			alreadyPopulated = true;
		}	
		
		/// <summary>
		/// Each early return below leaves every list empty. The checks are ordered from cheapest to
		/// most costly.
		/// </summary>
		private void detectCSVs(IVssBackupSelections vssBackupSelections, WriterMetadataCollection wmc)
		{
			if (!ClusterSharedVolume.SupportsCSV)
				return;
			
			if (!VssFactory.VssApplicationSupport.HasHyperVWriter)
				return;
			
			if (vssBackupSelections == null)
				return;
			
			// Return early if hyperv writer is not selected to save some processing time.
			if (!IsHyperVSelected(vssBackupSelections))
				return;
			
			if (wmc == null)
				return;
			
			List<Path> foundPaths = new List<Path>();
				
			foreach (WriterMetadata.Component component in wmc.Components)
			{
				if (component.WriterId != VssFactory.VssApplicationSupport.WriterGuids.HyperV)
	                continue;
						
	           	// do these additions if it's in our selection            	
            	bool addComponent = true;
            	// Any explicitly selected Hyper-V component turns addComponent false until one
            	// matches by name. With VM-A and VM-B selected, VM-C is skipped and VM-A is added.
            	// With no Hyper-V component selected, every Hyper-V component is added.
            	foreach (IComponent selectedComponent in vssBackupSelections.ExplicitlySelectedComponents)
            	{
            		if (selectedComponent.WriterId != VssFactory.VssApplicationSupport.WriterGuids.HyperV)
            			continue;
            		addComponent = false;
            			
            		// component is the loop variable of the outer foreach, so this check only
            		// matters if the metadata yields null entries.
            		if (component == null)
            			continue;
            			
            		if (selectedComponent.ComponentName == component.ComponentName)
            		{
            			// this component is in our selection
            			addComponent = true;
            			break;
            		}
            		
            	}
            	
            	// We may not have any explicitly selected components.
            	// In this case, we add all the files of the given Hyper V writer. 
            	if (addComponent)
            	{
	            	componentCaptions[component.ComponentName] = component.Caption;
	            		
	            	// Record files.
	            	List<Path> fileSearch = new List<Path>();
	            	bool foundCSV = false;
	            		
	                foreach (WriterMetadata.FileDesc fileDesc in component.AllFiles)
					{
	                  	string path = fileDesc.Path;
	                  	// fileDesc.Path is used as the directory; the search path joins it with
	                  	// the FileSpec.
	                  	Path volumeRootPath = Path.FromString(path);
	                  	fileSearch.Add(volumeRootPath.Construct(new Path.Component(fileDesc.FileSpec)));
	                  	
	                  	// foundPaths is filled here but never read again in this method.
	                  	if (!foundPaths.Contains(volumeRootPath))
	                  		foundPaths.Add(volumeRootPath);
	                  	
	                  	// Lists the ClusterStorage folder on this file's volume once per file. A
	                  	// component counts as on a CSV if any one of its files lies under a CSV
	                  	// directory.
	                  	foreach (ClusterSharedVolume aCSV in ClusterSharedVolume.GetAllCSVsFromVolume(volumeRootPath.VolumeRoot))
	                  	{
	                  		if (!aCSV.PathIsOnCSV(volumeRootPath))
	                  			continue;
	                  		
	                  		foundCSV = true;
	                  		if (!this.csvList.Contains(aCSV))
	                  			this.csvList.Add(aCSV);
	                  	}
					}
	                  	
	                // Each added component goes into exactly one of the two lists.
	                if (foundCSV)
	                {	
	                	componentsOnCSV.Add(component);
	                }
	                else
	                {
	                	componentsNotOnCSV.Add(component);
	                }
	                
	                if (fileSearch.Count > 0)
	                {
	                	string vmName = (string.IsNullOrEmpty(component.Caption)) ? "Unknown VM" : component.Caption;

	                	allGuestFiles.Add(
	                		new KeyValuePair<string,IEnumerable<Path>>(
	                			vmName, fileSearch));
	                }
            	}
			}
		}
		
        // refresh the in-memory metadata
        // to be called whenever the metadata might have changed or been modified
        // eg
        // - writers appearing or disappearing
        // - components being (de)selected
        // - writer state changing
		private WriterMetadataCollection refreshWriterMetadataCollection()
		{
			// Starts the asynchronous load, then polls every 200 ms with no timeout, blocking the
			// calling thread until the cache reports complete.
			VssFactory.VssApplicationSupport.LoadMetadataCacheAsync();
			
			while (!VssFactory.VssApplicationSupport.IsMetadataCacheComplete)
			{
				Thread.Sleep(200);
			}
			
			return VssFactory.VssApplicationSupport.MetadataCollection;
		}
		
		public bool IsEmpty
		{
			get
			{
				return (csvList.Count == 0);
			}
		}
		
		public bool AlreadyPopulated
		{
			get
			{
				return alreadyPopulated;
			}
		}
		
		public IEnumerable<KeyValuePair<string, IEnumerable<Path>>> AllGuestFiles
		{
			get
			{
				return allGuestFiles;
			}
		}
		
		public Dictionary<string, string> AllGuestCaptions
		{
			get
			{
				return componentCaptions;
			}
		}
		
		public int NumberOfVirtualMachinesSelected
		{
			get
			{
				// Counts distinct component names in the caption dictionary, not entries in
				// AllGuestFiles.
				return this.AllGuestCaptions.Count;
			}
		}
		
		public List<IComponent> ComponentsOnCSV
		{
			get
			{
				return componentsOnCSV;
			}
		}
		
		public List<IComponent> ComponentsNotOnCSV
		{
			get
			{
				return componentsNotOnCSV;
			}
		}
		
		public bool IsComponentOnCSV(IComponent component)
		{
			foreach (IComponent compOnCSV in ComponentsOnCSV)
			{
				if (ComponentUtil.AreSame(component, compOnCSV))
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// This is an iterator, so the refresh, the rebuild and any
		/// VSSMetadataNotAvailableException only happen once the caller starts enumerating. It
		/// yields the caption of each Hyper-V component that detection finds now but this instance
		/// did not record.
		/// </summary>
		public IEnumerable<string> FindVmMissedBackup()
		{
			
			if (ClusterSharedVolume.SupportsCSV) 
			{
				if (!ClusterSharedVolume.IsCSVFixedDirExist)
					yield break;
				
				// update the WMC based on the current state of the machine
				WriterMetadataCollection wmcForEngine = refreshWriterMetadataCollection();
		
				// Pass wmcForEngine to ensure we always use the latest metadata.
				if (wmcForEngine == null)
					throw new VSSMetadataNotAvailableException();
				
				ClusterSharedVolumeCollection cscvolmanReloaded = 
					new ClusterSharedVolumeCollection(this.vssBackupSelections, wmcForEngine);
				foreach (KeyValuePair<string, string> removedVm in cscvolmanReloaded.componentCaptions)
				{
					if (!IsComponentIncluded(removedVm.Key))
					{
						yield return removedVm.Value;
					}				
				}
			}
		}

		public bool IsComponentIncluded(string componentName)
		{
			return this.componentCaptions.ContainsKey(componentName);  
		}
		
		/// <summary>
		/// Returns a list of Vm missed backup in Html.
		/// </summary>
		public Maybe<string> ListOfVmMissedBackupInHtml
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				// Every read of this property enumerates FindVmMissedBackup again, which repeats
				// the metadata refresh.
				foreach (string vm in this.FindVmMissedBackup())
				{
					sb.Append(vm);
					sb.AppendLine("<br />");
				}
				
				if (sb.Length > 0)
					return Maybe<string>.Just(sb.ToString());
				
				return Maybe<string>.Nothing;
			}
		}
		
		public IEnumerable<ClusterSharedVolume> GetAllCSVs()
		{
			return csvList;
		}
		
		/// <summary>
		/// Returns the first CSV, in insertion order, whose path equals csvPath or contains it.
		/// </summary>
		public Maybe<ClusterSharedVolume> GetCSVFromPath(Path csvPath)
		{
			foreach (ClusterSharedVolume aCSV in GetAllCSVs())
			{
				if (aCSV.PathIsOnCSV(csvPath))
					return Maybe<ClusterSharedVolume>.Just(aCSV);
			}
			
			return Maybe<ClusterSharedVolume>.Nothing;
		}
		
		public IEnumerable<Path> GetAllCSVPaths()
		{
			foreach (ClusterSharedVolume aCSV in GetAllCSVs())
				yield return aCSV.CSVPath;
		}
		
		public bool ContainsCSVPath(Path csvPath)
		{
			// The Maybe is enumerated; a single iteration means it holds a value.
			foreach (ClusterSharedVolume curCSV in GetCSVFromPath(csvPath))
				return true;
			
			return false;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append("CSV collection : ");
			foreach (ClusterSharedVolume csv in GetAllCSVs())
			{
				sb.AppendLine(csv.ToString());
			}
			
			return sb.ToString();
		}
		
		// work out which images exist but shouldn't - i.e. to be deleted
		// start by finding where the images should be
		public void CleanUpDestination(Func<Path, Path> pathTranslator)
		{
			// Only the first CSV path is used: its translated parent is taken as the directory
			// holding every destination image.
			Path cscvolmanDestPath = Path.Empty;
			foreach (Path csvPath in GetAllCSVPaths())
			{
				cscvolmanDestPath = pathTranslator(csvPath).Parent;
				break;
			}
			
			FilesystemTraverser destTraverser = new FilesystemTraverser(cscvolmanDestPath);
			if (!destTraverser.DirectoryExists())
				return;
			
			// then for each image in the parent directory got
			// work out if images doesn't exist on source
			foreach(Path destPath in destTraverser.GetDirectoryPaths())
			{
				bool pathExistsOnCSV = false;
				foreach (Path csvPath in GetAllCSVPaths())
				{
					// Matches on the last path component only, so a destination directory survives
					// if any CSV has the same final name.
					if (destPath.FileName == csvPath.FileName)
					{
						pathExistsOnCSV = true;
						break;
					}
				}
				
				if (!pathExistsOnCSV)
				{
					// then delete the image
					try
					{
						// The delete is recursive. Failures are swallowed, so the remaining
						// directories are still checked.
						Directory.Delete(destPath.LogicalPath, true);
					}
					catch{}
				}
			}
		}
		
		/// <summary>
		/// Returns false for empty or inactive selections before asking whether the Hyper-V writer
		/// is selected.
		/// </summary>
		public static bool IsHyperVSelected(IVssBackupSelections selections)
		{
			if (selections.IsEmpty) 
				return false;
			
			if (!selections.HasActiveSelections) 
				return false;
			
			return selections.IsWriterSelected(VssFactory.VssApplicationSupport.WriterGuids.HyperV);
		}
	}
	
	[Serializable]
	public class ConcurrentCSVBackupException : ClusterException
	{
		public ConcurrentCSVBackupException(String additionalInfo) : base(5949, additionalInfo)
		{
		}
	}
	
	[Serializable]
	public class PrepareCSVException : ClusterException
	{
		public PrepareCSVException(int errorCode, String additionalInfo) : base(errorCode, additionalInfo)
		{
		}
	}

	public class VSSMetadataNotAvailableException : Exception
	{
		[LocalizedSetting]
		private static string errorMsg = "Unable to fetch VSS metadata. Please check the system event log for VSS errors.";
		
		static VSSMetadataNotAvailableException()
		{
			LocalizedSettings.Load(typeof(VSSMetadataNotAvailableException));
		}

        public VSSMetadataNotAvailableException()
		{
		}
		
		/// <summary>
		/// Always returns the static errorMsg field and ignores any message held by the base
		/// exception.
		/// </summary>
		public override string Message
		{
			get
			{
				return errorMsg;
			}
		}
	}
}
