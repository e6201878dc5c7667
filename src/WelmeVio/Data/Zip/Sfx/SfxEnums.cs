using System;

namespace WelmeVio.Data.Zip.Sfx
{
	/// <summary>
	/// Raised by an SFX setting when it changes, so that the prefix is written again.
	/// </summary>
	public delegate void ChangedEventHandler(object sender, EventArgs e);

	/// <summary>
	/// An SFX setting that tells when it changes.
	/// </summary>
	public interface INotifyChanges
	{
		event ChangedEventHandler Changed;
	}

	/// <summary>
	/// The buttons of the self-extractor's dialogs, in the order of ButtonCaptionList's captions.
	/// </summary>
	public enum Buttons
	{
		OK = 0,
		Cancel,
		Abort,
		Skip,
		AlwaysSkip,
		Yes,
		No,
		All,
		None,
		Next,
		Exit,
		Agree,
		Refuse
	}

	/// <summary>
	/// The messages of the self-extractor, in the order of DialogMessageList's messages.
	/// </summary>
	public enum DialogMessages
	{
		Success = 0,
		Error,
		ErrorCreatingFolder,
		Introduction,
		License,
		DestinationFolder,
		Password,
		InsertLastDisk,
		InsertDisk,
		AbortUnzip,
		CreateFolder,
		Overwrite,
		Progress
	}

	/// <summary>
	/// The texts of the self-extractor's dialogs, in the order of DialogStringList's texts.
	/// </summary>
	public enum DialogStrings
	{
		ProgressBar = 0,
		Title,
		CurrentFolder
	}

	/// <summary>
	/// What the self-extractor does with a file that already exists.
	/// </summary>
	public enum ExistingFileBehavior
	{
		Prompt = 0,
		AlwaysOverwrite,
		AlwaysSkip
	}
}
