using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Used to represent a collection of files as a group.
/// Group is used to narrow down the action from smaller to bigger.
/// the Smallest group being a file. Eg. System State Operations involve the SystemState group which consists of the of all the files from the System State writers.
/// </summary>
namespace WelmeVio.FileCatalogue.BackupManagement
{
    /// <summary>
    /// Files are kept as an array without duplicates, and the setter-free Files property means
    /// AddFile is the only way in.
    /// </summary>
    [Serializable]
    public class FileGroup
    {
        private string name;    //Name of the FileGroup
        /// <summary>
        /// Name of the FileGroup
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string[] files; //List of full paths of all the files in this FileGroup
        /// <summary>
        /// List of full paths of all the files in this FileGroup
        /// </summary>
        public string[] Files
        {
            get { return files; }

        }

        /// <summary>
        /// Default Constructor, initializes initial file list to an empty string.
        /// </summary>
        public FileGroup()
        {
            files = new string[] { };
        }

        /// <summary>
        /// Method to add a file to this FileGroup
        /// </summary>
        /// <param name="filePath"> Full path of the file to be added</param>
        public void AddFile(string filePath)
        {
            // The comparison is exact and case-sensitive, so paths differing only in case are both
            // added. Each add copies the array, so a group of n files costs O(n) per add.
            if (!Files.Contains(filePath))
            {
                List<string> fileArray = new List<string>(Files);
                fileArray.Add(filePath);
                files = fileArray.ToArray();
            }
        }


    }
}
