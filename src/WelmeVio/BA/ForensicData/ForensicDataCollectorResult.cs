using WelmeVio.BA.ForensicData.Collectors;
using WelmeVio.BA.ForensicData.Sources;
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace WelmeVio.BA.ForensicData
{
	/// <summary>
	/// Class that represents the result of an <see cref="IForensicDataCollector"/> execution
	/// </summary>
	public class ForensicDataCollectorResult : IDisposable
    {
		/// <summary>
		/// An <see cref="ForensicDataCollectorResult"/> instance that represents the result where forensic
		/// data could not be collected for some reason
		/// </summary>
		public static readonly ForensicDataCollectorResult ErroredResult = new ForensicDataCollectorResult(false);

		private readonly IForensicDataCollectorSource source;

		private ForensicDataCollectorResult(bool success)
		{
			this.Success = success;
		}

		private ForensicDataCollectorResult(bool success, string source)
			: this(success)
		{
			this.source = new ForensicDataCollectorStringSource(source);
		}

		private ForensicDataCollectorResult(bool success, DataSet source)
			: this(success)
		{
			this.source = new ForensicDataCollectorDataSetSource(source);
		}

		/// <summary>
		/// Denotes whether this result contains the data requested
		/// </summary>
		public bool Success { get; }

		/// <summary>
		/// Create a result indicating success with the supplied string as the forensic data
		/// </summary>
		/// <param name="source">The forensic data retrieved by the <see cref="IForensicDataCollector"/></param>
		/// <returns>A <see cref="ForensicDataCollectorResult"/> instance indicating success</returns>
		public static ForensicDataCollectorResult CreateSuccessfulResult(string source)
		{
			return new ForensicDataCollectorResult(true, source);
		}

		/// <summary>
		/// Create a result indicating success with the supplied <see cref="DataSet"/> as the forensic data
		/// </summary>
		/// <param name="source">The forensic data retrieved by the <see cref="IForensicDataCollector"/></param>
		/// <returns>A <see cref="ForensicDataCollectorResult"/> instance indicating success</returns>
		public static ForensicDataCollectorResult CreateSuccessfulResult(DataSet source)
		{
			return new ForensicDataCollectorResult(true, source);
		}

		/// <summary>
		/// Write this forensic data execution result to a supplied <see cref="ZipArchive"/>
		/// </summary>
		/// <param name="archive">The zip archive to write to</param>
		/// <param name="executionKey">The current execution key</param>
		/// <param name="dataType">The type of data the <see cref="IForensicDataCollector"/> retrieved</param>
		public void WriteToArchive(ZipArchive archive, string executionKey, ForensicDataType dataType)
		{
			// Each output key becomes one zip entry. Repeated keys create duplicate entries
			// instead of overwriting.
			foreach (var entry in source.GetOutput(executionKey, dataType))
			{
				ZipArchiveEntry zipEntry = archive.CreateEntry(entry.Key);
				// The entry must be closed before the next CreateEntry call, so the using block
				// ends inside the loop.
				using (Stream entryStream = zipEntry.Open())
				using (StreamWriter writer = new StreamWriter(entryStream, Encoding.UTF8))
				{
					writer.Write(entry.Value);
				}
			}
		}

		/// <summary>
		/// Dispose this <see cref="ForensicDataCollectorResult"/> instance's resources
		/// </summary>
		public void Dispose()
		{
			this.source?.Dispose();
		}
	}
}
