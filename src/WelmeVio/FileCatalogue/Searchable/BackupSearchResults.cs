/*
 * Collects the hits of one backup search, together with the volume label map, any exception that
 * ended the search, and a two-counter progress state. The searcher adds files first and then
 * directories to FoundObjects, and sets FilesCount. DirsCount is then derived by subtraction. The
 * interface view hands out a cached read-only wrapper over the same list. Progress counts as
 * started once CurrentStep is above zero and as completed once it reaches MaxSteps.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Traverser;
using WelmeVio.Functional;
using WelmeVio.HyperV;

namespace WelmeVio.FileCatalogue.Searchable
{
    public class BackupSearchResults: IBackupSearchResults
    {
        protected Backup backup;


        /// <summary>
        /// Cached read-only wrapper over foundObjects. It is reset whenever the list is replaced,
        /// so it never wraps a list that is no longer in use.
        /// </summary>
        protected IList<IFileSystemObject> _foundReadOnly;
        protected List<IFileSystemObject> foundObjects = new List<IFileSystemObject>();
        protected Dictionary<string, string> volumeLabelToRootMap = new Dictionary<string, string>();
        protected Exception exception;

        protected int currentStep;
        protected int maxSteps;

        protected int filesCount;
        
        public BackupSearchResults(Backup b,  int maxSteps)
        {
            this.CurrentBackup = b;
            this.maxSteps = maxSteps;
            // A new result starts with no guest filter, no overflow flag, step 0 and no exception.
            this.MoreResultsBeyoundSetLimit = false;
            this.Guest = Maybe<IKnowHyperVGuest>.Nothing;
        }

        public BackupSearchResults(Backup b, int maxSteps, IKnowHyperVGuest guestToSearch) : this (b, maxSteps)
        {
            this.Guest = Maybe.Create<IKnowHyperVGuest>(guestToSearch);
        }
   

        public List<IFileSystemObject> FoundObjects
        {
            get { return foundObjects; }
            set 
            {
                foundObjects = value;
                _foundReadOnly = null;
            }
        }

        public Dictionary<string, string> VolumeLabelToRootMap
        {
            get { return volumeLabelToRootMap; }
            set { volumeLabelToRootMap = value; }
        }

        /// <summary>
        /// The exception that ended the search. When the search was canceled,
        /// this is an OperationCanceledException.
        /// </summary>
        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }

        /// <summary>
        /// True when the search was canceled.
        /// </summary>
        public bool Canceled
        {
            // Any other exception, or none, counts as not canceled.
            get { return Exception is OperationCanceledException; }
        }

        public Maybe<IKnowHyperVGuest> Guest { get; set; }

        public Backup CurrentBackup
        {
            get { return backup; }
            set { backup = value; }
        }

        /// <summary>
        /// The wrapper shares the list with FoundObjects, so objects added later through the
        /// writable property still show up here.
        /// </summary>
        IList<IFileSystemObject> IBackupSearchResults.FoundObjects
        {
            get 
            {
                if (_foundReadOnly == null)
                    _foundReadOnly = foundObjects.AsReadOnly();
                return _foundReadOnly;
            }
        }

        public int FilesCount
        {
            get { return filesCount; }
            set { filesCount = value; }
        }

        public int DirsCount
        {
            // This holds only when FilesCount equals the number of files in FoundObjects and
            // everything else in the list is a directory.
            get { return this.FoundObjects.Count - FilesCount; }
        }
       
        public bool IsEmpty
        {
            get { return FoundObjects.Count == 0; }
        }

        IDictionary<string, string> IBackupSearchResults.VolumeLabelToRootMap
        {
            get { return volumeLabelToRootMap; }
        }

        #region WORKER AND PROGRESS BAR SUPPORT (OPTIONAL)

        public int MaxSteps
        {
            get { return maxSteps; }
            set { maxSteps = value; }
        }

        public int CurrentStep
        {
            get { return currentStep; }
            set { currentStep = value; }
        }

        public bool IsSearchStared
        {
            get {  return CurrentStep > 0; }
        }

        public bool IsSearchCompleted
        {
            // CurrentStep can exceed MaxSteps, and the >= still reports completion then.
            get { return CurrentStep >= MaxSteps; }
        }

        #endregion

        public int LimitOnTotalResults { get; set; }

        /// <summary>
        /// This flag is valid when any limit was set in the SearchQuery; to indecat, that we have mode hits then 
        /// reported. 
        /// </summary>
        public bool MoreResultsBeyoundSetLimit { get; set;}
    }
} 
