/*
 * Adapts a BackupEngine to the IEmbeddedEngine interface by holding the engine passed to the
 * constructor. JobKey reads and writes are forwarded to that engine, and it is the only member
 * that touches the engine. ActivityDescription and Selections return fixed values instead of
 * consulting the engine.
 */
using System;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Activities;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupEngines.EmbeddedEngines
{
	/// <summary>
	/// Summary description for EmbeddedEngineWrapper.
	/// </summary>
	public class EmbeddedEngineWrapper : IEmbeddedEngine
    {
        /// <summary>
        /// Not null-checked, so JobKey access throws NullReferenceException if the wrapper was
        /// built with null.
        /// </summary>
        private BackupEngine embeddedEngine;

        public EmbeddedEngineWrapper(BackupEngine engineToEmbed)
        {
            this.embeddedEngine = engineToEmbed;
        }
        #region IEmbeddedEngine Members

        /// <summary>
        /// Always reads as an empty string; assigned values are discarded.
        /// </summary>
        public string ActivityDescription
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public void CleanupEmbedded()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public BackupDestinations.BackupDestination Destination
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public BackupReportSection[] Execute(ActivityCollection root, out bool cancelled)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public SettingContainer[] GetEmbeddedControls()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public FileSelections GetMainJobFileSelections()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Both accessors pass straight through, so the key lives only on the wrapped engine and
        /// changes made there are seen here.
        /// </summary>
        public string JobKey
        {
            get
            {
                return this.embeddedEngine.JobKey;
            }
            set
            {
                this.embeddedEngine.JobKey = value;
            }
        }

        public bool RequiresExecution
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public BackupSchemes.EmbeddedScheme Scheme
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Always null; callers must handle the absence of selections.
        /// </summary>
        public SelectionsCollection Selections
        {
            get
            {
                return null;
            }
        }

        public void SetupEngine(ActivityCollection root, IInstructionsForEmbeddedEngine instructions)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Skip(ActivityCollection root)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
