/*
 * A banner dialog that shows an rsync server options control and records which of its three
 * buttons the user pressed. A caller loads a setting with SetSourceInfo (edits the source's own
 * RsyncServer) or SetDestination (edits a copy), shows the form, then reads ResultResponse. It
 * reads the edited values back with GetSourceInfo or GetDestination. Both getters call SaveMe on
 * the control before returning. SetNoRetryMode relabels the form for entering another location and
 * disables the Abort button.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

#region Designer Required

using Globalization = WelmeVio.Globalization;

#endregion

#region Core

using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.Core;
using WelmeVio.BA.Restore;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.BA.Restore.Sources.Controls;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Fixed.Controls;
using WelmeVio.FileCatalogue;

#endregion

namespace PrineRexRestore.Sources.Controls
{
	public class PleaseInsertRsyncServerForm : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm, ISourceRetrieverForm
	{
		#region Globalization

		[Globalization.TargetedLocalizedSetting("Title")]
		private static string lsTitle = "Looking for backup...";
		[Globalization.TargetedLocalizedSetting("Text")]
		private static string lsText = "PrineRex - Restore";
		[Globalization.TargetedLocalizedSetting("OKButtonText")]
		private static string lsOKButtonText = "&Retry";
		[Globalization.TargetedLocalizedSetting("Description")]
		private static string lsDescription = "PrineRex cannot connect to your server, or cannot find the requested backup";
		[Globalization.TargetedLocalizedSetting("CustomButtonText")]
		private static string lsCustomButtonText = "&Abort restore";
		[Globalization.TargetedLocalizedSetting("CancelButtonText")]
		private static string lsCancelButtonText = "&Skip";
		/// <summary>
		/// These alternate strings are read only by SetNoRetryMode.
		/// </summary>
		[Globalization.LocalizedSetting]
		private static string altOkText = "&Ok";
		[Globalization.LocalizedSetting]
		private static string altCancelText = "&Cancel";
		[Globalization.LocalizedSetting]
		private static string altTitle = "Alternate backup location";
		[Globalization.LocalizedSetting]
		private static string altDescription = "Please enter your rsync server details";

		#endregion
		private RsyncServerOptionsControl rsyncServerOptionsControl1;

		#region Interface

		#region Designer Required

		private System.ComponentModel.IContainer components;

		#endregion

		private SourceInfo sourceInfo;
		private ResponseType resultResponse;

		#endregion


		#region Form Events

		public PleaseInsertRsyncServerForm()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			// Localization is applied only after InitializeComponent has created the child control
			// and set the designer texts.
			Globalization.LocalizedSettings.LocalizeControl(this, typeof(PleaseInsertRsyncServerForm));
			rsyncServerOptionsControl1.EnableSeedingButton = false;
			rsyncServerOptionsControl1.AllowLocalDirectory = true;
		}

		#endregion

		#region Private Descendants

		protected override void Dispose(bool disposing)
		{
			// Follows the standard dispose pattern: the components container is released only on
			// an explicit Dispose, not during finalization.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.rsyncServerOptionsControl1 = new WelmeVio.BA.BackupDestinations.Fixed.Controls.RsyncServerOptionsControl();
			this.SuspendLayout();
			// 
			// rsyncServerOptionsControl1
			// 
			this.rsyncServerOptionsControl1.Enabled = false;
			this.rsyncServerOptionsControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rsyncServerOptionsControl1.Location = new System.Drawing.Point(15, 75);
			this.rsyncServerOptionsControl1.Name = "rsyncServerOptionsControl1";
			this.rsyncServerOptionsControl1.ScrollLocked = false;
			this.rsyncServerOptionsControl1.Setting = null;
			this.rsyncServerOptionsControl1.Size = new System.Drawing.Size(460, 325);
			this.rsyncServerOptionsControl1.TabIndex = 0;
			// 
			// PleaseInsertRsyncServerForm
			// 
			this.BackColor = System.Drawing.Color.White;
			this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.BtnOkCancelCustom;
			this.CancelButtonText = "&Skip";
			this.ClientSize = new System.Drawing.Size(477, 441);
			this.Controls.Add(this.rsyncServerOptionsControl1);
			this.CustomButtonText = "&Abort restore";
			this.Description = "PrineRex cannot connect to your server, or cannot find the requested backup";
			this.Name = "PleaseInsertRsyncServerForm";
			this.OKButtonText = "&Retry";
			this.Text = "PrineRex - Restore";
			this.Title = "Looking for backup...";
			this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.PleaseInsertRsyncServerForm_OnButtonClicked);
			this.Controls.SetChildIndex(this.rsyncServerOptionsControl1, 0);
			this.ResumeLayout(false);

		}
		public void SetNoRetryMode()
		{
			OKButtonText = altOkText;
			CancelButtonText = altCancelText;
			// With the custom button disabled, ResultResponse can no longer become Abort through a
			// click.
			CustomButtonEnabled = false;
			Title = altTitle;
			Description = altDescription;

		}
		/// <summary>
		/// The returned object is the same sourceInfo passed to SetSourceInfo. If SetSourceInfo was
		/// never called, it is null.
		/// </summary>
		public SourceInfo GetSourceInfo(IBackupDestinationForFileCatalogues originalDestination)
		{
			rsyncServerOptionsControl1.SaveMe();

			return sourceInfo;
		}

		public void SetSourceInfo(SourceInfo info)
		{
			sourceInfo = info;
			// Throws if info is null, or if its Location is not an RsyncServer.
			rsyncServerOptionsControl1.Setting = (RsyncServer)sourceInfo.Location;
			rsyncServerOptionsControl1.LoadMe();
		}

		/// <summary>
		/// Unlike SetSourceInfo, this works on a new RsyncServer. GetDestination therefore returns
		/// that copy, not originalDestination.
		/// </summary>
		public void SetDestination(RsyncServer originalDestination)
		{
			//Set the Setting, but we need to copy the original otherwise we'll be editing the stuff the client had before.

			rsyncServerOptionsControl1.Setting = new RsyncServer(originalDestination);
			rsyncServerOptionsControl1.LoadMe();

		}

		public RsyncServer GetDestination()
		{
			rsyncServerOptionsControl1.SaveMe();
			return rsyncServerOptionsControl1.Setting;
		}

		public ResponseType ResultResponse { get { return resultResponse; } }


		/// <summary>
		/// Each button maps to one response: Custom is Abort, Ok is Retry, Cancel is Skip. If none
		/// of these fires, resultResponse keeps the enum's default value.
		/// </summary>
		private void PleaseInsertRsyncServerForm_OnButtonClicked(object sender, ref WelmeVio.Windows.Forms.Components.BannerFormEventArgs e)
		{
			if (e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.BtnCustom)
			{
				resultResponse = ResponseType.Abort;
			}

			if (e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.BtnOk)
			{
				resultResponse = ResponseType.Retry;
			}

			if (e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.BtnCancel)
			{
				resultResponse = ResponseType.Skip;
			}
		}

		#endregion
	}
}
