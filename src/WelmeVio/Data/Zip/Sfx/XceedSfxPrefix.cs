/*
 * Parses and regenerates the configuration block that follows an Xceed self-extracting module, and
 * exposes its settings as editable properties and lists. SetInternalSourceModule checks the
 * signature and version, copies any trailing bytes into m_configuration, decodes them with
 * ReadConfiguration and truncates them from the module. WriteSfxPrefix later emits the module,
 * patched with a new icon if one is set, followed by either those saved bytes or a freshly encoded
 * block. Every setter and every Changed event of the nine subscribed members runs OnChanged, which
 * discards the saved bytes unless m_keepConfig is set during loading. Reading and writing walk the
 * same field order with a rolling 16-bit key, so the two sequences must always be changed
 * together.
 */
using System;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Text;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Zip.Sfx
{
    /// <summary>
    /// Represents the prefix included in self-extracting modules created by the Xceed Zip SFX Module Creator application.
    /// </summary>
    public class XceedSfxPrefix : SfxPrefix
    {

        /// <summary>
        /// Initializes the SfxPrefix instance for this generic module type.
        /// </summary>
        public XceedSfxPrefix( AbstractFile sourceModule )
            : base( sourceModule )
        {
            // Subscribes to the change events of the members created by the field initializers, so
            // that editing any of them discards the saved configuration through OnChanged.
            Init();
        }

        /// <summary>
        /// Passes both arguments to the base constructor and then, like the public constructor,
        /// attaches MemberChanged to every observable member.
        /// </summary>
        internal XceedSfxPrefix( MemoryFile storageFile, int dummy )
            :
        base( storageFile, dummy )
        {
            Init();
        }

        /// <summary>
        /// Detaches the nine MemberChanged handlers that Init attaches. Removal matches because
        /// delegates with the same target and method compare equal.
        /// </summary>
        ~XceedSfxPrefix()
        {
            ( ( INotifyChanges )m_executeAfter ).Changed -= new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_extensionsToAssociate ).Changed -= new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_filesToCopy ).Changed -= new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_dllsToRegister ).Changed -= new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_registryKeys ).Changed -= new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_buttonCaptions ).Changed -= new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_dialogMessages ).Changed -= new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_dialogStrings ).Changed -= new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_programGroup ).Changed -= new ChangedEventHandler( this.MemberChanged );
        }

        /// <summary>
        /// Hooks each of the nine observable members to MemberChanged. A new observable member
        /// needs a line here and a matching line in the finalizer; without them, its edits would
        /// leave a stale m_configuration in place.
        /// </summary>
        private void Init()
        {
            ( ( INotifyChanges )m_executeAfter ).Changed += new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_extensionsToAssociate ).Changed += new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_filesToCopy ).Changed += new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_dllsToRegister ).Changed += new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_registryKeys ).Changed += new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_buttonCaptions ).Changed += new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_dialogMessages ).Changed += new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_dialogStrings ).Changed += new ChangedEventHandler( this.MemberChanged );
            ( ( INotifyChanges )m_programGroup ).Changed += new ChangedEventHandler( this.MemberChanged );
        }

        /// <summary>
        /// Default password to use when decrypting the contained files.
        /// </summary>
        /// <remarks>
        /// Can be changed by the user if ShowPasswordDialog is set.
        /// </remarks>
        public string DefaultPassword
        {
            get
            {
                return m_defaultPassword;
            }
            // Any assignment, even of the same value, goes through OnChanged. That drops the saved
            // configuration bytes, so the next write re-encodes the whole block.
            set
            {
                this.m_defaultPassword = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Default folder in which the contained will be unzipped.
        /// </summary>
        /// <remarks>
        /// Can be changed by the user if ShowDestinationDialog is set.
        /// </remarks>
        public string DefaultDestinationFolder
        {
            get
            {
                return m_defaultDestinationFolder;
            }
            // Stored with angle-bracket placeholders such as <TempFolder>. ReplaceNewVariables
            // turns them into % codes only when the configuration is encoded.
            set
            {
                this.m_defaultDestinationFolder = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Commands to execute after the contained have been unzipped.
        /// </summary>
        public StringList ExecuteAfter
        {
            // Only the list is exposed. Edits to it reach OnChanged through the Changed
            // subscription made in Init rather than through a setter.
            get
            {
                return m_executeAfter;
            }
        }

        /// <summary>
        /// Specifies how the module should behave if the unzipped file already exists.
        /// </summary>
        public ExistingFileBehavior ExistingFileBehavior
        {
            get
            {
                return m_existingFileBehavior;
            }
            // Rejects values outside the enum before storing. The value is written as a raw 16-bit
            // word, and ReadConfiguration accepts only 0 through 3 when loading.
            set
            {
                if ( !Enum.IsDefined( typeof( ExistingFileBehavior ), value ) )
                    throw new ArgumentException( "Unknown enumeration value.", "value" );

                m_existingFileBehavior = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Extensions which are to be associated with the application the module extracted.
        /// </summary>
        public ExtensionAssociationList ExtensionsToAssociate
        {
            get
            {
                return m_extensionsToAssociate;
            }
        }

        /// <summary>
        /// Files which are to be copied after the contained have been unzipped.
        /// </summary>
        public FileCopyList FilesToCopy
        {
            get
            {
                return m_filesToCopy;
            }
        }

        /// <summary>
        /// DLLs which are to be registered after the contained have been unzipped.
        /// </summary>
        public StringList DllsToRegister
        {
            get
            {
                return m_dllsToRegister;
            }
        }

        /// <summary>
        /// Icon of the module
        /// </summary>
        /// <remarks>
        /// If storage is attached to a source module that is not a Sfx Module, 
        /// the property is to default.
        /// </remarks>
        public Icon Icon
        {
            // Null unless the caller sets it; loading a module never fills this field.
            get
            {
                return m_icon;
            }
            // Null clears the icon, so WriteSfxPrefix leaves the module's own icon bytes alone.
            // Any other icon must already be 32 by 32. It is redrawn into a new 32 by 32 bitmap
            // and wrapped in a fresh Icon from that bitmap's handle, so the stored object is not
            // the one passed in.
            set
            {
                if ( value == null )
                    m_icon = null;
                else
                {
                    if ( ( value.Width != 32 ) || ( value.Height != 32 ) )
                        throw new ArgumentException( "The icon size must be 32 by 32.", "Icon" );

                    m_icon = Icon.FromHandle( ( new Bitmap( value.ToBitmap(), 32, 32 ) ).GetHicon() );
                }

                OnChanged();
            }
        }

        /// <summary>
        /// Property indicating if the contained will be deleted after being unzipped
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
        ///Properties of the program group in which the contained executable will be added
        /// </summary>
        public ProgramGroup ProgramGroup
        {
            get
            {
                return m_programGroup;
            }
        }

        /// <summary>
        /// Registry key to set after unzipping the contained, if any
        /// </summary>
        public RegistryKeyList RegistryKeys
        {
            get
            {
                return m_registryKeys;
            }
        }

        /// <summary>
        /// Captions to use on displayed dialog box buttons.
        /// </summary>
        public ButtonCaptionList ButtonCaptions
        {
            get
            {
                return m_buttonCaptions;
            }
        }

        /// <summary>
        /// Messages to display to the user.
        /// </summary>
        public DialogMessageList DialogMessages
        {
            get
            {
                return m_dialogMessages;
            }
        }

        /// <summary>
        /// Strings used in the dialogs displayed by the module.
        /// </summary>
        public DialogStringList DialogStrings
        {
            get
            {
                return m_dialogStrings;
            }
        }

        /// <summary>
        /// Chooses between the two configuration signatures, and between Unicode and
        /// Encoding.Default for every string. Loading a module sets it from the signature found.
        /// The setter does not call OnChanged, so changing only this flag keeps a saved
        /// configuration, and WriteSfxPrefix then copies the original bytes unchanged.
        /// </summary>
        public bool WriteConfigurationStringsAsUnicode
        {
            get
            {
                return m_writeUnicodeStrings;
            }
            set
            {
                m_writeUnicodeStrings = value;
            }
        }

        /// <summary>
        /// Validates the module, loads its trailing configuration into the properties and hands the
        /// truncated module to the base class. The version is read right after the signature
        /// search, so the search must leave moduleStream positioned past the signature. The
        /// position after the version is taken as the end of the executable. Any exception
        /// propagates before the base method runs, but m_keepConfig is reset either way.
        /// </summary>
        protected override void SetInternalSourceModule( MemoryFile sourceModule )
        {
            try
            {
                using ( Stream moduleStream = sourceModule.OpenRead() )
                {
                    if ( !IsXceedSfx( moduleStream, sourceModule.Size ) )
                        throw new InvalidSfxModuleException( "This module is not recognized as an Xceed Sfx Module." );

                    // The four version bytes are big-endian. For bytes 10 01 03 00 the value is
                    // 0x10010300. Its top byte 0x10 passes the first test, and masking with
                    // VersionMask leaves 0x00010300, the only value allowed by MinimumVersion and
                    // MaximumVersion.
                    int moduleVersion = GetXceedSfxVersion( moduleStream );
                    if ( ( ( moduleVersion & 0xFF000000 ) != 0x10000000 ) && ( ( moduleVersion & 0xFF000000 ) != 0x20000000 ) )
                        throw new InvalidSfxModuleException( "This module is not recognized as an Xceed Sfx Module." );

                    moduleVersion &= XceedSfxPrefix.VersionMask;
                    if ( (moduleVersion < XceedSfxPrefix.MinimumVersion) 
                        || (moduleVersion > XceedSfxPrefix.MaximumVersion ) )
                        throw new InvalidSfxModuleException( "The version of this Xceed Sfx Module is not supported." );

                    m_configVersion = moduleVersion;
                    // Everything from this position to the end of the file is treated as
                    // configuration. A module with no extra bytes keeps the properties at their
                    // current values and leaves m_configuration untouched here.
                    long moduleSize = moduleStream.Position;

                    //check if there's configuration in the module
                    if ( moduleSize < sourceModule.Size )
                    {
                        // Set before reading so that the Changed events raised while
                        // ReadConfiguration fills the lists do not null out m_configuration.
                        // ReadConfiguration assigns m_configuration before it populates anything.
                        m_keepConfig = true;
                        ReadConfiguration( moduleStream, sourceModule.Size - moduleSize );
                    }

                    //strip the config if present
                    moduleStream.SetLength( moduleSize );
                }
                // The base class receives sourceModule after its configuration bytes have been cut
                // off, so WriteSfxPrefix can append a new block to it.
                base.SetInternalSourceModule( sourceModule );
            }
            finally
            {
                // Reset even on failure, so that later property edits go back to discarding the
                // saved configuration.
                m_keepConfig = false;
            }
        }
        
        /// <summary>
        /// Writes the module followed by its configuration. With an icon set, a patched copy of the
        /// module is written instead, and the original is put back afterwards. If m_configuration
        /// still holds the bytes read at load time (nothing has changed since), they are copied
        /// verbatim. Otherwise every field is encoded anew in the order ReadConfiguration expects.
        /// </summary>
        protected internal override void WriteSfxPrefix( Stream stream )
        {
            MemoryFile originalSourceModule = null;

            // The patch goes into a copy, so the stored module keeps its original icon and can
            // later be patched again with a different one.
            if ( m_icon != null )
            {
                originalSourceModule = m_sourceModule;
                m_sourceModule = new MemoryFile();
                originalSourceModule.CopyTo( m_sourceModule, true );

                MemoryStream wrkStream = new MemoryStream();
                try
                {
                    m_icon.Save( wrkStream );
                }
                finally
                {
                    wrkStream.Close();
                }

                // ToArray still works on a MemoryStream after Close, so the saved icon bytes are
                // taken once the stream is closed.
                byte[] iconBytes = wrkStream.ToArray();
                // Only an icon file of exactly 766 bytes is patched; any other size writes the
                // module with its existing icon. Byte 42 is changed before the 24-byte pattern at
                // offset 22 is copied, so the search pattern carries the modified byte.
                if ( iconBytes.Length == 766 )
                {
                    iconBytes[42] = 0x80;

                    byte[] pattern = new byte[24];
                    Array.Copy( iconBytes, 22, pattern, 0, pattern.Length );

                    // Stays -1 when the pattern is not found, and then no bytes are written. On a
                    // match, the position read after Find is where the remaining icon bytes are
                    // written.
                    long foundPosition = -1;
                    using ( Stream sourceStream = m_sourceModule.OpenRead() )
                    {
                        StreamSearcher searcher = new StreamSearcher( sourceStream );
                        if ( searcher.Find( pattern ) )
                            foundPosition = sourceStream.Position;
                    }

                    if ( foundPosition != -1 )
                    {
                        using ( Stream moduleStream = m_sourceModule.OpenWrite(false) )
                        {
                            moduleStream.Seek( foundPosition, SeekOrigin.Begin );
                            // Writes icon bytes 46 through 765, 720 bytes in all, starting at the
                            // position recorded after the match.
                            moduleStream.Write( iconBytes, 22 + pattern.Length, iconBytes.Length - 22 - pattern.Length );
                        }
                    }
                }
            }

            //base stream copying
            base.WriteSfxPrefix( stream );

            // Deletes the temporary patched copy and restores the original module, so the next
            // write starts again from the unpatched bytes.
            if ( originalSourceModule != null )
            {
                m_sourceModule.Delete();
                m_sourceModule = originalSourceModule;
            }

            //now write or copy the configuration
            if ( m_configuration == null )
            {
                //write
                BinaryWriter writer = new BinaryWriter( new TransientStream( stream ) );
                try
                {
                    WriteConfigSignature( writer, m_writeUnicodeStrings );

                    // Starting key for the rolling encoding, shared with ReadConfiguration. Every
                    // encoded item advances the key, so an item added, removed or reordered here
                    // must be mirrored there, or every later field decodes wrongly.
                    ushort key = 15510;

                    //boolean first to align struct to 4 bytes boundaries
                    WriteEncodedBoolean( writer, m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.DestinationFolder].Length > 0, ref key );
                    // These eight flags, starting with the one written just before, record whether
                    // each message is non-empty. ReadConfiguration reads them only to advance the
                    // key; the messages themselves are loaded later.
                    WriteEncodedBoolean( writer, m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Progress].Length > 0, ref key );
                    WriteEncodedBoolean( writer, m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Password].Length > 0, ref key );
                    WriteEncodedBoolean( writer, m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.CreateFolder].Length > 0, ref key );
                    WriteEncodedBoolean( writer, m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Success].Length > 0, ref key );
                    WriteEncodedBoolean( writer, m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Error].Length > 0, ref key );
                    WriteEncodedBoolean( writer, m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.ErrorCreatingFolder].Length > 0, ref key );
                    WriteEncodedBoolean( writer, m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Introduction].Length > 0, ref key );

                    //Button Captions
                    for ( int i = 0; i <= (int)Buttons.Refuse; ++i )
                    {
                        // Writes one caption for each Buttons value from 0 up to Refuse, so the
                        // enum's numeric order fixes the layout. The Agree and Refuse captions are
                        // written again near the end of the block.
                        WriteEncodedString( writer, m_buttonCaptions[(Buttons)i], this.m_writeUnicodeStrings, ref key );
                    }

                    //DefaultPassword
                    WriteEncodedString( writer, m_defaultPassword, this.m_writeUnicodeStrings, ref key );

                    //ExistingFileBehavior
                    WriteEncodedWord( writer, ( ushort )m_existingFileBehavior, ref key );

                    //DefaultDestinationFolder
                    WriteEncodedString( writer, ReplaceNewVariables( m_defaultDestinationFolder ), this.m_writeUnicodeStrings, ref key );

                    //obsolete
                    WriteEncodedString( writer, string.Empty, this.m_writeUnicodeStrings, ref key );

                    //ExecuteAfter + FilesToCopy + DllsToRegister + RegistryKeys
                    string commandString = string.Empty;
                    // Builds one text field that holds copy, register, registry and plain
                    // commands, one per line. Lines are joined by CRLF with no trailing separator.
                    // For a copy of a.txt to b.txt and one DLL x.dll, the text is #Ca.txt|b.txt,
                    // then CRLF, then #Rx.dll.
                    foreach ( FileCopy copy in m_filesToCopy )
                    {
                        if ( commandString.Length > 0 )
                            commandString += "\r\n";
                        commandString += "#C" + copy.SourceFileName + "|" + copy.DestinationFileName;
                    }
                    foreach ( string dll in m_dllsToRegister )
                    {
                        if ( commandString.Length > 0 )
                            commandString += "\r\n";
                        commandString += "#R" + dll;
                    }
                    foreach ( RegistryKey key2 in m_registryKeys )
                    {
                        if ( commandString.Length > 0 )
                            commandString += "\r\n";
                        string newLine = "#K" + key2.KeyName + "|" + key2.ValueName + "|";
                        // An int value is written in decimal. A byte array is written as X
                        // followed by a quoted run of \x escapes, each byte in three hexadecimal
                        // digits, so {1, 255} becomes X"\x001\x0FF". Any other value is written as
                        // its ToString in quotes.
                        if ( key2.Value is int )
                            newLine += ((int)key2.Value).ToString();
                        else if ( key2.Value is byte[] )
                        {
                            newLine += "X\"";
                            foreach ( byte data in ( byte[] )key2.Value )
                                newLine += @"\x" + data.ToString( "X3" );
                            newLine += "\"";
                        }
                        else
                            newLine += "\"" + key2.Value.ToString() + "\"";

                        commandString += newLine;
                    }
                    // ExecuteAfter lines go last and carry no prefix. ReadConfiguration treats any
                    // line without a recognized # code as an ExecuteAfter command.
                    foreach ( string cmd in m_executeAfter )
                    {
                        if ( commandString.Length > 0 )
                            commandString += "\r\n";
                        commandString += cmd;
                    }
                    // ReplaceNewVariables turns placeholders back into their two-character % codes
                    // before encoding. It applies to the whole command text, including the file
                    // and registry entries.
                    WriteEncodedString( writer, ReplaceNewVariables( commandString ), this.m_writeUnicodeStrings, ref key );

                    //DialogMessages.DestinationFolder
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.DestinationFolder] ), this.m_writeUnicodeStrings, ref key );

                    //DialogMessages.Password
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Password] ), this.m_writeUnicodeStrings, ref key );

                    //DialogMessages.InsertLastDisk
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.InsertLastDisk] ), this.m_writeUnicodeStrings, ref key );

                    //DialogMessages.InsertDisk
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.InsertDisk] ), this.m_writeUnicodeStrings, ref key );

                    //DialogMessages.AbortUnzip
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.AbortUnzip] ), this.m_writeUnicodeStrings, ref key );

                    //DialogMessages.CreateFolder
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.CreateFolder] ), this.m_writeUnicodeStrings, ref key );

                    //DialogMessages.Overwrite
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Overwrite] ), this.m_writeUnicodeStrings, ref key );

                    //DialogMessages.Progress
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Progress] ), this.m_writeUnicodeStrings, ref key );

                    //DialogStrings.ProgressBar
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogStrings[WelmeVio.Data.Zip.Sfx.DialogStrings.ProgressBar] ), this.m_writeUnicodeStrings, ref key );

                    //DialogStrings.Title
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogStrings[WelmeVio.Data.Zip.Sfx.DialogStrings.Title] ), this.m_writeUnicodeStrings, ref key );

                    //DialogStrings.CurrentFolder
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogStrings[WelmeVio.Data.Zip.Sfx.DialogStrings.CurrentFolder] ), this.m_writeUnicodeStrings, ref key );

                    //DialogStrings.ShareNameDialogString
                    WriteEncodedString( writer, ShareNameDialogString, this.m_writeUnicodeStrings, ref key );

                    //DialogStrings.NetworkDialogString
                    WriteEncodedString( writer, NetworkDialogString, this.m_writeUnicodeStrings, ref key );

                    //DialogStrings.BrowseButtonText (obsolete) 
                    WriteEncodedString( writer, TrialTitle, this.m_writeUnicodeStrings, ref key );

                    //DialogMessages.Success
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Success] ), this.m_writeUnicodeStrings, ref key );

                    //DialogMessages.Error
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Error] ), this.m_writeUnicodeStrings, ref key );

                    //DialogMessages.ErrorCreatingFolder
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.ErrorCreatingFolder] ), this.m_writeUnicodeStrings, ref key );

                    //DialogMessages.Introduction
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Introduction] ), this.m_writeUnicodeStrings, ref key );

                    //DialogStrings.TrialTitle (obsolete)
                    WriteEncodedString( writer, TrialTitle, this.m_writeUnicodeStrings, ref key );

                    //ProgramGroup.Title
                    WriteEncodedString( writer, ReplaceNewVariables( m_programGroup.Title ), this.m_writeUnicodeStrings, ref key );

                    //ProgramGroup.Items
                    string programsString = string.Empty;
                    // Items are written as FileToOpen|Description, one per line. Neither field may
                    // contain |, because ReadConfiguration requires exactly two pieces per line.
                    foreach ( ProgramGroupItem item in m_programGroup.Items )
                    {
                        if ( programsString.Length > 0 )
                            programsString += "\r\n";
                        programsString += item.FileToOpen + "|" + item.Description;
                    }
                    WriteEncodedString( writer, ReplaceNewVariables( programsString ), this.m_writeUnicodeStrings, ref key );

                    //extensions to associate
                    string extensionsString = string.Empty;
                    // Each association becomes Extension|Application|Description. The reader
                    // requires exactly three pieces per line, so none of the fields may contain |.
                    foreach ( ExtensionAssociation assoc in m_extensionsToAssociate )
                    {
                        if ( extensionsString.Length > 0 )
                            extensionsString += "\r\n";
                        extensionsString += assoc.Extension + "|" + assoc.Application + "|" + assoc.Description;
                    }
                    WriteEncodedString( writer, ReplaceNewVariables( extensionsString ), this.m_writeUnicodeStrings, ref key );

                    //DeleteUnzippedFiles
                    WriteEncodedBoolean( writer, m_deleteUnzippedFiles, ref key );

                    //DialogBox.License
                    WriteEncodedString( writer, ReplaceNewVariables( m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.License] ), this.m_writeUnicodeStrings, ref key );

                    //DialogBox.ShowLicense
                    WriteEncodedBoolean( writer, m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.License].Length > 0, ref key );

                    //DialogBox.LicenseAgree
                    WriteEncodedString( writer, m_buttonCaptions[Buttons.Agree], this.m_writeUnicodeStrings, ref key );

                    //DialogBox.LicenseRefuse
                    WriteEncodedString( writer, m_buttonCaptions[Buttons.Refuse], this.m_writeUnicodeStrings, ref key );

                    //obsolete
                    WriteEncodedWord( writer, 0, ref key );
                    // Together with the word written just before, these four zero words and the
                    // false flag fill slots that ReadConfiguration reads and ignores. They still
                    // advance the key.
                    WriteEncodedWord( writer, 0, ref key );
                    WriteEncodedWord( writer, 0, ref key );
                    WriteEncodedWord( writer, 0, ref key );
                    WriteEncodedBoolean( writer, false, ref key );
                }
                finally
                {
                    writer.Close();
                }
            }
            else
            {
                //original
                using ( Stream sourceStream = m_configuration.OpenRead() )
                    StreamCopy.Copy( sourceStream, stream, m_configuration.Size );
            }
        }

        /// <summary>
        /// Any edit invalidates the stored configuration bytes, so WriteSfxPrefix regenerates them.
        /// The one exception is while SetInternalSourceModule has m_keepConfig set during loading.
        /// </summary>
        protected override void OnChanged()
        {
            if ( !m_keepConfig )
            {
                m_configuration = null;
            }

            base.OnChanged();
        }

        /// <summary>
        /// Searches the prefix for SfxSignature through a WindowStream bounded by 0 and maxSize.
        /// SetInternalSourceModule relies on this search to leave prefix positioned for the version
        /// read that follows.
        /// </summary>
        internal static bool IsXceedSfx( Stream prefix, long maxSize )
        {
            using ( Stream wrkStream = new WindowStream( new TransientStream( prefix ), 0, maxSize ) )
            {
                StreamSearcher searcher = new StreamSearcher( wrkStream );
                return searcher.Find( SfxSignature );
            }
        }

        /// <summary>
        /// Reads exactly four bytes, looping because Read may return fewer than requested, and
        /// combines them most significant byte first. Throws EndOfStreamException if the stream
        /// ends before all four arrive.
        /// </summary>
        internal static int GetXceedSfxVersion( Stream prefix )
        {
            byte[] versionBytes = new byte[4];
            int totalRead = 0;
            while ( totalRead < 4 )
            {
                int read = prefix.Read( versionBytes, totalRead, versionBytes.Length - totalRead );
                if ( read == 0 )
                    throw new EndOfStreamException( "Premature end of stream reached." );
                totalRead += read;
            }

            return versionBytes[3] + ( versionBytes[2] << 8 ) + ( versionBytes[1] << 16 ) + ( versionBytes[0] << 24 );
        }

        /// <summary>
        /// Copies size bytes from the current position into a new MemoryFile kept as
        /// m_configuration, then decodes that copy field by field into the properties. Field order
        /// and key updates mirror WriteSfxPrefix, except that the slot written there as an empty
        /// string is read here as one ExecuteAfter command. A malformed field throws
        /// InvalidSfxModuleException, and properties already assigned keep their new values.
        /// </summary>
        private void ReadConfiguration( Stream moduleStream, long size )
        {
            // Configurations larger than int.MaxValue bytes are rejected before any copying.
            if ( size > int.MaxValue )
                throw new OverflowException( "Cannot handle configurations bigger than 2 gigs." );
            MemoryFile wrkFile = new MemoryFile();
            if ( !wrkFile.Exists )
                wrkFile.Create();
            using ( Stream wrkStream = wrkFile.OpenWrite( true ) )
            {
                StreamCopy.Copy( moduleStream, wrkStream, size );
            }
            m_configuration = wrkFile;
            BinaryReader reader = new BinaryReader( m_configuration.OpenRead() );

            try
            {
                bool readUnicodeStrings;
                ReadConfigSignature( reader, out readUnicodeStrings );
                // The flag follows the signature found, so the module is written back in the same
                // string format unless the caller changes it.
                this.m_writeUnicodeStrings = readUnicodeStrings;

                //boolean first to align struct to 4 bytes boundaries
                ushort key = 15510;
                // These flags are not stored. WriteSfxPrefix recomputes each one from whether its
                // message is empty.
                ReadEncodedBoolean( reader, ref key );
                ReadEncodedBoolean( reader, ref key );
                ReadEncodedBoolean( reader, ref key );
                ReadEncodedBoolean( reader, ref key );
                ReadEncodedBoolean( reader, ref key );
                ReadEncodedBoolean( reader, ref key );
                ReadEncodedBoolean( reader, ref key );
                ReadEncodedBoolean( reader, ref key );

                //Button Captions
                for ( int i = 0; i <= (int)Buttons.Refuse; ++i )
                {
                    m_buttonCaptions[(Buttons)i] = ReadEncodedString( reader, XceedSfxPrefix.MaximumCaptionSize, readUnicodeStrings, ref key );
                }

                //DefaultPassword
                ReadEncodedString( reader, XceedSfxPrefix.MaximumPasswordSize, readUnicodeStrings, ref key );

                //ExistingFileBehavior
                ushort behavior = ReadEncodedWord( reader, ref key );
                // A behavior word above 3 is rejected, so the cast below is reached only for 0
                // through 3.
                if ( behavior < 0 || behavior > 3 )
                    throw new InvalidSfxModuleException( XceedSfxPrefix.InvalidSfxConfigMessage );

                m_existingFileBehavior = ( ExistingFileBehavior )behavior;

                //DefaultDestinationFolder
                string strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumFileNameSize, readUnicodeStrings, ref key );
                m_defaultDestinationFolder = ReplaceOldVariables( strValue, false );

                //ExecuteAfter
                m_executeAfter.Clear();
                m_filesToCopy.Clear();
                m_dllsToRegister.Clear();
                m_registryKeys.Clear();
                // This slot holds a single command line, stored apart from the combined command
                // text and limited to MaximumFileNameSize bytes. A non-empty value becomes the
                // first ExecuteAfter entry.
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumFileNameSize, readUnicodeStrings, ref key );
                if ( strValue.Length > 0 )
                    m_executeAfter.Add( ReplaceOldVariables( strValue, false ) );

                //ExecuteAfter+ FilesToCopy + DllsToRegister + RegistryKeys
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumMessageSize, readUnicodeStrings, ref key );
                // Each line is sorted by its first two characters. #C, #R and #K, in either case,
                // go to FilesToCopy, DllsToRegister and RegistryKeys. Anything else is kept as an
                // ExecuteAfter command, including a lone #, a # with an unknown letter, and a code
                // with nothing after it.
                StringList commands = new StringList( ReplaceOldVariables( strValue, false ) );
                foreach ( string cmd in commands )
                {
                    if ( cmd.Length > 0 )
                    {
                        bool isExecuteAfter = true;
                        if ( cmd[0] == '#' && cmd.Length > 1 )
                        {
                            string content = cmd.Substring( 2, cmd.Length - 2 );
                            if ( content != null && content.Length > 0 )
                            {
                                switch ( cmd[1] )
                                {
                                    case 'C':
                                    case 'c':
                                    {
                                        // A #C line must split into exactly a source and a
                                        // destination; a second | makes the whole configuration
                                        // invalid.
                                        string[] pieces = content.Split( '|' );
                                        if ( pieces.Length != 2 )
                                            throw new InvalidSfxModuleException( XceedSfxPrefix.InvalidSfxConfigMessage );
                                        m_filesToCopy.Add( pieces[0], pieces[1] );
                                        isExecuteAfter = false;
                                        break;
                                    }
                                    case 'R':
                                    case 'r':
                                    {
                                        m_dllsToRegister.Add( content );
                                        isExecuteAfter = false;
                                        break;
                                    }
                                    case 'K':
                                    case 'k':
                                    {
                                        string[] pieces = content.Split( '|' );
                                        object value = null;
                                        if ( pieces.Length != 3 )
                                            throw new InvalidSfxModuleException( XceedSfxPrefix.InvalidSfxConfigMessage );

                                        // A third field that is empty or starts with a quote is
                                        // taken as a string; it must end with a quote, and both
                                        // quotes are stripped. Any other third field must parse as
                                        // an int. So ...|Name|"x" gives the string x and
                                        // ...|Name|5 gives the int 5.
                                        if ( pieces[2].Length == 0 || pieces[2].StartsWith( "\"" ) )
                                        {
                                            if ( !pieces[2].EndsWith( "\"" ) )
                                                throw new InvalidSfxModuleException( XceedSfxPrefix.InvalidSfxConfigMessage );
                                            value = pieces[2].Substring( 1, pieces[2].Length - 2 );
                                        }
                                        else
                                        {
                                            try
                                            {
                                                value = int.Parse( pieces[2] );
                                            }
                                            catch
                                            {
                                                throw new InvalidSfxModuleException( XceedSfxPrefix.InvalidSfxConfigMessage );
                                            }
                                        }
                                        m_registryKeys.Add( pieces[0], pieces[1], value );
                                        isExecuteAfter = false;
                                        break;
                                    }
                                }
                            }
                        }
                        if ( isExecuteAfter )
                            m_executeAfter.Add( cmd );
                    }
                }

                //DialogMessages.DestinationFolder
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumStringSize, readUnicodeStrings, ref key );
                m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.DestinationFolder] = ReplaceOldVariables( strValue, false );

                //DialogMessages.Password
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumStringSize, readUnicodeStrings, ref key );
                m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Password] = ReplaceOldVariables( strValue, false );

                //DialogMessages.InsertLastDisk
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumStringSize, readUnicodeStrings, ref key );
                m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.InsertLastDisk] = ReplaceOldVariables( strValue, false );

                //DialogMessages.InsertDisk
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumStringSize, readUnicodeStrings, ref key );
                // InsertDisk and Error are converted with allowNumbers set, so in them %e and %n
                // become <ErrorNumber> and <DiskNumber>. In every other field %e becomes
                // <SfxFolder> and %n stays as it is.
                m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.InsertDisk] = ReplaceOldVariables( strValue, true );

                //DialogMessages.AbortUnzip
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumStringSize, readUnicodeStrings, ref key );
                m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.AbortUnzip] = ReplaceOldVariables( strValue, false );

                //DialogMessages.CreateFolder
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumStringSize, readUnicodeStrings, ref key );
                m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.CreateFolder] = ReplaceOldVariables( strValue, false );

                //DialogMessages.Overwrite
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumStringSize, readUnicodeStrings, ref key );
                m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Overwrite] = ReplaceOldVariables( strValue, false );

                //DialogMessages.Progress
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumStringSize, readUnicodeStrings, ref key );
                m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Progress] = ReplaceOldVariables( strValue, false );

                //DialogStrings.ProgressBar
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumStringSize, readUnicodeStrings, ref key );
                m_dialogStrings[WelmeVio.Data.Zip.Sfx.DialogStrings.ProgressBar] = ReplaceOldVariables( strValue, false );

                //DialogStrings.Title
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumTitleSize, readUnicodeStrings, ref key );
                m_dialogStrings[WelmeVio.Data.Zip.Sfx.DialogStrings.Title] = ReplaceOldVariables( strValue, false );

                //DialogStrings.CurrentFolder
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumStringSize, readUnicodeStrings, ref key );
                m_dialogStrings[WelmeVio.Data.Zip.Sfx.DialogStrings.CurrentFolder] = ReplaceOldVariables( strValue, false );

                //DialogStrings.ShareNameDialogString
                ReadEncodedString( reader, XceedSfxPrefix.MaximumStringSize, readUnicodeStrings, ref key );

                //DialogStrings.NetworkDialogString (obsolete)
                ReadEncodedString( reader, XceedSfxPrefix.MaximumStringSize, readUnicodeStrings, ref key );

                //DialogStrings.BrowseButtonText (obsolete)
                m_trialTitle = ReadEncodedString( reader, XceedSfxPrefix.MaximumTitleSize, readUnicodeStrings, ref key );

                //DialogMessages.Success
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumMessageSize, readUnicodeStrings, ref key );
                m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Success] = ReplaceOldVariables( strValue, false );

                //DialogMessages.Error
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumMessageSize, readUnicodeStrings, ref key );
                m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Error] = ReplaceOldVariables( strValue, true );

                //DialogMessages.ErrorCreatingFolder
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumMessageSize, readUnicodeStrings, ref key );
                m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.ErrorCreatingFolder] = ReplaceOldVariables( strValue, false );

                //DialogMessages.Introduction
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumMessageSize, readUnicodeStrings, ref key );
                m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.Introduction] = ReplaceOldVariables( strValue, false );

                //DialogMessages.TrialMessage (obsolete)
                m_trialMessage = ReadEncodedString( reader, XceedSfxPrefix.MaximumMessageSize, readUnicodeStrings, ref key );

                //ProgramGroup.Items
                m_programGroup.Items.Clear();
                // The program group title comes before its items, matching the write order.
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumTitleSize, readUnicodeStrings, ref key );
                m_programGroup.Title = ReplaceOldVariables( strValue, false );

                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumMessageSize, readUnicodeStrings, ref key );
                // Each item line must split into exactly two pieces. The line is written as
                // FileToOpen|Description, and the second piece is passed to Add first.
                commands = new StringList( ReplaceOldVariables( strValue, false ) );
                foreach ( string program in commands )
                {
                    string[] pieces = program.Split( '|' );
                    if ( pieces == null || pieces.Length != 2 )
                        throw new InvalidSfxModuleException( XceedSfxPrefix.InvalidSfxConfigMessage );
                    m_programGroup.Items.Add( pieces[1], pieces[0] );
                }


                //extensions to associate
                m_extensionsToAssociate.Clear();
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumMessageSize, readUnicodeStrings, ref key );
                commands = new StringList( ReplaceOldVariables( strValue, false ) );
                foreach ( string extension in commands )
                {
                    string[] pieces = extension.Split( '|' );
                    if ( pieces == null || pieces.Length != 3 )
                        throw new InvalidSfxModuleException( XceedSfxPrefix.InvalidSfxConfigMessage );
                    m_extensionsToAssociate.Add( pieces[0], pieces[1], pieces[2] );
                }

                //DeleteUnzippedFiles
                m_deleteUnzippedFiles = ReadEncodedBoolean( reader, ref key );

                // Read the license.
                strValue = ReadEncodedString( reader, XceedSfxPrefix.MaximumLicenseSize, readUnicodeStrings, ref key );
                m_dialogMessages[WelmeVio.Data.Zip.Sfx.DialogMessages.License] = ReplaceOldVariables( strValue, false );

                // Read the ShowLicense flag
                ReadEncodedBoolean( reader, ref key );

                // Assigned after the caption loop, so these values replace any earlier ones stored
                // for the same buttons.
                m_buttonCaptions[Buttons.Agree] = ReadEncodedString( reader, XceedSfxPrefix.MaximumCaptionSize, readUnicodeStrings, ref key );
                m_buttonCaptions[Buttons.Refuse] = ReadEncodedString( reader, XceedSfxPrefix.MaximumCaptionSize, readUnicodeStrings, ref key );

                //obsolete
                ReadEncodedWord( reader, ref key );
                ReadEncodedWord( reader, ref key );
                ReadEncodedWord( reader, ref key );
                ReadEncodedWord( reader, ref key );
                ReadEncodedBoolean( reader, ref key );
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Handler that Init attaches to every observable member; it funnels their Changed events
        /// into OnChanged.
        /// </summary>
        private void MemberChanged( object sender, EventArgs e )
        {
            OnChanged();
        }

        /// <summary>
        /// Reads the signature byte by byte and compares against both known signatures at once. If
        /// the six-byte one has fully matched and the eight-byte one has already failed, it stops
        /// after six bytes and reports non-Unicode. If all eight bytes match the longer one, it
        /// reports Unicode. It throws as soon as neither signature can still match, so on success
        /// the reader sits just past the signature.
        /// </summary>
        private static void ReadConfigSignature( BinaryReader reader, out bool readUnicodeStrings )
        {
            bool matchesFirst = true;
            bool matchesSecond = true;
            for ( int readerIndex = 0, first = ConfigSignature.Length, second = ConfigSignatureV2.Length; readerIndex < second; ++readerIndex )
            {
                if ( ( readerIndex == first ) && matchesFirst && !matchesSecond )
                    break;

                byte readByte = reader.ReadByte();

                if ( readByte != ConfigSignatureV2[readerIndex] )
                    matchesSecond = false;
                if ( readerIndex < first && readByte != ConfigSignature[readerIndex] )
                    matchesFirst = false;

                if ( !matchesFirst && !matchesSecond )
                    throw new InvalidSfxModuleException( XceedSfxPrefix.InvalidSfxConfigMessage );
            }

            readUnicodeStrings = matchesSecond;
        }

        /// <summary>
        /// Writes the eight-byte signature for Unicode strings or the six-byte one otherwise.
        /// ReadConfigSignature uses this choice to restore WriteConfigurationStringsAsUnicode.
        /// </summary>
        private static void WriteConfigSignature( BinaryWriter writer, bool writeUnicodeStrings )
        {
            byte[] signature;
            if ( writeUnicodeStrings )
                signature = XceedSfxPrefix.ConfigSignatureV2;
            else
                signature = XceedSfxPrefix.ConfigSignature;
            writer.Write( signature, 0, signature.Length );
        }

        /// <summary>
        /// Decodes a length word, then the string bytes two at a time. The length is a byte count
        /// and is rejected above maxLength. An odd length still reads a whole final word: a size of
        /// 5 reads three words (6 bytes) and decodes only the first 5. The key rotates left by 1
        /// after the length and by 2 after each word, exactly as WriteEncodedString advances it.
        /// </summary>
        private static string ReadEncodedString( BinaryReader reader, int maxLength, bool readAsUnicode, ref ushort key )
        {
            // read size (encoded)
            ushort size = reader.ReadUInt16();
            // Rotating left by 11 undoes the rotate-left by 5 in WriteEncodedString, since 5 + 11
            // = 16. The XOR with the same key then restores the original size.
            size = ShiftAndEncode( size, 11, key );
            key = ShiftAndEncode( key, 1, 0 );
            if ( size > maxLength )
                throw new InvalidSfxModuleException( XceedSfxPrefix.InvalidSfxConfigMessage );

            // read string (encoded)
            int innerSize = ( ( ( int )size + 1 ) / 2 * 2 );
            byte[] buffer = new byte[innerSize];
            for ( int i = 0; i < innerSize; i += 2 )
            {
                ushort word = reader.ReadUInt16();
                word = ShiftAndEncode( word, 9, key );
                buffer[i] = ( byte )( word & 0xFF );
                buffer[i + 1] = ( byte )( word >> 8 );
                key = ShiftAndEncode( key, 2, 0 );
            }

            if ( !readAsUnicode )
                return Encoding.Default.GetString( buffer, 0, size );
            else
                return Encoding.Unicode.GetString( buffer, 0, size );
        }

        /// <summary>
        /// Encodes a length word, then the bytes in little-endian pairs, padding an odd final byte
        /// with zero. The size is Length for Encoding.Default and Length * 2 for Unicode, and the
        /// cast wraps above 65535. For "abc" without Unicode, size is 3 and the words are 'a' | 'b'
        /// &lt;&lt; 8, then 'c' alone. A null value throws at the Length access.
        /// </summary>
        private static void WriteEncodedString( BinaryWriter writer, string value, bool writeAsUnicode, ref ushort key )
        {
            byte[] buffer;
            ushort size;
            if ( !writeAsUnicode )
            {
                size = ( ushort )value.Length;
            }
            else
            {
                size = ( ushort )( value.Length * 2 );
            }

            // write size (encoded)
            writer.Write( EncodeAndShift( size, 5, key ) );
            key = ShiftAndEncode( key, 1, 0 );

            // write string (encoded)
            if ( !writeAsUnicode )
            {
                buffer = Encoding.Default.GetBytes( value );
            }
            else
            {
                buffer = Encoding.Unicode.GetBytes( value );
            }
            for ( int i = 0; i < size; i += 2 )
            {
                ushort word = buffer[i];
                if ( ( i + 1 ) < size )
                    word |= ( ushort )( buffer[i + 1] << 8 );
                // XORs with the key, then rotates left by 7; ReadEncodedString reverses this with
                // a rotate of 9.
                writer.Write( EncodeAndShift( word, 7, key ) );
                key = ShiftAndEncode( key, 2, 0 );
            }
        }

        /// <summary>
        /// Decodes one 16-bit value (rotate left 11, then XOR) and rotates the key left by 3. Used
        /// for numbers and, through ReadEncodedBoolean, for flags.
        /// </summary>
        private static ushort ReadEncodedWord( BinaryReader reader, ref ushort key )
        {
            ushort value = reader.ReadUInt16();
            value = ShiftAndEncode( value, 11, key );
            key = ShiftAndEncode( key, 3, 0 );
            return value;
        }

        /// <summary>
        /// Inverse of ReadEncodedWord: XOR, then rotate left 5, then the same 3-bit key rotation.
        /// With the starting key 0x3C96 and value 1, 1 ^ 0x3C96 = 0x3C97, which rotated left 5
        /// gives 0x92E7. Reading rotates 0x92E7 left 11 back to 0x3C97, and the XOR yields 1.
        /// </summary>
        private static void WriteEncodedWord( BinaryWriter writer, ushort value, ref ushort key )
        {
            writer.Write( EncodeAndShift( value, 5, key ) );
            key = ShiftAndEncode( key, 3, 0 );
        }

        /// <summary>
        /// Any nonzero decoded word counts as true, though WriteEncodedBoolean writes only 0 or 1.
        /// </summary>
        private static bool ReadEncodedBoolean( BinaryReader reader, ref ushort key )
        {
            ushort encoded = ReadEncodedWord( reader, ref key );
            return ( encoded != 0 );
        }

        private static void WriteEncodedBoolean( BinaryWriter writer, bool value, ref ushort key )
        {
            WriteEncodedWord( writer, value ? (ushort)1 : (ushort)0, ref key );
        }

        /// <summary>
        /// Rotates the value left by leftShift within 16 bits, then XORs with key. For example,
        /// 0x8001 rotated left by 1 gives 0x0003. With key 0 it is a pure rotation, which is how
        /// every caller advances the key.
        /// </summary>
        private static ushort ShiftAndEncode( ushort value, int leftShift, ushort key )
        {
            uint temp = value;
            temp = ( ( ( temp << leftShift ) | ( temp >> ( ( sizeof( ushort ) * 8 ) - leftShift ) ) ) & 0xFFFF );
            temp ^= key;
            return ( ushort )temp;
        }

        /// <summary>
        /// Applies the same rotation after the XOR instead of before it. Only the writers use it,
        /// and each writer's rotation adds with its reader's to 16, so each pair cancels.
        /// </summary>
        private static ushort EncodeAndShift( ushort value, int leftShift, ushort key )
        {
            uint temp = value;
            temp ^= key;
            temp = ( ( ( temp << leftShift ) | ( temp >> ( ( sizeof( ushort ) * 8 ) - leftShift ) ) ) & 0xFFFF );
            return ( ushort )temp;
        }

        /// <summary>
        /// Converts the module's two-character % codes into the angle-bracket placeholders used by
        /// the properties. With allowNumbers, %e and %n are replaced first, so no %e reaches the
        /// later &lt;SfxFolder&gt; replacement. For example, %t\setup becomes
        /// &lt;TempFolder&gt;\setup.
        /// </summary>
        private static string ReplaceOldVariables( string oldString, bool allowNumbers )
        {
            if ( allowNumbers )
            {
                oldString = oldString.Replace( "%e", "<ErrorNumber>" );
                oldString = oldString.Replace( "%n", "<DiskNumber>" );
            }
            oldString = oldString.Replace( "%f", "<DestinationFile>" );
            oldString = oldString.Replace( "%d", "<DestinationFolder>" );
            oldString = oldString.Replace( "%p", "<ProgramFilesFolder>" );
            oldString = oldString.Replace( "%r", "<RandomFolder>" );
            oldString = oldString.Replace( "%e", "<SfxFolder>" );
            oldString = oldString.Replace( "%v", "<SystemDrive>" );
            oldString = oldString.Replace( "%s", "<SystemFolder>" );
            oldString = oldString.Replace( "%t", "<TempFolder>" );
            oldString = oldString.Replace( "%w", "<WindowsFolder>" );
            return oldString;
        }

        /// <summary>
        /// Reverse mapping, applied to each string before encoding. Both &lt;ErrorNumber&gt; and
        /// &lt;SfxFolder&gt; are written as %e, and text matching no placeholder is left as it is.
        /// </summary>
        private static string ReplaceNewVariables( string oldString )
        {
            oldString = oldString.Replace( "<ErrorNumber>", "%e" );
            oldString = oldString.Replace( "<DiskNumber>", "%n" );
            oldString = oldString.Replace( "<DestinationFile>", "%f" );
            oldString = oldString.Replace( "<DestinationFolder>", "%d" );
            oldString = oldString.Replace( "<ProgramFilesFolder>", "%p" );
            oldString = oldString.Replace( "<RandomFolder>", "%r" );
            oldString = oldString.Replace( "<SfxFolder>", "%e" );
            oldString = oldString.Replace( "<SystemDrive>", "%v" );
            oldString = oldString.Replace( "<SystemFolder>", "%s" );
            oldString = oldString.Replace( "<TempFolder>", "%t" );
            oldString = oldString.Replace( "<WindowsFolder>", "%w" );
            return oldString;
        }

        /// <summary>
        /// Only version 0x00010300 is accepted after masking: minimum and maximum are equal, and
        /// VersionMask keeps the middle two bytes of the version word.
        /// </summary>
        const int MinimumVersion = 0x00010300;
        const int MaximumVersion = 0x00010300;
        const int VersionMask = 0x00FFFF00;

        const int UnicodeVersion = 0x00010300;

        // Constants to know the maximum size of each data
        const int MaximumPasswordSize = 80;
        /// <summary>
        /// These limits, including the password limit just before, are checked by ReadEncodedString
        /// against each field's decoded byte length. WriteEncodedString does not check them.
        /// </summary>
        const int MaximumFileNameSize = 255;
        const int MaximumCaptionSize = 30;
        const int MaximumStringSize = 256;
        const int MaximumMessageSize = 2000;
        const int MaximumLicenseSize = 8000;
        const int MaximumTitleSize = 100;

        // strings used for dialog box
        const string ShareNameDialogString = @"%s on '%c'";
        /// <summary>
        /// This value and the string just before are written as fixed values in their slots;
        /// ReadConfiguration reads those slots and discards them.
        /// </summary>
        const string NetworkDialogString = "Entire Network";
        // must be blank for Configuration object
        const string TrialTitle = "";
        const string TrialMessage = "";

        // exception strings
        const string InvalidSfxConfigMessage = "Invalid SFX configuration.";

        // variables
        private static readonly byte[] SfxSignature = { 0x14, 0xC9, 0x2B, 0x70, 0x5C, 0x45 };
        /// <summary>
        /// SfxSignature, declared just before, locates the module. ConfigSignature opens a
        /// configuration block with non-Unicode strings, and ConfigSignatureV2 opens one with
        /// Unicode strings.
        /// </summary>
        private static readonly byte[] ConfigSignature = { 0x9A, 0xAF, 0xB1, 0x8A, 0xAF, 0xAE };
        private static readonly byte[] ConfigSignatureV2 = { 0x9A, 0xAF, 0xB1, 0x9F, 0xFB, 0x8A, 0xAF, 0xAE };

        /// <summary>
        /// Raw configuration bytes as read from the module. The field is non-null only until the
        /// next change, and while it is non-null WriteSfxPrefix copies it verbatim instead of
        /// re-encoding.
        /// </summary>
        private MemoryFile m_configuration = null;
        /// <summary>
        /// True only inside SetInternalSourceModule while the configuration is being loaded.
        /// </summary>
        private bool m_keepConfig = false;
        private int m_configVersion;

        private string m_defaultPassword = string.Empty;
        private string m_defaultDestinationFolder = string.Empty;
        private StringList m_executeAfter = new StringList();
        private ExistingFileBehavior m_existingFileBehavior;
        private ExtensionAssociationList m_extensionsToAssociate = new ExtensionAssociationList();
        private FileCopyList m_filesToCopy = new FileCopyList();
        private Icon m_icon;
        private StringList m_dllsToRegister = new StringList();
        private bool m_deleteUnzippedFiles;
        private ProgramGroup m_programGroup = new ProgramGroup( string.Empty );
        private RegistryKeyList m_registryKeys = new RegistryKeyList();
        private ButtonCaptionList m_buttonCaptions = new ButtonCaptionList();
        private DialogMessageList m_dialogMessages = new DialogMessageList();
        private DialogStringList m_dialogStrings = new DialogStringList();
        /// <summary>
        /// Filled from obsolete slots on load but not written back; WriteSfxPrefix writes the empty
        /// TrialTitle constant in both slots instead.
        /// </summary>
        private string m_trialTitle = string.Empty;
        private string m_trialMessage = string.Empty;
        private bool m_writeUnicodeStrings;
    } //end of class XceedSfxPrefix

}
