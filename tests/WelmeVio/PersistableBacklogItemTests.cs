using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using WelmeVio.Threading;
using Xunit;

namespace WelmeVio.Tests.Core
{
	public class PersistableBacklogItemTests
	{
		public class QueuedRequest : IPersistableItem
		{
			public string Path { get; set; }
			public bool DiscardOnProcessingFailure { get { return false; } }
			public bool IsPersistable { get; set; }
			public IPersistableItem FromJson(string json) { return JsonConvert.DeserializeObject<QueuedRequest>(json); }
			public override string ToString() { return JsonConvert.SerializeObject(this); }
		}

		public class Worker : PersistableRequestWorker<Worker, QueuedRequest>
		{
			// A folder name under the data path, as workers give it.
			protected override void Initialize() { _backlogFolder = "backlog-" + Guid.NewGuid().ToString("N"); }
			// Never runs, so requests stay queued and saved as in a service stopped before processing them.
			protected override bool OnStart() { return false; }
			protected override RequestProcessingResult ProcessItem(PersistableBacklogItem item) { return RequestProcessingResult.Success; }
			public int RestartAndGetNewId() { LoadBacklog(); return GetNewId(); }
			public void Process(PersistableBacklogItem item) { ProcessRequest(item); }
			public List<string> RestartAndGetQueuedPaths()
			{
				while (Dequeue() != null) { }
				LoadBacklog();
				var paths = new List<string>();
				for (object item; (item = Dequeue()) != null; )
					paths.Add(((QueuedRequest)((PersistableBacklogItem)item).Item).Path);
				return paths;
			}
		}

		[Fact]
		public void AfterARestartIdsGoOnAfterTheLastIdIssuedPastTheWrap()
		{
			// 999998 and 999999 were issued before the ids wrapped past MaxId, 3 and 4 after.
			string folder = Worker.Instance.BacklogPath;
			Directory.CreateDirectory(folder);
			try
			{
				foreach (int id in new[] { 3, 4, 999998, 999999 })
					File.WriteAllText(Path.Combine(folder, id + ".config"), string.Empty);

				Assert.Equal(5, Worker.Instance.RestartAndGetNewId());
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void RequestsSavedByTheWorkerAreQueuedAgainAfterARestart()
		{
			string folder = Worker.Instance.BacklogPath;
			try
			{
				Worker.Instance.Request(new QueuedRequest { Path = "/data/b.txt", IsPersistable = true });
				Worker.Instance.Request(new QueuedRequest { Path = "/data/c.txt", IsPersistable = true });

				Assert.Equal(new[] { "/data/b.txt", "/data/c.txt" }, Worker.Instance.RestartAndGetQueuedPaths());
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void AnItemThatDidNotLoadIsDroppedWithoutEndingTheWorker()
		{
			// A backlog file whose item type is gone loads with no item.
			Worker.Instance.Process(new PersistableBacklogItem(8, (QueuedRequest)null));
		}

		[Fact]
		public void SavedItemDataComesBackAndATypeOutsideTheLibraryIsLoadedAgain()
		{
			string folder = Path.Combine(Path.GetTempPath(), "backlog-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				QueuedRequest request = new QueuedRequest { Path = "/data/a.txt" };
				new PersistableBacklogItem(7, request, folder).Save();

				PersistableBacklogItem loaded = new PersistableBacklogItem(7, folder);

				Assert.Equal(7, loaded.Id);
				Assert.Equal(request.ToString(), loaded.ItemData);
				// The saved full name is found among the loaded assemblies, not only in the library.
				Assert.Equal(request.Path, ((QueuedRequest)loaded.Item).Path);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
