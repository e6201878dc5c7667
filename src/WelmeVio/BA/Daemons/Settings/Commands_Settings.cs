/*
 * Settings commands that execute against the process-wide SettingsDaemonProxy.Instance instead of
 * a command daemon. Each one keeps its arguments and results in its own fields.
 * RedirectedSettingsDaemonProxy builds one command per call, fills in the arguments, and sends it
 * through its command invoker. It then reads the result from the object that Invoke returns, not
 * from the one it built, so values set during Execute reach the caller through that returned
 * object.
 */
using System;

using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.Settings.Commands;

namespace WelmeVio.BA.Daemons.Settings
{
    [Serializable]
    public class RedirectedFindSectionsAndDataCommand : FindSectionsAndDataCommand
    {
        /// <summary>
        /// Backing fields for the base class's abstract-style properties; the filter is set by the
        /// proxy before invoking and the result is set only by Execute.
        /// </summary>
        private string sectionNameFilter;
        private WelmeVio.Settings.KeysAndRawSectionData sectionNamesAndData;

        public override string SectionNameFilter
        {
            get
            {
                return sectionNameFilter;
            }
            set
            {
                sectionNameFilter = value;
            }
        }

        public override WelmeVio.Settings.KeysAndRawSectionData SectionNamesAndData
        {
            get
            {
                // Null until Execute has run and stays null if the proxy returns null.
                return sectionNamesAndData;
            }
        }


        public RedirectedFindSectionsAndDataCommand()
		{
		}

        /// <summary>
        /// The setter discards any daemon assigned, so these commands hold no daemon reference;
        /// Execute goes to SettingsDaemonProxy.Instance instead.
        /// </summary>
        public override CommandDaemon CommandDaemon
        {
            set
            {
            }
        }

        /// <summary>
        /// Reports true regardless of the command's state, so whatever the base class decides from
        /// this flag, it treats this command as needing execution.
        /// </summary>
        public override bool IsExecuteNecessary
        {
            get
            {
                return true;
            }
        }

        protected override void Execute()
        {
            // Passes the stored filter unchanged, null included, and keeps the proxy's answer as
            // the command's result.
            this.sectionNamesAndData = SettingsDaemonProxy.Instance.FindSectionsAndData(sectionNameFilter);
        }
    }


    [Serializable]
    public class RedirectedFindSectionsCommand : FindSectionsCommand
    {
        private string sectionNameFilter;
        private string[] sectionNames;


        public override string SectionNameFilter
        {
            get
            {
                return sectionNameFilter;
            }
            set
            {
                sectionNameFilter = value;
            }
        }

        public override string[] SectionNames
        {
            get
            {
                // Null until Execute has filled it from the proxy.
                return sectionNames;
            }
        }


        public RedirectedFindSectionsCommand()
		{
		}

        public override CommandDaemon CommandDaemon
        {
            set
            {
            }
        }

        public override bool IsExecuteNecessary
        {
            get
            {
                return true;
            }
        }

        protected override void Execute()
        {
            this.sectionNames = SettingsDaemonProxy.Instance.FindSections(sectionNameFilter);
        }
    }


    [Serializable]
    public class RedirectedDeleteSectionCommand : DeleteSectionCommand
    {
        private string sectionName;


        public override string SectionName
        {
            get
            {
                return sectionName;
            }
            set
            {
                sectionName = value;
            }
        }


        public RedirectedDeleteSectionCommand()
		{
		}

        public override CommandDaemon CommandDaemon
        {
            set
            {
            }
        }

        public override bool IsExecuteNecessary
        {
            get
            {
                return true;
            }
        }

        protected override void Execute()
        {
            // Nothing is stored afterwards; the caller learns only whether Invoke completed.
            SettingsDaemonProxy.Instance.DeleteSection(sectionName);
        }
    }


    /// <summary>
    /// Unlike the other redirected commands this one does not override IsExecuteNecessary, so the
    /// base class's value applies.
    /// </summary>
    [Serializable]
    public class RedirectedCheckIsAliveCommand : CheckIsAliveCommand
    {
        public RedirectedCheckIsAliveCommand()
		{
		}

        public override CommandDaemon CommandDaemon
        {
            set
            {
            }
        }

        protected override void Execute()
        {
            // The boolean returned here is discarded; the proxy reports liveness through the
            // command's CommandSuccessful flag instead.
            SettingsDaemonProxy.Instance.CheckIsAlive();
        }
    }


    [Serializable]
    public class RedirectedSaveSectionsCommand : SaveSectionsCommand
    {
        private string sectionName;
        /// <summary>
        /// The same Hashtable reference is forwarded by the setter and passed on to the proxy in
        /// Execute.
        /// </summary>
        private System.Collections.Hashtable sectionData;


        public override string SectionName
        {
            get
            {
                return sectionName;
            }
            set
            {
                sectionName = value;
            }
        }

        public override System.Collections.Hashtable SectionData
        {
            get
            {
                return sectionData;
            }
            set
            {
                sectionData = value;
            }
        }


