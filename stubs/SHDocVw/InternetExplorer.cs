// Stand-in for the SHDocVw COM interop assembly (Microsoft Internet Controls): the
// InternetExplorer automation object the printing library drives to print web pages. Only the
// members the library calls are declared, by their dispatch ids, so on Windows the calls reach
// Internet Explorer; elsewhere no such COM object can be created.
using System.Runtime.InteropServices;

namespace SHDocVw
{
	[ComImport]
	[Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface InternetExplorer
	{
		/// <summary>True while the browser is loading a page or running a command.</summary>
		[DispId(212)]
		bool Busy { get; }

		/// <summary>Stops the current navigation or download.</summary>
		[DispId(106)]
		void Stop();

		/// <summary>Loads the page at the URL.</summary>
		[DispId(104)]
		void Navigate(string URL);

		/// <summary>Runs an OLE command (such as print) on the loaded page.</summary>
		[DispId(502)]
		void ExecWB(int cmdID, int cmdexecopt);

		/// <summary>Closes the browser.</summary>
		[DispId(300)]
		void Quit();
	}
}
