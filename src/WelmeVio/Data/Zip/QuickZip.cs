using System;
using System.Collections.Generic;
using System.IO;

using WelmeVio.Data;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.FileSystem.Quick;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Zip.Sfx;
using WelmeVio.Data.Compression;


namespace WelmeVio.Data.Zip
{
	/// <summary>
	/// Class used for the common use zipping procedures. Throws a <see cref="QuickZipException">QuickZipException</see> if something is wrong.
	/// </summary>
	public static class QuickZip
    {
	    #region Class Variables

		/// <summary>
		/// Static state shared by every call, so the user data and callbacks it holds belong to
		/// whichever operation ran most recently; overlapping calls from several threads would
		/// overwrite each other.
		/// </summary>
		private static QuickZipCompression mg_quickZipCompression = new QuickZipCompression();
		/// <summary>
		/// Kept static so OnItemProgression can pass the callback's abort flag to the operation
		/// that is currently copying.
		/// </summary>
		private static MultipleItemListFolder mg_multipleItemListFolder;

		#endregion

		#region Delegates

		/// <summary>
		/// Delegate called for each group of bytes processed.
		/// </summary>
		public delegate void ByteProgressionCallback( string currentItemName, long currentItemBytesProcessed, long currentItemTotalBytes, byte currentItemPercent, long allFilesBytesProcessed, long allFilesTotalBytes, byte allFilesPercent, object userParams );

		/// <summary>
		/// Delegate called when a new disk is needed. Returns true to retry, false to abort.
		/// </summary>
		public delegate bool DiskRequiredCallback( string zipFileName, int diskNumber, object userParams );

		/// <summary>
		/// Delegate called for each item processed. Set abort to true to stop the operation.
		/// </summary>
		public delegate void ItemProgressionCallback( string currentItemName, long itemsProcessed, long totalItemsCount, byte totalItemsPercent, ref bool abort, object userParams );

		#endregion

        #region Public Operations

        #region GetContents

        #region Overloads

        /// <summary>
        /// Gets the contents of a zip file, a <see cref="QuickZipItem"/> is returned for each over a file that has been found.
        /// The recursive option is set to true and encryption password is set to string.empty which means an unencrypted zip file
        /// </summary>
		/// <param name="zipFileName">The complete path of the zip file to get the contents of.</param>
        /// <param name="fileMasks">The masks of the files to get the contents of within the zip file. If nothing is specified, the zip file's contents are all retrieved.</param>
        /// <returns>An array of <see cref="QuickZipItem"/>() being the contents of the zip file.</returns>
		public static QuickZipItem[] GetZipContents( string zipFileName, params string[] fileMasks )
		{
			return GetZipContents( zipFileName, string.Empty, true, fileMasks );
		}

        /// <summary>
        /// Gets the contents of a zip file, a <see cref="QuickZipItem"/> is returned for each over a file that has been found.
        /// The encryption password is set to string.empty which means an unencrypted zip file
        /// </summary>
		/// <param name="zipFileName">The complete path of the zip file to get the contents of.</param>
		/// <param name="recursive">True if you also want to add items within the zip file's subfolders.</param>
        /// <param name="fileMasks">The masks of the files to get the contents of within the zip file. If nothing is specified, the zip file's contents are all retrieved.</param>
        /// <returns>An array of <see cref="QuickZipItem"/>() being the contents of the zip file.</returns>
		public static QuickZipItem[] GetZipContents( string zipFileName, bool recursive, params string[] fileMasks )
		{
			return GetZipContents( zipFileName, string.Empty, recursive, fileMasks );
		}

        /// <summary>
        /// Gets the contents of a zip file, a <see cref="QuickZipItem"/> is returned for each over a file that has been found.
        /// </summary>
		/// <param name="zipFileName">The complete path of the zip file to get the contents of.</param>
		/// <param name="decryptionPassword">The decryption password. If an encryption password has been specified while zipping the files, you have to specify it here. If not, please specify string.Empty if there was no encryption.</param>
		/// <param name="recursive">True if you also want to add items within the zip file's subfolders.</param>
        /// <param name="fileMasks">The masks of the files to get the contents of within the zip file. If nothing is specified, the zip file's contents are all retrieved.</param>
        /// <returns>An array of <see cref="QuickZipItem"/>() being the contents of the zip file.</returns>
		public static QuickZipItem[] GetZipContents( string zipFileName, string decryptionPassword, bool recursive, params string[] fileMasks )
		{
			// reset user data
			mg_quickZipCompression.ResetUserData();

			// Stays null if GetFolderContents returns null; an empty array is returned in that
			// case.
			QuickZipItem[] result = null;

			// Only FileSystemException is wrapped in QuickZipException; argument exceptions pass
			// through to the caller unchanged.
			try
			{
				if ( zipFileName == null )
				{
					throw new ArgumentNullException( "zipFileName" );
				}

				if ( decryptionPassword == null )
				{
					throw new ArgumentNullException( "decryptionPassword" );
				}

				// Listing requires an existing file, whereas Zip accepts a path that does not
				// exist yet and creates the archive there.
				DiskFile inputFile = new DiskFile( zipFileName );

				if ( !inputFile.Exists )
				{
					throw new ArgumentException( "The zip file must exist.", "zipFileName" );
				}

				#region Events

				// create the events receiver
				ZipEvents events = new ZipEvents();

				#endregion

				// open archive file
                ZipArchive archive = new ZipArchive( events, null, inputFile );

				// set password
				archive.DefaultDecryptionPassword = decryptionPassword;

				// use the zip folder's GetContents method
                AbstractQuickActionItem[] contents = mg_quickZipCompression.GetFolderContents( archive, recursive, fileMasks );

				// convert the AbstractQuickActionItem[] to a QuickZipItem[]
				result = Array.ConvertAll( contents, ConvertToQuickZipItem );


			}
			catch ( FileSystemException ex )
			{
                throw new QuickZipException( "An error occurred while getting the contents of the zip file.", ex );
			}

			// Callers always receive an array, never null.
			if ( result == null ) 
			{
				result = new QuickZipItem[0];
			}
			
			return result;
		}