        public RedirectedSaveSectionsCommand()
		{
		}

        public override CommandDaemon CommandDaemon
        {
            set
            {
            }
        }

        public override bool IsExecuteNecessary
        {
            get
            {
                return true;
            }
        }

        protected override void Execute()
        {
            // Forwards name and data as they were set by the proxy method that built this command.
            SettingsDaemonProxy.Instance.SaveSections(sectionName, sectionData);
        }
    }


    [Serializable]
    public class RedirectedLoadSectionsCommand : LoadSectionsCommand
    {
        private string sectionName;
        private System.Collections.Hashtable sectionData;


        public override string SectionName
        {
            get
            {
                return sectionName;
            }
            set
            {
                sectionName = value;
            }
        }

        /// <summary>
        /// Get-only, so callers cannot seed data; it holds only what the proxy returned in Execute,
        /// or null before that.
        /// </summary>
        public override System.Collections.Hashtable SectionData
        {
            get
            {
                return sectionData;
            }
        }


        public RedirectedLoadSectionsCommand()
		{
		}

        public override CommandDaemon CommandDaemon
        {
            set
            {
            }
        }

        public override bool IsExecuteNecessary
        {
            get
            {
                return true;
            }
        }

        protected override void Execute()
        {
            this.sectionData = SettingsDaemonProxy.Instance.LoadSections(sectionName);
        }
    }


	/// <summary>
	/// Client-side proxy that turns each settings call into one of the redirected commands above
	/// and runs it through the invoker given at construction.
	/// </summary>
	[Serializable]
	public class RedirectedSettingsDaemonProxy : SettingsDaemonProxy
	{
        public RedirectedSettingsDaemonProxy(ICommandInvoker commandInvoker)
            : base(commandInvoker, true)
		{
		}

        public override bool CheckIsAlive()
        {
            RedirectedCheckIsAliveCommand checkIsAliveCommand = new RedirectedCheckIsAliveCommand();
            checkIsAliveCommand = (RedirectedCheckIsAliveCommand)this.Invoke(checkIsAliveCommand);
            // Returns the success flag of the command that came back from Invoke, so a run that
            // did not succeed reads as not alive.
            return checkIsAliveCommand.CommandSuccessful;
		}

        /// <summary>
        /// For a filter f, the command carries f through Invoke, its Execute calls FindSections(f)
        /// on the singleton proxy, and the returned command's SectionNames array is handed back as
        /// is.
        /// </summary>
        public override string[] FindSections(string sectionNameFilter)
        {
            RedirectedFindSectionsCommand findSectionsCommand = new RedirectedFindSectionsCommand();
            findSectionsCommand.SectionNameFilter = sectionNameFilter;
            findSectionsCommand = (RedirectedFindSectionsCommand)this.Invoke(findSectionsCommand);
            return findSectionsCommand.SectionNames;
        }

        public override WelmeVio.Settings.KeysAndRawSectionData FindSectionsAndData(string sectionNameFilter)
        {
            RedirectedFindSectionsAndDataCommand findSectionsAndDataCommand = new RedirectedFindSectionsAndDataCommand();
            findSectionsAndDataCommand.SectionNameFilter = sectionNameFilter;
            // The cast back to the concrete type throws InvalidCastException if the invoker
            // returns any other command type.
            findSectionsAndDataCommand = (RedirectedFindSectionsAndDataCommand)this.Invoke(findSectionsAndDataCommand);
            return findSectionsAndDataCommand.SectionNamesAndData;
        }

        public override System.Collections.Hashtable LoadSections(string sectionName)
        {
            RedirectedLoadSectionsCommand loadSectionsCommand = new RedirectedLoadSectionsCommand();
            loadSectionsCommand.SectionName = sectionName;
            loadSectionsCommand = (RedirectedLoadSectionsCommand)this.Invoke(loadSectionsCommand);
            // Returns the returned command's SectionData, which is null if Execute did not run or
            // the proxy returned null.
            return loadSectionsCommand.SectionData;
        }

        public override void SaveSections(string sectionName, System.Collections.Hashtable sectionData)
        {
            RedirectedSaveSectionsCommand saveSectionsCommand = new RedirectedSaveSectionsCommand();
            saveSectionsCommand.SectionName = sectionName;
            saveSectionsCommand.SectionData = sectionData;
            // The returned command is cast but not read further; the cast still throws if Invoke
            // returns another type.
            saveSectionsCommand = (RedirectedSaveSectionsCommand)this.Invoke(saveSectionsCommand);
        }

        public override void DeleteSection(string sectionName)
        {
            RedirectedDeleteSectionCommand deleteSectionCommand = new RedirectedDeleteSectionCommand();
            deleteSectionCommand.SectionName = sectionName;
            // As with SaveSections, only the cast of the returned command is checked and nothing
            // is returned.
            deleteSectionCommand = (RedirectedDeleteSectionCommand)this.Invoke(deleteSectionCommand);
		}
	}
}
