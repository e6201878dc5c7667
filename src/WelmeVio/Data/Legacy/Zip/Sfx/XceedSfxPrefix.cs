/*
 * Reads, edits and rewrites the configuration block that follows a self-extracting module's
 * executable stub. Setting a source module checks a byte signature and a four-byte version, cuts
 * the module off at the end of the version, and decodes any remaining bytes into the properties
 * while keeping them as a raw copy. WriteSfxPrefix writes the base prefix, with the icon patched
 * in if one is set, and then writes either that raw copy or a configuration freshly encoded from
 * the properties. Every property setter and every change event from the owned lists goes through
 * OnChanged, which drops the raw copy unless a load is in progress. Each field is a 16-bit word,
 * XORed with a rolling key and rotated, so the reader and writer must visit the fields in the same
 * order with the same starting key.
 */
using System;
using WelmeVio.Data.Legacy.Utils;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Streams;
using Buttons = WelmeVio.Data.Zip.Sfx.Buttons;
using ChangedEventHandler = WelmeVio.Data.Zip.Sfx.ChangedEventHandler;
using DialogMessages = WelmeVio.Data.Zip.Sfx.DialogMessages;
using DialogStrings = WelmeVio.Data.Zip.Sfx.DialogStrings;
using ExistingFileBehavior = WelmeVio.Data.Zip.Sfx.ExistingFileBehavior;
using INotifyChanges = WelmeVio.Data.Zip.Sfx.INotifyChanges;
using StreamSearcher = WelmeVio.Data.Utils.Streams.StreamSearcher;
using TransientStream = WelmeVio.Data.Utils.Streams.TransientStream;

namespace WelmeVio.Data.Legacy.Zip.Sfx
{
	using Zip = WelmeVio.Data.Zip;
	/// <summary>
	/// Sfx prefix used to create a self-extracting zip archive that unzips using
	/// Xceed's default appearence.
	/// </summary>
	public class XceedSfxPrefix : SfxPrefix
	{
		/// <summary>
		/// Byte sequence that IsXceedSfx searches for; a module without it is rejected.
		/// </summary>
		private static readonly byte[] SfxSignature = new byte[]{20, 201, 43, 112, 92, 69}; //14C92B705C45

		/// <summary>
		/// Opening bytes of every configuration block: WriteConfigSignature emits them first and
		/// ReadConfigSignature fails on the first byte that differs.
		/// </summary>
		private static readonly byte[] ConfigSignature = new byte[]{154, 175, 177, 138, 175, 174}; //9AAFB18AAFAE

		/// <summary>
		/// MinimumVersion and MaximumVersion are equal, so after masking exactly one version value
		/// is accepted.
		/// </summary>
		private const int MinimumVersion = 0x010300;

		private const int MaximumVersion = 0x010300;

		/// <summary>
		/// Keeps the middle two bytes of the version word; the top byte is checked separately and
		/// the low byte is ignored. Example: 0x10010305 masks to 0x00010300, which is accepted.
		/// </summary>
		private const int VersionMask = 0x00FFFF00;

		/// <summary>
		/// The Maximum*Size limits cap the decoded length ReadEncodedString accepts per field; a
		/// longer field fails the load, and WriteEncodedString does not check them.
		/// </summary>
		private const int MaximumPasswordSize = 80;

  		private const int MaximumFileNameSize = 255;

		private const int MaximumCaptionSize = 30;

		private const int MaximumStringSize = 256;

		private const int MaximumMessageSize = 2000;

		private const int MaximumLicenseSize = 8000;

		private const int MaximumTitleSize = 100;

		/// <summary>
		/// Written verbatim into a fixed slot of every encoded configuration; the reader reads and
		/// discards that slot.
		/// </summary>
		private const string ShareNameDialogString = "%s on '%c'";

		private const string NetworkDialogString = "Entire Network";

		/// <summary>
		/// Written into the trial slots on encode, whatever was read into m_trialTitle or
		/// m_trialMessage.
		/// </summary>
		private const string TrialTitle = "";

		private const string TrialMessage = "";

		private const string InvalidSfxConfigMessage = "Invalid SFX configuration.";

		/// <summary>
		/// Raw configuration bytes taken from the loaded module; while not null, WriteSfxPrefix
		/// copies them out unchanged instead of re-encoding. OnChanged sets it back to null.
		/// </summary>
		private MemoryFile m_configuration;

		/// <summary>
		/// True only while SetInternalSourceModule is loading, so the change events raised by
		/// filling the lists do not discard the raw copy just captured.
		/// </summary>
		private bool m_keepConfig = false;

		private ExistingFileBehavior m_existingFileBehavior;

		/// <summary>
		/// Null leaves the module's own icon as is; otherwise WriteSfxPrefix patches this icon into
		/// a copy of the module.
		/// </summary>
		private Icon m_icon;

		private bool m_deleteUnzippedFiles;

		private string m_defaultPassword = string.Empty;

		private string m_defaultDestinationFolder = string.Empty;

		private StringList m_executeAfter = new StringList();

		private ExtensionAssociationList m_extensionsToAssociate = new ExtensionAssociationList();

		private FileCopyList m_filesToCopy = new FileCopyList();

		private StringList m_dllsToRegister = new StringList();

		private ProgramGroup m_programGroup = new ProgramGroup(string.Empty);

		private RegistryKeyList m_registryKeys = new RegistryKeyList();

		private ButtonCaptionList m_buttonCaptions = new ButtonCaptionList();

		private DialogMessageList m_dialogMessages = new DialogMessageList();

		private DialogStringList m_dialogStrings = new DialogStringList();