        #endregion

        #endregion 

		#region Zip

		#region Overloads
        /// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item, existing files are replaced, no encryption, subfolders added.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		public static void Zip( string zipFileName, params string[] filesToZip )
		{
			// EncryptionMethod.Compatible is passed with an empty password, so the archive ends up
			// without encryption.
			Zip( zipFileName, string.Empty, EncryptionMethod.Compatible, true, true, true, filesToZip );
		}

        /// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item, no encryption.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		public static void Zip( string zipFileName, bool replaceExistingFiles, bool recursive, bool preservePaths, params string[] filesToZip )
		{
			Zip( zipFileName, string.Empty, EncryptionMethod.Compatible, replaceExistingFiles, recursive, preservePaths, filesToZip );
		}

        /// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created.</param>
		/// <param name="encryptionPassword">If you wish to encrypt the zip file, type in a password. Type in <see cref="String.Empty"/> for no encryption. If null, ArgumentNullException is thrown. The encryption method used will be <see cref="EncryptionMethod.Compatible">EncryptionMethod.Compatible</see></param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		public static void Zip( string zipFileName, string encryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, params string[] filesToZip )
		{
			Zip( zipFileName, encryptionPassword, EncryptionMethod.Compatible, CompressionMethod.Deflated, replaceExistingFiles, recursive, preservePaths, filesToZip );
		}

        /// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created.</param>
		/// <param name="encryptionPassword">If you wish to encrypt the zip file, type in a password. Type in <see cref="String.Empty"/> for no encryption. If null, ArgumentNullException is thrown.</param>
		/// <param name="encryptionMethod">Specify the encryption method to use when encrypting the files to archive.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		public static void Zip( string zipFileName, string encryptionPassword, EncryptionMethod encryptionMethod, bool replaceExistingFiles, bool recursive, bool preservePaths, params string[] filesToZip )
		{
			// Split size 0 with SplitNameFormat.None means no splitting; spanning then depends
			// only on whether a disk-required callback is supplied.
			Zip( zipFileName, encryptionPassword, encryptionMethod, replaceExistingFiles, recursive, preservePaths, 0, SplitNameFormat.None, filesToZip );
		}

        /// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item.
        /// </summary>
        /// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created.</param>
        /// <param name="encryptionPassword">If you wish to encrypt the zip file, type in a password. Type in <see cref="String.Empty">String.Empty</see> for no encryption. If null, ArgumentNullException is thrown.</param>
        /// <param name="encryptionMethod">Specify the encryption method to use when encrypting the files to archive.</param>
        /// <param name="compressionMethod">Specify the compression method to use when adding files to the archive.</param> 
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		public static void Zip( string zipFileName, string encryptionPassword, EncryptionMethod encryptionMethod, CompressionMethod compressionMethod, bool replaceExistingFiles, bool recursive, bool preservePaths, params string[] filesToZip )
		{
			// Every other public Zip overload ends up in the overload with the full parameter
			// list, so validation and setup live in one place.
			Zip( zipFileName, encryptionPassword, encryptionMethod, compressionMethod, replaceExistingFiles, recursive, preservePaths, 0, SplitNameFormat.None, null, null, null, null, null, filesToZip );
		}


        /// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created.</param>
		/// <param name="encryptionPassword">If you wish to encrypt the zip file, type in a password. Type in <see cref="String.Empty"/> for no encryption. If null, ArgumentNullException is thrown.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="splitSize">The max size of each split archive file. 0 is spanning only.</param>
		/// <param name="splitNameFormat">The type of name format for split archive files. NumericHyphenIndependent is the standard name format. None is only valid for spanning.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		public static void Zip( string zipFileName, string encryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, long splitSize, SplitNameFormat splitNameFormat, params string[] filesToZip )
		{
			// Uses Deflated compression with Compatible encryption and no callbacks.
			Zip( zipFileName, encryptionPassword, EncryptionMethod.Compatible, CompressionMethod.Deflated, replaceExistingFiles, recursive, preservePaths, splitSize, splitNameFormat, null, null, null, null, null, filesToZip );
		}

