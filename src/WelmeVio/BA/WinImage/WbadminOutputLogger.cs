using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using WelmeVio.Preferences;

namespace WelmeVio.BA.WinImage
{
    /// <summary>
    /// Responsible for writing log data from wbadmin execution.
    /// </summary>
    /// <remarks>
    /// Methods are very low-risk for breaking, intentionally returning default/dummy values and failing silently as logging is not a critical element to backup/restore functionality.
    /// </remarks>
    [Serializable]
    public class WbadminOutputLogger
    {
        #region embedded / fields / constants

        /// <summary>
        /// Frames each timestamp written by LogCurrentTime.
        /// </summary>
        private readonly string strDelimiter = "---------------------------------------";

        private StreamWriter writer;
        private string currentFileName = "";

        #endregion

        #region constructors

        /// <summary>
        /// Default WbadminOutputLogger Constructor.
        /// </summary>
        public WbadminOutputLogger()
        {
        }

        #endregion

        #region properties

        /// <summary>
        /// Path to Log File.
        /// </summary>
        public string CurrentFile
        {
            // The first read picks the file and opens a writer; later reads return the same name
            // and never reopen it.
            get
            {
                // if the filename isn't set, then try to find one that doesn't exist yet, otherwise use the oldest one we can find.
                if (string.IsNullOrEmpty(this.currentFileName))
                {
                    try
                    {
                        this.currentFileName = this.FindNextLogFile();
                    }
                    catch (Exception exception)
                    {
                        Logging.EventLog.AlternateLog("WbadminOutputLogger", exception.ToString());
                    }
                    
                    // if the file is still not set, fall back to a fixed name
                    if (string.IsNullOrEmpty(this.currentFileName))
                    {
                        // Used when every rotation lookup failed, so a name always exists even if
                        // it cannot be opened.
                        this.currentFileName = System.IO.Path.Combine(BasicPreferences.GetInstance().TempPath, "wbadmin.yyy.log");
                    }

                    // get a file writer so that we can keep track of things as the process is writing to the STD OUT
                    try
                    {
                        // FileMode.Create empties a reused rotation file, so only the latest run
                        // stays in it.
                        FileStream stream = new FileStream(this.currentFileName, FileMode.Create, FileAccess.Write);
                        this.writer = new StreamWriter(stream, Encoding.UTF8);
                    }
                    catch
                    {
                        // this is super fail-soft... log files are such a trivial cost...
                    }
                }

                return this.currentFileName;
            }
        }

        /// <summary>
        /// Derived from CurrentFile, so reading it also selects and opens the main log;
        /// "wbadmin.3.log" gives "wbadmin.3_vss.log" in the temp folder.
        /// </summary>
        public string AdditionalLogFile
        {
            get
            {
                string workingDirectory = BasicPreferences.GetInstance().TempPath;
                return System.IO.Path.Combine(workingDirectory, System.IO.Path.GetFileNameWithoutExtension(this.CurrentFile) + "_vss.log");                
            }
        }

        #endregion

        #region private / internal methods

        /// <summary>
        /// attempts to find the next log file
        /// </summary>
        /// <returns>path to the log file.</returns>
        private string FindNextLogFile()
        {
            // find a filepath that doesn't exist, and use it.

            string filePath;
            string oldestPath = string.Empty;
            // Starting at now means only files last written before now count as candidates for the
            // oldest.
            DateTime timeStamp = DateTimeEx.Now;

            // Ten files, wbadmin.0.log to wbadmin.9.log; the first missing one is used, otherwise
            // the least recently written.
            for (int i = 0; i <= 9; i++)
            {                
                filePath = Path.Combine(BasicPreferences.GetInstance().TempPath, string.Format("wbadmin.{0}.log", i));

                if (File.Exists(filePath))
                {
                    FileInfo fileInfo = new FileInfo(filePath);
                    
                    if (fileInfo.LastWriteTime < timeStamp)
                    {
                        timeStamp = fileInfo.LastWriteTime;
                        oldestPath = filePath;
                    }
                }
                else
                {
                    // found a path that isn't in use.
                    return filePath;
                }
            }

            // Stays empty if no file is older than now, and CurrentFile then falls back to its
            // fixed name.
            return oldestPath;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Logs box indicating when the proceed process is kicked off
        /// </summary>
        public void LogCurrentTime()
        {
            this.Log(strDelimiter);
            this.Log(string.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString()));
            this.Log(strDelimiter);
        }

        /// <summary>
        /// Logs the given parameters
        /// </summary>
        /// <param name="p"></param>
        public void LogProcessParameters(System.Diagnostics.Process p)
        {
            // Nothing is written until CurrentFile has been read, since that is what opens the
            // writer.
            if (this.writer != null)
            {
                try
                {
                    this.LogCurrentTime();
                    this.writer.WriteLine("Process filename: " + p.StartInfo.FileName);
                    this.writer.WriteLine("Arguments: " + p.StartInfo.Arguments);
                    this.writer.Flush();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Logs the given data
        /// </summary>
        /// <param name="logLine">data to log to stream</param>
        public void Log(string logLine)
        {
            // Unlike the other writers this has no catch, so a write failure reaches the caller.
            if (this.writer != null)
            {
                this.writer.WriteLine(logLine);
                this.writer.Flush();
            }
        }

        /// <summary>
        /// Closes the writer but keeps it and the file name set, so later calls reach a closed
        /// writer and CurrentFile does not reopen.
        /// </summary>
        public void Finished()
        {
            if (this.writer != null)
            {
                try
                {
                    this.LogCurrentTime();

                    this.writer.Close();
                }
                catch
                {
                }
            }
        }

        #endregion
    }

    [Serializable]
    public class MissingWbadminLanguageFileException : Exception
    {
        public MissingWbadminLanguageFileException()
        { }
    }
}
