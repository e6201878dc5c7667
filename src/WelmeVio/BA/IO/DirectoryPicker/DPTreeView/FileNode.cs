/*
 * Wraps a traversed leaf as a file row in the directory picker tree. The constructor copies the
 * leaf's name, full path, details and image key, and registers a default and a disabled image. The
 * parent is held directly and the base gets no tree part, so Parent and the owning tree view come
 * from that stored node. Files cannot be populated.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using WelmeVio.Traverser;
using WelmeVio.Windows.Forms;
using WelmeVio.BA.Images;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
	/// <summary>
	/// exposes the file and selection for the file tree
	/// </summary>
	public class FileNode:AncestorNode
	{
		
		#region STRINGS
		private const string	STR_CantPopulateAFile	 = "can't populate a file";
		#endregion

		#region Data
		ITreeLeaf leaf = null;
		AncestorNode parent;
		#endregion

		#region Public Methods
		
		/// <summary>
		/// A null leaf fails at the base call, since its name is read there.
		/// </summary>
		public FileNode(DirectoryPickerController controller, 
						ITreeLeaf leaf, AncestorNode parent)
			: base ( controller, null, leaf.Name)
		{
			this.leaf = leaf;

			this.pathInfo = new PathInfo(leaf.FullPath);
			this.parent = parent;
			
			this.Details = leaf.Details;

			this.ImageKey = leaf.ImageKey;

			this.Images.AddImageKey(NodeImageType.Default, leaf.ImageKey);
			this.Images.AddImageIndex(NodeImageType.Disabled, 29);
		}

		public override AncestorNode Parent
		{
			get{ return parent; }
		}

		protected override CustomTreeView ParentTreeView
		{
			// Null when the parent's tree view is not a CustomTreeView.
			get{ return parent.TreeView as CustomTreeView; }
		}

		/// <summary>
		/// Reads 2 when checked and 0 otherwise; writes pass the value to SetState unchanged.
		/// </summary>
		internal int State
		{
			get
			{
				if (Checked)
					return 2;
				return 0;
			}
			set
			{
				this.SetState(value);
			}
		}

		public ITreeLeaf Leaf
		{
			get{ return leaf; }
		}
		#endregion

		#region Overridable Leaf accessors

		/// <summary>
		/// This function is called when the node is added to the tree, so the images must be initialized.
		/// 
		/// Overidable
		/// </summary>
		public virtual Image GetImage()
		{
			Image bm = null;
			// Only keys other than "File" go through the shell icon lookup. A failed lookup falls
			// back to the document image.
			if (leaf.ImageKey != "File")
				try 
				{
					bm = ShellHelper.GetIcon(leaf.ImageKey, true).ToBitmap();
				}
				catch{}
			if (bm == null)
			{
				bm = DirectoryPickerImages.GetImage(DirectoryPickerImagesType.Document);
			}
			return bm;
		}	

		#endregion

		#region REQUIRED METHODS
		public override NodeType GetNodeType()
		{
			return NodeType.File;
		}

		/// <summary>
		/// A file has no children to load, so this always throws.
		/// </summary>
		public override void DirPopulate()
		{
			throw new Exception(STR_CantPopulateAFile);
		}

		public override bool IsDirectory()
		{
			return false;
		}
		#endregion
	}
}