        /// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created.</param>
		/// <param name="encryptionPassword">If you wish to encrypt the zip file, type in a password. Type in <see cref="String.Empty"/> for no encryption. If null, ArgumentNullException is thrown.</param>
		/// <param name="encryptionMethod">Specify the encryption method to use when encrypting the files to archive.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="splitSize">The max size of each split archive file. 0 is spanning only.</param>
		/// <param name="splitNameFormat">The type of name format for split archive files. NumericHyphenIndependent is the standard name format. None is only valid for spanning.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		public static void Zip( string zipFileName, string encryptionPassword, EncryptionMethod encryptionMethod, bool replaceExistingFiles, bool recursive, bool preservePaths, long splitSize, SplitNameFormat splitNameFormat, params string[] filesToZip )
		{
			Zip( zipFileName, encryptionPassword, encryptionMethod, CompressionMethod.Deflated, replaceExistingFiles, recursive, preservePaths, splitSize, splitNameFormat, null, null, null, null, null, filesToZip );
		}

        /// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created.</param>
		/// <param name="encryptionPassword">If you wish to encrypt the zip file, type in a password. Type in <see cref="String.Empty"/> for no encryption. If null, ArgumentNullException is thrown.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="diskRequiredCallback">A delegate that is going to be called when a new disk is needed in case of a spanned archive file.</param>
		/// <param name="userParams">Custom parameters that are going to be passed to the delegates.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		public static void Zip( string zipFileName, string encryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, DiskRequiredCallback diskRequiredCallback, object userParams, params string[] filesToZip )
		{
			// Split size 0 and name format None: this archive can only span, and spanning is
			// turned on because a disk callback is given.
			Zip( zipFileName, encryptionPassword, EncryptionMethod.Compatible, CompressionMethod.Deflated, replaceExistingFiles, recursive, preservePaths, 0, SplitNameFormat.None, null, diskRequiredCallback, null, null, userParams, filesToZip );
		}

        /// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created.</param>
		/// <param name="encryptionPassword">If you wish to encrypt the zip file, type in a password. Type in <see cref="String.Empty"/> for no encryption. If null, ArgumentNullException is thrown.</param>
		/// <param name="encryptionMethod">Specify the encryption method to use when encrypting the files to archive.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="diskRequiredCallback">A delegate that is going to be called when a new disk is needed in case of a spanned archive file.</param>
		/// <param name="userParams">Custom parameters that are going to be passed to the delegates.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		public static void Zip( string zipFileName, string encryptionPassword, EncryptionMethod encryptionMethod, bool replaceExistingFiles, bool recursive, bool preservePaths, DiskRequiredCallback diskRequiredCallback, object userParams, params string[] filesToZip )
		{
			Zip( zipFileName, encryptionPassword, encryptionMethod, CompressionMethod.Deflated, replaceExistingFiles, recursive, preservePaths, 0, SplitNameFormat.None, null, diskRequiredCallback, null, null, userParams, filesToZip );
		}

		/// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item.
		/// </summary>
		/// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created.</param>
		/// <param name="encryptionPassword">If you wish to encrypt the zip file, type in a password. Type in <see cref="String.Empty"/> for no encryption. If null, ArgumentNullException is thrown.</param>
		/// <param name="encryptionMethod">Specify the encryption method to use when encrypting the files to archive.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="splitSize">The max size of each split archive file. 0 is spanning only.</param>
		/// <param name="splitNameFormat">The type of name format for split archive files. NumericHyphenIndependent is the standard name format. None is only valid for spanning.</param>
		/// <param name="diskRequiredCallback">A delegate that is going to be called when a new disk is needed in case of a spanned archive file.</param>
		/// <param name="userParams">Custom parameters that are going to be passed to the delegates.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		internal static void Zip( string zipFileName, string encryptionPassword, EncryptionMethod encryptionMethod, bool replaceExistingFiles, bool recursive, bool preservePaths, long splitSize, SplitNameFormat splitNameFormat, DiskRequiredCallback diskRequiredCallback, object userParams, params string[] filesToZip )
		{
			// Same as the public overload with sfx, except that no SFX prefix and no progress
			// callbacks are passed.
			Zip( zipFileName, encryptionPassword, encryptionMethod, CompressionMethod.Deflated, replaceExistingFiles, recursive, preservePaths, splitSize, splitNameFormat, null, diskRequiredCallback, null, null, userParams, filesToZip );
		}


        /// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created.</param>
		/// <param name="encryptionPassword">If you wish to encrypt the zip file, type in a password. Type in <see cref="String.Empty"/> for no encryption. If null, ArgumentNullException is thrown.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="sfx">The sfx options. If null, the zip will not be an SFX exe.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		public static void Zip( string zipFileName, string encryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, XceedSfxPrefix sfx, params string[] filesToZip )
		{
            // The null callback and null userParams make this equivalent to a plain Zip with an
            // SFX prefix added.
            Zip( zipFileName, encryptionPassword, replaceExistingFiles, recursive, preservePaths, sfx, null, null, filesToZip );
		}

