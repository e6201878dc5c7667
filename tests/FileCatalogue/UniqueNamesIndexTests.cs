using System.IO;
using System.Linq;
using WelmeVio.FileCatalogue.Searchable.Indexes;
using Xunit;

namespace WelmeVio.Tests.FileCatalogue
{
	public class UniqueNamesIndexTests
	{
		[Fact]
		public void EachNameIsWrittenOnceInOrderWithItsObjectsAndEveryObjectFindsItsName()
		{
			string dir = Path.Combine(Path.GetTempPath(), "hb4-names-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				using (var names = new SearcherFileBase_UniqueNames(dir, "names.idx"))
				using (var offsets = new SearcherFileBase_Long(dir, "offsets.idx"))
				{
					names.Add("report.txt", 1);
					names.Add("photo.jpg", 2);
					names.Add("report.txt", 3);
					names.EndBuild(offsets);

					var all = names.ReadAll().ToList();
					Assert.Equal(new[] { "photo.jpg", "report.txt" }, all.Select(i => i.Name));
					Assert.Equal(new uint[] { 1, 3 }, all[1].References);
					Assert.Equal("report.txt", names.ReadName(offsets.ReadDetails(3)));
					Assert.Equal("photo.jpg", names.ReadName(offsets.ReadDetails(2)));
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
