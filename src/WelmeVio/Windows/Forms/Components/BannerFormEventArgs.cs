using System;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// Tells a BannerForm's OnButtonClicked handlers which button was clicked; a handler sets
	/// OkToClose to false to keep the form open.
	/// </summary>
	public class BannerFormEventArgs : EventArgs
	{
		public BannerFormType buttonClicked;

		private bool okToClose = true;

		public BannerFormEventArgs(BannerFormType buttonClicked)
		{
			this.buttonClicked = buttonClicked;
		}

		public bool OkToClose
		{
			get { return okToClose; }
			set { okToClose = value; }
		}
	}
}