        /// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created.</param>
		/// <param name="encryptionPassword">If you wish to encrypt the zip file, type in a password. Type in <see cref="String.Empty"/> for no encryption. If null, ArgumentNullException is thrown.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="sfx">The sfx options. If null, the zip will not be an SFX exe.</param>
		/// <param name="diskRequiredCallback">A delegate that is going to be called when a new disk is needed in case of a spanned archive file.</param>
		/// <param name="userParams">Custom parameters that are going to be passed to the delegates.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		public static void Zip( string zipFileName, string encryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, XceedSfxPrefix sfx, DiskRequiredCallback diskRequiredCallback, object userParams, params string[] filesToZip )
		{
			// The SFX overloads always use Deflated, which also satisfies the SFX compression
			// check below.
			Zip( zipFileName, encryptionPassword, EncryptionMethod.Compatible, CompressionMethod.Deflated, replaceExistingFiles, recursive, preservePaths, 0, SplitNameFormat.None, sfx, diskRequiredCallback, null, null, userParams, filesToZip );
		}

        /// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created. If the zip file exists, it must not be an SFX exe.</param>
		/// <param name="encryptionPassword">If you wish to encrypt the zip file, type in a password. Type in <see cref="String.Empty"/> for no encryption. If null, ArgumentNullException is thrown.</param>
		/// <param name="encryptionMethod">Specify the encryption method to use when encrypting the files to archive.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="splitSize">The max size of each split archive file. 0 is spanning only.</param>
		/// <param name="splitNameFormat">The type of name format for split archive files. NumericHyphenIndependent is the standard name format. None is only valid for spanning.</param>
		/// <param name="sfx">The sfx options. If null, the zip will not be an SFX exe.</param>
		/// <param name="diskRequiredCallback">A delegate that is going to be called when a new disk is needed in case of a spanned archive file.</param>
		/// <param name="byteProgressionCallback">A delegate that is going to be called for each group of bytes processed.</param>
		/// <param name="itemProgressionCallback">A delegate that is going to be called for each item processed or when a file statistic is updated.</param>
		/// <param name="userParams">Custom parameters that are going to be passed to the delegates.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		public static void Zip( string zipFileName, string encryptionPassword, EncryptionMethod encryptionMethod, bool replaceExistingFiles, bool recursive, bool preservePaths, long splitSize, SplitNameFormat splitNameFormat, XceedSfxPrefix sfx, DiskRequiredCallback diskRequiredCallback, ByteProgressionCallback byteProgressionCallback, ItemProgressionCallback itemProgressionCallback, object userParams, params string[] filesToZip )
		{
			// Compression method fixed at Deflated; any encryption method chosen by the caller is
			// forwarded unchanged.
			Zip( zipFileName, encryptionPassword, encryptionMethod, CompressionMethod.Deflated, replaceExistingFiles, recursive, preservePaths, splitSize, splitNameFormat, sfx, diskRequiredCallback, byteProgressionCallback, itemProgressionCallback, userParams, filesToZip );
		}

