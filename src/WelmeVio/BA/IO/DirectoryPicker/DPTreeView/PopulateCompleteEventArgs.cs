using System;
using System.Windows.Forms;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
	/// <summary>
	/// This class carries the completed populate request together with the nodes it produced.
	/// </summary>
	[Serializable]
	public class PopulateCompleteEventArgs: EventArgs
	{
		/// <summary>
		/// The original request that started the populate
		/// that causes this arg
		/// </summary>
		public readonly PopulateRequest PopulateRequest;

		/// <summary>
		/// the list of nodes that were created
		/// </summary>
		internal readonly  AncestorNode[] PopulatedNodes;

		/// <summary>
		/// Default Constructor.
		/// </summary>
		/// <param name="populateRequest">PopulateRequest that was completed</param>
		/// <param name="populatedNodes">AncestorNode[] - Result of the request.</param>
		internal PopulateCompleteEventArgs( PopulateRequest populateRequest, 
			AncestorNode[] populatedNodes)
		{
			// Populated nodes can be an empty array when populating failed.
			this.PopulateRequest = populateRequest;
			this.PopulatedNodes = populatedNodes;
		}
	}
}
