/*
 * Defines the data-contract records written to the usage log; each is stamped with a UTC time and
 * a category when it is constructed. It also holds the singleton that logs configuration begin and
 * end. Page, wizard and click events copy visit counts, titles and elapsed times from the object
 * passed in, so they capture those values at that moment. The three wizard families share one
 * first-run flag in product config: a Shown event advances it from empty to InProgress to Shown.
 * Every wizard and new-job page event reports whether the flag is still InProgress.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using WelmeVio.Text;

namespace WelmeVio.Logging
{
	/// <summary>
	/// Keeps the first-wizard-run state in ProductConfig.FirstWizardRun, shared by the new-job,
	/// welcome and quick-job wizard events.
	/// </summary>
	internal class UsageEventHelper
	{
		static readonly string InProgress = "InProgress";
		static readonly string Shown = "Shown";

		/// <summary>
		/// InProgress must be checked before empty. In the other order, the first call would move
		/// empty to InProgress and then straight on to Shown. As written, the first call sets
		/// InProgress, the second sets Shown, and later calls leave Shown in place.
		/// </summary>
		public static void SetFirstRunStatusOnWizardShown()
		{
			if (WelmeVio.Config.ProductConfig.FirstWizardRun == InProgress)
				WelmeVio.Config.ProductConfig.FirstWizardRun = Shown;

			if (WelmeVio.Config.ProductConfig.FirstWizardRun.IsNullOrWhiteSpace())
				WelmeVio.Config.ProductConfig.FirstWizardRun = InProgress;
		}

		/// <summary>
		/// True only between the first and the second wizard Shown events.
		/// </summary>
		public static bool CheckFirstWizardRun()
		{
			return WelmeVio.Config.ProductConfig.FirstWizardRun == InProgress;
		}
	}

	/// <summary>
	/// Logs configuration begin and end events through one instance, built once in the static
	/// constructor.
	/// </summary>
	public class UsageConfigurationLogger : UsageLoggerBase
	{
		#region Singleton accessor

		private static readonly UsageConfigurationLogger _instance;
		static UsageConfigurationLogger()
		{
			_instance = new UsageConfigurationLogger();
		}

		#endregion

		public static UsageConfigurationLogger Instance { get { return _instance; } }

		protected UsageConfigurationLogger()
		{
			Init("");
		}

		public void LogConfigurationBegin(bool activated, bool csgEnabled, int jobCount)
		{
			// When IsLoggingEnabled is false, the event is not even created.
			if (IsLoggingEnabled)
			{
				UsageLog.LogEvent(new UsageEvent_ConfigurationBegin(activated, csgEnabled, jobCount));
			}
		}

		public void LogConfigurationEnd(bool activated, bool csgEnabled, int jobCount)
		{
			if (IsLoggingEnabled)
			{
				UsageLog.LogEvent(new UsageEvent_ConfigurationEnd(activated, csgEnabled, jobCount));
			}
		}

	}


	#region Formatting and data structure

	[DataContract]
	public class UsageLogHeader
	{
		[DataMember]
		public readonly string StatisticsInstallationId;
		[DataMember]
		public readonly string ProductId;
		[DataMember]
		public readonly string ProductVersion;
		[DataMember]
		public readonly string CustomBuild;
		[DataMember]
		public readonly int TrialDays;
		[DataMember]
		public readonly string ProcessName;
		[DataMember]
		public readonly int ProcessId;
		[DataMember]
		public readonly string LogVersion;

		/// <summary>
		/// LogVersion is fixed here, not taken from the caller.
		/// </summary>
		public UsageLogHeader(string statId, string productId, string productVersion, string customBuild, int trialDays, string processName,
			int processId)
		{
			StatisticsInstallationId = statId;
			ProductId = productId;
			ProductVersion = productVersion;
			CustomBuild = customBuild;
			TrialDays = trialDays;
			ProcessName = processName;
			ProcessId = processId;
			LogVersion = "1.0";
		}
	}

    [DataContract]
    public class UsageEvent
    {
        [DataMember]
		public readonly string Category;
        [DataMember]
        public readonly string Time;

        protected UsageEvent(UsageCategory category)
        {
            // Time is taken once, when the event is built, not when it is written out.
            Time = DateTimeEx.UtcNow.ToISO8601UtcString();
            // Category holds the enum member's name, as do the Action strings in the subclasses.
            Category = category.ToString();
        }
    }

    #endregion

    #region Session tracking 

    /// <summary>
    /// Holds the static sessionStartedUtc, which is set once when the type's static fields are
    /// first initialized, not once per event. UsageEvent_SessionEnd measures the session from it.
    /// </summary>
    [DataContract]
    public class UsageEvent_SessionBegin : UsageEvent
    {
        [DataMember]
        public readonly string Action;
		[DataMember]
		public readonly string LaunchMethod;

		public UsageEvent_SessionBegin(SessionLaunchMethod launchMethod)
            : base(UsageCategory.Session)
        {
            Action = SessionAction.Begin.ToString();
			LaunchMethod = launchMethod.ToString();
		}

		// Retain the process start time
		public static DateTime sessionStartedUtc = DateTime.UtcNow;
    }

    [DataContract]
    public class UsageEvent_SessionEnd : UsageEvent
    {
        [DataMember]
        public readonly string Action;
        [DataMember]
        public readonly string Exit;
		[DataMember]
        public readonly TimeSpan Duration;

        /// <summary>
        /// Duration runs from sessionStartedUtc to this event's construction. For example, a start
        /// at 09:00:00 UTC and an end event built at 09:45:30 UTC give 00:45:30.
        /// </summary>
        public UsageEvent_SessionEnd(SessionEnded endType)
            : base(UsageCategory.Session)
        {
            Action = SessionAction.End.ToString();
            Exit = endType.ToString();

			//
			// The evaluation of 'Duration' is subject to the ProcessExit event able/unable to
			// activiate and therefore is very unreliable.
			// Hence use the TimeSpan from DateTimes instead.
			var timeSpan = DateTime.UtcNow - UsageEvent_SessionBegin.sessionStartedUtc;
			Duration = timeSpan;
		}
    }

    #endregion

    #region UI @ GUI tracking 

    /// <summary>
    /// Base for UI events; Action holds a name such as Click or a page action.
    /// </summary>
    [DataContract]
    public class UsageEvent_UI : UsageEvent
    {
        [DataMember]
        public readonly string Action;
        protected UsageEvent_UI(string action)
            : base(UsageCategory.UI)
        {
            Action = action;
        }
    }

	/// <summary>
	/// Visits is supplied by the caller; for click events it is UsageClicksLogger's per-key count.
	/// </summary>
	[DataContract]
	public class UsageEvent_UIwithVisitCount : UsageEvent_UI
	{
		[DataMember]
		public readonly int Visits;
		protected UsageEvent_UIwithVisitCount(string action, int visitCount) : base(action)
		{
			Visits = visitCount;
		}
	}

	/// <summary>
	/// Menu
	/// </summary>
	[DataContract]
    public class UsageEvent_Menu : UsageEvent_UIwithVisitCount
    {
        [DataMember]
        public readonly string Menu;
        public UsageEvent_Menu(string menu, int visitCount)
            : base(UIAction.Click.ToString(), visitCount)
        {
            Menu = menu;
        }
    }
    /// <summary>
    /// Button
    /// </summary>
    [DataContract]
    public class UsageEvent_Button : UsageEvent_UIwithVisitCount
    {
        [DataMember]
        public readonly string Button;
		[DataMember]
		public readonly string Page;
		public UsageEvent_Button(string page, string button, int visitCount)
			: base(UIAction.Click.ToString(), visitCount)
        {
            Button = button;
			Page = page;
		}
    }
    /// <summary>
    /// Link
    /// </summary>
    [DataContract]
    public class UsageEvent_Link : UsageEvent_UIwithVisitCount
    {
        [DataMember]
        public readonly string Link;
        [DataMember]
        public readonly string Page;
        public UsageEvent_Link(string page, string link, int visitCount)
            : base(UIAction.Click.ToString(), visitCount)
        {
            Page = page;
            Link = link;
        }
    }
    /// <summary>
    /// Toolbar
    /// </summary>
    [DataContract]
    public class UsageEvent_Toolbar : UsageEvent_UIwithVisitCount
    {
        [DataMember]
        public readonly string Toolbar;
        public UsageEvent_Toolbar(string toolbar, int visitCount)
            : base(UIAction.Click.ToString(), visitCount)
        {
            Toolbar = toolbar;
        }
    }
    /// <summary>
    /// Generic Page
    /// </summary>
    [DataContract]
    public class UsageEvent_Page : UsageEvent_UIwithVisitCount
    {
        [DataMember]
        public readonly string Page;

        /// <summary>
        /// Page title and visit count are read from the page when the event is built.
        /// </summary>
        protected UsageEvent_Page(ILogUsageVisits page, UIPageAction action)
            : base(action.ToString(), page.Visits)
        {
            Page = page.UsageTitle;
        }
    }
    /// <summary>
    /// Visit
    /// </summary>
    [DataContract]
    public class UsageEvent_PageVisit : UsageEvent_Page
    {
        public UsageEvent_PageVisit(ILogUsageVisits page)
            : base(page, UIPageAction.Visit)
        {
        }
    }
    /// <summary>
    /// Event
    /// </summary>
    [DataContract]
    public class UsageEvent_PageEvent : UsageEvent_Page
    {
        [DataMember]
        public readonly string Details;
        [DataMember]
        public readonly TimeSpan Elapsed;

        public UsageEvent_PageEvent(ILogUsageVisits page, string eventName)
            : base(page, UIPageAction.Event)
        {
            // Elapsed is read from the page at construction, so it is the time up to this event.
            // Details holds the caller's event name.
            Elapsed = page.UsageTimeElapsed;
            Details = eventName;
        }
    }
    /// <summary>
    /// Leave
    /// </summary>
    [DataContract]
    public class UsageEvent_PageLeave : UsageEvent_Page
    {
        [DataMember]
        public readonly TimeSpan Elapsed;
        public UsageEvent_PageLeave(ILogUsageVisits page)
            : base(page, UIPageAction.Leave)
        {
            // Elapsed is the page's elapsed time at the moment of leaving.
            Elapsed = page.UsageTimeElapsed;
        }
    }
    #endregion

    #region Job Page tracking 

    [DataContract]
    public class UsageEvent_NewJobPage : UsageEvent
    {
        [DataMember]
        public readonly string Action;
        [DataMember]
        public readonly string Page;
        [DataMember]
        public readonly int Step;
        [DataMember]
        public readonly int PageVisits;
        [DataMember]
        public readonly int WizardVisits;
        [DataMember]
        public readonly bool IsFirstWizardSequence;

        /// <summary>
        /// Unlike the wizard events, these page events only read the first-run flag and never
        /// advance it. A page event reports true only after a wizard's first Shown event and before
        /// its second.
        /// </summary>
        protected UsageEvent_NewJobPage(ILogUsageProgressiveVisits page, UIPageAction action, int wizardVisits)
            : base(UsageCategory.NewJobPage)
        {
            Page = page.UsageTitle;
            Step = page.Step;
            Action = action.ToString();
            PageVisits = page.Visits;
            // WizardVisits comes from the caller, while PageVisits is this page's own visit count.
            WizardVisits = wizardVisits;
            IsFirstWizardSequence = UsageEventHelper.CheckFirstWizardRun();
        }
    }

    [DataContract]
    public class UsageEvent_NewJobPageVisit : UsageEvent_NewJobPage
    {
        public UsageEvent_NewJobPageVisit(ILogUsageProgressiveVisits page, int wizardVisits)
            : base(page, UIPageAction.Visit, wizardVisits)
        {
        }
    }
    [DataContract]
    public class UsageEvent_NewJobPageEvent : UsageEvent_NewJobPage
    {
        [DataMember]
        public readonly string Details;
        [DataMember]
        public readonly TimeSpan Elapsed;

        public UsageEvent_NewJobPageEvent(ILogUsageProgressiveVisits page, int wizardVisits, string eventName)
            : base(page, UIPageAction.Event, wizardVisits)
        {
            Elapsed = page.UsageTimeElapsed;
            Details = eventName;
        }
    }
    [DataContract]
    public class UsageEvent_NewJobPageLeave : UsageEvent_NewJobPage
    {
        [DataMember]
        public readonly TimeSpan Elapsed;
        public UsageEvent_NewJobPageLeave(ILogUsageProgressiveVisits page, int wizardVisits)
            : base(page, UIPageAction.Leave, wizardVisits)
        {
            Elapsed = page.UsageTimeElapsed;
        }
    }

    #endregion
    #region NewJob tracking 
    [DataContract]
    public class UsageEvent_NewJobWizard : UsageEvent
    {
        [DataMember]
        public readonly int WizardVisits;
        [DataMember]
        public readonly string Action;
        [DataMember]
        public bool IsFirstWizardSequence;

        /// <summary>
        /// WizardVisits is the logger's visit count at construction.
        /// </summary>
        protected UsageEvent_NewJobWizard(ILogUsageVisits logger, NewJobAction action)
            : base(UsageCategory.NewJobWizard)
        {
            Action = action.ToString();
            WizardVisits = logger.Visits;
            // A Shown event advances the first-run flag before reading it. The very first Shown
            // therefore reports true and the second Shown reports false. Creating, Cancel and Save
            // only read the flag.
            if (action == NewJobAction.Shown) { UsageEventHelper.SetFirstRunStatusOnWizardShown(); }
            IsFirstWizardSequence = UsageEventHelper.CheckFirstWizardRun();
        }
    }

    [DataContract]
    public class UsageEvent_NewJobWizardShown : UsageEvent_NewJobWizard
    {
        public UsageEvent_NewJobWizardShown(ILogUsageVisits page)
            : base(page, NewJobAction.Shown)
        {
        }
    }
    [DataContract]
    public class UsageEvent_NewJobWizardCreating : UsageEvent_NewJobWizard
    {
        [DataMember]
        public readonly int Jobs;

        public UsageEvent_NewJobWizardCreating(ILogUsageVisits page, int jobsExisting)
            : base(page, NewJobAction.Creating)
        {
            // Jobs records the existing-job count that the caller passes in.
            Jobs = jobsExisting;
        }
    }
    [DataContract]
    public class UsageEvent_NewJobWizardCancel : UsageEvent_NewJobWizard
    {
        [DataMember]
        public readonly TimeSpan Elapsed;

        public UsageEvent_NewJobWizardCancel(ILogUsageVisits logger)
                : base(logger, NewJobAction.Cancel)
        {
            // Elapsed is the logger's elapsed time at the moment of cancelling.
            Elapsed = logger.UsageTimeElapsed;
        }
    }
    [DataContract]
    public class UsageEvent_NewJobWizardSave : UsageEvent_NewJobWizard
    {
        [DataMember]
        public readonly TimeSpan Elapsed;
        [DataMember]
        public readonly string JobKey;
        [DataMember]
        public readonly string Engine;
        [DataMember]
        public readonly string Selections;
        [DataMember]
        public readonly string Destination;
        [DataMember]
        public readonly string Scheme;

        public UsageEvent_NewJobWizardSave(ILogUsageVisits logger, string jobKey, string engine, string selections, string destination, string scheme)
                : base(logger, NewJobAction.Save)
        {
            // Save records elapsed time plus the job details, passed in as plain strings exactly
            // as the caller gives them.
            Elapsed = logger.UsageTimeElapsed;
            JobKey = jobKey;
            Engine = engine;
            Selections = selections;
            Destination = destination;
            Scheme = scheme;
        }
    }
    #endregion

    #region Welcome Wizard tracking 
    [DataContract]
    public class UsageEvent_WelcomeWizard : UsageEvent
    {
        [DataMember]
        public readonly int WizardVisits;
        [DataMember]
        public readonly string Action;
        [DataMember]
        public readonly bool IsFirstWizardSequence;

        protected UsageEvent_WelcomeWizard(ILogUsageVisits logger, WelcomeWizardAction action)
            : base(UsageCategory.WelcomeWizard)
        {
            Action = action.ToString();
            WizardVisits = logger.Visits;
            // Same first-run rule as the new-job wizard. Because the flag is shared, whichever
            // wizard is shown first gets the true value, and the next Shown from any wizard ends
            // the first run.
            if (action == WelcomeWizardAction.Shown) { UsageEventHelper.SetFirstRunStatusOnWizardShown(); }
            IsFirstWizardSequence = UsageEventHelper.CheckFirstWizardRun();
        }
    }

    [DataContract]
    public class UsageEvent_WelcomeWizardShown : UsageEvent_WelcomeWizard
    {
        public UsageEvent_WelcomeWizardShown(ILogUsageVisits page)
            : base(page, WelcomeWizardAction.Shown)
        {
        }
    }
    [DataContract]
    public class UsageEvent_WelcomeWizardCreating : UsageEvent_WelcomeWizard
    {
        [DataMember]
        public readonly int Jobs;

        public UsageEvent_WelcomeWizardCreating(ILogUsageVisits page, int jobsExisting)
            : base(page, WelcomeWizardAction.Creating)
        {
            Jobs = jobsExisting;
        }
    }
    [DataContract]
    public class UsageEvent_WelcomeWizardCancel : UsageEvent_WelcomeWizard
    {
        [DataMember]
        public readonly TimeSpan Elapsed;

        public UsageEvent_WelcomeWizardCancel(ILogUsageVisits logger)
                : base(logger, WelcomeWizardAction.Cancel)
        {
            Elapsed = logger.UsageTimeElapsed;
        }
    }
    [DataContract]
    public class UsageEvent_WelcomeWizardSave : UsageEvent_WelcomeWizard
    {
        [DataMember]
        public readonly TimeSpan Elapsed;
        [DataMember]
        public readonly string JobKey;
        [DataMember]
        public readonly string Engine;
        [DataMember]
        public readonly string Selections;
        [DataMember]
        public readonly string Destination;
        [DataMember]
        public readonly string Scheme;
        [DataMember]
        public readonly bool RunNow;

        public UsageEvent_WelcomeWizardSave(ILogUsageVisits logger, string jobKey, string engine, string selections, string destination, string scheme, bool runNow)
                : base(logger, WelcomeWizardAction.Save)
        {
            Elapsed = logger.UsageTimeElapsed;
            JobKey = jobKey;
            Engine = engine;
            Selections = selections;
            Destination = destination;
            Scheme = scheme;
            // RunNow, the caller's run-now choice, is recorded only on the welcome wizard's save
            // event.
            RunNow = runNow;
        }
    }
    #endregion

    #region Configuration tracking
    /// <summary>
    /// Abstract, so only the Begin and End subclasses are created, each fixing its own Action.
    /// </summary>
    [DataContract]
    public abstract class UsageEvent_Configuration : UsageEvent
    {
        [DataMember]
        public readonly string Action;
        [DataMember]
        public readonly bool Activated;
        [DataMember]
        public readonly bool CsgEnabled;
        [DataMember]
        public readonly int JobCount;

        protected UsageEvent_Configuration(bool activated, bool csgEnabled, int jobCount, ConfigurationAction action)
            : base(UsageCategory.Configuration)
        {
            Action = action.ToString();
            Activated = activated;
            CsgEnabled = csgEnabled;
            // The values are copied as given; jobCount is not checked for range.
            JobCount = jobCount;
        }
    }

    [DataContract]
    public class UsageEvent_ConfigurationBegin : UsageEvent_Configuration
    {
        public UsageEvent_ConfigurationBegin(bool activated, bool csgEnabled, int jobCount)
            : base(activated, csgEnabled, jobCount, ConfigurationAction.Begin)
        {
        }
    }
    [DataContract]
    public class UsageEvent_ConfigurationEnd : UsageEvent_Configuration
    {
        public UsageEvent_ConfigurationEnd(bool activated, bool csgEnabled, int jobCount)
            : base(activated, csgEnabled, jobCount, ConfigurationAction.End)
        {
        }
    }
    #endregion
    #region WFHQuickJob tracking 
    [DataContract]
    public class UsageEvent_WFHQuickJobWizard : UsageEvent
    {
        [DataMember]
        public readonly int WizardVisits;
        [DataMember]
        public readonly string Action;
        [DataMember]
        public readonly bool IsFirstWizardSequence;

        protected UsageEvent_WFHQuickJobWizard(ILogUsageVisits logger, WFHQuickJobWizardAction action)
            : base(UsageCategory.WFHQuickJobWizard)
        {
            Action = action.ToString();
            WizardVisits = logger.Visits;
            // This Shown also advances the shared first-run flag, just as the other two wizard
            // families do.
            if (action == WFHQuickJobWizardAction.Shown) { UsageEventHelper.SetFirstRunStatusOnWizardShown(); }
            IsFirstWizardSequence = UsageEventHelper.CheckFirstWizardRun();
        }
    }

    [DataContract]
    public class UsageEvent_WFHQuickJobWizardShown : UsageEvent_WFHQuickJobWizard
    {
        public UsageEvent_WFHQuickJobWizardShown(ILogUsageVisits page)
            : base(page, WFHQuickJobWizardAction.Shown)
        {
        }
    }
    [DataContract]
    public class UsageEvent_WFHQuickJobWizardCreating : UsageEvent_WFHQuickJobWizard
    {
        [DataMember]
        public readonly int Jobs;

        public UsageEvent_WFHQuickJobWizardCreating(ILogUsageVisits page, int jobsExisting)
            : base(page, WFHQuickJobWizardAction.Creating)
        {
            Jobs = jobsExisting;
        }
    }
    [DataContract]
    public class UsageEvent_WFHQuickJobWizardCancel : UsageEvent_WFHQuickJobWizard
    {
        [DataMember]
        public readonly TimeSpan Elapsed;

        public UsageEvent_WFHQuickJobWizardCancel(ILogUsageVisits logger)
                : base(logger, WFHQuickJobWizardAction.Cancel)
        {
            // Elapsed is the logger's elapsed time when the quick-job wizard is cancelled.
            Elapsed = logger.UsageTimeElapsed;
        }
    }
    #endregion
}
