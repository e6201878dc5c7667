/*
 * Shows a note inside a bordered, coloured box whose label grows in height with its text. NoteText
 * reads and writes that label's text directly, and LblNote_SizeChanged repaints the legend through
 * Refresh.
 */
using System;
using WelmeVio.Windows.Forms.Components;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Controls.Helpers
{
	[SettingContext("Additional Note legend, used in the wizard and when editing a job", "AdditionalNoteLegend.jpg")]
	public sealed partial class AdditionalNoteLegend : 
		AutosizingSettingContainer, 
		ISaveLoadableEndPoint
	{
		public AdditionalNoteLegend()
		{
			InitializeComponent();
			
			LocalizedSettings.LocalizeControl(this, this.GetType());
			
		}

		public string NoteText 
		{
			get { return lblNote.Text; }
			set { lblNote.Text = value;	}
		}

		private void LblNote_SizeChanged(object sender, EventArgs e)
		{
			this.Refresh();
		}
	}
}
