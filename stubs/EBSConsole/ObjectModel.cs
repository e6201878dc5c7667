// Stand-in for the Essential Business Server console's object model
// (Microsoft.EssentialBusinessServer.Console.ObjectModel), which hosts add-in pages such as
// src/PrineRexEBSAddIn's. The console can't be had: this holds what an add-in page gives it (its
// list provider, columns, groupings, tasks and details) and does the console's part with them: it
// polls the provider, reads each row's cells, icon, name and id, groups the rows, asks each task
// whether it is shown for a row and runs it. The members are the ones the add-in calls, and the
// few a host calls to load a page.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading;

namespace Microsoft.EssentialBusinessServer.Console.ObjectModel
{
	public enum TaskCondition { Enabled, Invisible }

	public enum UiActivation { Modeless, Modal }

	public delegate object AsyncAction(object argument);

	/// <summary>
	/// A tab of the console. The console builds the page's content once, the first time it shows it.
	/// </summary>
	public abstract class Page : IDisposable
	{
		private PageContent content;

		protected Page(Guid id, string name, string description)
		{
			Id = id;
			Name = name;
			Description = description;
		}

		public Guid Id { get; private set; }
		public string Name { get; private set; }
		public string Description { get; private set; }

		public PageContent Content
		{
			get
			{
				if (content == null)
					content = CreateContent();
				return content;
			}
		}

		public HelpTopicInfo HelpTopic
		{
			get { return CreateHelpTopicInfo(); }
		}

		protected abstract PageContent CreateContent();

