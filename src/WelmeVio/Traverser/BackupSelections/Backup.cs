using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using WelmeVio.Traverser.BackupSelections;

namespace WelmeVio.Traverser.BackupSelections
{
    /// <summary>
    /// Represents the structure of a .bks file i.e. backup selections ".bks"
    /// </summary>
    [Serializable]
    public class BackupSelectionsParser
    {
        string path;
        public BackupSelectionsParser(string path)
        {
            this.path = path;
        }

        public IPathSelections Parse()
        {
            List<IPathSelection> lstSelec = new List<IPathSelection>();
            // Selection files are read as UTF-16; every line, blank ones included, becomes a
            // selection.
            string[] lines = File.ReadAllLines(path, Encoding.Unicode);
            foreach (string item in lines)
            {
                IPathSelection selection = ParseLine(item);
                lstSelec.Add(selection);
            }
            return new PathSelections(lstSelec);
        }
        public static IPathSelection ParseLine(string line)
        {
            bool isInclude = true;
            bool isDirectory = false;
            line = line.Trim();
            // A SystemState line throws, which aborts the whole Parse.
            if (string.Equals(line, "SystemState", System.StringComparison.InvariantCultureIgnoreCase))
            {
                throw new NotImplementedException("SystemState in .bks file");
            }

            if (line.EndsWith(" /exclude", System.StringComparison.InvariantCultureIgnoreCase))
            {
                isInclude = false;
                // Length - 8 drops "/exclude" but leaves the preceding space, which Trim then
                // removes.
                line = line.Remove(line.Length - 8).Trim();
            }
            // A trailing backslash marks a directory selection; it is checked after the exclude
            // suffix is stripped.
            if (line.EndsWith(@"\"))
            {
                isDirectory = true;
            }

            return new PathSelection(isInclude, isDirectory, Path.FromString(line));
        }
    }

    /// <summary>
    /// This class stores the selection status of an individual Path 
    /// </summary>
    [Serializable()]
    [CoverageExclude]
    public class FileSelection : ITraverserSelection
    {

        #region Constructor

        /// <summary>
        /// This is the default parameterless constructor
        /// </summary>
        public FileSelection()
            : this("\\", false, false)
        {
        }

        /// <summary>
        /// This constructor simply takes three parameters specifying:
        /// Whether to exclude or include, whether it is a file or a folder and last path.
        /// </summary>
        /// <param name="pathInfo">Path of the file/folder</param>
        /// <param name="isInclude">True if to be taken into account, false if to be excluded</param>
        /// <param name="isDirectory">True if the path represents a directory/folder</param>
        public FileSelection(string pathInfo, bool isInclude, bool isDirectory)
        {
            IsInclude = isInclude;
            IsDirectory = isDirectory;
            this.pathInfo = pathInfo;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Get/set the path of this PathSelection
        /// </summary>
        public virtual string Path
        {
            get { return this.pathInfo; }
            set { this.pathInfo = value; }
        }

        /// <summary>
        /// Get/set the property that whether to be exclueded or included
        /// </summary>
        public virtual bool IsInclude
        {
            get { return this.isInclude; }
            set { this.isInclude = value; }
        }

        /// <summary>
        /// Get/set whether this PathSelection represents a File or a Folder.
        /// </summary>
        public virtual bool IsDirectory
        {
            get { return this.isDirectory; }
            set { this.isDirectory = value; }
        }

        /// <summary>
        /// Get/set the property whether this is a local or network directory,
        /// suggested to be taken care by developer
        /// </summary>
        public virtual bool IsLocal
        {
            get { return this.isLocal; }
            set { this.isLocal = value; }
        }

        #endregion

        #region Methods

        public override int GetHashCode()
        {
            // The hash uses the exact-case path and the flags while Equals compares only the
            // lowercased path, so equal objects can hash differently.
            return (IsInclude ? 1 : 0) + (IsDirectory ? 1 : 0) * 2 + (IsLocal ? 1 : 0) * 4 + 
                this.Path.GetHashCode();
        }

        /// <summary>
        /// Just override it for comparing PathInfo class
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            return (obj as FileSelection).Path.ToLower() == this.Path.ToLower();
        }

        #endregion

        #region Private Data Members

        private string pathInfo;
        private bool isInclude;
        private bool isDirectory;
        private bool isLocal;

        #endregion
    }
}
