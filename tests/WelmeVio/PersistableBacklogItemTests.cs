using System;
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
