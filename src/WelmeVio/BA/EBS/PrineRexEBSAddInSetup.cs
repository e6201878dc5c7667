/*
 * Installs and removes the descriptor file that registers the add-in with EBS. The file name and
 * XML template are static settings loaded by the static constructor. The XML's basedir is filled
 * from the installation path in the supplied path preferences. The target directory comes from the
 * EBS add-in location. Install first calls Uninstall and then writes the file, while Uninstall
 * deletes the file only when it exists and ignores delete failures.
 */
using System;
using System.Text;
using System.IO;

using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.IO;
using WelmeVio.SupportedApplications;

namespace WelmeVio.BA.EBS
{
	[Serializable]
	public class PrineRexEBSAddInSetup
	{
		/// <summary>
		/// The XML template has one placeholder, {0}, which receives AddInAssemblyDir.
		/// </summary>
		[StaticSetting]
		private static string addInFileName = "WelmeVio.PrineRex.PrineRexEBSAddin.addin";

        // Parameter is the directory for the DLL
		[StaticSetting]
		private static string addInXmlFormat = "<addin name=\"WelmeVio.PrineRex.PrineRexEBSAddin\" " +
		                                       "type=\"PrineRexEBSAddIn.PrineRexEBSAddinPage, PrineRexEBSAddIn\" " +
		                                       "basedir=\"{0}\" " +
                                               "/>";

		private WelmeVio.Preferences.IPathPreferences preferences;

		static PrineRexEBSAddInSetup()
		{
			StaticSettings.Load(typeof(PrineRexEBSAddInSetup));
		}

		public static string AddInFileName
		{
			get
			{
				return addInFileName;
			}
		}

		public static string AddInXmlFormat
		{
			get
			{
				return addInXmlFormat;
			}
		}
		
		/// <summary>
		/// A new EBS2008 object is created on every read, so the directory is looked up again each
		/// time.
		/// </summary>
		public string AddInDir
		{
			get
			{
				// 2008 and 2010 are the same
				EBS2008 instance = new EBS2008();
				return instance.BusinessApplicationsAddInDir;
			}
		}
		
		public string AddInFilePath
		{
			get
			{
				return Path.Combine(this.AddInDir, AddInFileName);
			}
		}
		
		/// <summary>
		/// The catch also covers failures in finding AddInDir, so any such error reads as not
		/// installed.
		/// </summary>
		public bool IsInstalled
		{
			
			get
			{
				try
				{
					return File.Exists(AddInFilePath);
				}
				catch
				{
					return false;
				}
			}
		}
		
		public string AddInAssemblyDir
		{
			get
			{
				return this.preferences.InstallationPath;
			}
		}
		
		public PrineRexEBSAddInSetup( WelmeVio.Preferences.IPathPreferences preferences )
		{
			this.preferences = preferences;
		}
		
		/// <summary>
		/// Any earlier descriptor is removed first, and that step's failure is ignored; the file is
		/// then overwritten as UTF-8. EBSNotInstalledException passes through as is, and every
		/// other error is wrapped in PrineRexEBSAddInInstallationException.
		/// </summary>
		public void Install()
		{
			try
			{
				// We always call uninstall as a preset
				try
				{
					Uninstall();
				}
				catch
				{
				}

				string addInDir = this.AddInDir;
				
				// The directory is created first, since StreamWriter does not create missing
				// directories.
				if( !Directory.Exists( addInDir ) )
					DirectoryEx.CreateEntireDirectory( addInDir );

				// The false argument makes this overwrite any existing file rather than append to
				// it.
				using( System.IO.StreamWriter file = new StreamWriter( this.AddInFilePath, false, System.Text.Encoding.UTF8 ) )
					file.WriteLine( string.Format( AddInXmlFormat, this.AddInAssemblyDir ) );
			}
			catch( EBSNotInstalledException )
			{
				throw;
			}
			catch( Exception e )
			{
				throw new PrineRexEBSAddInInstallationException( e );
			}
		}
		
		/// <summary>
		/// Returns quietly when there is no file, and delete errors are swallowed, so the file can
		/// still exist after this returns.
		/// </summary>
		public void Uninstall()
		{
			if( !IsInstalled )
				return;
			
			try
			{
				File.Delete(this.AddInFilePath);
			}
			catch
			{}
		}
	}

	[Serializable]
	public class PrineRexEBSAddInInstallationException : ApplicationException
	{
		public PrineRexEBSAddInInstallationException()
			: base()
		{ }

		/// <summary>
		/// Passes no message of its own, so the failure details travel only in the inner exception.
		/// </summary>
		public PrineRexEBSAddInInstallationException( Exception innerException )
			: base( null, innerException )
		{ }
	}
}
