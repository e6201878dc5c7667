/*
 * Saves the given content under the file name at the destination through the notification service.
 * The work runs on the base class's background worker, which retries on failure.
 */
using System;

using WelmeVio.BA.GlobalSelections.File;
using WelmeVio.BA.Daemons.Core;

namespace WelmeVio.BA.Daemons.Core.Commands
{
	[Serializable]
	public class SaveFileCommand : Base_NotificationServiceCommand
	{
		private string content;
		private string filename;
		private FileNotificationDestination dest;

		public string Content
		{
			get { return content; }
			set { content = value; }
		}

		public string FileName
		{
			get { return filename; }
			set { filename = value; }
		}

		public FileNotificationDestination Destination
		{
			get { return dest; }
			set { dest = value; }
		}

		public SaveFileCommand() : base()
		{ }

		protected override void DoExecute(object sender, IDesign.Threading.DoWorkEventArgs args)
		{
			NotificationService.SaveFile(FileName, Destination, Content);
		}
	}
}