		private string m_trialTitle = string.Empty;

		private string m_trialMessage = string.Empty;

		/// <summary>
		/// Creates an XceedSfxPrefix from a file.
		/// </summary>
		/// <param name="sourceModule">File containing the module from which this prefix is generated.</param>
		/// <exception cref="InvalidSfxModuleException">
		/// Thrown when <paramref name="sourceModule"/> is not recognized as a valid Xceed Sfx prefix.
		/// </exception>
		public XceedSfxPrefix(AbstractFile sourceModule) : base(sourceModule)
		{
			// Field initializers have already created the lists before the base constructor runs;
			// Init then hooks their change events.
			Init();
		}

		internal XceedSfxPrefix(MemoryFile storageFile, int dummy) : base(storageFile, dummy)
		{
			Init();
		}

		~XceedSfxPrefix()
		{
			// Each assignment to the INotifyChanges local reaches the Changed event through that
			// interface; the nine members unhooked here are the nine Init hooks.
			INotifyChanges e;
			e = m_executeAfter; e.Changed -= new ChangedEventHandler(this.MemberChanged);
			e = m_extensionsToAssociate; e.Changed -= new ChangedEventHandler(this.MemberChanged);
			e = m_filesToCopy; e.Changed -= new ChangedEventHandler(this.MemberChanged);
			e = m_dllsToRegister; e.Changed -= new ChangedEventHandler(this.MemberChanged);
			e = m_registryKeys; e.Changed -= new ChangedEventHandler(this.MemberChanged);
			e = m_buttonCaptions; e.Changed -= new ChangedEventHandler(this.MemberChanged);
			e = m_dialogMessages; e.Changed -= new ChangedEventHandler(this.MemberChanged);
			e = m_dialogStrings; e.Changed -= new ChangedEventHandler(this.MemberChanged);
			e = m_programGroup; e.Changed -= new ChangedEventHandler(this.MemberChanged);
		}

		private void Init()
		{
			// Hooks every owned list and the program group so that any edit to their contents
			// reaches OnChanged and invalidates the raw configuration.
			INotifyChanges e;
			e = m_executeAfter; e.Changed += new ChangedEventHandler(this.MemberChanged);
			e = m_extensionsToAssociate; e.Changed += new ChangedEventHandler(this.MemberChanged);
			e = m_filesToCopy; e.Changed += new ChangedEventHandler(this.MemberChanged);
			e = m_dllsToRegister; e.Changed += new ChangedEventHandler(this.MemberChanged);
			e = m_registryKeys; e.Changed += new ChangedEventHandler(this.MemberChanged);
			e = m_buttonCaptions; e.Changed += new ChangedEventHandler(this.MemberChanged);
			e = m_dialogMessages; e.Changed += new ChangedEventHandler(this.MemberChanged);
			e = m_dialogStrings; e.Changed += new ChangedEventHandler(this.MemberChanged);
			e = m_programGroup; e.Changed += new ChangedEventHandler(this.MemberChanged);
		}

		/// <summary>
		/// Default password initially entered in the password field
		/// of the sfx module's User Interface.
		/// </summary>
		public string DefaultPassword
		{
			get
			{
				return m_defaultPassword;
			}
			set
			{
				// Note that the password slot is read and discarded on load, so this value is
				// never restored from a module.
				m_defaultPassword = value;
				OnChanged();
			}
		}

		/// <summary>
		/// Default folder initially entered in the destination folder field
		/// of the sfx module's User Interface.
		/// </summary>
		public string DefaultDestinationFolder
		{
			get
			{
				return m_defaultDestinationFolder;
			}
			set
			{
				m_defaultDestinationFolder = value;
				OnChanged();
			}
		}

		/// <summary>
		/// List of commands to be executed after unzipping.
		/// </summary>
		public StringList ExecuteAfter
		{
			get
			{
				return m_executeAfter;
			}
		}

		/// <summary>
		/// The behavior to use when an file about to be extracted already exists.
		/// </summary>
		public ExistingFileBehavior ExistingFileBehavior
		{
			get
			{
				return m_existingFileBehavior;
			}
			set
			{
				// Only defined enumeration values are accepted, because the value is written to
				// the configuration as a 16-bit word.
				if (!Enum.IsDefined(typeof(ExistingFileBehavior), value))
				{
					throw new ArgumentException("Unknown enumeration value.", "value");
				}

				m_existingFileBehavior = value;
				OnChanged();
			}
		}

		/// <summary>
		/// List of associations between extensions and applications.
		/// </summary>
		public ExtensionAssociationList ExtensionsToAssociate
		{
			get
			{
				return m_extensionsToAssociate;
			}
		}

		/// <summary>
		/// List of files to be copied.
		/// </summary>
		public FileCopyList FilesToCopy
		{
			get
			{
				return m_filesToCopy;
			}
		}

		/// <summary>
		/// List of DLL to be registered.
		/// </summary>
		public StringList DllsToRegister
		{
			get
			{
				return m_dllsToRegister;
			}
		}

		/// <summary>
		/// Icon used for the sfx module's User Interface.
		/// </summary>
		public Icon Icon
		{
			get
			{
				return m_icon;
			}
			set
			{
				// Null clears the icon; any other icon must be exactly 32 by 32 pixels.
				if (value == null)
				{
					m_icon = null;
				}
				else
				{
					if ((32 != value.Width) || (32 != value.Height))
					{
						throw new ArgumentException("The icon size must be 32 by 32.", "Icon");
					}

					// Redraws the icon into a new 32 by 32 bitmap and builds an icon from its
					// handle, so the stored icon is a separate object from the caller's.
					m_icon = Icon.FromHandle(new Bitmap(value.ToBitmap(), 32, 32).GetHicon());
				}

				OnChanged();
			}
		}


