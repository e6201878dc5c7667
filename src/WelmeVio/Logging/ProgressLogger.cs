/*
 * Counts UI clicks per key and turns each click into a usage event for UsageLog. Each UsageClick
 * subclass supplies a key built from its kind, page and origin, and a method that creates its own
 * event type. The singleton logger increments that key's count and passes the new count into the
 * event. Clicks are counted only while a usage log instance exists.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Logging;

namespace WelmeVio.Logging
{
	public class UsageClicksLogger
	{
		#region Singleton accessor

		private static Lazy<UsageClicksLogger> instance = new Lazy<UsageClicksLogger>(() =>
		{
			return new UsageClicksLogger();
		});

		#endregion

		public static UsageClicksLogger Instance { get { return instance.Value; } }

		protected UsageClicksLogger()
		{
		}

		/// <summary>
		/// Counts last for the singleton's lifetime and are never reset, so a value is the number
		/// of logged clicks on that key since the singleton was created.
		/// </summary>
		Dictionary<string, int> Visits = new Dictionary<string, int>();

		public void LogEvent(UsageClick click)
		{
			if (UsageLog.IsUsageLogInstanceExists)
			{
				// The count is raised before the event is built, so the first click reports 1.
				var visits = IncrementVisits(click.Key);
				var usageEvent = click.CreateEvent(visits);
				UsageLog.LogEvent(usageEvent);
			}
		}

		private int IncrementVisits(string key)
		{
			if (!Visits.ContainsKey(key))
				Visits[key] = 0;

			// For example, the second click on button "Save" on page "Home" raises key
			// "Button.Home.Save" to 2.
			return ++Visits[key];
		}
	}


	public abstract class UsageClick
	{
		public abstract UsageEvent CreateEvent(int visits);
		public abstract string Key { get; }

		public readonly string Origin;
		public readonly string Page;

		protected UsageClick(string page, string origin)
		{
			Origin = origin;
			Page = page;
		}
	}

	public class UsageClickMenu : UsageClick
	{
		public UsageClickMenu(string origin) : base("", origin)
		{
		}

		public override UsageEvent CreateEvent(int visits)
		{
			return new UsageEvent_Menu(Origin, visits);
		}

		/// <summary>
		/// Menu and toolbar clicks pass an empty page, so their keys use only the origin.
		/// </summary>
		public override string Key => $"Menu.{Origin}";
	}

	public class UsageClickButton : UsageClick
	{
		public UsageClickButton(ILogUsage logger, string origin) : base(logger.UsageTitle, origin)
		{
		}

		public override UsageEvent CreateEvent(int visits)
		{
			return new UsageEvent_Button(Page, Origin, visits);
		}

		/// <summary>
		/// Including the page keeps the same button name on different pages counted apart.
		/// </summary>
		public override string Key => $"Button.{Page}.{Origin}";
	}

	public class UsageClickLink : UsageClick
	{
		public UsageClickLink(ILogUsage logger, string origin) : base(logger.UsageTitle, origin)
		{
		}

		public UsageClickLink(string page, string origin) : base(page, origin)
		{
		}

		public override UsageEvent CreateEvent(int visits)
		{
			return new UsageEvent_Link(Page, Origin, visits);
		}

		public override string Key => $"Link.{Page}.{Origin}";
	}

	public class UsageClickToolbar : UsageClick
	{
		public UsageClickToolbar(string origin) : base("", origin)
		{
		}

		public override UsageEvent CreateEvent(int visits)
		{
			return new UsageEvent_Toolbar(Origin, visits);
		}

		public override string Key => $"Toolbar.{Origin}";
	}


}
