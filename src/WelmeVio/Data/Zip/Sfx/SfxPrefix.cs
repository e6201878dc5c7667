using System;
using System.ComponentModel;
using System.IO;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Streams;
using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.Zip.Sfx
{
	/// <summary>
	/// The executable stub written before the archive, kept as an in-memory copy of the module.
	/// </summary>
	public class SfxPrefix : INotifyChanges
	{
		#region Constructors

		public SfxPrefix()
		{
			m_sourceModule = new MemoryFile();
		}

		public SfxPrefix(AbstractFile sfxModule)
		{
			SetSourceModule(sfxModule);
		}

		/// <summary>
		/// The int parameter only tells this overload apart; the storage is used as is, without
		/// copying.
		/// </summary>
		internal SfxPrefix(MemoryFile storageFile, int dummy)
		{
			SetInternalSourceModule(storageFile);
		}

		#endregion

		#region Overridable properties

		/// <summary>
		/// Reports 0 when the storage does not exist instead of reading its size.
		/// </summary>
		public long SourceModuleSize
		{
			get
			{
				if (!m_sourceModule.Exists)
					return 0;
				else
					return m_sourceModule.Size;
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Copies the whole module into memory right away, so the source file can change or go away
		/// afterwards.
		/// </summary>
		public void SetSourceModule (AbstractFile sfxModule)
		{
			if (sfxModule == null)
				throw new ArgumentNullException ("sfxModule", "The SFX module cannot be null. To remove any ZIP file SFX, set the ZipArchive's SfxPrefix property to null.");

			using (Stream inStream = sfxModule.OpenRead (FileShare.Read))
				this.SetInternalSourceModule (CreatePrefixStorage (inStream, -1));
		}

		#endregion

		#region Overridable methods

		protected virtual void SetInternalSourceModule (MemoryFile storageFile)
		{
			if (storageFile == null)
				throw new ArgumentNullException ("storageFile", "The storage file cannot be null.");

			m_sourceModule = storageFile;
			this.OnChanged();
		}

		/// <summary>
		/// Writes the stored module bytes to the given stream.
		/// </summary>
		protected internal virtual void WriteSfxPrefix (Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException ("stream", "You must provide the stream to write the prefix to.");

			if (! stream.CanWrite )
				throw new ArgumentException( "The stream must be writable." , "stream" );


			StreamFile dest = new StreamFile (stream, "stream");
			m_sourceModule.CopyTo (dest, true);
		}

		#endregion

		#region Static methods

		internal static MemoryFile CreatePrefixStorage (Stream prefixSource, long prefixSize)
		{
			if (prefixSource == null)
				throw new ArgumentNullException ("prefixSource");
			// Size -1 copies to end of stream; zero and anything below -1 are refused.
			if (prefixSize < -1 || prefixSize == 0)
				ThrowException.ThrowArgumentOutOfRangeException ("prefixSize", prefixSize, "The module size can be -1 for up to end-of-file, or a value greater than 0.");

			MemoryFile storageFile = new MemoryFile();
			if (!storageFile.Exists)
				storageFile.Create();

			using (Stream outStream = storageFile.OpenWrite (true))
			{
				StreamCopy.Copy (prefixSource, outStream, prefixSize);
			}

			return storageFile;
		}

		/// <summary>
		/// Tries the richer prefix type first; if the module is not valid for it or a licence check
		/// fails, a plain prefix over the same bytes is returned.
		/// </summary>
		internal static SfxPrefix CreateSfxPrefix (Stream prefixSource, long prefixSize)
		{
			MemoryFile storageFile = CreatePrefixStorage (prefixSource, prefixSize);

			try
			{
				return new XceedSfxPrefix (storageFile, 0);
			}
			catch (InvalidSfxModuleException) {}
			catch (LicenseException) {}

			return new SfxPrefix (storageFile, 0);
		}

		#endregion

		#region INotifyChanges Members

		private ChangedEventHandler ChangedStorage;

		event ChangedEventHandler INotifyChanges.Changed
		{
			add    { this.ChangedStorage += value; }
			remove { this.ChangedStorage -= value; }
		}

		/// <summary>
		/// Virtual so derived prefixes can react to changes of their own.
		/// </summary>
		protected virtual void OnChanged()
		{
			if (ChangedStorage != null)
			{
				ChangedStorage(this, new EventArgs());
			}
		}

		#endregion

		internal MemoryFile m_sourceModule;
	}
}
