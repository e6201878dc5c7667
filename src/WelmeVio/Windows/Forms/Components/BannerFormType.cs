using System;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// The buttons a BannerForm shows, and the button a BannerFormEventArgs reports clicked.
	/// </summary>
	[Flags]
	public enum BannerFormType
	{
		None = 0,
		Ok = 1,
		OK = Ok,
		ButtonOk = Ok,
		BtnOk = Ok,
		OKButton = Ok,
		Cancel = 2,
		ButtonCancel = Cancel,
		BtnCancel = Cancel,
		CancelButton = Cancel,
		No = 4,
		Custom = 8,
		BtnCustom = Custom,
		Help = 16,
		OkCancel = Ok | Cancel,
		OKCancel = OkCancel,
		Ok_Cancel = OkCancel,
		ButtonsOKCancel = OkCancel,
		OkCustom = Ok | Custom,
		BtnOkCancelCustom = Ok | Cancel | Custom,
		OKCancelWithCustomButton = BtnOkCancelCustom,
		OKCancelHelp = Ok | Cancel | Help,
		Blank = OkCancel,
		Restore = OkCancel,
		Error = OkCancel,
		Cloud = OkCancel,
	}
}
