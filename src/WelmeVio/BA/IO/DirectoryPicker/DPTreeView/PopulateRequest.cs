using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
	/// <summary>
	/// This class is used by DirectoryPickerTree.
	/// </summary>
	[Serializable]
	public class PopulateRequest
	{
		/// <summary>
		/// Default Constructor.
		/// </summary>
		/// <param name="callingNode">AncestorNode - Node to Populate.</param>
		/// <param name="request">RequestType - Type of request i.e. DirPopulate, FilePopulate, 
		/// NetworkPopulate, RequestSize</param>
		public PopulateRequest(AncestorNode callingNode, RequestType request) : this(callingNode, request, false)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="callingNode">AncestorNode - Node to Populate.</param>
		/// <param name="request">RequestType - Type of request i.e. DirPopulate, FilePopulate, 
		/// NetworkPopulate, RequestSize</param>
		/// <param name="expandAfterPopulate">bool - Expands Node after populating.</param>
		public PopulateRequest(AncestorNode callingNode, RequestType request, bool expandAfterPopulate)
		{
			// No partial results yet, so the first pass of the worker builds the child list from
			// the start.
			CallingNode = callingNode;
			PartialSize = 0;
			PartialResults = null;
			Request = request;

			ExpandAfterPopulate = expandAfterPopulate;
		}
		
		/// <summary>
		/// the calling node is the node that should be populated
		/// </summary>
		public readonly AncestorNode CallingNode;

		/// <summary>
		/// The total size accumulated thus far for this request
		/// </summary>
		public long PartialSize;
		/// <summary>
		/// Partial results accumulated thus far for this request
		/// </summary>
		public AncestorNode [] PartialResults;
		/// <summary>
		/// The type of request this this
		/// </summary>
		public RequestType Request;
		/// <summary>
		/// Is this just going to expand the node that was populated
		/// </summary>
		public readonly bool ExpandAfterPopulate;

		/// <summary>
		/// PopUpRequest Type
		/// </summary>
		public enum RequestType
		{
			/// <summary>Populate Directories</summary>
			DirPopulate,
			/// <summary>Populate Files</summary>
			FilePopulate,
			/// <summary>Populate Network Folders</summary>
			NetworkPopulate,
			/// <summary>Request Size for Populate Request.</summary>
			RequestSize
		}
	}
}
