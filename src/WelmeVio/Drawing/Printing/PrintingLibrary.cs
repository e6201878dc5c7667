/*
 * Prints HTML pages, URLs and on-screen controls, and manages the list of printer names a print
 * job goes to. A URL print takes a machine-wide named mutex, then visits each selected printer in
 * turn: it makes that printer the Windows default, adding a printer connection first if needed. It
 * then prints on a separate STA thread through an Internet Explorer automation object, and
 * restores the original default printer at the end. Control printing renders the controls to a
 * bitmap and prints it through a standard print dialog. Printer lists are plain ArrayLists of
 * address strings, and a static default list is persisted through the static settings mechanism.
 */
using System;
using System.Reflection;
using System.Threading;
using System.IO;
using System.Collections;
using System.Management;
using System.Drawing.Printing;

using System.IO.Compression;

using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.Preferences;

using SHDocVw;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.IO;
using System.Runtime.InteropServices;
using WelmeVio.Drawing.Printing.Helpers;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace WelmeVio.Drawing.Printing
{
	[Serializable]
	public partial class PrintingLibrary : LoggingBase, ILoggable
	{
		[LocalizedSetting]
		static string lsErrorTitle = "PrineRex - Printing";

		/// <summary>
		/// The number passed to the verification attribute matches the count of format placeholders
		/// in the string; here there is one, {0}, which receives the exception message.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification( 1 )]
		static string lsErrorSuccess = "Windows failed to print, returning: '{0}'.\r\n"
			+"Check your printing permissions by entering Printers and Faxes in the Control Panel, right clicking on the printer and selecting the Security tab.";
	
		[LocalizedSetting, LocalizedSettingVerification( 4 )]
		static string STR_NoConnectionToPrinter0CanBeMadeSkippingPrintOf1 = "No connection to printer '{0}' can be made (win32 error {1} - {2}) - skipping print of '{3}'";
	
		[LocalizedSetting, LocalizedSettingVerification( 3 )]
		static string STR_NoConnectionToPrinter0AttemptingToAddConnection = "No connection to printer '{0}' (win32 error {1} - {2}), attempting to add connection";
		
		[LocalizedSetting, LocalizedSettingVerification( 1 )]
		static string STR_NoShareNameFoundForRemotePrinter = "The share name could not be found for printer '{0}' Windows was unable to connect to the printer";
		
		[StaticSetting]
		static string STR_Htm = ".htm";

		/// <summary>
		/// Shared by every instance created with useDefaultPrinters set to true, so changes made
		/// through any of them change the defaults as well.
		/// </summary>
		[StaticSetting]
		protected static ArrayList defaultSelectedPrinters ; // not for external use, here for binary serialization purposes only
	
		[NonSetting]
		public ArrayList SelectedPrinters ;
		/// <summary>
		/// Set by PrintBitmapWithUI just before printing and read by the PrintPage handler, so only
		/// one bitmap print can be in flight at a time.
		/// </summary>
		[NonSetting]
		static Image printImage;

		/// <summary>
		/// Win32 error code that EnumPrinters reports when the supplied buffer is too small;
		/// enumPrintersOnServer relies on it to size its second call.
		/// </summary>
		[NonSetting]
		const int ERROR_INSUFFICIENT_BUFFER = 122;

		static string STR_NavigateDidntCompleteInAllowedTimePeriodContinui = "Navigate didn't complete in allowed time period, continuing anyway";

		[StaticSetting]
		static string STR_SoftwareicrosoftnternetExplorerageSetup = "Software\\Microsoft\\Internet Explorer\\PageSetup";

		[LocalizedSetting]
		static string STR_PrintedByPrineRexbd = "Printed by PrineRex&b&d";

		[StaticSetting]
		static string STR_FooterValue = "footer";

		static string STR_ExecWBPrintDidntCompleteInAllowedTimePeriodConti = "ExecWB (print) didn't complete in allowed time period, continuing anyway";

		[StaticSetting]
		static int PrintWaitTime = 300000;
		
		[DllImport("winspool.drv", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern bool SetDefaultPrinter(string Name);
		[DllImport("winspool.drv", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern bool AddPrinterConnection(string Name);
		[DllImport("winspool.drv", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern bool EnumPrinters(PrinterEnumFlags Flags, string Name, uint Level,
			IntPtr pPrinterEnum, uint cbBuf, ref uint pcbNeeded, ref uint pcReturned);
		
		
		/// <summary>
		/// Settings are loaded before the null check so that a persisted printer list wins; an
		/// empty list is used only when nothing was loaded.
		/// </summary>
		static PrintingLibrary()
		{
			// load static settings
			StaticSettings.Load( typeof(PrintingLibrary) );

			if ( defaultSelectedPrinters == null)
			{
				defaultSelectedPrinters = new ArrayList();
			}
		}
		
		public PrintingLibrary() : this( false )
		{
		}
		
		/// <summary>
		/// Used to create a print library and assign it the system default printers.
		/// </summary>
		public PrintingLibrary( bool useDefaultPrinters )
		{
			// The instance keeps a reference to the static list rather than a copy, so AddPrinter
			// and RemovePrinter edit the defaults directly.
			if ( useDefaultPrinters )
			{
				lock( defaultSelectedPrinters )
				{
					SelectedPrinters = defaultSelectedPrinters;
				}
			}
			else
			{
				SelectedPrinters = new ArrayList();
			}
		}
		
		public PrintingLibrary( ArrayList selectedPrinters )
		{
			// The caller's list is kept by reference, not copied.
			SelectedPrinters = selectedPrinters;
		} 
		
		
		// pass the html as a string to the printing library and it will be printed to all of the current printers.
		public void PrintHtml( string html )
		{
			// A GUID file name keeps concurrent calls from overwriting each other's temporary
			// file.
			string path = Path.Combine( BasicPreferences.GetInstance().TempPath
				,Guid.NewGuid().ToString() + STR_Htm );
		
			try
			{
				using ( StreamWriter sw = File.CreateText( path ) )
				{
					sw.Write( html );
				}
				
				PrintUrl( path );
			}
			finally
			{
				// The file is removed even if printing throws, and a failed delete is ignored so
				// that it cannot hide the original exception.
				if ( File.Exists( path ))
				{
					try
					{
						File.Delete( path );
					}
					catch 
					{
					}
				}
			}
		}
		
		
		public virtual void PrintUrl( string url )
		{
			// Blocks until no other instance of the same type in any process of the same entry
			// assembly is printing, because each print job changes the machine-wide default
			// printer.
			Mutex printingMutex = WaitTillItsMyTurn();
			
			try
			{
				DoPrintUrl( url );
			}
			finally
			{
				LetSomeoneElseHaveAGo( printingMutex );
			}
		}

		public static void PrintControlWithUI( IWin32Window owner, Control controlToPrint, bool landscape )
		{
			PrintControlWithUI( owner, controlToPrint, 0, 0, landscape);
		}
		public static void PrintControlWithUI( IWin32Window owner, Control controlToPrint, int rightMargin, int topMargin, bool landscape )
		{
			// The bitmap is the control's full size and only its client rectangle is drawn; the
			// margin arguments of this overload are not applied.
			Bitmap bitmapToPrint = new Bitmap( controlToPrint.Width, controlToPrint.Height);
			controlToPrint.DrawToBitmap( bitmapToPrint, controlToPrint.ClientRectangle);
			
			PrintBitmapWithUI( owner, bitmapToPrint, landscape);
		}
	
		
		public static void PrintControlWithUI( IWin32Window owner, Control controlToPrint1, Control controlToPrint2, int rightMargin, int topMargin, bool landscape )
		{
			// The two controls sit side by side, the bitmap being as tall as the taller one. For
			// example, widths 200 and 300 with a right margin of 10 give a bitmap 520 wide, and
			// the second control is drawn starting at x = 210.
			Bitmap bitmapToPrint = new Bitmap( controlToPrint1.Width + controlToPrint2.Width + rightMargin*2
				, (controlToPrint1.Height > controlToPrint2.Height) ? controlToPrint1.Height : controlToPrint2.Height );
			
			controlToPrint1.DrawToBitmap( bitmapToPrint, controlToPrint1.ClientRectangle);
			
			Rectangle r2 = controlToPrint2.ClientRectangle;
			r2.Offset( controlToPrint1.Width + rightMargin, 0);
			
			controlToPrint2.DrawToBitmap( bitmapToPrint, r2 );
						
			PrintBitmapWithUI( owner, bitmapToPrint, landscape);
		}

		static void PrintBitmapWithUI( IWin32Window owner, Bitmap bitmapToPrint, bool landscape )
		{
			printImage = bitmapToPrint;

			using ( PrintDialog printDialog = new PrintDialog() )
			{
				printDialog.UseEXDialog = true;
				printDialog.Document = new System.Drawing.Printing.PrintDocument();
				printDialog.Document.DefaultPageSettings.Landscape = landscape;
				// A single page is printed, since the handler never sets HasMorePages.
				printDialog.Document.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(Document_PrintPage);
				
				if ( printDialog.ShowDialog( owner ) == DialogResult.OK )
				{
					try
					{
						printDialog.Document.Print();
					}
					catch ( Win32Exception ex )
					{
						// Only Win32Exception is caught here, which is what a spooler failure such
						// as missing print permission raises; the message is reported through the
						// formatted error text.
						using ( ErrorPopup popup = new ErrorPopup( lsErrorTitle, String.Format( lsErrorSuccess, ex.Message ) ) )
						{
							popup.ShowDialog( owner );
						}
					}
				}
			}
		}

		private static void Document_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			// Draws the stored bitmap at a fixed offset of 50,50 from the page's top-left corner,
			// without scaling.
			e.Graphics.DrawImage( printImage, 50,50);
		}


		// Printers

		public void AddPrinter( PrinterAddress printerAddress )
		{
			// Duplicate addresses are ignored, and only the address string is stored, not the
			// PrinterAddress object.
			if (!SelectedPrinters.Contains( printerAddress.Address ))
			{
				SelectedPrinters.Add( printerAddress.Address );
			}
		}

		public void RemovePrinter( PrinterAddress printerAddress )
		{
			try
			{	
				// Removing an address that is not in the list does nothing.
				SelectedPrinters.Remove( printerAddress.Address ); 
			}
			catch
			{
			}
		}
		
		
		// as of Dec 2008, uses System.Drawing.Printing.PrinterSettings.InstalledPrinters
		// http://msdn.microsoft.com/en-us/library/system.drawing.printing.printersettings.installedprinters.aspx
		public static ArrayList GetInstalledPrinterNamesAsStrings()
		{
			ArrayList printers = new ArrayList();
			// Returns a snapshot: printers installed later are not picked up by a list already
			// returned.
			foreach ( string s in PrinterSettings.InstalledPrinters )
			{
				printers.Add( s );
			}
			return printers;
		}
		
		

		public static ArrayList GetInstalledPrinterNamesAsPrinterAddresses()
		{
			ArrayList printers = new ArrayList();
			foreach ( string s in PrinterSettings.InstalledPrinters )
			{
				printers.Add( new PrinterAddress( s ) );
			}
			return printers;
		}
		
		static bool IsPrinterRemote( string printerName )
		{
			// A name is treated as remote only when it has the UNC form with a leading double
			// backslash.
			if ( printerName.StartsWith( @"\\" ))
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Resolves the share name of a remote printer queue by enumerating the shared printers on
		/// its server. For example, "\\srv\HP Laser" whose share is "HPL" becomes "\\srv\HPL". It
		/// throws ArgumentException for local names and NoShareNameException when no enumerated
		/// printer matches.
		/// </summary>
		public static string GetPrinterShareNameForRemote( string printerName )
		{
			string printerShareName;
			string shareName = String.Empty;
			string output = String.Empty;
			
			if ( IsPrinterRemote( printerName ) )
			{
				printerShareName = PathHandler.GetFileNameFromFullPath( printerName );
			}
			else
			{
				throw new ArgumentException("local printer sent to GetPrinterShareNameForRemote(string printerName)");
			}
			
			string server = WelmeVio.IO.PathHandler.GetRootPath( printerName );
      
		
			PRINTER_INFO_2[] pinfos = enumPrintersOnServer(server);
			if ( pinfos != null )
			{
				foreach (PRINTER_INFO_2 pinfo in pinfos)
				{
					// The comparison ignores case, so a differently cased name still finds its
					// queue.
					if ( pinfo.pPrinterName.ToLower() == printerName.ToLower() )
					{
						shareName = pinfo.pShareName;
						break;
					}
				}
			}
			
			if ( shareName == String.Empty )
			{
				throw new PrintingLibrary.NoShareNameException(String.Format( STR_NoShareNameFoundForRemotePrinter, printerName ));
			}

			output = printerName.Replace( printerShareName, shareName );
		
			return output;
		}
		
		/// <summary>
		/// Uses the usual two-call Win32 pattern. The first call passes no buffer and learns the
		/// required size; if it succeeds outright, null is returned. On ERROR_INSUFFICIENT_BUFFER,
		/// a buffer of that size is allocated and the call is repeated. Any other error is thrown
		/// as a Win32Exception.
		/// </summary>
		static PRINTER_INFO_2[] enumPrintersOnServer(string serverName)
		{
			uint cbNeeded = 0;
			uint cReturned = 0;
			if (EnumPrinters(PrinterEnumFlags.PRINTER_ENUM_NAME | PrinterEnumFlags.PRINTER_ENUM_SHARED,
				serverName, 2, IntPtr.Zero, 0, ref cbNeeded, ref cReturned))
			{
				return null;
			}

			int lastWin32Error = Marshal.GetLastWin32Error();
			if (lastWin32Error == ERROR_INSUFFICIENT_BUFFER)
			{
				IntPtr pAddr = Marshal.AllocHGlobal((int)cbNeeded);
				if (EnumPrinters(PrinterEnumFlags.PRINTER_ENUM_NAME | PrinterEnumFlags.PRINTER_ENUM_SHARED,
					serverName, 2, pAddr, cbNeeded, ref cbNeeded, ref cReturned))
				{
					// Look at the returned list and find the file print queue
					PRINTER_INFO_2[] Printers = new PRINTER_INFO_2[cReturned];
					long offset = pAddr.ToInt64();
					Type type = typeof(PRINTER_INFO_2);
					// The structures lie back to back in the buffer, so each one is read at the
					// next multiple of the marshalled structure size.
					int increment = Marshal.SizeOf(type);

					for (int i = 0; i < cReturned; i++)
					{
						Printers[i] = (PRINTER_INFO_2)Marshal.PtrToStructure(new IntPtr(offset), type);
						offset += increment;
					}
					// The strings are copied into managed structures before the buffer is
					// released.
					Marshal.FreeHGlobal(pAddr);
					return Printers;
				}
				lastWin32Error = Marshal.GetLastWin32Error();
			}
			throw new Win32Exception(lastWin32Error);
		}

		#region Defaults
		
		/// <summary>
		/// Makes this instance's list the new default by reference and persists it, so later
		/// changes to SelectedPrinters also change the defaults until the next save.
		/// </summary>
		public void SaveToDefaults()
		{
			lock( defaultSelectedPrinters )
			{
				defaultSelectedPrinters = SelectedPrinters;
				StaticSettings.Save( typeof( PrintingLibrary ) );
			}
		}

		#endregion // Defaults
		
		#region Printing

		void DoPrintUrl( string url )
		{
			string originalDefaultPrinter;
			PrinterSettings settings = new PrinterSettings();

			// A new PrinterSettings reports the current Windows default printer, which the finally
			// block restores after every selected printer has been handled.
			originalDefaultPrinter = settings.PrinterName;
			
			try
			{
				// Copy to a new ArrayList to prevent an exception when the SelectedPrinters collection is modified from another thread
				foreach ( string printerName in new ArrayList ( SelectedPrinters ) )
				{
					bool defaultSet = false;
					
					try
					{
						// SetDefaultPrinter fails when this user has no connection to the printer;
						// adding a connection is then tried with the name as given and, for remote
						// printers, with its resolved share name.
						if ( !PrintingLibrary.SetDefaultPrinter ( printerName ) )
						{
							string message = String.Format( STR_NoConnectionToPrinter0AttemptingToAddConnection, printerName, Marshal.GetLastWin32Error(), new Win32Exception( Marshal.GetLastWin32Error()).Message );

							LogEvent( EventLevel.Info, message );
							EventLog.AlternateLog( LogCategory.Category, message );

							EventLog.AlternateLog(LogCategory.Category, "Attempting to add printer connection for " + printerName);

							// Because of short-circuit evaluation, the share-name lookup runs only
							// if adding the connection by the name as given fails.
							if ( PrintingLibrary.AddPrinterConnection( printerName ) || ( IsPrinterRemote( printerName )&& PrintingLibrary.AddPrinterConnection( PrintingLibrary.GetPrinterShareNameForRemote( printerName ) ) ))
							{
								EventLog.AlternateLog( LogCategory.Category, "Successfully added printer connection for " + printerName + " attempting to set to default..." );

								if (PrintingLibrary.SetDefaultPrinter(printerName))
								{
									defaultSet = true;
								}
							}

							message = String.Format( STR_NoConnectionToPrinter0CanBeMadeSkippingPrintOf1, printerName, Marshal.GetLastWin32Error(), new Win32Exception(Marshal.GetLastWin32Error()).Message, url );

							LogError( ErrorLevel.Warning
								, LogCategory.ErrorNoPrinterConnection, message );

							EventLog.AlternateLog( LogCategory.Category, message );
						}
						else
						{
							defaultSet = true;
						}

						if (defaultSet)
						{
							EventLog.AlternateLog( LogCategory.Category, "Successfully set default printer to " + printerName + " attempting to print..." );
							PrintUrlInSTAThread( url );
						}
					}
					catch (Exception e)
					{
						// An exception from one printer, including NoShareNameException or
						// Win32Exception from the share lookup, is logged and the loop moves on to
						// the next printer.
						LogError(ErrorLevel.Warning, LogCategory.ErrorNoPrinterConnection, e.Message );
						EventLog.AlternateLog(LogCategory.Category, e.Message);
					}
				}
			}
			finally
			{
				EventLog.AlternateLog( LogCategory.Category, "Setting default printer back to " + originalDefaultPrinter);
				
				SetDefaultPrinter( originalDefaultPrinter );
			}
		}

		/// <summary>
		/// The Internet Explorer automation object is COM and is driven on its own STA thread; Join
		/// makes the call block until that printer's job finishes, so printers are handled one
		/// after another.
		/// </summary>
		static void PrintUrlInSTAThread( string url )
		{
			Printer p = new Printer( url );
			
			Thread thread = new Thread ( p.DoPrintUrl );
			thread.SetApartmentState( ApartmentState.STA );
			thread.Start();
			thread.Join();
		}

		private partial class Printer : LoggingBase, ILoggable
		{
			string url ;

			AutoResetEvent ieWait;
			
			/// <summary>
			/// Static, so one browser instance is reused by every Printer object; CheckBusy clears
			/// it to force a fresh instance.
			/// </summary>
			static SHDocVw.InternetExplorer ie;

			static SHDocVw.InternetExplorer IE
			{
				get
				{
					if ( ie == null )
					{
						// The instance is created lazily from the COM class ID on first use.
						ie = (SHDocVw.InternetExplorer) Activator.CreateInstance( Marshal.GetTypeFromCLSID( new Guid( "0002DF01-0000-0000-C000-000000000046" ) ) );
					}
					return ie;
				}
			}

			public Printer( string url )
			{
				this.url = url;
			}
			
			public void DoPrintUrl()
			{
				PrintUrl( url );
			}
			
			/// <summary>
			/// Stops a browser that is still loading. If it is still busy a second later, it quits
			/// the browser and clears the cached instance so that the next IE access creates a new
			/// one.
			/// </summary>
			static void CheckBusy()
			{
				if ( IE.Busy )
				{
					IE.Stop();
					Thread.Sleep(1000);		//	wait so the IE can stop, else the file cannot be deleted and no content will be printed.
											//	we need to know whether the printing has stopped loading the file and is now unloading, or whether
											//	the page is finished. Doesnt appear to be any way to tell the difference..

					if ( IE.Busy )
					{
						IE.Quit();
						Thread.Sleep(1000); // wait 1 second just in case
						ie = null;
					}
				}
			}
			
			void ie_NavigateError(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel)
			{
				string message = String.Format( "NavigateError {0} on '{1}'", URL, StatusCode );
				
				LogEvent( EventLevel.Info, message );
				EventLog.AlternateLog( LogCategory.Category, message );
			}

			/// <summary>
			/// Together with the DocumentComplete handler, this signals ieWait so that a thread
			/// blocked on it after starting a navigation or print can continue.
			/// </summary>
			void ie_PrintTemplateTeardown(object pDisp)
			{
				ieWait.Set();
			}

			private void ie_DocumentComplete(object pDisp, ref object URL)
			{
				ieWait.Set();
			}
	

			ILogCategory ILoggable.LogCategory
			{
				get { return LogCategory; }
			}

			public PrinterLC LogCategory
			{
				get { return thisLogCategory; }
			}

			internal static PrinterLC thisLogCategory
			{
				// Each access returns a new PrinterLC instance.
				get { return new PrinterLC(); }
			}	
		}
		
				
		Mutex WaitTillItsMyTurn() 
		{
			Assembly assembly = Assembly.GetEntryAssembly();
			// The name is made of the entry assembly's full name and the runtime type name, so a
			// subclass gets a separate mutex from PrintingLibrary itself.
			string mutexName = assembly.FullName + "-" + this.GetType().Name;
			Mutex printingMutex = new Mutex(false, mutexName );
			// Waits without a timeout; a mutex left behind by a thread or process that exited is
			// acquired with an AbandonedMutexException.
			printingMutex.WaitOne(-1, false );
			return printingMutex;
		}
		
		void LetSomeoneElseHaveAGo(Mutex mutex)
		{
			if ( mutex != null)
			{
				// Must run on the thread that acquired the mutex, which holds true because
				// PrintUrl releases it in its own finally block.
				mutex.ReleaseMutex();
				mutex.Close();
				mutex = null;
			}
		}
		
		#endregion
		
		[Serializable]
		public class NoShareNameException : ApplicationException
		{
			public NoShareNameException(string message) : base (message)
			{
				
			}
		}
		
		ILogCategory ILoggable.LogCategory
		{
			get { return LogCategory; }
		}

		public PrinterLC LogCategory
		{
			get { return thisLogCategory; }
		}

		internal static PrinterLC thisLogCategory
		{
			get { return new PrinterLC(); }
		}
	}
}
