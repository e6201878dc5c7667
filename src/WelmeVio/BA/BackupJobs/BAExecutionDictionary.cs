/*
 * Builds sorted arrays of ReplaceableVariable for the UI by creating an execution dictionary
 * instance of the backup job, runtime instance, portable medium or backup report type and reading
 * its variables. The post-backup list is built on top of the pre-backup list, so removals made
 * there carry over. Both lists can then drop the date, time and backup file name variables when
 * the field is a file name.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;

using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Collections;

#endregion // Using Directives

namespace WelmeVio.BA.BackupJobs
{
    /// <summary>
    /// Dictionary of replaceable variables within a backup job for each execution.
    /// </summary>
    [Serializable]
    public static class BAExecutionDictionary
    {
		#region UI Methods

		/// <summary>
		/// Only the backup job's own variables are offered here, sorted with ReplaceableVariable's
		/// default ordering and with nothing filtered out.
		/// </summary>
		public static ReplaceableVariable[] GetPreRuntimeInstanceVariablesForUI()
		{
			List<ReplaceableVariable> availVariables = new List<ReplaceableVariable>();
			availVariables.AddRange(BackupJob.CreateExecutionDictionaryInstance().GetReplaceableVariables());

			availVariables.Sort();
			return availVariables.ToArray();
		}

		/// <summary>
		/// Defaults to a field that is not a file name and includes all three sources, so only
		/// BACKUP_PATH is removed.
		/// </summary>
		public static ReplaceableVariable[] GetPreBackupVariablesForUI()
		{
			return GetPreBackupVariablesForUI(false, true, true, true);
		}

		public static ReplaceableVariable[] GetPreBackupVariablesForUI(bool forFileName, bool addJobRelatedVariables, bool addRuntimeInstanceRelatedVariables, bool addPortableMediumRelatedVariables)
		{
			List<ReplaceableVariable> availVariables = new List<ReplaceableVariable>();

            if (addJobRelatedVariables)
            {
                availVariables.AddRange(BackupJob.CreateExecutionDictionaryInstance().GetReplaceableVariables());
            }

			if (addRuntimeInstanceRelatedVariables)
			{
				availVariables.AddRange(RuntimeInstance.CreateExecutionDictionaryInstance().GetReplaceableVariables());
				// RemoveAll scans the whole list built so far, so job variables with a hidden
				// obsolete name would be dropped as well.
				availVariables.RemoveAll(x => RuntimeInstance.HiddenObsoleteVariables.Contains(x.Variable));
			}

			if (addPortableMediumRelatedVariables)
			{
				availVariables.AddRange(PortableMedium.CreateExecutionDictionaryInstance().GetReplaceableVariables());				
			}

			// Remove any unwanted variables
			foreach (ReplaceableVariable variable in new List<ReplaceableVariable>(availVariables))
			{
				// The loop walks a copy because removing from availVariables while enumerating it
				// directly would throw. BACKUP_PATH is removed in every case, whether or not the
				// field is a file name.
				if (variable.Variable == "BACKUP_PATH")
				{
					availVariables.Remove(variable);
				}
				if (forFileName)
				{
					// With forFileName true, DATE, TIME, TIME_SHORT and BACKUP_FILENAME are
					// dropped from whichever sources were added.
					if ((variable.Variable == "DATE") ||
						(variable.Variable == "TIME") ||
						(variable.Variable == "TIME_SHORT") ||
						(variable.Variable == "BACKUP_FILENAME"))
					{
						availVariables.Remove(variable);
					}
				}
			}

			// Sorting happens after filtering. Duplicates are not merged, so a variable offered by
			// two sources appears twice.
			availVariables.Sort();
			return availVariables.ToArray();
		}

        public static ReplaceableVariable[] GetPostBackupVariablesForUI(bool forFileName)
        {
            return GetPostBackupVariablesForUI(forFileName, true, true, true);
        }

        public static ReplaceableVariable[] GetPostBackupVariablesForUI(bool forFileName, bool addJobRelatedVariables, bool addRuntimeInstanceRelatedVariables, bool addPortableMediumRelatedVariables)
        {
			List<ReplaceableVariable> availVariables = new List<ReplaceableVariable>();
			// Reuses the filtered pre-backup list, so BACKUP_PATH and the hidden obsolete
			// variables are already gone before the report variables are added.
			availVariables.AddRange(GetPreBackupVariablesForUI(forFileName, addJobRelatedVariables, addRuntimeInstanceRelatedVariables, addPortableMediumRelatedVariables));
			availVariables.AddRange(WelmeVio.BA.BackupReporting.BackupReport.CreateExecutionDictionaryInstance().GetReplaceableVariables());
			// The backup file name variable is added every time, built from BackupEngine's three
			// backup filename fields.
			availVariables.Add(new ReplaceableVariable(BackupEngine.nBackupFilename, BackupEngine.dBackupFilename, BackupEngine.sBackupFilename));
			
			// Remove any unwanted variables
			foreach (ReplaceableVariable variable in new List<ReplaceableVariable>(availVariables))
			{
				if (forFileName)
				{
					// The same four exclusions run again because the report and backup file name
					// entries were added after the pre-backup filtering.
					if ((variable.Variable == "DATE") ||
						(variable.Variable == "TIME") ||
						(variable.Variable == "TIME_SHORT") ||
						(variable.Variable == "BACKUP_FILENAME"))
					{
						availVariables.Remove(variable);
					}
				}
			}

			availVariables.Sort();
			return availVariables.ToArray();
        }

        #endregion // UI Methods
    }
}
