using System;
using System.Linq;
using WelmeVio.BA.BackupSelections;
using WelmeVio.VSSInterop;
using Xunit;
using Component = WelmeVio.VSSInterop.WriterMetadata.Component;
using ComponentIdentifier = WelmeVio.VSSInterop.WriterMetadata.ComponentIdentifier;
using FileDesc = WelmeVio.VSSInterop.WriterMetadata.FileDesc;

namespace WelmeVio.Tests.VSSInteropTests
{
	/// <summary>
	/// What an application backup copies: the job's VSS selections expanded over the writers' metadata
	/// (as the file copy, zip and rsync engines do before the snapshot), here with the metadata a
	/// database writer, a writer it depends on and a system state writer give.
	/// </summary>
	public class WriterMetadataCollectionTests
	{
		private static readonly Guid Sql = Guid.NewGuid(), Certificates = Guid.NewGuid(), Registry = Guid.NewGuid();
		private readonly WriterMetadataCollection m_writers = new WriterMetadataCollection();

		public WriterMetadataCollectionTests()
		{
			m_writers.Add(Writer(Sql, WriterMetadata.UsageType.UserData,
				Part(Sql, "", "Sales", true, @"C:\SQL\Sales", new ComponentIdentifier(Certificates, "Store", "Root")),
				Part(Sql, "", "master", false, @"C:\SQL\master"),
				Part(Sql, "", "Archive", true, @"C:\SQL\Archive")));
			m_writers.Add(Writer(Certificates, WriterMetadata.UsageType.UserData,
				Part(Certificates, "", "Store", true, @"C:\Certs"),
				Part(Certificates, "Store", "Root", false, @"C:\Certs\Root")));
			m_writers.Add(Writer(Registry, WriterMetadata.UsageType.BootableSystemState,
				Part(Registry, "", "Registry", false, @"C:\Windows\System32\config")));
		}

		private static WriterMetadata Writer(Guid writer, WriterMetadata.UsageType usage, params Component[] components)
		{
			return new WriterMetadata(Guid.Empty, writer, writer.ToString(), usage, WriterMetadata.SourceType.TransactedDb, new FileDesc[0], components.ToList(), null);
		}

		private static Component Part(Guid writer, string logicalPath, string name, bool selectable, string folder, params ComponentIdentifier[] dependencies)
		{
			return new Component(Guid.Empty, writer, ComponentType.Database, logicalPath, name, name, new byte[0], false, false, selectable, selectable,
				new[] { new FileDesc(folder, "*", false) }, new FileDesc[0], new FileDesc[0], dependencies, 0);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ADatabaseTakesItsWritersFixedPartsAndTheSelectablePartItDependsOn(bool includeFiles)
		{
			VssSelections selections = new VssSelections();
			selections.AddComponent(new ComponentIdentifier(Sql, "", "Sales"), includeFiles);

			IVssExpandedSelections expanded = m_writers.ExpandSelections(selections);

			// The writer's parts that can't be chosen come along, the other databases don't; the
			// dependency is taken at its nearest selectable part, with what lies under it.
			Assert.Equal(new[] { "Sales", "master", "Store" }, expanded.ExplicitlySelectedComponents.Select(c => c.ComponentName));
			Assert.Contains(@"C:\Certs\Root", m_writers.LookupRequiredPaths(expanded));
			Assert.False(expanded.IsWriterParticipating(Registry));
			// Files of the writer depended on are included as the database's are.
			Assert.Equal(includeFiles, expanded.IncludeFilesForWriter(Certificates, m_writers));
		}

		[Fact]
		public void ADatabaseDoesNotTakeThePartsOfOneWhoseNameStartsWithItsName()
		{
			m_writers.AddComponentToExistingWriter(Part(Sql, "", "Sales2019", true, @"C:\SQL\Sales2019"));
			m_writers.AddComponentToExistingWriter(Part(Sql, "Sales2019", "Log", true, @"C:\SQL\Sales2019\Log"));
			VssSelections selections = new VssSelections();
			selections.AddComponent(new ComponentIdentifier(Sql, "", "Sales"), true);

			Assert.DoesNotContain(@"C:\SQL\Sales2019\Log", m_writers.LookupRequiredPaths(m_writers.ExpandSelections(selections)));
		}

		[Fact]
		public void SystemStateTakesEveryWriterOfSystemComponentsWhole()
		{
			IVssExpandedSelections expanded = m_writers.ExpandSelections(new VssSelectionsSelectSystemState(new VssSelections()));

			Assert.Equal(new[] { Registry }, expanded.ExplicitlySelectedAndSystemWriters);
			Assert.Empty(expanded.ExplicitlySelectedComponents);
		}
	}
}
