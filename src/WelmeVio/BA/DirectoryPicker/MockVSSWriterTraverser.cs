/*
 * Builds a fixed directory tree through the ITreePart interface, so tree-walking code can run
 * without a real VSS writer. Each node keeps its path, child nodes and file names. GetFiles turns
 * a node's file names into a MockFileDictionary, deriving the file info from each name's length.
 * Callers start at the root, recurse through GetSubTrees, and read GetPath and GetFiles on each
 * node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Traverser;

namespace WelmeVio.BA.DirectoryPicker
{
	public class MockVSSWriterTraverser : ITreePart
	{
		private MockVSSWriterTraverser[] directories;
		private string[] fileNames;
		private string path;

		/// <summary>
		/// Nodes are created leaves first because each parent's constructor takes the already-built
		/// child array. The result is ExchangeParent, then ExchangeComponent1, then two
		/// subcomponents with two files each; only the leaves hold files.
		/// </summary>
		public static MockVSSWriterTraverser GetMockExchangeWriter()
		{
			MockVSSWriterTraverser exchangeSubComponent1 =
				new MockVSSWriterTraverser(
					"ExchangeParent\\ExchangeComponent1\\ExchangeSubComponent1",
			           new MockVSSWriterTraverser[] {  },
			           new string[] {
			           	"ExchangeParent\\ExchangeComponent1\\ExchangeSubComponent1\\file1.txt",
			           	"ExchangeParent\\ExchangeComponent1\\ExchangeSubComponent1\\file2.exe"
			           }
			          );

			MockVSSWriterTraverser exchangeSubComponent2 =
				new MockVSSWriterTraverser(
					"ExchangeParent\\ExchangeComponent1\\ExchangeSubComponent2",
			           new MockVSSWriterTraverser[] { },
			           new string[] {
			           	"ExchangeParent\\ExchangeComponent1\\ExchangeSubComponent2\\file3.bat",
			           	"ExchangeParent\\ExchangeComponent1\\ExchangeSubComponent2\\file4.cs"
			           }
			          );

			MockVSSWriterTraverser exchangeComponent1 =
				new MockVSSWriterTraverser(
					"ExchangeParent\\ExchangeComponent1",
			           new MockVSSWriterTraverser[] { exchangeSubComponent1, exchangeSubComponent2 },
			           new string[] { }
			          );

			MockVSSWriterTraverser exchangeParent =
				new MockVSSWriterTraverser(
					"ExchangeParent",
			           new MockVSSWriterTraverser[] { exchangeComponent1 },
			           new string[] {  }
			          );

			return exchangeParent;

		}

		/// <summary>
		/// A dictionary keyed by path component that also meets the traverser's IFileDictionary
		/// contract, so GetFiles can return it directly.
		/// </summary>
		protected class MockFileDictionary : Dictionary<Path.Component, WelmeVio.Traverser.FileInfo>, Traverser.Traverser.IFileDictionary
		{
			public MockFileDictionary() {}

			public MockFileDictionary(MockFileDictionary dict) : base(dict) {}

			/// <summary>
			/// Returns a new dictionary: a copy of this one plus every entry from other whose key
			/// is not already present. On a key clash this dictionary's value wins, and neither
			/// input is changed.
			/// </summary>
			public MockFileDictionary Union(Traverser.Traverser.IFileDictionary other)
			{
				MockFileDictionary enumerable = new MockFileDictionary(this);

				foreach (KeyValuePair<Path.Component, WelmeVio.Traverser.FileInfo> kvp in other)
					if (!enumerable.ContainsKey(kvp.Key))
						enumerable[kvp.Key] = kvp.Value;

				return enumerable;
			}

			/// <summary>
			/// Explicit interface member that forwards to the typed Union, so callers holding only
			/// the interface get the same result.
			/// </summary>
			Traverser.Traverser.IFileDictionary Traverser.Traverser.IFileDictionary.Union(Traverser.Traverser.IFileDictionary other)
			{
				return Union(other);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MockVSSWriterTraverser"/> class.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="directories">The directories.</param>
		/// <param name="fileNames">The file names.</param>
		public MockVSSWriterTraverser(string path, MockVSSWriterTraverser[] directories, string[] fileNames)
		{
			this.directories = directories;
			this.fileNames = fileNames;
			this.path = path;
		}

		/// <summary>
		/// Gets the files.
		/// </summary>
		/// <returns></returns>
		public Traverser.Traverser.IFileDictionary GetFiles()
		{
			MockFileDictionary files = new MockFileDictionary();

			// Dictionary.Add throws if two names produce equal components. Size is length × 100,
			// and the two timestamps go back length and twice length days. A 65-character name
			// gives 6500 and dates 65 and 130 days before DateTimeEx.Now.
			foreach (string fileName in this.fileNames)
			{
				files.Add(
					new Path.Component(fileName),
						new WelmeVio.Traverser.FileInfo(
				          (ulong)(fileName.Length * 100),
				          DateTimeEx.Now.AddDays(-fileName.Length),
				          DateTimeEx.Now.AddDays(-(2*fileName.Length)),
				          System.IO.FileAttributes.Normal,
				          Traverser.FileAttributesEx.None
				         )
				);
			}

			return files;
		}

		/// <summary>
		/// Gets the path.
		/// </summary>
		/// <returns></returns>
		public Path GetPath()
		{
			return Path.FromString(this.path);
		}

		/// <summary>
		/// Gets the sub trees.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<ITreePart> GetSubTrees()
		{
			// Yields the stored child array lazily, so each enumeration walks the array passed to
			// the constructor.
			foreach (MockVSSWriterTraverser directory in this.directories)
				yield return directory;
		}

		public override string ToString()
		{
			return this.path;
		}

		public IEnumerable<ITreeLeaf> GetLeaves()
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
