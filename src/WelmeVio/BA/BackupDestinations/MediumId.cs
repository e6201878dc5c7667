/*
 * Identifies a backup medium by a short hex ID kept in a hidden, read-only, system file in a
 * directory on that medium. The file's first line is a localized warning and its second line is
 * the ID. Loading skips the warning line and returns an empty ID when the file cannot be opened or
 * read, so callers test IsEmpty rather than catch errors. Equality and hashing use only the ID
 * string.
 */
using System;
using System.Management;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using WelmeVio;
using WelmeVio.Encryption;
using WelmeVio.Preferences;
using WelmeVio.IO;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Text;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations
{
	[Serializable]
	[ClassSetting(ClassSectionType.BackupDestination)]
	[SettingContext(
		 "This warning message is printed in the file used by PrineRex to track prepared media"
		,"")]
	public class MediumId 
			: SettingsBase
		, IEquatable<MediumId>
	{
		[Setting()]
		private string id = string.Empty;
		[LocalizedSetting()]
		private static string lsWarningMessage = "This file is used by PrineRex to track your media. Please do not delete this file!";
		[StaticSetting()]
		public static string MediumIdFilename = "Medium.id";

		public MediumId(string id)
		{
			if (id != null)
				this.id = id;
			else
				this.id = string.Empty;
		}
		
		public MediumId(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) 
			: base(info, context) {}
		
		public bool IsEmpty()
		{
			return (id == string.Empty);
		}

		public static MediumId EmptyId()
		{
			return new MediumId(string.Empty);
		}

		public static MediumId NewId()
		{
			// Takes the SHA-1 of a fresh GUID's 16 bytes and keeps the first 8 hex characters,
			// which are 4 bytes of the hash.
			SHA1 sha1 = new SHA1CryptoServiceProvider();
			Guid id = Guid.NewGuid();
			string computedId = WelmeVio.Text.Encoding.HexEncoding.ToString(sha1.ComputeHash(id.ToByteArray()));
			computedId = computedId.Substring(0, 8);
			
			return new MediumId( computedId );
		}

        public void CopyId(MediumId original)
        {
            this.id = original.id;
        }


        public static bool ContainsMediumIdFile(string directory)
        {
            string filename = Path.Combine(directory, MediumIdFilename);

            FileHandle fh = new FileHandle();
            // OpenExisting makes this succeed only when the file exists and can be opened for
            // reading, and the handle is closed at once because only that result matters.
            bool ok = fh.Create(filename, EFileAccess.GenericRead, EFileShare.Read, ECreationDisposition.OpenExisting, EFileAttributes.Hidden);
            if (ok)
                fh.Close();

            return ok;
        }


		public static MediumId LoadFromDirectory(string directory)
		{
			return LoadFromFile(Path.Combine(directory, MediumIdFilename));
        }


        public static MediumId LoadFromFileStream(FileStream fs)
        {
			StreamReader sr=null;
			try
			{
                sr = new StreamReader(fs);
				// Discards the warning line, matching the order SaveToFile writes.
				sr.ReadLine();
				// ReadLine returns null when the second line is missing, and the constructor turns
				// that into an empty ID.
				return new MediumId( sr.ReadLine() );
			}
			catch
			{
				// Any read error yields an empty ID instead of an exception.
				return MediumId.EmptyId();
            }
            finally
            {
				if (sr != null)
				{
					try { sr.Close(); }
					catch { }
				}
            }
        }




        public static MediumId LoadFromFile(string filename)
		{
			FileHandle fh = new FileHandle();
			// Read sharing lets other readers open the file at the same time.
			bool ok = fh.Create(filename, EFileAccess.GenericRead, EFileShare.Read, ECreationDisposition.OpenExisting, EFileAttributes.Hidden);
			if (ok)
			{
                FileStream fs = fh.ToFileStream();
                MediumId id = MediumId.LoadFromFileStream(fs);
				try { fs.Close(); }
				catch {}
				
				return id; 
			}
			else
			{
				return MediumId.EmptyId();
		}

        }

		public void SaveToDirectory(string directory)
		{
			string filename = Path.Combine(directory, MediumIdFilename);
            if (File.Exists(filename))
            {
                // The file is saved read-only, and File.Delete refuses read-only files, so the
                // attributes are reset to Normal first.
                File.SetAttributes(filename, FileAttributes.Normal);
                File.Delete(filename);
            }

			SaveToFile(filename);

            // Set after writing, because a read-only file could not be opened for writing above.
            File.SetAttributes(
                filename,
                FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System
            );
        }


		public void SaveToFile(string filename)
		{
			FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Write);
			StreamWriter sw = new StreamWriter(fs);
            // The warning must stay on the first line because LoadFromFileStream skips exactly one
            // line before the ID.
            sw.WriteLine(lsWarningMessage);
            sw.WriteLine(id);
            sw.Close();
            fs.Close();
        }
        
        
        /// <summary>
        /// Writes out the ID to a file on the temp directory of PrineRex.  This is used
        /// when prompting for media and for info messages.
        /// </summary>
        /// <returns>The temporary filename containing the ID.</returns>
        public string SaveToTempFile()
        {
			BasicPreferences prefs=BasicPreferences.GetInstance();
			string tempDirectory=prefs.TemporaryWorkDirectory;
            // The name is fixed, so each call overwrites the previous temp file.
            string path = Path.Combine(tempDirectory, MediumIdFilename);
            this.SaveToFile(path);
            return path;
        }

        
		public override string ToString()
		{
			return this.id;
        }


		public override bool Equals(object obj)
		{
			// Null and objects of other types are never equal to an ID.
			if ( ! (obj is MediumId) )
				return false;

			return this.Equals(obj as MediumId);
		}

        public bool Equals(MediumId other)
        {
            return other != null && this.id == other.id;
        }

		public override int GetHashCode()
		{
			// Hashes the same string Equals compares, so equal IDs always hash alike.
			return this.id.GetHashCode();
		}
	}
}
