/*
 * Holds the identity of one backup run: computer, job, start time, engine, execution key,
 * catalogue path and Hyper-V guests. It also builds the label shown for that run. One constructor
 * copies these from a BackupSummary and the other takes them as separate values with no guests.
 * UI_Name compares the stored computer against the local machine name, so only backups from other
 * computers get a computer prefix.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using WelmeVio.Functional;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.HyperV;

namespace WelmeVio.FileCatalogue.Searchable
{
    /// <summary>
    /// Describes a completed backup whose catalogue can be searched.
    /// </summary>
    public class Backup
    {
        /// <summary>
        /// Read once when the type is first used; every UI_Name call compares against this value.
        /// </summary>
        static private string thisComputerName = System.Environment.MachineName;

        public Backup(string computer, BackupSummary bs)
        {
            this.Computer_Name = computer;
            this.Job_Name = bs.JobName;
            this.Started = bs.StartTime;
            this.BackupEngine = bs.BackupEngineType;
            this.Execution_Key = bs.ExecutionKey;
            this.Catalogue_FullPath = bs.CataloguePath.LogicalPath;

            // Select is deferred, so the guest objects are created again each time HyperVGuests is
            // enumerated.
            this.HyperVGuests = bs.HyperVGuest.Select(g => new HyperVGuestShortInfo(g.GuestName, g.GuestID));
        }

        public Backup(string compName, string jobName, DateTime started, BackupEngineType backupEngine, string exeKey, string catalogueLocation)
        {
            this.Computer_Name = compName;
            this.Job_Name = jobName;
            this.Started = started;
            this.BackupEngine = backupEngine;
            this.Execution_Key = exeKey;
            this.Catalogue_FullPath = catalogueLocation;
            // Starts with an empty guest list, so callers can enumerate it without a null check.
            this.HyperVGuests = new List<IKnowHyperVGuest>();
        }

        /// <summary>
        /// Computer_Name
        /// </summary>
        public string Computer_Name { get; set; }

        /// <summary>
        /// Job_Name
        /// </summary> 
        public string Job_Name { get; set; }

        /// <summary>
        /// Started
        /// </summary>
        public DateTime Started { get; set; }

        /// <summary>
        /// BackupEngine
        /// </summary>
        public BackupEngineType BackupEngine { get; set; }

        /// <summary>
        /// Execution_Key
        /// </summary>
        public string Execution_Key { get; set; }

        /// <summary>
        /// Catalogue_FullPath
        /// </summary> 
        public string Catalogue_FullPath { get; set; }

        public IEnumerable<IKnowHyperVGuest> HyperVGuests { get; set; }

        public string UI_Name
        {
            get
            {
                string prefixedComputerName = "";

                // The computer is shown only when it differs from this machine (invariant culture,
                // case ignored) and is not blank. For example, job "Nightly" from computer "SRV2"
                // gives "SRV2\Nightly @ " followed by the start time in the short "g" pattern of
                // the current culture.
                if (!StringHelper.EqualWithInvariantCultureIgnoringCase(Computer_Name, thisComputerName))
                    prefixedComputerName = String.IsNullOrWhiteSpace(Computer_Name) ? "" : String.Format("{0}\\", Computer_Name);

                return String.Format("{0}{1} @ {2}", prefixedComputerName, Job_Name, Started.ToString("g"));
            }
        }
    }
}