		protected abstract HelpTopicInfo CreateHelpTopicInfo();

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Closing the page stops its list provider's polling.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && content != null)
				content.Close();
		}
	}

	public class HelpTopicInfo
	{
		public HelpTopicInfo(string helpFile, string topic)
		{
			HelpFile = helpFile;
			Topic = topic;
		}

		public string HelpFile { get; private set; }
		public string Topic { get; private set; }
	}

	public abstract class PageContent
	{
		public static PageContent<T> Create<T>(ListProvider<T> provider, ListColumnCollection<T> columns, ListGroupingCollection<T> groupings, TaskCollection tasks, Func<T, DetailColumnCollection> details)
		{
			return new PageContent<T>(provider, columns, groupings, tasks, details);
		}

		public TaskCollection Tasks { get; protected set; }

		internal abstract void Close();
	}

	public class PageContent<T> : PageContent
	{
		private readonly Func<T, DetailColumnCollection> details;

		internal PageContent(ListProvider<T> provider, ListColumnCollection<T> columns, ListGroupingCollection<T> groupings, TaskCollection tasks, Func<T, DetailColumnCollection> details)
		{
			Provider = provider;
			Columns = columns;
			Groupings = groupings;
			Tasks = tasks;
			this.details = details;
		}

		public ListProvider<T> Provider { get; private set; }
		public ListColumnCollection<T> Columns { get; private set; }
		public ListGroupingCollection<T> Groupings { get; private set; }

		/// <summary>
		/// The details pane of the selected row.
		/// </summary>
		public DetailColumnCollection GetDetails(T item)
		{
			return details(item);
		}

		internal override void Close()
		{
			Provider.Dispose();
		}
	}

	/// <summary>
	/// Hands the console the rows of a list and how each one is named, identified and drawn.
	/// </summary>
	public abstract class ListProvider<T> : IDisposable
	{
		private ReadOnlyCollection<T> items = new ReadOnlyCollection<T>(new List<T>());

		protected ListProvider(ListColumnCollection<T> columns)
		{
			Columns = columns;
		}

		public ListColumnCollection<T> Columns { get; private set; }

		public ReadOnlyCollection<T> Items
		{
			get { lock (this) return items; }
		}

		public event EventHandler ItemsChanged;

		/// <summary>
		/// Reads the rows again from the add-in.
		/// </summary>
		public void Refresh()
		{
			ReadOnlyCollection<T> data = new ReadOnlyCollection<T>(new List<T>(GetData()));
			lock (this) items = data;
			EventHandler changed = ItemsChanged;
			if (changed != null)
				changed(this, EventArgs.Empty);
		}

		public Icon IconOf(T item) { return GetObjectIcon(item); }
		public string DisplayNameOf(T item) { return GetObjectDisplayName(item); }
		public string IdOf(T item) { return GetObjectId(item); }

		protected abstract ICollection<T> GetData();

		/// <summary>
		/// A row's icon is the one its first column draws.
		/// </summary>
		protected virtual Icon GetObjectIcon(T item)
		{
			if (Columns.Count == 0 || Columns[0].IconProvider == null)
				return null;
			return Columns[0].IconProvider(item);
		}

		protected abstract string GetObjectDisplayName(T item);

		protected abstract string GetObjectId(T item);

		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// A list provider whose rows the console reads again at a fixed interval once it shows them.
	/// </summary>
	public abstract class PollingListProvider<T> : ListProvider<T>
	{
		private readonly TimeSpan interval;
		private Timer timer;

		protected PollingListProvider(TimeSpan interval, ListColumnCollection<T> columns)
			: base(columns)
		{
			this.interval = interval;
		}

		public TimeSpan Interval { get { return interval; } }

		public void StartPolling()
		{
			if (timer == null)
				timer = new Timer(delegate { Refresh(); }, null, TimeSpan.Zero, interval);
		}

		public override void Dispose()
		{
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}
		}
	}

	public class ListColumn<T>
	{
		internal ListColumn(string header, string propertyName)
		{
			Header = header;
			PropertyName = propertyName;
		}

		public string Header { get; private set; }
		public string PropertyName { get; private set; }
		public bool IsRequired { get; set; }
		public Func<T, Icon> IconProvider { get; set; }

		/// <summary>
		/// The cell text: the row's property the column is bound to.
		/// </summary>
		public object GetValue(T item)
		{
			return item.GetType().GetProperty(PropertyName).GetValue(item, null);
		}
	}

	public class ListColumnCollection<T> : Collection<ListColumn<T>>
	{
		public ListColumn<T> Add(string header, string propertyName)
		{
			ListColumn<T> column = new ListColumn<T>(header, propertyName);
			Add(column);
			return column;
		}
	}

	public class ListGroup<T>
	{
		public ListGroup(string name, string description)
		{
			Name = name;
			Description = description;
		}

		public string Name { get; private set; }
		public string Description { get; private set; }
		public Func<ReadOnlyCollection<T>, Icon> IconProvider { get; set; }
	}

	/// <summary>
	/// One way of grouping the rows: each row names its group, and rows whose groups have the same
	/// name share it.
	/// </summary>
	public class ListGrouping<T>
	{
		private readonly Func<T, ListGroup<T>> groupProvider;

		public ListGrouping(string name, Func<T, ListGroup<T>> groupProvider)
		{
			Name = name;
			this.groupProvider = groupProvider;
		}

		public string Name { get; private set; }

		public IList<KeyValuePair<ListGroup<T>, ReadOnlyCollection<T>>> Group(IEnumerable<T> items)
		{
			List<ListGroup<T>> groups = new List<ListGroup<T>>();
			Dictionary<string, List<T>> members = new Dictionary<string, List<T>>();
			foreach (T item in items)
			{
				ListGroup<T> group = groupProvider(item);
				if (!members.ContainsKey(group.Name))
				{
					groups.Add(group);
					members.Add(group.Name, new List<T>());
				}
				members[group.Name].Add(item);
			}
			return groups.ConvertAll(delegate(ListGroup<T> group)
			{
				return new KeyValuePair<ListGroup<T>, ReadOnlyCollection<T>>(group, members[group.Name].AsReadOnly());
			});
		}
	}

	public class ListGroupingCollection<T> : Collection<ListGrouping<T>>
	{
		public ListGrouping<T> DefaultGrouping { get; set; }
	}

	/// <summary>
	/// A command of the page's task pane, run for the selected row (or for none).
	/// </summary>
	public abstract class Task
	{
		protected Task(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public string Description { get; set; }
		public Icon Icon { get; set; }

		public abstract TaskCondition GetCondition(object argument);

		public abstract void Run(object argument);
	}

	public class TaskCollection : Collection<Task>
	{
	}

	/// <summary>
	/// Runs its action off the console's thread; a run for an argument equal to one still running
	/// is not started again.
	/// </summary>
	public class AsyncUiTask<T> : Task
	{
		private readonly Func<T, object, object> action;
		private readonly List<T> running = new List<T>();

		public AsyncUiTask(string name, Func<T, object, object> action)
			: base(name)
		{
			this.action = action;
		}

		public Func<T, TaskCondition> ConditionProvider { get; set; }
		public Func<T, T, bool> ArgumentEquality { get; set; }
		public UiActivation UiActivation { get; set; }

		public override TaskCondition GetCondition(object argument)
		{
			return ConditionProvider == null ? TaskCondition.Enabled : ConditionProvider((T)argument);
		}

		public override void Run(object argument)
		{
			T item = (T)argument;
			lock (running)
			{
				if (running.Exists(delegate(T other) { return ArgumentEquality == null ? Equals(other, item) : ArgumentEquality(other, item); }))
					return;
				running.Add(item);
			}
			Thread thread = new Thread(delegate()
			{
				try { action(item, null); }
				finally { lock (running) running.Remove(item); }
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			if (UiActivation == UiActivation.Modal)
				thread.Join();
		}
	}

	public class AsyncUiTask : AsyncUiTask<object>
	{
		public AsyncUiTask(string name, AsyncAction action)
			: base(name, delegate(object argument, object state) { return action(argument); })
		{
		}
	}

	/// <summary>
	/// Starts a program.
	/// </summary>
	public class ProcessTask<T> : Task
	{
		public ProcessTask(string name, string fileName)
			: base(name)
		{
			FileName = fileName;
		}

		public string FileName { get; private set; }
		public Func<T, TaskCondition> ConditionProvider { get; set; }

		public override TaskCondition GetCondition(object argument)
		{
			return ConditionProvider == null ? TaskCondition.Enabled : ConditionProvider((T)argument);
		}

		public override void Run(object argument)
		{
			Process.Start(FileName).Dispose();
		}
	}

	public class DetailGroup : Collection<string>
	{
		public DetailGroup(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class DetailColumn : Collection<DetailGroup>
	{
	}

	public class DetailColumnCollection : Collection<DetailColumn>
	{
	}
}