        /// <summary>
		/// Adds items to an existing zip file or creates a new zip file from them. Creates the intermediate folders when adding an item.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to create or add items to. If it doesn't exist, it is created. If the zip file exists, it must not be an SFX exe.</param>
		/// <param name="encryptionPassword">If you wish to encrypt the zip file, type in a password. Type in <see cref="String.Empty"/> for no encryption. If null, ArgumentNullException is thrown.</param>
		/// <param name="encryptionMethod">Specify the encryption method to use when encrypting the files to archive.</param>
		/// <param name="compressionMethod">Specify the compression method to use when archiving files.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="splitSize">The max size of each split archive file. 0 is spanning only.</param>
		/// <param name="splitNameFormat">The type of name format for split archive files. NumericHyphenIndependent is the standard name format. None is only valid for spanning.</param>
		/// <param name="sfx">The sfx options. If null, the zip will not be an SFX exe.</param>
		/// <param name="diskRequiredCallback">A delegate that is going to be called when a new disk is needed in case of a spanned archive file.</param>
		/// <param name="byteProgressionCallback">A delegate that is going to be called for each group of bytes processed.</param>
		/// <param name="itemProgressionCallback">A delegate that is going to be called for each item processed or when a file statistic is updated.</param>
		/// <param name="userParams">Custom parameters that are going to be passed to the delegates.</param>
		/// <param name="filesToZip">An array of files to add to the zip file. If null, ArgumentNullException is thrown.</param>
		public static void Zip( string zipFileName, string encryptionPassword, EncryptionMethod encryptionMethod, CompressionMethod compressionMethod, bool replaceExistingFiles, bool recursive, bool preservePaths, long splitSize, SplitNameFormat splitNameFormat, XceedSfxPrefix sfx, DiskRequiredCallback diskRequiredCallback, ByteProgressionCallback byteProgressionCallback, ItemProgressionCallback itemProgressionCallback, object userParams, params string[] filesToZip )
		{
			// reset user data
			mg_quickZipCompression.ResetUserData();

            ZipArchive archive = null;
			ZipEvents events = null;

			try
			{
				#region Preliminaries

				// ("Exception guarding" preliminaries)
				if ( zipFileName == null )
				{
					throw new ArgumentNullException( "zipFileName" );
				}

				if ( encryptionPassword == null )
				{
					throw new ArgumentNullException( "encryptionPassword" );
				}

				// Enum.IsDefined rejects casted integers that are not named values of
				// EncryptionMethod.
				if ( !Enum.IsDefined( typeof ( EncryptionMethod ), encryptionMethod ) )
				{
					throw new ArgumentException( "Unknown encryption method." );
				}

				// A positive split size needs a naming scheme for the part files; None is valid
				// only for spanning, where the split size is 0.
				if ( splitSize > 0 && splitNameFormat == SplitNameFormat.None )
				{
				    throw new ArgumentException("The splitNameFormat cannot be None if splitSize is greater than 0.",
				        "splitNameFormat");
				}

				// An empty array passes this check, unlike Unzip and Remove, which reject empty
				// masks.
				if ( filesToZip == null )
				{
					throw new ArgumentNullException( "filesToZip" );
				}


				#region Events

				// create the events receiver
				events = new ZipEvents();

				// register the disk required delegate
				if ( diskRequiredCallback != null ) 
				{
					events.DiskRequired += OnDiskRequired;

					// add user data
					mg_quickZipCompression.AddUserData( "DiskRequired", new object[]{diskRequiredCallback, userParams} );
				}

				// register the byte progression delegate
				if ( byteProgressionCallback != null ) 
				{
					events.ByteProgression += OnByteProgression;

					// add user data
					mg_quickZipCompression.AddUserData( "ByteProgression", new object[]{byteProgressionCallback, userParams} );
				}

				// register the item progression delegate
				if ( itemProgressionCallback != null ) 
				{
					events.ItemProgression += OnItemProgression;

					// add user data
					mg_quickZipCompression.AddUserData( "ItemProgression", new object[]{itemProgressionCallback, userParams} );
				}

				#endregion

				// open file
                DiskFile inputFile = new DiskFile( zipFileName );

                // open archive file
				archive = new ZipArchive( events, null, inputFile );

				// make sure that the archive isn't a spanned or split file (not supported)
				if ( archive.DiskNumber > 1 )
				{
					throw new NotSupportedException( "QuickZip does not support updating spanned or split zip files." );
				}

				// update spanned support
				archive.AllowSpanning = ( diskRequiredCallback != null );

				// set password
				archive.DefaultEncryptionPassword = encryptionPassword;
				archive.DefaultEncryptionMethod = encryptionMethod;

                // set default encryption strength to maximum
                archive.DefaultEncryptionStrength = 256;

				// set split options :
				archive.SplitNameFormat = splitNameFormat;
				// Split size 0 leaves the archive unsplit.
				archive.SplitSize = splitSize;

				// set Sfx options :
				if ( sfx != null )
				{
					// make sure that user don't try to store a SFX exe in a solid file
					if ( compressionMethod == CompressionMethod.BZip2 || compressionMethod == CompressionMethod.PPMd )
					{
						throw new NotSupportedException( "SFX module does not support BZip2 and PPMd compression methods" );
					}
				}

				// set default compression method
				archive.DefaultCompressionMethod = compressionMethod;

				#endregion

				#region ZipFiles

				// Changes are collected and written together when this using block is disposed; an
				// exception thrown inside still passes through disposal.
				using ( new AutoBatchUpdate( archive ) )
				{
					// set archive SFX options
					if ( sfx != null )
					{
						archive.SfxPrefix = sfx;
					}

					// create item name filter to exclude this file
					FullNameFilter	filter = new FullNameFilter( inputFile.FullName );
					NotFilter		notFilter = new NotFilter( filter );

					// create the item list
					List<FileSystemItem> itemLink = mg_quickZipCompression.CreateItemListFromPaths( archive, true, filesToZip, recursive, notFilter );

					// create folder from item list
					mg_multipleItemListFolder = new MultipleItemListFolder( itemLink, preservePaths );

					// copy item list folder
					mg_multipleItemListFolder.CopyFilesTo( events, null, archive, recursive, replaceExistingFiles, notFilter );
				}

				#endregion

			}
			catch ( FileSystemException ex )
			{
				throw new QuickZipException( "An error occurred while adding files to the zip file.", ex );
			}

		}

        #endregion

        #endregion 

		#region UnZip

		#region Overloads

        /// <summary>
		/// Extracts items from a zip file. Creates folders from the path info, files are replaced, recursive, no password, no diskrequired callback.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to extract from. If it doesn't exist, an ArgumentException is thrown.</param>
		/// <param name="destinationFolder">The complete path to extract the files and the folders to. If a folder or file name is not valid anymore because of it's path length or other invalidation, the folder or item will not be processed for de-archiving.</param>
		/// <param name="filesToUnzip">An array of filemasks (including drive letters and path where necessary) to process for extraction. If there are no files to unzip in the zip file, an exception of type <see cref="ItemDoesNotExistException">ItemDoesNotExistException</see> is thrown.</param>
		public static void Unzip( string zipFileName, string destinationFolder, params string[] filesToUnzip )
		{
			// Defaults: empty password, replace, recursive, preserve paths, and no disk callback
			// or user parameters.
			Unzip( zipFileName, destinationFolder, String.Empty, true, true, true, null, null, filesToUnzip );
		}

