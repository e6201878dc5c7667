using System;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Class that holds an Ftp file as a quick action item, so we can pass it around.
	/// </summary>
	public class QuickFtpItem : Data.FileSystem.Quick.AbstractQuickActionItem
	{
		/// <summary>
		/// Only FtpFile items are wrapped, so a null file is rejected here rather than passed on as
		/// an empty item.
		/// </summary>
		internal QuickFtpItem(FtpFile ftpFile) : base(ftpFile)
		{
			if (ftpFile == null) throw new ArgumentNullException("ftpFile");
		}
	}
}
