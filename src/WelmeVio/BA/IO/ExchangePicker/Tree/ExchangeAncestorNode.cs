/*
 * Base tree node for the exchange picker, carrying a population flag and empty virtual check and
 * expand handlers for subclasses to override.
 */
using System;
using System.Windows.Forms;

namespace WelmeVio.BA.IO.ExchangePicker.Tree
{
	[Serializable]
	public class ExchangeAncestorNode : TreeNode
	{
		/// <summary>
		/// Starts false; subclasses can use it to record that child nodes have been filled.
		/// </summary>
		protected bool isPopulated = false;

		public virtual void CheckHandler( object sender , TreeViewCancelEventArgs e )
		{
		}

		public virtual void ExpandHandler( object sender , TreeViewCancelEventArgs e )
		{
		}
	}
}