        /// <summary>
		/// Extracts items from a zip file. Creates folders from the path info, no password, no diskrequired callback.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to extract from. If it doesn't exist, an ArgumentException is thrown.</param>
		/// <param name="destinationFolder">The complete path to extract the files and the folders to. If a folder or file name is not valid anymore because of it's path length or other invalidation, the folder or item will not be processed for de-archiving.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="filesToUnzip">An array of filemasks (including drive letters and path where necessary) to process for extraction. If there are no files to unzip in the zip file, an exception of type <see cref="ItemDoesNotExistException">ItemDoesNotExistException</see> is thrown.</param>
		public static void Unzip( string zipFileName, string destinationFolder, bool replaceExistingFiles, bool recursive, bool preservePaths, params string[] filesToUnzip )
		{
			Unzip( zipFileName, destinationFolder, String.Empty, replaceExistingFiles, recursive, preservePaths, null, null, filesToUnzip );
		}

        /// <summary>
		/// Extracts items from a zip file. Creates folders from the path info, no diskrequired callback.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to extract from. If it doesn't exist, an ArgumentException is thrown.</param>
		/// <param name="destinationFolder">The complete path to extract the files and the folders to. If a folder or file name is not valid anymore because of it's path length or other invalidation, the folder or item will not be processed for de-archiving.</param>
		/// <param name="decryptionPassword">The decryption password. If an encryption password has been specified while zipping the files, you have to specify it here. If not, please specify <see cref="String.Empty">String.Empty</see> if there was no encryption.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="filesToUnzip">An array of filemasks (including drive letters and path where necessary) to process for extraction. If there are no files to unzip in the zip file, an exception of type <see cref="ItemDoesNotExistException">ItemDoesNotExistException</see> is thrown.</param>
		public static void Unzip( string zipFileName, string destinationFolder, string decryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, params string[] filesToUnzip )
		{
			Unzip( zipFileName, destinationFolder, decryptionPassword, replaceExistingFiles, recursive, preservePaths, null, null, filesToUnzip );
		}

        /// <summary>
		/// Extracts items from a zip file. Creates folders from the path info.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to extract from. If it doesn't exist, an ArgumentException is thrown.</param>
		/// <param name="destinationFolder">The complete path to extract the files and the folders to. If a folder or file name is not valid anymore because of it's path length or other invalidation, the folder or item will not be processed for de-archiving.</param>
		/// <param name="decryptionPassword">The decryption password. If an encryption password has been specified while zipping the files, you have to specify it here. If not, please specify <see cref="String.Empty">String.Empty</see> if there was no encryption.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="diskRequiredCallback">A delegate that is going to be called when a new disk is needed in case of a spanned archive file.</param>
		/// <param name="userParams">Custom parameters that are going to be passed to the delegate.</param>
		/// <param name="filesToUnzip">An array of filemasks (including drive letters and path where necessary) to process for extraction. If there are no files to unzip in the zip file, an exception of type <see cref="ItemDoesNotExistException">ItemDoesNotExistException</see> is thrown.</param>
		public static void Unzip( string zipFileName, string destinationFolder, string decryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, DiskRequiredCallback diskRequiredCallback, object userParams, params string[] filesToUnzip )
		{
		    // Progress callbacks are passed as null here and only the disk callback is forwarded.
		    Unzip( zipFileName, destinationFolder, decryptionPassword, replaceExistingFiles, recursive, preservePaths,
		        diskRequiredCallback, null, null, userParams, filesToUnzip );
		}

