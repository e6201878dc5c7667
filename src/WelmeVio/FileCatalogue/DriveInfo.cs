using System;
using WelmeVio.IO;
namespace WelmeVio.FileCatalogue
{
    public class DriveInfo : IDriveInfo
    {
        #region Private Properties
        private string driveLetter;
        private string uncPath;
        private string driveLabel;
        private DriveType driveType;
        #endregion

        #region Constructors
        public DriveInfo(string driveLetter, string UNCpath, string driveLabel, DriveType driveType)
        {
            this.driveLetter = driveLetter;
            this.uncPath = UNCpath;
            this.driveLabel = driveLabel;
            this.driveType = driveType;

        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The drive letter and colon (e.g. "S:")
        /// </summary>
        public String DriveLetter
        {
            get { return this.driveLetter; }
        }
        /// <summary>
        /// Full server path and network folder.
        /// e.g., \\SERVER\FOLDER_SHARE
        /// </summary>
        public String UNCPath
        {
            get { return this.uncPath; }
        }
        /// <summary>
        /// Drive Label or Volume Label. The name that shows up in Windows Explorer.
        /// </summary>
        public String DriveLabel
        {
            get { return this.driveLabel; }
        }

        public DriveType DriveType
        {
            get { return driveType; }
        }

        #endregion

        /// <summary>
        /// Produces tab-separated text. DriveLetter already includes a colon, so the output shows
        /// two colons, as in "S::".
        /// </summary>
        public override string ToString()
        {
            return this.DriveLetter + ":\t " + this.DriveLabel + "\t " + this.UNCPath + "\t " + this.DriveType;
        }
    }
}
