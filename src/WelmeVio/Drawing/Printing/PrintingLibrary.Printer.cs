using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace WelmeVio.Drawing.Printing
{
	public partial class PrintingLibrary
	{
		private partial class Printer
		{
			// DWebBrowserEvents2, the browser's event interface, and the dispatch ids of the events
			// the handlers answer.
			static readonly Guid browserEvents = new Guid( "34A715A0-6587-11D0-924A-0020AFC7AC4D" );
			const int DISPID_PRINTTEMPLATETEARDOWN = 226;
			const int DISPID_DOCUMENTCOMPLETE = 259;
			const int DISPID_NAVIGATEERROR = 271;

			const int OLECMDID_PRINT = 6;
			const int OLECMDEXECOPT_DONTPROMPTUSER = 2;

			static readonly TimeSpan pageTimeout = TimeSpan.FromMinutes( 1 );

			delegate void DocumentCompleteHandler( object pDisp, ref object URL );
			delegate void NavigateErrorHandler( object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel );
			delegate void PrintTemplateTeardownHandler( object pDisp );

			/// <summary>
			/// Loads the page, prints it to the default printer without a prompt and waits until
			/// the print has been handed on, each step for at most a minute.
			/// </summary>
			void PrintUrl( string url )
			{
				ieWait = new AutoResetEvent( false );
				CheckBusy();

				SHDocVw.InternetExplorer browser = IE;
				Delegate complete = new DocumentCompleteHandler( ie_DocumentComplete );
				Delegate navigateError = new NavigateErrorHandler( ie_NavigateError );
				Delegate teardown = new PrintTemplateTeardownHandler( ie_PrintTemplateTeardown );
				ComEventsHelper.Combine( browser, browserEvents, DISPID_DOCUMENTCOMPLETE, complete );
				ComEventsHelper.Combine( browser, browserEvents, DISPID_NAVIGATEERROR, navigateError );
				ComEventsHelper.Combine( browser, browserEvents, DISPID_PRINTTEMPLATETEARDOWN, teardown );
				try
				{
					browser.Navigate( url );
					ieWait.WaitOne( pageTimeout );

					browser.ExecWB( OLECMDID_PRINT, OLECMDEXECOPT_DONTPROMPTUSER );
					ieWait.WaitOne( pageTimeout );
				}
				finally
				{
					ComEventsHelper.Remove( browser, browserEvents, DISPID_DOCUMENTCOMPLETE, complete );
					ComEventsHelper.Remove( browser, browserEvents, DISPID_NAVIGATEERROR, navigateError );
					ComEventsHelper.Remove( browser, browserEvents, DISPID_PRINTTEMPLATETEARDOWN, teardown );
				}
			}
		}
	}
}
