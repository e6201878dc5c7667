using System;
using System.Windows.Forms;

using System.ComponentModel;
using WelmeVio.Logging;
using WelmeVio.Replicator.Privileges;
using WelmeVio.Traverser;
using WelmeVio.Threading;
using IDesign.Helpers;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
	/// <summary>
	/// This class calls populate on nodes asynchronously to the windows UI threads.
	/// </summary>
	internal class PopulateWorkerThread : BaseWorkerThread
	{
		#region STRINGS
		private const string STR_UnauthorizedExceptionInFilepopulate	 = "UnauthorizedException in filepopulate";
		private const string STR_ExceptionInFilePopulateOfDirectorynode	 = "exception in file populate of directorynode ";
		private const string STR_ErrorGettingFileListIn	 = "error getting file list in ";
		#endregion

		[field:NonSerialized]
		internal event PopulateCompleteEventHandler DirPopulateComplete;

		[field:NonSerialized]
		internal event PopulateCompleteEventHandler FilePopulateComplete;

		/// <summary>
		/// This is fired when an exception occurs in populating any Directory Node.
		/// </summary>
		[field:NonSerialized]
		internal event Action<System.Exception> PopulatingDirectoryNodeException;

		/// <summary>
		/// Disables all processing of any queued up requests
		/// </summary>
		protected override bool FinishAllRequestsBeforeEnd
		{
			get
			{
				return false;
			}
		}

		#region Constructor
		/// <summary>
		/// The name is added to a fixed prefix to tell worker threads apart.
		/// </summary>
		public PopulateWorkerThread(string name): base("Populate Worker Thread: " + name)
		{
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// This adds a request to the queue of things to do
		/// 
		/// Note, that if we're ending the thread as we're adding to the queue, that this request is not added.
		/// </summary>
		/// <param name="populateRequest">Request to be set.</param>
		public void Request(PopulateRequest populateRequest)
		{
			ExceptionIfDisposed();
			// Requests with no node to populate are dropped without an error.
			if(populateRequest == null || populateRequest.CallingNode == null)
				return;

			// This is put in now because:
			// If a node gets destroyed after being removed from a DirectoryTreeView after
			// markEnding is called, we don't want to call request, causing the Queue
			// to be destroyed immediately.
			if(this.EndLoop)	// thread already exited?  or being destroyed
				return;
			// The only way to end up here is between those two lines two code
			// a race condition.  This can happen if the timer was going while
			// another thread calls excecuteEnd.  This can also happen
			// when a thread calls request or requests after ExecuteEnd is called.

			base.Request ((object)populateRequest);
		}
		#endregion

		#region Thread Execution

		protected override void Run()
		{
			base.Run();
		}

		protected override void ProcessRequest(object request)
		{
			PopulateRequest populateRequest = request as PopulateRequest;
			ExceptionIfDisposed();

			if (populateRequest != null)
			{
				// The backup privilege is enabled only while this request is handled, so folders
				// the user cannot normally open can still be listed.
				using (Privilege privilege = new Privilege("SeBackupPrivilege"))
				{
					privilege.Enable();
				
					if (populateRequest.Request == PopulateRequest.RequestType.FilePopulate)
					{
						this.ProcessFileRequest(populateRequest);
					}
					else if (populateRequest.Request == PopulateRequest.RequestType.DirPopulate)
					{
						this.ProcessDirectoryRequest(populateRequest);
					}

					// NetworkPopulate is not handled here and throws inside the privilege block.
					if (populateRequest.Request == PopulateRequest.RequestType.NetworkPopulate)
					{
						throw new NotImplementedException("NetworkPopulate shouldn't be called in PopuplateWorkerThread");
					}
				}
			}
		}
		#region ProcessDirectoryRequest
		private string[] GetDirectoryNamesFromEnumerable(AncestorNode parentNode, ITreePart parentTreePart)
		{
			System.Collections.ArrayList listdirs = new System.Collections.ArrayList();
			foreach (ITreePart childTreePart in parentTreePart.GetSubTrees())
					listdirs.Add(childTreePart.GetPath().LogicalPath);
			return (string[]) listdirs.ToArray(typeof(string));
		}
		/// <summary>
		/// This work processes an existing complete partial update.
		/// </summary>
		/// <param name="populateRequest">The populateRequest object</param>
		private void ProcessDirectoryRequest(PopulateRequest populateRequest)
		{
			DateTime populateStart = DateTimeEx.Now;
			AncestorNode[] partialResults = null;
			try
			{
				string[] subdirs;
				if (populateRequest.PartialResults != null)
				{
					partialResults = populateRequest.PartialResults;
					// A resumed request reuses the names captured on the first pass, so the slots
					// in the partial results still match the same folders.
					subdirs = populateRequest.CallingNode.subDirectories;
				}
				else
				{
					populateRequest.CallingNode.subDirectories = this.GetDirectoryNamesFromEnumerable(
						populateRequest.CallingNode, 
						populateRequest.CallingNode.TreePart);
					subdirs = populateRequest.CallingNode.subDirectories;
					partialResults = new AncestorNode[subdirs.Length];
				}

				int j=0;
				// The sub-trees are enumerated again, and index j assumes they come back in the
				// same order and number as the stored names.
				foreach (ITreePart childTreePart in populateRequest.CallingNode.TreePart.GetSubTrees())
				{
					if (partialResults[j] == null)
					{
						string childDirectoryName = subdirs[j];
						string childPath = childDirectoryName.EndsWith(@"\")
							? childDirectoryName
							: childDirectoryName + @"\";
					
						AncestorNode childNode;
					
						if (childTreePart is IProvideTreeNode)
						{
							childNode = ((IProvideTreeNode) childTreePart).GetTreeNode(populateRequest.CallingNode.Controller);
						}
						else
						{
							childNode = new DirectoryNode(populateRequest.CallingNode.Controller, childTreePart, 
								new PathInfo(childPath, populateRequest.CallingNode.pathInfo.NetworkPathKey));
						}

						partialResults[j] = childNode;

						// After 200 ms, if other requests are waiting, the half-done array is
						// stored and the request is queued again, so one large folder does not
						// hold up other nodes; filled slots are skipped on the next pass.
						if (!this.QueueEmpty
							&& (DateTimeEx.Now - populateStart).TotalMilliseconds > 200)
						{
							populateRequest.PartialResults = partialResults;
							//pause populating if queue is not empty, and if we've been populating for too long (in this case 200 ms)
							//then resume the populating later, after we clear other messages.
							Request(populateRequest);
							return;
						}
					}
					j++;
				}
			}
			catch(UnauthorizedAccessException ex)
			{
				// On failure listeners get an empty result, and nothing more is reported for
				// this request.
				EventsHelper.UnsafeFireInParallel(new CancelEventHandler(CheckCancel), DirPopulateComplete, new object[]{this, new PopulateCompleteEventArgs(populateRequest, new DirectoryNode[0])});
				EventLog.UnsavedLog("Unauthorized exception in populating directorynode " + ex.ToString());
				return;
			}
			catch(Exception ex)
			{
				EventsHelper.UnsafeFireInParallel(new CancelEventHandler(CheckCancel), DirPopulateComplete, new object[]{this, new PopulateCompleteEventArgs(populateRequest, new DirectoryNode[0])});
				EventLog.UnsavedLog("exception in populating directorynode " + ex.ToString());
				if (this.PopulatingDirectoryNodeException != null)
				{
					EventsHelper.UnsafeFire(this.PopulatingDirectoryNodeException, new object[]{ex});
				}
				return;
			}

			// Once the thread is ending, no completion is fired, so nodes that are being torn down
			// are not updated.
			if (!base.EndLoop)
			{
				EventsHelper.UnsafeFireInParallel(new CancelEventHandler(CheckCancel), DirPopulateComplete, new object[]{this, new PopulateCompleteEventArgs(populateRequest, partialResults)});
			}
		}
		#endregion
		#region ProcessFileRequest

		private FileNode[] GetFileNodesFromParent(AncestorNode parentNode, out string[] subfiles)
		{
			System.Collections.Generic.List<string> leafNames = new System.Collections.Generic.List<string>();
			System.Collections.Generic.List<FileNode> resultingFilenodes = new System.Collections.Generic.List<FileNode>();

			// Leaves of any other type get no file node but are still added to the name list, so
			// the names and the nodes may differ in count.
			foreach (ITreeLeaf leaf in parentNode.TreePart.GetLeaves())
			{
				if (leaf is IProvideFileNode)
				{
					resultingFilenodes.Add(((IProvideFileNode)leaf).GetFileNode(parentNode));
				}
				else if (leaf is FileTreeLeaf)
				{
					resultingFilenodes.Add(new FileNode(parentNode.Controller, leaf, parentNode));
				}
				leafNames.Add(leaf.Name);
			}

			subfiles = leafNames.ToArray();
			return resultingFilenodes.ToArray();
		}

		/// <summary>
		/// Process Files for therad queue
		/// </summary>
		/// <param name="populateRequest">PopulateRequest</param>
		private void ProcessFileRequest(PopulateRequest populateRequest)
		{
			DateTime populateStart = DateTimeEx.Now;
			// Files are listed only once per node; later file requests do nothing.
			if(populateRequest.CallingNode.FilePopulated)
				return;	//if it's already populated, nothing else to do.

			FileNode[] fileNodes = null;
			try
			{
				string[] subfiles;
				fileNodes = GetFileNodesFromParent(populateRequest.CallingNode, out subfiles);

				populateRequest.CallingNode.subFiles = subfiles;
			}
			catch (UnauthorizedAccessException)
			{
				EventLog.UnsavedLog(STR_UnauthorizedExceptionInFilepopulate);
			}
			catch(Exception ex)
			{
				EventLog.UnsavedLog(STR_ExceptionInFilePopulateOfDirectorynode + ex.ToString());
			}
			finally
			{
				// Even after a failure the node gets an empty file list, so later code never finds
				// it null; the event may still carry null nodes.
				if(populateRequest.CallingNode.fileNodes == null)
				{
					populateRequest.CallingNode.fileNodes = new FileNode[]{};
				}
			}

			// MarkEnding can be called while we are still getting the file list.
			if (!base.EndLoop)
			{
				// Tell listeners that the file request is complete.
				EventsHelper.UnsafeFireInParallel(new CancelEventHandler(CheckCancel),
					FilePopulateComplete, new object[]{this, 
						  new PopulateCompleteEventArgs(populateRequest, fileNodes)});
			}
		}

		#endregion
		#endregion
		/// <summary>
		/// Cancels the rest of the parallel event delivery once the thread has been told to end.
		/// </summary>
		private void CheckCancel(object sender, CancelEventArgs e)
		{
			if (base.EndLoop)
			{
				e.Cancel=true;
			}
		}

	}
}