		/// <summary>
		/// True to delete the unzipped files after the sfx has finished executing.
		/// </summary>
		public bool DeleteUnzippedFiles
		{
			get
			{
				return m_deleteUnzippedFiles;
			}
			set
			{
				m_deleteUnzippedFiles = value;
				OnChanged();
			}
		}

		/// <summary>
		/// <see cref="ProgramGroup"/> to be added to the Program Groups.
		/// </summary>
		public ProgramGroup ProgramGroup
		{
			get
			{
				return m_programGroup;
			}
		}

		/// <summary>
		/// List of <see cref="RegistryKey"/> to be added to the Registry.
		/// </summary>
		public RegistryKeyList RegistryKeys
		{
			get
			{
				return m_registryKeys;
			}
		}

		/// <summary>
		/// Captions to be used on the buttons of the sfx module's User Interface.
		/// </summary>
		public ButtonCaptionList ButtonCaptions
		{
			get
			{
				return m_buttonCaptions;
			}
		}

		/// <summary>
		/// Messages shown in the sfx module's User Interface.
		/// </summary>
		public DialogMessageList DialogMessages
		{
			get
			{
				return m_dialogMessages;
			}
		}

		/// <summary>
		/// String shown in the sfx module's User Interface.
		/// </summary>
		public DialogStringList DialogStrings
		{
			get
			{
				return m_dialogStrings;
			}
		}

		protected override void SetInternalSourceModule(MemoryFile sourceModule)
		{
			// The finally block clears m_keepConfig even when validation or decoding throws.
			try
			{
				using (Stream stream = sourceModule.OpenRead())
				{
					// The signature search is limited to the module's size.
					if (!IsXceedSfx(stream, sourceModule.Size))
					{
						throw new InvalidSfxModuleException("This module is not recognized as an Xceed Sfx Module.");
					}

					int version = GetXceedSfxVersion(stream);
					// The top byte of the version word must be 0x10 or 0x20. Example: 0x20010300
					// passes this check and, once masked, the version check too.
					if(((version & 0xFF000000L) != 0x10000000L) && ((version & 0xFF000000L) != 0x20000000L))
					{
						throw new InvalidSfxModuleException("This module is not recognized as an Xceed Sfx Module.");
					}

					version &= VersionMask;
					if((version < MinimumVersion) || (version > MaximumVersion))
					{
						throw new InvalidSfxModuleException("The version of this Xceed Sfx Module is not supported.");
					}

					// The version read leaves the stream just past its four bytes; anything beyond
					// that position is treated as the configuration.
					long size = stream.Position;
					if (size < sourceModule.Size)
					{
						// Set before decoding, because ReadConfiguration fills the hooked lists
						// and their change events would otherwise clear m_configuration.
						m_keepConfig = true;

						ReadConfiguration(stream, sourceModule.Size - size);
					}

					// Cuts the module at the end of the version, so the stored module holds only
					// the stub and the configuration lives in m_configuration.
					stream.SetLength(size);
				}

				base.SetInternalSourceModule(sourceModule);
			}
			finally
			{
				m_keepConfig = false;
			}
		}

