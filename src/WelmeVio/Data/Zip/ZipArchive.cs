using System;
using System.Collections.Generic;
using System.ComponentModel;
using WelmeVio.Data.Compression;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Zip.Sfx;

namespace WelmeVio.Data.Zip
{
	/// <summary>
	/// Represents a zip archive.
	/// </summary>
	/// <remarks>
	/// Instance members of this class are not thread-safe.
	/// </remarks>
	public partial class ZipArchive : ZippedFolder, IBatchUpdateable
	{
		/// <summary>
		/// Initializes a new instance of the ZipArchive class bound to the specified physical zip file.
		/// </summary>
		/// <param name="zipFile">The physical zip file to which the instance is bound.</param>
		/// <exception cref="ArgumentNullException"><i>zipFile</i> is null.</exception>
		/// <exception cref="ArgumentException">The path of <i>zipFile</i> is outside the file system.</exception>
		/// <exception cref="ArgumentException">The path of <i>zipFile</i> is a network path to a server that could not be reached.</exception>
		/// <exception cref="ArgumentException">The path of <i>zipFile</i> represents a device that is not ready.</exception>
		public ZipArchive(AbstractFile zipFile) : this(FileSystemEvents.Empty, null, zipFile)
		{
		}

		/// <summary>
		/// Gets or sets a comment that will be added at the end of the zip archive. This property is ignored if 
		/// the zip archive contained an embedded Sfx prefix module when it was opened.
		/// </summary>
		/// <exception cref="ArgumentException">The value is more than 65535 characters long.</exception>
		/// <seealso cref="SfxPrefix"/>
		public override string Comment
		{
			get
			{
				// All instance members follow the same pattern: the call is delegated to
				// m_zipHandler, and any failure is passed through PrepareException so the
				// exception carries this archive and its zip file.
				try
				{
					return m_zipHandler.ZipComment;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
			set
			{
				// This length check runs before the try block, so its ArgumentException is thrown
				// directly rather than going through PrepareException. The limit of 65535 is the
				// largest value a 16-bit length field can hold.
				if (value.Length > 65535) throw new ArgumentException("The zip comment can not exceed 65535 characters.");
				try
				{
					m_zipHandler.ZipComment = value;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
		}

		/// <summary>
		/// Gets/sets the global default password for decryption operations on this zip archive. This value is used for values of 
		/// the DecryptionPassword properties of items parented by this archive that are empty.
		/// </summary>
		/// <seealso cref="Item.DecryptionPassword"/>
		/// <seealso cref="DefaultEncryptionPassword"/>
		/// <exception cref="ArgumentException"><i>value</i> is empty or contains more than 255 characters.</exception>
		public virtual string DefaultDecryptionPassword
		{
			get
			{
				try
				{
					return m_zipHandler.DefaultDecryptionPassword;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
			set
			{
				try
				{
					m_zipHandler.DefaultDecryptionPassword = value;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
		}

		/// <summary>
		/// Gets/sets the global default password for encryption operations on this zip archive. This value is used for the EncryptionPassword 
		/// properties of items added to this archive whose DecryptionPassword properties are empty.
		/// </summary>
		/// <seealso cref="Item.EncryptionPassword"/>
		/// <seealso cref="DefaultDecryptionPassword"/>
		/// <exception cref="ArgumentException"><i>value</i> is empty or contains more than 255 characters.</exception>
		public virtual string DefaultEncryptionPassword
		{
			get
			{
				try
				{
					return m_zipHandler.DefaultEncryptionPassword;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
			set
			{
				try
				{
					m_zipHandler.DefaultEncryptionPassword = value;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
		}

		/// <summary>
		/// Gets/sets the global default encryption method for encryption operations on this zip archive. This value is used for values of 
		/// the EncryptionMethod properties of items added to this archive.
		/// </summary>
		/// <seealso cref="Item.EncryptionMethod"/>
		/// <exception cref="ArgumentException"><i>value</i> is not one of the EncryptionMethod enumeration values.</exception>
		public virtual EncryptionMethod DefaultEncryptionMethod
		{
			get
			{
				try
				{
					return m_zipHandler.DefaultEncryptionMethod;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
			set
			{
				try
				{
					m_zipHandler.DefaultEncryptionMethod = value;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
		}

		/// <summary>
		/// Gets/sets the global default encryption strength for encryption operations on this zip archive. This value is used for values of 
		/// the EncryptionStrength properties of items added to this archive.
		/// </summary>
		/// <seealso cref="Item.EncryptionStrength"/>
		/// <exception cref="ArgumentException"><i>value</i> is not one of the values returned by the AvailableEncryptionStrengths() method.</exception>
		public virtual int DefaultEncryptionStrength
		{
			get
			{
				try
				{
					return m_zipHandler.DefaultEncryptionStrength;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
			set
			{
				try
				{
					m_zipHandler.DefaultEncryptionStrength = value;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
		}

		/// <summary>
		/// Gets/sets the global default compression method for compression operations on this zip archive. This value is used for values of 
		/// the CompressionMethod properties of items added to this archive.
		/// </summary>
		/// <seealso cref="Item.CompressionMethod"/>
		/// <exception cref="ArgumentException"><i>value</i> is not one of the CompressionMethod enumeration values.</exception>
		public virtual CompressionMethod DefaultCompressionMethod
		{
			get
			{
				try
				{
					return m_zipHandler.DefaultCompressionMethod;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
			set
			{
				try
				{
					m_zipHandler.DefaultCompressionMethod = value;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
		}

		/// <summary>
		/// Gets/sets the global default compression level for compression operations on this zip archive. This value is used for values of 
		/// the CompressionLevel properties of items added to this archive.
		/// </summary>
		/// <seealso cref="Item.CompressionLevel"/>
		/// <exception cref="ArgumentException"><i>value</i> is not one of the CompressionLevel enumeration values.</exception>
		public virtual CompressionLevel DefaultCompressionLevel
		{
			get
			{
				try
				{
					return m_zipHandler.DefaultCompressionLevel;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
			set
			{
				try
				{
					m_zipHandler.DefaultCompressionLevel = value;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
		}

		/// <summary>
		/// Gets the physical zip file to which this zip archive is bound.
		/// </summary>
		public AbstractFile ZipFile
		{
			get
			{
				try
				{
					return m_zipHandler.LastZipFile;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
		}

		/// <summary>
		/// Gets/sets the Sfx prefix information to embed in the zip archive. This property is ignored when the zip archive is opened.
		/// </summary>
		/// <seealso cref="Comment"/>
		public SfxPrefix SfxPrefix
		{
			get
			{
				try
				{
					return m_zipHandler.SfxPrefix;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
			set
			{
				try
				{
					m_zipHandler.SfxPrefix = value;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
		}

		/// <summary>
		/// Gets/sets the size of the part files, in bytes, that will be created when adding items to this zip archive, 
		/// if its SplitSize property is greater than 0.
		/// </summary>
		/// <seealso cref="AllowSpanning"/>
		/// <exception cref="ArgumentException">The value is negative.</exception>
		public long SplitSize
		{
			get
			{
				try
				{
					return m_zipHandler.SplitSize;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
			set
			{
				try
				{
					m_zipHandler.SplitSize = value;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
		}

		/// <summary>
		/// Gets/sets the format of the part files that will be created when adding items to this zip archive, 
		/// if its SplitSize property is greater than 0.
		/// </summary>
		public SplitNameFormat SplitNameFormat
		{
			get
			{
				try
				{
					return m_zipHandler.SplitNameFormat;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
			set
			{
				try
				{
					m_zipHandler.SplitNameFormat = value;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
		}

		/// <summary>
		/// Gets/sets a flag that indicates whether the zip archive will be allowed to span or will be 
		/// forced to reside in the same volume when the TempFolder and ZipFile properties are logically located in the same volume.
		/// <para>This property does not take effect if the TempFolder and ZipFile properties are logically located in different volumes.</para>
		/// </summary>
		/// <exception cref="ArgumentException"><i>value</i> is false and the TempFolder and ZipFile properties are logically located in the same volume.</exception>
		/// <seealso cref="SplitSize"/>
		public bool AllowSpanning
		{
			get
			{
				try
				{
					return m_zipHandler.AllowSpanning;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
			set
			{
				try
				{
					m_zipHandler.AllowSpanning = value;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
		}

		/// <summary>
		/// Gets or sets the default folder where this class moves temporary files when the Create() method is called.
		/// <para>The zip library executes more robustly when this path is located in the same logical volume as the zip file, 
		/// but it can execute successfully if located in another volume or with a different file system. In this case, 
		/// the zip library may spend significant amount of time for copying/moving files from the folder referred by this property 
		/// to the final zip file path.</para>
		/// <para></para>
		/// <para><b><u>Points to remember</u></b></para>
		/// <para></para>
		/// <para>If no value is specified for this property, the library builds the zip file in the same folder that is to contain the file.</para>
		/// <para></para>
		/// </summary>
		/// <seealso cref="TempFolder"/>
		public static AbstractFolder DefaultTempFolder
		{
			get
			{
				// The default temp folder is stored statically on ZipHandler and shared by all
				// archives. Unlike the instance members, it is not wrapped in PrepareException, so
				// handler exceptions reach the caller as they are.
				return ZipHandler.DefaultTempFolder;
			}
			set
			{
				ZipHandler.DefaultTempFolder = value;
			}
		}

		/// <summary>
		/// Gets or sets the folder where this class moves temporary files when the Create() method is called.
		/// <para>The zip library executes more robustly when this path is located in the same logical volume as the zip file, 
		/// but it can execute successfully if located in another volume or with a different file system. In this case, 
		/// the zip library may spend significant amount of time for copying/moving files from the folder referred by this property 
		/// to the final zip file path.</para>
		/// <para></para>
		/// <para><b><u>Points to remember</u></b></para>
		/// <para></para>
		/// <para>If no value is specified for this property, the library uses the <see cref="DefaultTempFolder"/> property. If it has no value, 
		/// the library builds the zip file in the same folder that is to contain the file.</para>
		/// <para></para>
		/// </summary>
		public AbstractFolder TempFolder
		{
			get
			{
				try
				{
					return m_zipHandler.TempFolder;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
			set
			{
				try
				{
					m_zipHandler.TempFolder = value;
				}
				catch (Exception e)
				{
					throw PrepareException(e);
				}
			}
		}

		/// <summary>
		/// Gets/sets the extra headers that will be added to all items parented by a zip archive.
		/// </summary>
		/// <remarks>
		/// If the Zip64 standard is not supported or disabled, issues may occur when adding to the zip file 
		/// files that are larger than 2Go when FileTimes is the value returned by this property. This is because
		/// the use of the file times within the header means that this library must process larger local headers 
		/// that may exceed the 2Go limit in this case.
		/// </remarks>
		/// <exception cref="ArgumentException"><i>value</i> contains an unknown extra header flag.</exception>
		public static ExtraHeaders DefaultExtraHeaders
		{
			get
			{
				// Starts from None so the result holds exactly the flags whose headers are
				// present. Headers with other signatures are skipped and add no flag.
				ExtraHeaders value = ExtraHeaders.None;
				foreach (ExtraHeader header in ZipHandler.DefaultExtraHeaders)
				{
					// The signatures tested here match the ones the setter below uses with Find.
					// Adding a new flag needs a case here and a matching block in the setter, or
					// the round trip loses it.
					switch (header.Signature)
					{
						case FileTimesExtraHeader.FileTimesSignature:
							value |= ExtraHeaders.FileTimes;
							break;
						case ExtendedTimeStampExtraHeader.ExtendedTimeStampSignature:
							value |= ExtraHeaders.ExtendedTimeStamp;
							break;
						case UnicodeExtraHeader.UnicodeSignature:
							value |= ExtraHeaders.Unicode;
							break;
					}
				}
				return value;
			}
			set
			{
				// Masking with every known flag and comparing to the original rejects any value
				// with an extra bit. The check runs before any change, so a bad value leaves the
				// default list untouched. For example, Unicode | FileTimes passes, while Unicode |
				// 0x100 throws.
				if ((value & (ExtraHeaders.Unicode | ExtraHeaders.FileTimes | ExtraHeaders.ExtendedTimeStamp)) != value) throw new ArgumentException("Unknown extra header flag.", "DefaultExtraHeaders");
				// Each flag is applied on its own: a header is added only when the flag is set and
				// none is present, and removed only when the flag is clear and one is present.
				// Setting the same value twice therefore never creates duplicate headers.
				ExtraHeader header = ZipHandler.DefaultExtraHeaders.Find(UnicodeExtraHeader.UnicodeSignature);
				// ZipHandler.DefaultExtraHeaders is static, so this change reaches every archive
				// that reads the defaults afterwards, not just this instance.
				if ((value & ExtraHeaders.Unicode) == ExtraHeaders.Unicode)
				{
					if (header == null) ZipHandler.DefaultExtraHeaders.Add(new UnicodeExtraHeader());
				}
				else
				{
					if (header != null) ZipHandler.DefaultExtraHeaders.Remove(header);
				}
				// The header variable is reused, so it must be looked up again before each flag is
				// tested. Otherwise the FileTimes test would act on the Unicode header.
				header = ZipHandler.DefaultExtraHeaders.Find(FileTimesExtraHeader.FileTimesSignature);
				if ((value & ExtraHeaders.FileTimes) == ExtraHeaders.FileTimes)
				{
					if (header == null) ZipHandler.DefaultExtraHeaders.Add(new FileTimesExtraHeader());
				}
				else
				{
					if (header != null) ZipHandler.DefaultExtraHeaders.Remove(header);
				}
				// Looked up again for the same reason before the ExtendedTimeStamp test.
				header = ZipHandler.DefaultExtraHeaders.Find(ExtendedTimeStampExtraHeader.ExtendedTimeStampSignature);
				if ((value & ExtraHeaders.ExtendedTimeStamp) == ExtraHeaders.ExtendedTimeStamp)
				{
					if (header == null) ZipHandler.DefaultExtraHeaders.Add(new ExtendedTimeStampExtraHeader());
				}
				else
				{
					if (header != null) ZipHandler.DefaultExtraHeaders.Remove(header);
				}
			}
		}
		/// <summary>
		/// Notifies the zip archive instance to ignore all updates until EndUpdate() is called.
		/// <para>Callers of this method are advised to call EndUpdate() when they are finished with the zip archive instance.</para>
		/// </summary>
		/// <remarks>
		/// The calls to this method are nesting and cumulative: the updates are ignored until EndUpdate() is called the same number of times.
		/// </remarks>
		public void BeginUpdate()
		{
			BeginUpdate(FileSystemEvents.Empty, null);
		}

		/// <summary>
		/// Notifies the zip archive instance to ignore all updates until EndUpdate() is called and to associate the specified user-defined 
		/// message with the zip archive instance and send to the specified event listener all events that result
		/// from this method until the matching EndUpdate() is called.
		/// <para>Callers of this method are advised to call EndUpdate() when they are finished with the zip archive instance.</para>
		/// </summary>
		/// <param name="events">The event sink that will notified.</param>
		/// <param name="userData">A piece of data that will be associated with the zip file instance and its children objects and with all events raised in the session.</param>
		/// <remarks>
		/// The calls to this method are nesting and cumulative: the updates are ignored and the events are sent until EndUpdate() is called 
		/// the same number of times.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><i>events</i> is null.</exception>
		public void BeginUpdate(FileSystemEvents events, object userData)
		{
			// Null is rejected before the try block, so the ArgumentNullException reaches the
			// caller unwrapped. The parameterless overload passes FileSystemEvents.Empty so that
			// this check always passes.
			if (events == null) throw new ArgumentNullException("events");
			try
			{
				// Each call builds a new session, so the events and userData given here apply to
				// this nesting level only.
				FileSystemEventsSession session = events.CreateSession(this, userData);
				// The archive itself is set as the current item so that events raised before any
				// child is touched still name a source.
				session.CurrentItem = this;
				// Increments the handler's modification count. Changes stay pending until
				// ReleaseModify has been called the same number of times.
				m_zipHandler.AddRefModify(session);
			}
			catch (Exception e)
			{
				throw PrepareException(e);
			}
		}

		/// <summary>
		/// Tells the zip archive instance to stop ignoring updates.
		/// <para>EndUpdate() must be called when a matching BeginUpdate() call has been issued previously.</para>
		/// </summary>
		/// <remarks>
		/// The calls to this method are nesting and cumulative: the updates are ignored until EndUpdate() is called the same number of times.
		/// </remarks>
		public void EndUpdate()
		{
			EndUpdate(FileSystemEvents.Empty, null);
		}

		/// <summary>
		/// Tells the zip archive instance to stop ignoring updates and to remove the message previously associated with the zip archive instance.
		/// <para>EndUpdate() must be called when a matching BeginUpdate() call has been issued previously.</para>
		/// </summary>
		/// <param name="events">The event sink that was associated with the last matching BeginUpdate() call.</param>
		/// <param name="userData">The message that was associated with the last matching BeginUpdate() call.</param>
		/// <remarks>
		/// The calls to this method are nesting and cumulative: the updates are ignored until EndUpdate() is called the same number of times.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><i>events</i> is null.</exception>
		public void EndUpdate(FileSystemEvents events, object userData)
		{
			// Null is rejected up front, as in BeginUpdate. The events and userData should match
			// the BeginUpdate call being closed, because the session built here is what receives
			// events from the release.
			if (events == null) throw new ArgumentNullException("events");
			try
			{
				FileSystemEventsSession session = events.CreateSession(this, userData);
				session.CurrentItem = this;
				// Each call decrements the count. Only the call that brings it back to the
				// outermost level lets the pending changes go through, so an unmatched BeginUpdate
				// leaves updates pending.
				m_zipHandler.ReleaseModify(session);
			}
			catch (Exception e)
			{
				throw PrepareException(e);
			}
		}

		/// <summary>
		/// Normalizes every exception leaving a public member so callers see a consistent type.
		/// Library exceptions are returned as the same instance after their missing context is
		/// filled in. Public framework exceptions pass through unchanged, and anything else is
		/// wrapped in a FileSystemInternalException tied to this archive.
		/// </summary>
		private Exception PrepareException(Exception except)
		{
			// ZipException is checked inside this branch, so the code relies on it deriving from
			// FileSystemException. A ZipException that did not derive from it would fall through
			// and be wrapped instead.
			FileSystemException _fe = except as FileSystemException;
			if (_fe != null)
			{
				ZipException _ze = except as ZipException;
				if (_ze != null)
				{
					// Only an empty ZipFile is filled in. A value set closer to the failure is
					// kept, so an exception that bubbles through several members keeps the first,
					// most specific file.
					if (_ze.ZipFile == null) _ze.ZipFile = m_zipHandler.LastZipFile;
				}

				// Only an empty Item is filled in, for the same reason. An item set by the handler
				// or a child object is not overwritten with the archive.
				if (_fe.Item == null) _fe.Item = this;
				return _fe;
			}

			// Exceptions the filter marks as public, such as argument errors from the handler's
			// setters, reach the caller unchanged. This keeps the documented ArgumentException
			// contracts of the properties above.
			if (WelmeVio.Data.Utils.Exceptions.ExceptionFilter.IsPublicException(except)) return except;
			// Wrapping keeps the original as the inner exception, so the handler's own failure
			// stays available for diagnosis.
			return new FileSystemInternalException(this, except);
		}
	}

	/// <summary>
	/// Derives from the FileSystemEvents class to route the zip file events from a ZipArchive instance to event receivers.
	/// </summary>
	public class ZipEvents : FileSystemEvents
	{
		/// <summary>
		/// Occurs when the update or conversion of the zip file is in progress and an item in the source container is about to be read.
		/// </summary>
		/// <seealso cref="ReadingZipItemProgressionEventHandler"/>
		public event ReadingZipItemProgressionEventHandler ReadingZipItemProgression;

		/// <summary>
		/// Occurs when the update or conversion of the zip file is in progress and an item is about to be added to the destination zip file.
		/// </summary>
		/// <seealso cref="BuildingZipItemProgressionEventHandler"/>
		public event BuildingZipItemProgressionEventHandler BuildingZipItemProgression;

		/// <summary>
		/// Occurs when a file is transferred to an existing or new zip file.
		/// </summary>
		/// <seealso cref="BuildingZipByteProgressionEventHandler"/>
		public event BuildingZipByteProgressionEventHandler BuildingZipByteProgression;

		/// <summary>
		/// Occurs when a file is transferred to its final destination zip file.
		/// </summary>
		/// <seealso cref="CopyingZipByteProgressionEventHandler"/>
		[Obsolete("This event is no longer raised as the zip file is now created directly in its final destination. You can use the GatheringZipContentByteProgression event to retrieve progress information during the step preceding the creation of the zip file.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public event CopyingZipByteProgressionEventHandler CopyingZipByteProgression;

		/// <summary>
		/// Occurs when a file is removed from the old zip file.
		/// </summary>
		/// <seealso cref="GatheringZipContentByteProgressionEventHandler"/>
		public event GatheringZipContentByteProgressionEventHandler GatheringZipContentByteProgression;

		/// <summary>
		/// Occurs when the library is about to create a new something new must inserted to be able to continue the update or conversion 
		/// of the zip file or to retry the creation of a multipart zip file, for example, replacing an existing disk.
		/// </summary>
		/// <seealso cref="DiskRequiredEventHandler"/>
		public event DiskRequiredEventHandler DiskRequired;

		
		/// <summary>
		/// Returns a zip-specific session, which lets the handler reach the zip events below
		/// through the session rather than only the base FileSystemEvents.
		/// </summary>
		public override FileSystemEventsSession CreateSession(object sender, object userData)
		{
			return new ZipEventsSession(this, sender, userData);
		}

		#region Events management stuff

		/// <summary>
		/// Gets a value indicating wether thisinstance wants ReadingZipItemProgression events.
		/// </summary>
		/// <seealso cref="ReadingZipItemProgression"/>
		protected internal virtual bool WantsReadingZipItemProgression
		{
			get
			{
				// A null delegate means no subscriber. Callers can check this first to skip
				// building event arguments that nobody would receive.
				return ReadingZipItemProgression != null;
			}
		} // WantsReadingZipItemProgression

		/// <summary>
		/// Gets a value indicating wether this instance wants BuildingZipItemProgression events.
		/// </summary>
		/// <seealso cref="BuildingZipItemProgression"/>
		protected internal virtual bool WantsBuildingZipItemProgression
		{
			get
			{
				return BuildingZipItemProgression != null;
			}
		} // WantsBuildingZipItemProgression

		/// <summary>
		/// Gets a value indicating wether this instance wants BuildingZipByteProgression events.
		/// </summary>
		/// <seealso cref="BuildingZipByteProgression"/>
		protected internal virtual bool WantsBuildingZipByteProgression
		{
			get
			{
				return BuildingZipByteProgression != null;
			}
		} // WantsBuildingZipByteProgression

		/// <summary>
		/// Gets a value indicating wether this instance wants CopyingZipByteProgression events.
		/// </summary>
		/// <seealso cref="CopyingZipByteProgression"/>
		protected internal virtual bool WantsCopyingZipByteProgression
		{
			get
			{
				// Kept so existing overrides and subscribers still compile, even though the
				// attribute on this event says it is no longer raised.
				return CopyingZipByteProgression != null;
			}
		} // WantsCopyingZipByteProgression

		/// <summary>
		/// Gets a value indicating wether thisinstance wants GatheringZipContentByteProgression events.
		/// </summary>
		/// <seealso cref="GatheringZipContentByteProgression"/>
		protected internal virtual bool WantsGatheringZipContentByteProgression
		{
			get
			{
				return GatheringZipContentByteProgression != null;
			}
		} // WantsGatheringZipContentByteProgression

		/// <summary>
		/// Gets a value indicating wether this instance wants DiskRequired events.
		/// </summary>
		/// <seealso cref="DiskRequired"/>
		protected internal virtual bool WantsDiskRequired
		{
			get
			{
				return DiskRequired != null;
			}
		} // WantsDiskRequired

		/// <summary>
		/// Raises the ReadingZipItemProgression event to notify all listeners of this event.
		/// </summary>
		/// <param name="sender">The object from which the event is sent.</param>
		/// <param name="e">An instance of the ItemProgressionEventArgs class containing information about the event.</param>
		/// <seealso cref="ReadingZipItemProgressionEventHandler"/>
		protected internal virtual void OnReadingZipItemProgression(object sender, ItemProgressionEventArgs e)
		{
			// The sender and arguments are validated before the subscriber check, so invalid
			// arguments are rejected even when no handler is attached.
			ValidateParams(sender, e);
			// Reading the field and invoking it in two steps relies on single-threaded use, as the
			// class remarks require. A concurrent unsubscribe between the check and the call could
			// leave it null.
			if (ReadingZipItemProgression != null) ReadingZipItemProgression(sender, e);
		} // OnReadingZipItemProgression

		/// <summary>
		/// Raises the BuildingZipItemProgression event to notify all listeners of this event.
		/// </summary>
		/// <param name="sender">The object from which the event is sent.</param>
		/// <param name="e">An instance of the ItemProgressionEventArgs class containing information about the event.</param>
		/// <seealso cref="BuildingZipItemProgressionEventHandler"/>
		protected internal virtual void OnBuildingZipItemProgression(object sender, ItemProgressionEventArgs e)
		{
			ValidateParams(sender, e);
			if (BuildingZipItemProgression != null) BuildingZipItemProgression(sender, e);
		} // OnBuildingZipItemProgression

		/// <summary>
		/// Raises the BuildingZipByteProgression event to notify all listeners of this event.
		/// </summary>
		/// <param name="sender">The object from which the event is sent.</param>
		/// <param name="e">An instance of the ByteProgressionEventArgs class containing information about the event.</param>
		/// <seealso cref="BuildingZipByteProgressionEventHandler"/>
		protected internal virtual void OnBuildingZipByteProgression(object sender, ByteProgressionEventArgs e)
		{
			ValidateParams(sender, e);
			if (BuildingZipByteProgression != null) BuildingZipByteProgression(sender, e);
		} // OnBuildingZipByteProgression

		/// <summary>
		/// Raises the CopyingZipByteProgression event to notify all listeners of this event.
		/// </summary>
		/// <param name="sender">The object from which the event is sent.</param>
		/// <param name="e">An instance of the ByteProgressionEventArgs class containing information about the event.</param>
		/// <seealso cref="CopyingZipByteProgressionEventHandler"/>
		[Obsolete("This method should no longer be called as the zip file is now created directly in its final destination. You can override OnGatheringZipContentByteProgression to retrieve progress information during the step preceding the creation of the zip file.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected internal virtual void OnCopyingZipByteProgression(object sender, ByteProgressionEventArgs e)
		{
			ValidateParams(sender, e);
			if (CopyingZipByteProgression != null) CopyingZipByteProgression(sender, e);
		} // OnCopyingZipByteProgression

		/// <summary>
		/// Raises the GatheringZipContentByteProgression event to notify all listeners of this event.
		/// </summary>
		/// <param name="sender">The object from which the event is sent.</param>
		/// <param name="e">An instance of the ByteProgressionEventArgs class containing information about the event.</param>
		/// <seealso cref="GatheringZipContentByteProgressionEventHandler"/>
		protected internal virtual void OnGatheringZipContentByteProgression(object sender, ByteProgressionEventArgs e)
		{
			ValidateParams(sender, e);
			if (GatheringZipContentByteProgression != null) GatheringZipContentByteProgression(sender, e);
		} // OnGatheringZipContentByteProgression

		/// <summary>
		/// Raises the DiskRequired event to notify all listeners of this event.
		/// </summary>
		/// <param name="sender">The object from which the event is sent.</param>
		/// <param name="e">An instance of the DiskRequiredEventArgs class containing information about the event.</param>
		/// <seealso cref="DiskRequiredEventHandler"/>
		protected internal virtual void OnDiskRequired(object sender, DiskRequiredEventArgs e)
		{
			ValidateParams(sender, e);
			// Handlers run synchronously on the caller's thread, so a DiskRequired handler can
			// block until a disk is supplied before the operation continues.
			if (DiskRequired != null) DiskRequired(sender, e);
		} // OnDiskRequired

		#endregion
	}
}
