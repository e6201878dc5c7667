/*
 * Identifies a catalogue by computer, job and run time. Equality and hashing are both based on one
 * concatenated comparison string.
 */
using System;

namespace WelmeVio.FileCatalogue
{
    public class CatalogueKey
    {
        private String computerName;
        private String jobID;
        private DateTime jobRunTime;

        public CatalogueKey(String ComputerName, String JobID, DateTime JobRunTime)
        {
            this.computerName = ComputerName;
            this.jobID = JobID;
            this.jobRunTime = JobRunTime;
        }

        //read-only
        public String ComputerName
        {
            get { return computerName; }
        }

        //read-only
        public String JobID
        {
            get { return jobID; }
        }

        //read-only
        public DateTime JobRunTime
        {
            get { return jobRunTime; }
        }

        //read-only
        public String CompareString
        {
            // Joins the three values with no separator, using the run time's ticks. Computer PC1,
            // job 7 and 100 ticks give PC17100.
            get { return this.ComputerName + this.JobID + this.JobRunTime.Ticks.ToString(); }
        }

        /// <summary>
        /// Null on either side is handled by the static Equals before the typed comparison runs.
        /// </summary>
        public static bool operator ==(CatalogueKey cat1, CatalogueKey cat2) { return (Equals(cat1, cat2)); }
        public static bool operator !=(CatalogueKey cat1, CatalogueKey cat2) { return !(Equals(cat1, cat2)); }
        public override bool Equals(object o)
        {
            if (!(o is CatalogueKey))
                return false;
            else
                return this.Equals((CatalogueKey)o);
        }

        public bool Equals(CatalogueKey cat1)
        {
            if (cat1 == null)
                return false;
            if (cat1.CompareString == this.CompareString)
                return true;
            return false;
        }
        /// <summary>
        /// Consistent with Equals because both use the same comparison string.
        /// </summary>
        public override int GetHashCode() { return this.CompareString.GetHashCode(); }
    }
}