		protected internal override void WriteSfxPrefix(Stream stream)
		{
			// When an icon is set, the module is swapped for a patched copy while the base prefix
			// is written, then restored.
			MemoryFile originalFile = null;

			if (m_icon != null)
			{
				originalFile = m_sourceModule;
				m_sourceModule = new MemoryFile();

				// The patch goes into this copy, so m_sourceModule keeps the unpatched bytes once
				// it is restored.
				originalFile.CopyTo(m_sourceModule, true);

				// MemoryStream.ToArray still returns the content after Close, which is why the
				// array is taken after the finally block.
				MemoryStream	iconStream = new MemoryStream();
				try
				{
					m_icon.Save(iconStream);
				}
				finally
				{
					iconStream.Close();
				}

				byte[] iconContent = iconStream.ToArray();

				// The code above returns an icon of the following format:
				// Icon Header
				// Bitmap Header
				// Palette
				// Xor Mask
				// And Mask

				if(iconContent.Length == 766)
				{
					// The first 22 bytes are the icon directory and its single entry, so the
					// bitmap header starts at offset 22. This byte falls inside the 24 bytes
					// copied next, and the write below starts after them, so it changes only the
					// search pattern.
					iconContent[22 + 20] = 0x80;

					// Holds icon bytes 22 to 45, the first 24 bytes of the bitmap header, used as
					// the pattern to find the icon inside the module.
					byte[] andMask = new byte[24];
					global::System.Array.Copy(iconContent, 22, andMask, 0, andMask.Length);

					long position = -1;

					using (Stream moduleStream = m_sourceModule.OpenRead())
					{
						// Takes the position that Find leaves after a match; the write below puts
						// icon bytes from offset 46 onward there, 720 bytes for a 766-byte icon.
						StreamSearcher searcher = new StreamSearcher(moduleStream);
						if (searcher.Find(andMask))
						{
							position = moduleStream.Position;
						}
					}

					// If the pattern is not found, the module is written with its own icon.
					if (position != -1)
					{
						using (Stream moduleStream = m_sourceModule.OpenWrite(false))
						{
							moduleStream.Seek(position, SeekOrigin.Begin);
							
							moduleStream.Write(iconContent, 22 + andMask.Length, iconContent.Length - 22 - andMask.Length);
						}
					}
				}
			}

			// Writes the module, patched or not, through the base class.
			base.WriteSfxPrefix(stream);

			// Deletes the patched copy and restores the original module.
			if (originalFile != null)
			{
				m_sourceModule.Delete();
				m_sourceModule = originalFile;
			}

			// With no raw copy, the configuration is encoded from the properties in the same field
			// order ReadConfiguration decodes.
			if (m_configuration == null)
			{
				BinaryWriter writer = new BinaryWriter(new TransientStream(stream));
				try
				{
					WriteConfigSignature(writer);

					// Same starting key as ReadConfiguration; every field advances it, so a field
					// added or dropped here shifts the key for every field after it.
					ushort key = 15510;

					// Eight flags, each true when its message is non-empty; the reader skips them
					// and rebuilds nothing from them.
					WriteEncodedBoolean(writer, (m_dialogMessages[Zip.Sfx.DialogMessages.DestinationFolder].Length > 0), ref key);
					WriteEncodedBoolean(writer, (m_dialogMessages[Zip.Sfx.DialogMessages.Progress].Length > 0), ref key);
					WriteEncodedBoolean(writer, (m_dialogMessages[Zip.Sfx.DialogMessages.Password].Length > 0), ref key);
					WriteEncodedBoolean(writer, (m_dialogMessages[Zip.Sfx.DialogMessages.CreateFolder].Length > 0), ref key);
					WriteEncodedBoolean(writer, (m_dialogMessages[Zip.Sfx.DialogMessages.Success].Length > 0), ref key);
					WriteEncodedBoolean(writer, (m_dialogMessages[Zip.Sfx.DialogMessages.Error].Length > 0), ref key);
					WriteEncodedBoolean(writer, (m_dialogMessages[Zip.Sfx.DialogMessages.ErrorCreatingFolder].Length > 0), ref key);
					WriteEncodedBoolean(writer, (m_dialogMessages[Zip.Sfx.DialogMessages.Introduction].Length > 0), ref key);

					// One caption per button from OK to Next in enumeration order, the same range
					// the reader fills.
					for (int i = (int)Buttons.OK; i <= (int)Buttons.Next; i++)
					{
						WriteEncodedString(writer, m_buttonCaptions[(Buttons)i], ref key);
					}

					WriteEncodedString(writer, m_defaultPassword, ref key);

					WriteEncodedWord(writer, (ushort)m_existingFileBehavior, ref key);

					// Placeholders such as <TempFolder> are turned back into their percent codes.
					WriteEncodedString(writer, ReplaceNewVariables(m_defaultDestinationFolder), ref key);

					// The reader adds this slot to ExecuteAfter as a single command; here it is
					// left empty and every command goes in the combined list below.
					WriteEncodedString(writer, string.Empty, ref key);

					// One line per entry joined by CRLF: #C for copies, #R for DLLs, #K for
					// registry keys, then plain command lines. Example: copying a.txt to b.txt,
					// then running run.exe, gives "#Ca.txt|b.txt\r\nrun.exe".
					string listOfStrings = string.Empty;
					foreach (FileCopy fileCopy in m_filesToCopy)
					{
						if (listOfStrings.Length > 0)
						{
							listOfStrings += "\r\n";
						}
						listOfStrings += "#C" + fileCopy.SourceFileName + "|" + fileCopy.DestinationFileName;
					}

					foreach (string dll in m_dllsToRegister)
					{
						if (listOfStrings.Length > 0)
						{
							listOfStrings += "\r\n";
						}
						listOfStrings += "#R" + dll;
					}

					foreach (RegistryKey registryKey in m_registryKeys)
					{
						if (listOfStrings.Length > 0)
						{
							listOfStrings += "\r\n";
						}
						string reg = "#K" + registryKey.KeyName + "|" + registryKey.ValueName + "|";
						// Int values are written as bare decimal, byte arrays as X"..." with one
						// \x and three hex digits per byte (10 becomes \x00A), and anything else
						// quoted through ToString.
						if (registryKey.Value is int)
						{
							reg += ((int)registryKey.Value).ToString();
						}
						else if (registryKey.Value is byte[])
						{
							reg += "X\"";
							foreach (byte b in (byte[])registryKey.Value)
							{
								reg += "\\x" + b.ToString("X3");
							}
							reg += "\"";
						}
						else
						{
							reg += "\"" + registryKey.Value.ToString() + "\"";
						}
						listOfStrings += reg;
					}

					foreach (string commandLine in m_executeAfter)
					{
						if (listOfStrings.Length > 0)
						{
							listOfStrings += "\r\n";
						}
						listOfStrings += commandLine;
					}

					WriteEncodedString(writer, ReplaceNewVariables(listOfStrings), ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogMessages[Zip.Sfx.DialogMessages.DestinationFolder]), ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogMessages[Zip.Sfx.DialogMessages.Password]), ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogMessages[Zip.Sfx.DialogMessages.InsertLastDisk]), ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogMessages[Zip.Sfx.DialogMessages.InsertDisk]), ref key);

					WriteEncodedString(writer, ReplaceNewVariables(m_dialogMessages[Zip.Sfx.DialogMessages.AbortUnzip]), ref key);