        /// <summary>
		/// Extracts items from a zip file. Creates folders from the path info.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to extract from. If it doesn't exist, an ArgumentException is thrown.</param>
		/// <param name="destinationFolder">The complete path to extract the files and the folders to. If a folder or file name is not valid anymore because of it's path length or other invalidation, the folder or item will not be processed for de-archiving.</param>
		/// <param name="decryptionPassword">The decryption password. If an encryption password has been specified while zipping the files, you have to specify it here. If not, please specify <see cref="String.Empty">String.Empty</see> if there was no encryption.</param>
		/// <param name="replaceExistingFiles">True if you wish the function to overwrite existing files, false if you do not.</param>
		/// <param name="recursive">True if you wish the items to be added recursively to the zip file.</param>
		/// <param name="preservePaths">True if you wish to create the intermediate folders in order to create the complete path to the added item in the zip file.</param>
		/// <param name="diskRequiredCallback">A delegate that is going to be called when a new disk is needed in case of a spanned archive file.</param>
		/// <param name="byteProgressionCallback">A delegate that is going to be called for each group of bytes processed.</param>
		/// <param name="itemProgressionCallback">A delegate that is going to be called for each item processed or when a file statistic is updated.</param>
		/// <param name="userParams">Custom parameters that are going to be passed to the delegates.</param>
		/// <param name="filesToUnzip">An array of filemasks (including drive letters and path where necessary) to process for extraction. If there are no files to unzip in the zip file, an exception of type <see cref="ItemDoesNotExistException">ItemDoesNotExistException</see> is thrown.</param>
		public static void Unzip( string zipFileName, string destinationFolder, string decryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, DiskRequiredCallback diskRequiredCallback, ByteProgressionCallback byteProgressionCallback, ItemProgressionCallback itemProgressionCallback, object userParams, params string[] filesToUnzip )
		{
			// reset user data
			mg_quickZipCompression.ResetUserData();

			try
			{
				#region Preliminaries

				// ("Exception guarding" preliminaries)
				if ( zipFileName == null )
				{
					throw new ArgumentNullException( "zipFileName" );
				}

				if ( decryptionPassword == null )
				{
					throw new ArgumentNullException( "decryptionPassword" );
				}

				// Unlike Zip, an empty mask array is rejected here, and it raises the same
				// ArgumentNullException as a null one.
				if ( filesToUnzip == null || filesToUnzip.Length == 0 )
				{
					throw new ArgumentNullException( "filesToUnzip" );
				}

				DiskFile inputFile = new DiskFile( zipFileName );

				if ( !inputFile.Exists )
				{
					throw new ArgumentException( "The zip file must exist.", "zipFileName" );
				}


				ZipEvents events = new ZipEvents();

				// register the disk required delegate
				if ( diskRequiredCallback != null ) 
				{
					events.DiskRequired += OnDiskRequired;

					// add user data
					mg_quickZipCompression.AddUserData( "DiskRequired", new object[]{diskRequiredCallback, userParams} );
				}

				// register the byte progression delegate
				if ( byteProgressionCallback != null ) 
				{
					events.ByteProgression += OnByteProgression;

					// add user data
					mg_quickZipCompression.AddUserData( "ByteProgression", new object[]{byteProgressionCallback, userParams} );
				}

				// register the item progression delegate
				if ( itemProgressionCallback != null ) 
				{
					events.ItemProgression += OnItemProgression;

					// add user data
					mg_quickZipCompression.AddUserData( "ItemProgression", new object[]{itemProgressionCallback, userParams} );
				}

				// open archive file
                ZipArchive archive = new ZipArchive( events, null, inputFile );

				// set password
				archive.DefaultDecryptionPassword = decryptionPassword;

				// open destination folder
				DiskFolder destination = new DiskFolder( destinationFolder );

				// create item name filter to exclude this file
				FullNameFilter	filter = new FullNameFilter( inputFile.FullName );
				NotFilter		notFilter = new NotFilter( filter );

				// create the item list
				List<FileSystemItem> itemLink = mg_quickZipCompression.CreateItemListFromPaths( archive, false, filesToUnzip, recursive, notFilter );

				// create folder from item list
				mg_multipleItemListFolder = new MultipleItemListFolder( itemLink, preservePaths );

				// The filter is the "*.*" mask, so every item in the item list is copied without
				// further filtering.
				mg_multipleItemListFolder.CopyFilesTo( events, null, destination, recursive, replaceExistingFiles, "*.*" );

				#endregion

			}
			catch ( FileSystemException ex )
			{
                throw new QuickZipException( "An error occurred while extracting files from the zip file.", ex );
			}
		}

        #endregion

        #endregion 

		#region Remove

		#region Overloads

        /// <summary>
		/// Deletes items in a zip file. Recursive.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to delete the items from. If it doesn't exist, an ArgumentException is thrown.</param>
		/// <param name="filesToRemove">An array of filemasks to process for deletion. If null or empty, ArgumentNullException is thrown.</param>
		public static void Remove( string zipFileName, params string[] filesToRemove )
		{
			Remove( zipFileName, true, filesToRemove );
		}

        /// <summary>
		/// Deletes items in a zip file.
        /// </summary>
		/// <param name="zipFileName">The file name of the zip file to delete the items from. If it doesn't exist, an ArgumentException is thrown.</param>
		/// <param name="recursive">A boolean to determine if you want to perform the operation recursively accross files and folders.</param>
		/// <param name="filesToRemove">An array of filemasks to process for deletion. If null or empty, ArgumentNullException is thrown.</param>
		public static void Remove( string zipFileName, bool recursive, params string[] filesToRemove )
		{
			#region Preliminaries & Checks

			// ("Exception guarding" preliminaries)
			if ( zipFileName == null )
			{
				throw new ArgumentNullException( "zipFileName" );
			}

			if ( filesToRemove == null || filesToRemove.Length == 0 )
			{
				throw new ArgumentNullException( "filesToRemove" );
			}

			// Remove takes no callbacks, so disk prompts and progress reports are never raised
			// here.
			DiskFile inputFile = new DiskFile( zipFileName );

			if ( !inputFile.Exists )
			{
				throw new ArgumentException( "The zip file must exist.", "zipFileName" );
			}

			#endregion

			// open archive file
			ZipArchive archive = new ZipArchive( inputFile );

            // make sure that the archive isn't a spanned or split file (not supported)
            if ( archive.DiskNumber > 1 )
            {
                throw new NotSupportedException( "QuickZip does not support removing files from a spanned or split zip file." );
            }

			// All deletions are committed together when this block is disposed, and the archive is
			// rewritten once.
			using ( new AutoBatchUpdate( archive ) )
			{
				try
				{
					// for each file to remove
					foreach( string fileToRemove in filesToRemove )
					{
						// Masks are split into a parent folder and a file pattern; for example
						// "docs\*.txt" gives "docs\" and "*.txt".
						string parentFullName = string.Empty;

						// get parent folder from FullName
						try
						{
							// Null or empty names make parentFullName empty, and the code below
							// then treats them as the root.
							parentFullName = Path.GetDirectoryName( fileToRemove );
						}
						catch ( PathTooLongException ex )
						{
							// The original exception is kept as the inner exception, and the outer
							// catch wraps this error in QuickZipException.
							throw new FileSystemIOException( "The parent's full name is too long for item : " + fileToRemove, null, ex );

						}

						// get file name from FullName
						string name = Path.GetFileName( fileToRemove );

						// if the full name is invalid, assume root
						if ( String.IsNullOrEmpty( parentFullName ) ) 
						{
							// A bare mask such as "*.log" has no directory part, so it is looked
							// up in the archive root.
							parentFullName = "" + Path.DirectorySeparatorChar;
						}

						// check if there is a separator, otherwise, add one
						if ( !parentFullName.EndsWith( Path.DirectorySeparatorChar.ToString() ) &&
							!parentFullName.EndsWith( Path.AltDirectorySeparatorChar.ToString() ) )
						{
							parentFullName += Path.DirectorySeparatorChar;
						}

						// if the file name is invalid, assume wildcard
						if ( String.IsNullOrEmpty( name ) ) 
						{
							// A mask ending in a separator, such as "docs\", has an empty file
							// name and removes every file in that folder.
							name = "*";
						}

						// get parent folder
						AbstractFolder folder = archive.GetFolder( parentFullName );

						// exception guard
						if ( !folder.Exists )
						{
							throw new ArgumentException( "The folder does not exist in the zip file: " + parentFullName, "filesToRemove" );
						}

						// get file list
						AbstractFile[] files = folder.GetFiles( recursive, name );

						// for each file, delete it
						foreach ( AbstractFile file in files )
						{
							// A file can already be gone, for example when two masks match it, so
							// that case is ignored and the loop goes on.
							try
							{
								file.Delete();
							}
                            catch ( ItemDoesNotExistException )
							{
					        // Do not rethrow ItemDoesNotExist exception by design
							}
						}
					}
				}
				catch ( FileSystemException ex )
				{
                    throw new QuickZipException( "An error occurred while removing files from the zip file.", ex );
				}
			}
		}

