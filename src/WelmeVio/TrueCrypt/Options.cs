/*
 * Holds the settings that TrueCryptWrapper turns into command-line switches, and locates the
 * TrueCrypt executables. TrueCryptExePath and TrueCryptFormatPath both go through getExePath. When
 * GetPathsFromRegistry is set, getExePath tries getRegistryExePath first and otherwise falls back
 * to TrueCryptInstallPath. Loaded drivers whose file name contains "truecrypt" feed both that
 * lookup and the conflicting-driver check. The flag properties are plain stored values, read when
 * arguments are built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32;
using WelmeVio.Win32;
using WelmeVio.Traverser;
using WelmeVio.Functional;
using WelmeVio.IO;

namespace WelmeVio.TrueCrypt
{
	public class Options
	{
		Traverser.Path trueCryptInstallPath = Path.FromString(@"C:\Program Files\TrueCrypt");
		public Traverser.Path TrueCryptInstallPath
		{
			get
			{
				return trueCryptInstallPath;
			}
			set
			{
				trueCryptInstallPath = value;
			}
		}
		
		
		bool getPathsFromRegistry = true;
		public bool GetPathsFromRegistry
		{
			get
			{
				return getPathsFromRegistry;
			}
			set
			{
				getPathsFromRegistry = value;
			}
		}
		
		/// <summary>
		/// Tries three sources in order and returns the first that yields a path: the COM server
		/// registered for appName, an executable beside any loaded TrueCrypt driver, then
		/// %PROGRAMFILES%\TrueCrypt. Each step swallows its own exceptions, so a failed lookup
		/// falls through to the next one.
		/// </summary>
		Maybe<Path> getRegistryExePath(string appName)
		{
			try
			{
				string cKeyPath = @"SOFTWARE\Classes\" + appName + @"\CLSID";
				string cut = RegistryKeyEx.GetStringValue(RegistryHive.LocalMachine, cKeyPath, "");
				
				string sKeyPath = @"CLSID\" + cut + @"\LocalServer32";
				// The registry result is returned without a File.Exists check, unlike the two
				// fallbacks; Trim strips surrounding double quotes so the value parses as a path.
				Path serverPath = Path.FromString(RegistryKeyEx.GetStringValue(RegistryHive.ClassesRoot, sKeyPath, "").Trim('"'));
				
				return Maybe<Path>.Just(serverPath);
			}
			catch
			{
			}
			
			try
			{
				foreach(Path driverPath in TrueCryptLoadedDeviceDriverPath)
				{
					Path exePath = driverPath.Parent.Construct(getExeName(appName));
					if(System.IO.File.Exists(exePath.LogicalPath))
					{
						return Maybe<Path>.Just(exePath);
					}
				}
			}
			catch
			{
			}
			
			try
			{
				Path serverPath = Path.FromString(Environment.GetEnvironmentVariable("PROGRAMFILES")).Construct(new Path.Component("TrueCrypt")).Construct(getExeName(appName));
				if(System.IO.File.Exists(serverPath.LogicalPath))
				{
					return Maybe<Path>.Just(serverPath);
				}
			}
			catch
			{
			}
			
			return Maybe<Path>.Nothing;
		}
		
		/// <summary>
		/// Any appName other than exactly "TrueCrypt" maps to the format program, so
		/// "TrueCryptFormat" gives "TrueCrypt Format.exe".
		/// </summary>
		Path.Component getExeName(string appName)
		{
			return new Path.Component(appName == "TrueCrypt" ? "TrueCrypt.exe" : "TrueCrypt Format.exe");
		}
		
		Traverser.Path getExePath(string appName)
		{
			if(getPathsFromRegistry)
			{
				// The Maybe yields at most one value. When the registry lookup finds nothing, the
				// loop body never runs and the install-path fallback below is used.
				foreach(Traverser.Path registryExePath in getRegistryExePath(appName))
				{
					return registryExePath;
				}
			}
			
			Traverser.Path.Component exeName = getExeName(appName);
			Traverser.Path exePath = trueCryptInstallPath.Construct(exeName);
			
			return exePath;
		}
		
		public Traverser.Path TrueCryptExePath
		{
			get
			{
				return getExePath("TrueCrypt");
			}
		}
		
		public Traverser.Path TrueCryptFormatPath
		{
			get
			{
				return getExePath("TrueCryptFormat");
			}
		}
		
		/// <summary>
		/// True as soon as one loaded TrueCrypt driver sits in a directory other than the
		/// configured TrueCryptInstallPath, and false when no such driver is loaded. It compares
		/// against the configured path, not the registry result.
		/// </summary>
		public bool IsAnotherTrueCryptDeviceDriverInstalled
		{
			get
			{
				foreach(Path driver in TrueCryptLoadedDeviceDriverPath)
				{
					if(driver.Parent != TrueCryptInstallPath)
					{
						return true;
					}
				}
				return false;
			}
		}
		
		/// <summary>
		/// Lazy: each enumeration re-queries the loaded drivers and matches the file name
		/// case-insensitively.
		/// </summary>
		public IEnumerable<Traverser.Path> TrueCryptLoadedDeviceDriverPath
		{
			get
			{
				foreach(DeviceDriverInfo ddi in DeviceDriverInfo.EnumerateLoadedDeviceDrivers())
				{
					if(ddi.FileName.ToLowerInvariant().Contains("truecrypt"))
					{
						yield return Path.FromString(ddi.FileName);
					}
				}
			}
		}
		
		public bool AllowInstalledTrueCryptFormat
		{
			get
			{
				return allowInstalledTrueCryptFormat;
			}
			set
			{
				allowInstalledTrueCryptFormat = value;
			}
		}
		
		bool quit = true;
		public bool Quit
		{
			get
			{
				return quit;
			}
			set
			{
				quit = value;
			}
		}
		
		bool silent = true;
		public bool Silent
		{
			get
			{
				return silent;
			}
			set
			{
				silent = value;
			}
		}
		
		
		
		
		
		
		/// <summary>
		/// Defaults to false, so Create refuses to run while a TrueCrypt driver from another
		/// directory is loaded.
		/// </summary>
		bool allowInstalledTrueCryptFormat;
		bool readOnly = false;
		
		bool removable = false;
		bool timeStamp = false;
		bool headerBak = false;
		bool recovery = false;
		bool force = false;
		
		public bool ReadOnly
		{
			get
			{
				return readOnly;
			}
			set
			{
				readOnly = value;
			}
		}
		
		public bool Removable
		{
			get
			{
				return removable;
			}
			set
			{
				removable = value;
			}
		}
		
		public bool TimeStamp
		{
			get
			{
				return timeStamp;
			}
			set
			{
				timeStamp = value;
			}
		}
		
		public bool HeaderBak
		{
			get
			{
				return headerBak;
			}
			set
			{
				headerBak = value;
			}
		}
		
		public bool Recovery
		{
			get
			{
				return recovery;
			}
			set
			{
				recovery = value;
			}
		}
		
		public bool Force
		{
			get
			{
				return force;
			}
			set
			{
				force = value;
			}
		}
		
		public enum FileSystemType
		{
			None,
			FAT,
			NTFS
		}
		
		/// <summary>
		/// None makes getCreateArgs emit neither /ntfs nor /fat.
		/// </summary>
		FileSystemType fileSystem = FileSystemType.NTFS;
		public FileSystemType FileSystem
		{
			get
			{
				return fileSystem;
			}
			set
			{
				fileSystem = value;
			}
		}
		
		bool @dynamic = true;
		public bool Dynamic
		{
			get
			{
				return @dynamic;
			}
			set
			{
				@dynamic = value;
			}
		}
	}
}