					WriteEncodedString(writer, ReplaceNewVariables(m_dialogMessages[Zip.Sfx.DialogMessages.CreateFolder]), ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogMessages[Zip.Sfx.DialogMessages.Overwrite]), ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogMessages[Zip.Sfx.DialogMessages.Progress]), ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogStrings[Zip.Sfx.DialogStrings.ProgressBar]), ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogStrings[Zip.Sfx.DialogStrings.Title]), ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogStrings[Zip.Sfx.DialogStrings.CurrentFolder]), ref key);
					// Fixed strings for the share and network slots, discarded on load.
					WriteEncodedString(writer, ShareNameDialogString, ref key);
					WriteEncodedString(writer, NetworkDialogString, ref key);
					WriteEncodedString(writer, TrialTitle, ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogMessages[Zip.Sfx.DialogMessages.Success]), ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogMessages[Zip.Sfx.DialogMessages.Error]), ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogMessages[Zip.Sfx.DialogMessages.ErrorCreatingFolder]), ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogMessages[Zip.Sfx.DialogMessages.Introduction]), ref key);
					WriteEncodedString(writer, TrialMessage, ref key);
					WriteEncodedString(writer, ReplaceNewVariables(m_programGroup.Title), ref key);

					// One "FileToOpen|Description" line per item; the reader splits each line into
					// exactly two parts and passes them to Items.Add in reverse order.
					string programItems = string.Empty;
					foreach (ProgramGroupItem item in m_programGroup.Items)
					{
						if (programItems.Length > 0)
						{
							programItems += "\r\n";
						}

						programItems += item.FileToOpen + "|" + item.Description;
					}
					WriteEncodedString(writer, ReplaceNewVariables(programItems), ref key);

					// One "extension|application|description" line per association; the reader
					// requires exactly three parts.
					string extensions = string.Empty;
					foreach (ExtensionAssociation item in m_extensionsToAssociate)
					{
						if (extensions.Length > 0)
						{
							extensions += "\r\n";
						}

						extensions += item.Extension + "|" + item.Application + "|" + item.Description;
					}
					WriteEncodedString(writer, ReplaceNewVariables(extensions), ref key);

					WriteEncodedBoolean(writer, m_deleteUnzippedFiles, ref key);

					// License text, followed by a flag telling whether it is non-empty.
					WriteEncodedString(writer, ReplaceNewVariables(m_dialogMessages[Zip.Sfx.DialogMessages.License]), ref key);
					WriteEncodedBoolean(writer, (m_dialogMessages[Zip.Sfx.DialogMessages.License].Length > 0), ref key);

					WriteEncodedString(writer, m_buttonCaptions[Buttons.Agree], ref key);
					WriteEncodedString(writer, m_buttonCaptions[Buttons.Refuse], ref key);

					WriteEncodedWord(writer, 0, ref key); // Fields used by Registry option - not supported here.
					WriteEncodedWord(writer, 0, ref key);
					WriteEncodedWord(writer, 0, ref key);
					WriteEncodedWord(writer, 0, ref key);
					WriteEncodedBoolean(writer, false, ref key);
				}
				finally
				{
					writer.Close();
				}
			}
			else
			{
				// Copies the raw configuration byte for byte, so a loaded module is written back
				// unchanged as long as nothing was edited.
				using (Stream moduleStream = m_configuration.OpenRead())
				{
					StreamCopy.Copy(moduleStream, stream, m_configuration.Size);
				}
			}
		}

		protected override void OnChanged()
		{
			// Changes raised while loading keep the raw configuration; any other change forces the
			// next write to re-encode.
			if (!m_keepConfig)
			{
				m_configuration = null;
			}

			base.OnChanged();
		}

		internal static bool IsXceedSfx(Stream prefix, long maxSize)
		{
			// Searches only the first maxSize bytes from offset 0 and returns true on the first
			// match.
			using (Stream stream = new WindowStream(new TransientStream(prefix), 0, maxSize))
			{
				StreamSearcher searcher = new StreamSearcher(stream);
				return (searcher.Find(SfxSignature));
			}
		}

		internal static int GetXceedSfxVersion(Stream prefix)
		{
			byte[] version = new byte[4];

			int read = 0;

			// Read may return fewer bytes than asked, so the loop repeats until four bytes arrive;
			// a read of zero means the stream ended first.
			while (read < 4)
			{
				int locRead = prefix.Read(version, read, version.Length - read);

				if (locRead == 0)
				{
					throw new EndOfStreamException("Premature end of stream reached.");
				}

				read += locRead;
			}

			// Assembles the bytes most significant first. Example: 10 01 03 00 gives 0x10010300.
			return version[3] + (version[2] << 8) + (version[1] << 16) + (version[0] << 24);
		}

		private void ReadConfiguration(Stream moduleStream, long size)
		{
			// The configuration is held in memory, so sizes beyond int.MaxValue are refused.
			if (size > int.MaxValue)
			{
				throw new OverflowException("Cannot handle configurations bigger than 2 gigs.");
			}

			MemoryFile tempStorage = new MemoryFile();

			if (!tempStorage.Exists)
			{
				tempStorage.Create();
			}

			using (Stream stream = tempStorage.OpenWrite(true))
			{
				WelmeVio.Data.Legacy.Utils.Streams.StreamCopy.Copy(moduleStream, stream, size);
			}

			// Stored before decoding, so the raw copy is kept as soon as it has been read.
			m_configuration = tempStorage;

			BinaryReader reader = new BinaryReader(m_configuration.OpenRead());
			try
			{
				ReadConfigSignature(reader);

				// Same starting key as WriteSfxPrefix.
				ushort key = 15510;

				// Eight message flags, read only to keep the key in step.
				ReadEncodedBoolean(reader, ref key);
				ReadEncodedBoolean(reader, ref key);
				ReadEncodedBoolean(reader, ref key);
				ReadEncodedBoolean(reader, ref key);
				ReadEncodedBoolean(reader, ref key);
				ReadEncodedBoolean(reader, ref key);
				ReadEncodedBoolean(reader, ref key);
				ReadEncodedBoolean(reader, ref key);

				for (int i = (int)Buttons.OK; i <= (int)Buttons.Next; i++)
				{
					m_buttonCaptions[(Buttons)i] = ReadEncodedString(reader, MaximumCaptionSize, ref key);
				}

				// The default password is read to advance the key but not stored.
				ReadEncodedString(reader, MaximumPasswordSize, ref key);

				ushort behavior = ReadEncodedWord(reader, ref key);
				// Values outside AlwaysOverwrite to AlwaysSkip fail the load.
				if ((behavior < (int)ExistingFileBehavior.AlwaysOverwrite) || (behavior > (int)ExistingFileBehavior.AlwaysSkip))
				{
					throw new InvalidSfxModuleException(InvalidSfxConfigMessage);
				}
				m_existingFileBehavior = (ExistingFileBehavior)behavior;

				string str = ReadEncodedString(reader, MaximumFileNameSize, ref key);
				m_defaultDestinationFolder = ReplaceOldVariables(str, false);

				// Cleared before refilling, so a load replaces any entries already present.
				m_executeAfter.Clear();
				m_filesToCopy.Clear();
				m_dllsToRegister.Clear();
				m_registryKeys.Clear();

				// A non-empty single-command slot becomes the first ExecuteAfter entry, ahead of
				// the combined list.
				str = ReadEncodedString(reader, MaximumFileNameSize, ref key);
				if (str.Length > 0)
				{
					m_executeAfter.Add(ReplaceOldVariables(str, false));
				}

				str = ReadEncodedString(reader, MaximumMessageSize, ref key);
				// Percent codes are replaced across the whole text before each line is split.
				StringList lines = new StringList(ReplaceOldVariables(str, false));
				foreach (string line in lines)
				{
					if (line.Length > 0)
					{
						bool addToExecuteAfter = true;
						// A line that starts with '#' has its command letter at index 1 and its
						// data from index 2. Example: "#Ra.dll" registers a.dll. A line of just
						// "#R" or with an unknown letter stays a plain command.
						if (line[0] == '#' && line.Length > 1)
						{
							string content = line.Substring(2, line.Length - 2);
							if ((content != null) && (content.Length > 0))
							{
								char command = line[1];

								switch (command)
								{
									case 'C':
									case 'c':
									{
										// A copy entry must split into exactly a source and a
										// destination.
										string[] copyFile = content.Split('|');
										if (copyFile.Length != 2)
										{
											throw new InvalidSfxModuleException(InvalidSfxConfigMessage);
										}
										m_filesToCopy.Add(copyFile[0], copyFile[1]);
										addToExecuteAfter = false;
										break;
									}
									case 'R':
									case 'r':
									{
										m_dllsToRegister.Add(content);
										addToExecuteAfter = false;
										break;
									}
									case 'K':
									case 'k':
									{
										string[] regKey = content.Split('|');

										object value = null;
										if (regKey.Length != 3)
										{
											throw new InvalidSfxModuleException(InvalidSfxConfigMessage);
										}
										// A quoted value becomes a string with its quotes stripped
										// ("\"abc\"" gives abc). An empty value fails because it
										// does not end in a quote.
										if (regKey[2].Length == 0 || regKey[2].StartsWith("\""))
										{
											if (!regKey[2].EndsWith("\""))
											{
												throw new InvalidSfxModuleException(InvalidSfxConfigMessage);
											}
											value = regKey[2].Substring(1, regKey[2].Length - 2);
										}
										else
										{
											try
											{
												// Any unquoted value must parse as an int, or the
												// load fails.
												value = int.Parse(regKey[2]);
											}
											catch
											{
												throw new InvalidSfxModuleException(InvalidSfxConfigMessage);
											}
										}

										m_registryKeys.Add(regKey[0], regKey[1], value);
										addToExecuteAfter = false;
										break;
									}
								}
							}
						}
						if (addToExecuteAfter)
						{
							m_executeAfter.Add(line);
						}
					}
				}

				str = ReadEncodedString(reader, MaximumStringSize, ref key);
				m_dialogMessages[Zip.Sfx.DialogMessages.DestinationFolder] = ReplaceOldVariables(str, false);
				str = ReadEncodedString(reader, MaximumStringSize, ref key);
				m_dialogMessages[Zip.Sfx.DialogMessages.Password] = ReplaceOldVariables(str, false);
				str = ReadEncodedString(reader, MaximumStringSize, ref key);
				m_dialogMessages[Zip.Sfx.DialogMessages.InsertLastDisk] = ReplaceOldVariables(str, false);
				str = ReadEncodedString(reader, MaximumStringSize, ref key);
				// InsertDisk and Error are the only texts read with allowNumbers, so %e and %n
				// become number placeholders in them.
				m_dialogMessages[Zip.Sfx.DialogMessages.InsertDisk] = ReplaceOldVariables(str, true);
				str = ReadEncodedString(reader, MaximumStringSize, ref key);
				m_dialogMessages[Zip.Sfx.DialogMessages.AbortUnzip] = ReplaceOldVariables(str, false);
				str = ReadEncodedString(reader, MaximumStringSize, ref key);
				m_dialogMessages[Zip.Sfx.DialogMessages.CreateFolder] = ReplaceOldVariables(str, false);
				str = ReadEncodedString(reader, MaximumStringSize, ref key);
				m_dialogMessages[Zip.Sfx.DialogMessages.Overwrite] = ReplaceOldVariables(str, false);
				str = ReadEncodedString(reader, MaximumStringSize, ref key);
				m_dialogMessages[Zip.Sfx.DialogMessages.Progress] = ReplaceOldVariables(str, false);
				str = ReadEncodedString(reader, MaximumStringSize, ref key);
				m_dialogStrings[Zip.Sfx.DialogStrings.ProgressBar] = ReplaceOldVariables(str, false);
				str = ReadEncodedString(reader, MaximumTitleSize, ref key);
				m_dialogStrings[Zip.Sfx.DialogStrings.Title] = ReplaceOldVariables(str, false);
				str = ReadEncodedString(reader, MaximumStringSize, ref key);
				m_dialogStrings[Zip.Sfx.DialogStrings.CurrentFolder] = ReplaceOldVariables(str, false);
				// The share and network slots are read only to keep the key in step.
				str = ReadEncodedString(reader, MaximumStringSize, ref key);
				str = ReadEncodedString(reader, MaximumStringSize, ref key);
				// The trial texts are stored as read, without placeholder conversion.
				m_trialTitle = ReadEncodedString(reader, MaximumTitleSize, ref key);
				str = ReadEncodedString(reader, MaximumMessageSize, ref key);
				m_dialogMessages[Zip.Sfx.DialogMessages.Success] = ReplaceOldVariables(str, false);
				str = ReadEncodedString(reader, MaximumMessageSize, ref key);
				m_dialogMessages[Zip.Sfx.DialogMessages.Error] = ReplaceOldVariables(str, true);
				str = ReadEncodedString(reader, MaximumMessageSize, ref key);
				m_dialogMessages[Zip.Sfx.DialogMessages.ErrorCreatingFolder] = ReplaceOldVariables(str, false);
				str = ReadEncodedString(reader, MaximumMessageSize, ref key);
				m_dialogMessages[Zip.Sfx.DialogMessages.Introduction] = ReplaceOldVariables(str, false);
				m_trialMessage = ReadEncodedString(reader, MaximumMessageSize, ref key);

				// Items are cleared before the list is rebuilt from the encoded text.
				m_programGroup.Items.Clear();
				str = ReadEncodedString(reader, MaximumTitleSize, ref key);
				m_programGroup.Title = ReplaceOldVariables(str, false);
				str = ReadEncodedString(reader, MaximumMessageSize, ref key);
				lines = new StringList(ReplaceOldVariables(str, false));

				foreach (string item in lines)
				{
					string[] split = item.Split('|');
					if (split == null || split.Length != 2)
					{
						throw new InvalidSfxModuleException(InvalidSfxConfigMessage);
					}

					// Each stored line is "FileToOpen|Description"; the two parts are passed in
					// reverse order.
					m_programGroup.Items.Add(split[1], split[0]);
				}

				m_extensionsToAssociate.Clear();
				str = ReadEncodedString(reader, MaximumMessageSize, ref key);
				lines = new StringList(ReplaceOldVariables(str, false));
				foreach (string item in lines)
				{
					string[] split = item.Split('|');
					if (split == null || split.Length != 3)
					{
						throw new InvalidSfxModuleException(InvalidSfxConfigMessage);
					}

					m_extensionsToAssociate.Add(split[0], split[1], split[2]);
				}

				m_deleteUnzippedFiles = ReadEncodedBoolean(reader, ref key);

				str = ReadEncodedString(reader, MaximumLicenseSize, ref key);
				m_dialogMessages[Zip.Sfx.DialogMessages.License] = ReplaceOldVariables(str, false);
				// The license flag is read only to keep the key in step.
				ReadEncodedBoolean(reader, ref key);

				m_buttonCaptions[Buttons.Agree] = ReadEncodedString(reader, MaximumCaptionSize, ref key);
				m_buttonCaptions[Buttons.Refuse] = ReadEncodedString(reader, MaximumCaptionSize, ref key);

				// Skip Registry settings. They are not available with this SFX.
				ReadEncodedWord(reader, ref key);
				ReadEncodedWord(reader, ref key);
				ReadEncodedWord(reader, ref key);
				ReadEncodedWord(reader, ref key);
				ReadEncodedBoolean(reader, ref key);
			}
			finally
			{
				reader.Close();
			}
		}

		private void MemberChanged(object sender, EventArgs e)
		{
			// Routes a change from any owned list to OnChanged.
			OnChanged();
		}

		private static void ReadConfigSignature(BinaryReader reader)
		{
			// Compares byte by byte and fails on the first mismatch; a short stream makes ReadByte
			// throw before the comparison.
			for (int i = 0; i < ConfigSignature.Length; i++)
			{
				if (reader.ReadByte() != ConfigSignature[i])
				{
					throw new InvalidSfxModuleException(InvalidSfxConfigMessage);
				}
			}
		}

		private static void WriteConfigSignature(BinaryWriter writer)
		{
			writer.Write(ConfigSignature, 0, ConfigSignature.Length);
		}

		private static string ReadEncodedString(BinaryReader reader, int maxLength, ref ushort key)
		{
			// Decoding undoes the writer's steps: rotating left by 11 reverses a rotate by 5 (5 +
			// 11 = 16), and the XOR with the same key removes the key.
			ushort length = reader.ReadUInt16();

			length = ShiftAndEncode(length, 11, key);
			// The key rotates left by 1 after the length word. Example: 15510 (0x3C96) becomes
			// 0x792C.
			key = ShiftAndEncode(key, 1, 0);

			if (length > maxLength)
			{
				throw new InvalidSfxModuleException(InvalidSfxConfigMessage);
			}

			// Characters are stored two bytes per word, so the byte count rounds up to an even
			// number; a length of 5 reads 3 words.
			int realLength = ((length + 1) >> 1) << 1;

			byte[] bytes = new byte[realLength];
			for (int i = 0; i < realLength; i += 2)
			{
				ushort char1 = reader.ReadUInt16();

				char1 = ShiftAndEncode(char1, 9, key);

				bytes[i] = (byte)(char1 & 255);
				bytes[i + 1] = (byte)(char1 >> 8);

				key = ShiftAndEncode(key, 2, 0);
			}

			// Only length bytes are decoded, which drops the padding byte of an odd length.
			return System.Text.Encoding.Default.GetString(bytes, 0, length);
		}

		private static void WriteEncodedString(BinaryWriter writer, string value, ref ushort key)
		{
			// The length counts characters, and the loop below walks the encoded bytes up to that
			// count.
			ushort length = (ushort)value.Length;

			writer.Write(EncodeAndShift(length, 5, key));

			key = ShiftAndEncode(key, 1, 0);

			byte[] bytes = System.Text.Encoding.Default.GetBytes(value);

			// Packs two bytes per word, low byte first, with a zero high byte after an odd length.
			// Example: "abc" gives 0x6261, then 0x0063.
			for (int i = 0; i < length; i += 2)
			{
				ushort char1 = bytes[i];
				if(i + 1 < length)
				{
					char1 |= (ushort)((short)bytes[i + 1] << 8);
				}

				// Rotate by 7 here pairs with the reader's rotate by 9; the key rotates by 2 per
				// word on both sides.
				writer.Write(EncodeAndShift(char1, 7, key));

				key = ShiftAndEncode(key, 2, 0);
			}
		}

		private static ushort ReadEncodedWord(BinaryReader reader, ref ushort key)
		{
			ushort value = reader.ReadUInt16();

			// Rotating left by 11 reverses the writer's rotate by 5, and the XOR removes the key;
			// the key then rotates left by 3.
			value = ShiftAndEncode(value, 11, key);
			key = ShiftAndEncode(key, 3, 0);

			return value;
		}

		private static void WriteEncodedWord(BinaryWriter writer, ushort value, ref ushort key)
		{
			writer.Write(EncodeAndShift(value, 5, key));

			key = ShiftAndEncode(key, 3, 0);
		}

		private static bool ReadEncodedBoolean(BinaryReader reader, ref ushort key)
		{
			ushort value = ReadEncodedWord(reader, ref key);

			// Any nonzero word reads as true.
			return (value != 0);
		}

		private static void WriteEncodedBoolean(BinaryWriter writer, bool value, ref ushort key)
		{
			WriteEncodedWord(writer, (ushort)(value ? 1 : 0), ref key);
		}

		private static ushort ShiftAndEncode(ushort value, int leftShift, ushort key)
		{
			uint locValue = value;

			// Rotates left within 16 bits, then XORs with the key; used with a zero key it simply
			// rotates the key.
			locValue = ((locValue << leftShift) | (locValue >> (16 - leftShift))) & 0xFFFF;
			locValue ^= key;

			return (ushort)locValue;
		}

		private static ushort EncodeAndShift(ushort value, int leftShift, ushort key)
		{
			uint locValue = value;

			// XORs first and rotates after, the reverse of ShiftAndEncode, so ShiftAndEncode with
			// 16 minus the shift and the same key restores the value.
			locValue ^= key;
			locValue = ((locValue << leftShift) | (locValue >> (16 - leftShift))) & 0xFFFF;

			return (ushort)locValue;
		}

		private static string ReplaceOldVariables(string oldString, bool allowNumbers)
		{
			// With allowNumbers, every %e becomes <ErrorNumber> before the %e to <SfxFolder>
			// mapping runs; without it, %e becomes <SfxFolder>.
			if(allowNumbers)
			{
				oldString = oldString.Replace("%e", "<ErrorNumber>");
				oldString = oldString.Replace("%n", "<DiskNumber>");
			}
			oldString = oldString.Replace("%f", "<DestinationFile>");
			oldString = oldString.Replace("%d", "<DestinationFolder>");
			oldString = oldString.Replace("%p", "<ProgramFilesFolder>");
			oldString = oldString.Replace("%r", "<RandomFolder>");
			oldString = oldString.Replace("%e", "<SfxFolder>");
			oldString = oldString.Replace("%v", "<SystemDrive>");
			oldString = oldString.Replace("%s", "<SystemFolder>");
			oldString = oldString.Replace("%t", "<TempFolder>");
			oldString = oldString.Replace("%w", "<WindowsFolder>");
			return oldString;
		}

		private static string ReplaceNewVariables(string oldString)
		{
			// Both <ErrorNumber> and <SfxFolder> map back to %e, so after a write and a reload
			// they are told apart only by allowNumbers.
			oldString = oldString.Replace("<ErrorNumber>", "%e");
			oldString = oldString.Replace("<DiskNumber>", "%n");
			oldString = oldString.Replace("<DestinationFile>", "%f");
			oldString = oldString.Replace("<DestinationFolder>", "%d");
			oldString = oldString.Replace("<ProgramFilesFolder>", "%p");
			oldString = oldString.Replace("<RandomFolder>", "%r");
			oldString = oldString.Replace("<SfxFolder>", "%e");
			oldString = oldString.Replace("<SystemDrive>", "%v");
			oldString = oldString.Replace("<SystemFolder>", "%s");
			oldString = oldString.Replace("<TempFolder>", "%t");
			oldString = oldString.Replace("<WindowsFolder>", "%w");
			return oldString;
		}
	}
}