        #endregion 

		#endregion

		#endregion

		#region Private Operations

		#region Event Handlers

		#region OnDiskRequired
		private static void OnDiskRequired( object sender, DiskRequiredEventArgs e )
		{
			// When a disk is required while deleting, the handler leaves the action unchanged and
			// the user callback is not called.
			if ( e.Reason == DiskRequiredReason.Deleting )
			{
				// do nothing if deleting an item, since it can't allow spanning to another disk
				return;
			}

			// The user is asked only when the archive already proposes Abort or when the archive
			// is being updated; in every other case its own action stands.
			if ( e.Action == DiskRequiredAction.Abort || e.Reason == DiskRequiredReason.Updating )
			{
				// get user params
				object[] userParams = mg_quickZipCompression.GetUserData( "DiskRequired" );

				// the callback
				DiskRequiredCallback diskRequiredCallback = (DiskRequiredCallback) userParams[0];

				// user defined parameter
				object customObjectParam = userParams[1];

				// raise the callback
				e.Action = diskRequiredCallback( e.ZipFile.FullName, e.DiskNumber, customObjectParam ) ? DiskRequiredAction.Retry : DiskRequiredAction.Abort;
			}
		}
		#endregion


		#region OnByteProgression

		/// <summary>
		/// Attached only when a byte callback exists, so the user data it reads is always present.
		/// </summary>
		private static void OnByteProgression( object sender, ByteProgressionEventArgs e )
		{
			// get user params
			object[] userParams = mg_quickZipCompression.GetUserData( "ByteProgression" );

			// the callback
			ByteProgressionCallback byteProgressionCallback = (ByteProgressionCallback) userParams[0];

			// user defined parameter
			object customObjectParam = userParams[1];

			// raise the callback
			byteProgressionCallback( e.CurrentItem.FullName,
				e.CurrentFileBytes.Processed,
				e.CurrentFileBytes.Total,
				e.CurrentFileBytes.Percent,
				e.AllFilesBytes.Processed,
				e.AllFilesBytes.Total,
				e.AllFilesBytes.Percent,
				customObjectParam );
		}


		#endregion


		#region OnItemProgression

		private static void OnItemProgression( object sender, ItemProgressionEventArgs e )
		{
			// get user params
			object[] userParams = mg_quickZipCompression.GetUserData( "ItemProgression" );

			// the callback
			ItemProgressionCallback itemProgressionCallback = (ItemProgressionCallback) userParams[0];

			// user defined parameter
			object customObjectParam = userParams[1];

			// the abort parameter
			bool abortParam = false;

			// raise the callback
			itemProgressionCallback( e.CurrentItem.FullName,
				e.AllItems.Processed,
				e.AllItems.Total,
				e.AllItems.Percent,
				ref abortParam,
				customObjectParam );

			// abort operation if needed
			mg_multipleItemListFolder.AbortCurrentOperation = abortParam;
		}


		#endregion

		#endregion

		/// <summary>
		/// Plain cast used by Array.ConvertAll; every item produced by QuickZipCompression is a
		/// QuickZipItem or null.
		/// </summary>
		private static QuickZipItem ConvertToQuickZipItem( AbstractQuickActionItem item )
		{
			return (QuickZipItem) item;
		}

		#endregion
	}
}
