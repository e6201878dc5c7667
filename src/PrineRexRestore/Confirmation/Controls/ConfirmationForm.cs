/*
 * Runs the restore confirmation window in two phases. Before the restore it lists the controller's
 * tasks and lets the user pick the backup location, destination and options. Pressing OK switches
 * the same window into a progress view fed by controller events. The controller holds all restore
 * data, and the form attaches to its per-restore events only when a restore starts, detaching them
 * on cancel or on closing after completion. Worker-thread events are marshalled onto the UI thread
 * and mostly just store counters and names in fields; a one-second timer turns those into progress
 * bar, label and row text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.Restore.RestoreObjects;
using WelmeVio.Globalization;
using WelmeVio.Functional;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Restore;
using WelmeVio.Restore.RestoreDestination;
using System.Text;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.SupportedApplications;
using WelmeVio.SupportedApplications.Exchange;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Windows.Forms.VisualStyles;
using PrineRexRestore.Sources.Controls;
using WelmeVio.IO;
using WelmeVio.FileCatalogue;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms.Popups;
using TaskOutcome = WelmeVio.Replicator.TreeReplicator.TaskOutcome;
using ExchangeServer = WelmeVio.BA.IO.ExchangePicker.Helpers.ExchangeServer;

namespace PrineRexRestore.Confirmation.Controls
{
	using PrineRexRestore.Images;

	public partial class ConfirmationForm : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm
	{
		public ConfirmationForm(ConfirmationController controller)
			: base()
		{
			// These three subscriptions last for the whole life of the form, unlike the seven
			// restore events that are attached in ConfirmationForm_OnButtonClicked and removed by
			// Unsubscribe.
			this.controller = controller;
			this.controller.RestoreSizeTotalChanged += new EventHandler(controller_restoreSizeTotalChanged);
			this.controller.RestorerChanged += controller_RestorerChanged;
			controller.MailboxMatcherEvent += controller_MailboxMatcherHandler;

			InitializeComponent();

			//
			// Language Initialization
			//
			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ConfirmationForm));

			// The destination picker is built at runtime from the controller's provider and docked
			// into the empty destinationPanel; every change it reports is written straight to
			// controller.AlternateDestination.
			AlternateDestinationControl destinationControl = new AlternateDestinationControl(controller.GetRestoreDestinationControlProvider);
			destinationControl.DestinationChanged += new EventHandler<RestoreDestinationChangedEventArgs>(destinationControl_DestinationChanged);
			destinationControl.Dock = DockStyle.Top;
			destinationPanel.Controls.Add(destinationControl);

			// The options control is placed at (2,4) and sized 273x80 so it fits inside the 278x86
			// restoreOptionsBorderedPanel; if it can change the task list, the list view is
			// rebuilt on each change.
			System.Windows.Forms.Control restoreOptionsControl = controller.GetRestoreOptionsControlProvider.GetRestoreOptionsControl();
			restoreOptionsControl.Location = new Point(2, 4);
			restoreOptionsControl.Size = new Size(273, 80);
			if (restoreOptionsControl is IModifyTaskList)
			{
				((IModifyTaskList)restoreOptionsControl).TaskListChanged += ConfirmationForm_TaskListChanged;
			}
			restoreOptionsBorderedPanel.Controls.Add(restoreOptionsControl);

			// Setting the combo to index 0 raises SelectedIndexChanged, which clears any alternate
			// backup path on the controller.
			UpdateList();
			SetLocationComboBoxText();

			// The loop always breaks after one pass, so only the first task is checked; a mailbox
			// restore there hides the backup location panel.
			foreach(var restoreTask in this.controller.RestoreObject.GetTasks())
			{
				if ( restoreTask is MailboxRestoreTask ) 
					alternateSourceBorderedPanel.Visible = false;
				break;
			}
			

			// specific setup for rSync Server
			if (this.controller.OriginalBackupLocation is RsyncServer)
			{
				// For rsync the path can't be typed; it comes from the browse dialog, which sets
				// AlternateBackupLocation directly.
				alternateSourceBrowseTextBox.Enabled = false;
			}
			// specific setup for iSCSI Server
			if (this.controller.OriginalBackupLocation is ISCSI)
			{
				alternateSourceBorderedPanel.Visible = false;
			}
		}

		private void ConfirmationForm_TaskListChanged(object sender, EventArgs e)
		{
			SetListViewItems();
		}

		private void destinationControl_DestinationChanged(object sender, RestoreDestinationChangedEventArgs e)
		{
			controller.AlternateDestination = e.RestoreDestination;
		}

		private void UpdateList()
		{
			SetListViewItems();
		}

		/// <summary>
		/// May be raised off the UI thread; BeginInvoke queues the same handler on the UI thread
		/// without blocking the caller, and that second call rebuilds the list.
		/// </summary>
		private void controller_RestorerChanged(object sender, WelmeVio.BA.Restore.RestoreObjects.RestorerChangedEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke((EventHandler<WelmeVio.BA.Restore.RestoreObjects.RestorerChangedEventArgs>)(controller_RestorerChanged), sender, e);
				return;
			}

			UpdateList();
		}

		/// <summary>
		/// Creates one ConfirmationListViewItem per task from controller.GetTasks and swaps all
		/// rows in a single BeginUpdate/EndUpdate batch. Progress handlers later find rows by task
		/// reference, so a rebuild replaces the items they update.
		/// </summary>
		private void SetListViewItems()
		{
			// Restore Objects
			System.Collections.ArrayList items = new System.Collections.ArrayList();

			foreach (var t in controller.GetTasks())
			{
				items.Add(new ConfirmationListViewItem(t));
			}

			listView1.BeginUpdate();
			listView1.Items.Clear();
			listView1.Items.AddRange((System.Windows.Forms.ListViewItem[])items.ToArray(typeof(System.Windows.Forms.ListViewItem)));
			listView1.EndUpdate();

		}

		private Dictionary<Path, RestoreError> errorList = new Dictionary<Path, RestoreError>();
		private List<ReportEventArgs> reportItems = new List<ReportEventArgs>();
		private string progressString = string.Empty;

		/// <summary>
		/// Index 0 means the original location and index 1 an alternate one;
		/// alternateSourceComboBox_SelectedIndexChanged depends on this order.
		/// </summary>
		private void SetLocationComboBoxText()
		{
			alternateSourceComboBox.Items.Clear();
			alternateSourceComboBox.Items.AddRange(new string[] {lsOriginalBackupLocation, 
                                                                 lsAlternateBackupLocation});
			alternateSourceComboBox.SelectedIndex = 0;
		}

		[LocalizedSetting]
		protected static string lsNothingToRestore = "Nothing is selected for restore.";

		/// <summary>
		/// Commits the typed path to the controller. Rsync locations are skipped because their path
		/// is set through the browse dialog. An empty box falls back to the original location by
		/// selecting index 0, whose handler clears the alternate path. A path that fails validation
		/// leaves the controller unchanged after the popup, but the list is still rebuilt.
		/// </summary>
		private void SetAlternateSourceFromTextBox()
		{
			if (controller.OriginalBackupLocation is RsyncServer)
				return;

			if (alternateSourceBrowseTextBox.Text == string.Empty)
			{
				alternateSourceComboBox.SelectedIndex = 0;
				return;
			}

			if (ValidateControl(alternateSourceBrowseTextBox, true))
			{
				SetAlternateSource(alternateSourceBrowseTextBox.Text);
			}

			UpdateList();
		}

		/// <summary>
		/// Runs the control's validators through ValidateShell with the form's owner as the window
		/// parent and passes showPopup to its ShowPopup setting; returns whether validation passed.
		/// </summary>
		bool ValidateControl(WelmeVio.Windows.Forms.Validation.IValidatable control, bool showPopup)
		{
			return new WelmeVio.Windows.Forms.Validation.ValidateShell(control, (IWin32Window)Owner)
			                                                     	{ ShowPopup = showPopup }.
			                                                     	Validate();
		}

		private void SetAlternateBackupLocationFromTextBox()
		{
			string alternateLocation = alternateSourceBrowseTextBox.Text;
			if (controller.AlternateBackupPath == alternateLocation)
				return;

			if (alternateLocation == string.Empty)
			{
				alternateSourceComboBox.SelectedIndex = 0;
			}
			else if (ValidateControl(alternateSourceBrowseTextBox, true))
			{
				SetAlternateSource(alternateSourceBrowseTextBox.Text);
			}
		}

		private void SetAlternateSource(string source)
		{
			controller.AlternateBackupPath = source;
		}

		private void SetAlternateBackupLocation(IBackupDestinationForFileCatalogues backupLocation)
		{
			controller.AlternateBackupLocation = backupLocation;
		}

		void configureMailboxRestoreButton_Click(object sender, EventArgs e)
		{
			controller.RestoreObject.LaunchMailboxMatcher();
		}

		/// <summary>
		/// true hides the configuration panels and shows the result panel, progress-state panel,
		/// copy link and progress bar; both groups sit at about y=300 in panel1, so they take turns
		/// in the same area.
		/// </summary>
		void SetRestoreMode(bool isRestoreMode)
		{
			destinationPanel.Visible = !isRestoreMode;
			alternateSourceBorderedPanel.Visible = !isRestoreMode;
			restoreOptionsBorderedPanel.Visible = !isRestoreMode;

			resultBorderedPanel.Visible = isRestoreMode;
			progressStateBorderedPanel.Visible = isRestoreMode;
			progressStateCopyLinkLabel.Visible = isRestoreMode;

			restoreProgressBar.Visible = isRestoreMode;
		}

		/// <summary>
		/// Choosing the alternate location grows the panel from 50 to 100 pixels, uncovering the
		/// browse panel placed at y=50, and takes the current text only if it validates with no
		/// popup. Choosing the original location collapses the panel and sets the alternate path to
		/// an empty string.
		/// </summary>
		private void alternateSourceComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (alternateSourceComboBox.SelectedIndex == 1)
			{
				alternateSourceBorderedPanel.Height = 100;

				if (ValidateControl(alternateSourceBrowseTextBox, false))
				{
					SetAlternateSource(alternateSourceBrowseTextBox.Text);
				}
				alternateSourceBrowseTextBox.Focus();
			}
			else
			{
				alternateSourceBorderedPanel.Height = 50;
				SetAlternateSource(string.Empty);
			}
		}

		private void listView1_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
		{
			switch (e.ColumnIndex)
			{
				case 0:
					e.NewWidth = 25;
					e.Cancel = true;
					break;
				case 2:
					if (e.NewWidth < 320)
					{
						e.NewWidth = 320;
						e.Cancel = true;
					}
					break;
			}
		}

		private void alternateSourceBrowseButton_Click(object sender, EventArgs e)
		{
			if (controller.OriginalBackupLocation is RsyncServer)
			{
				// The rsync dialog runs in no-retry mode; a Retry response is taken as the user
				// supplying a server, which becomes the alternate backup location, and its remote
				// Cygwin path is shown in the disabled text box.
				using (PleaseInsertRsyncServerForm form = new PleaseInsertRsyncServerForm())
				{
					form.SetNoRetryMode();
					form.SetDestination((RsyncServer)controller.OriginalBackupLocation);

					form.ShowDialog(this);

					if (form.ResultResponse == ResponseType.Retry)
					{
						RsyncServer path = form.GetDestination();
						SetAlternateBackupLocation(path);
						alternateSourceBrowseTextBox.Text = path.RemotePath.CygwinPath;
					}
				}


			}
			else
			{
				// Only a non-empty folder path is taken; it is placed in the box with the caret at
				// its end and then committed just as the Set button would.
				WelmeVio.Windows.Forms.FolderBrowser folderBrowser = new WelmeVio.Windows.Forms.FolderBrowser(SpecialFolderType.MyComputer, lsSelectSourcePath);
				folderBrowser.Show(this);
				if (folderBrowser.Path != string.Empty)
				{
					alternateSourceBrowseTextBox.Text = folderBrowser.Path;
					alternateSourceBrowseTextBox.SelectionStart = folderBrowser.Path.Length;
					SetAlternateSourceFromTextBox();
				}
			}
		}

		private void alternateSourceBrowseSetButton_Click(object sender, EventArgs e)
		{
			SetAlternateSourceFromTextBox();
		}

		private void alternateDestinationBrowseTextBox_Leave(object sender, EventArgs e)
		{
			this.AcceptButton = oldAcceptButton;
		}

		/// <summary>
		/// While the path box has focus, Enter clicks Set instead of the form's accept button; the
		/// previous accept button is kept in oldAcceptButton and put back on Leave.
		/// </summary>
		private void alternateSourceBrowseTextBox_Enter(object sender, EventArgs e)
		{
			oldAcceptButton = this.AcceptButton;
			this.AcceptButton = alternateSourceBrowseSetButton;
		}

		private void alternateSourceBrowseTextBox_Leave(object sender, EventArgs e)
		{
			this.AcceptButton = oldAcceptButton;
		}

		/// <summary>
		/// Copies the whole progress log. A single space is used when the label is empty because
		/// Clipboard.SetText rejects an empty string.
		/// </summary>
		void progressStateCopyLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (string.IsNullOrEmpty(this.progressStateLabel.Text) == false)
			{
				Clipboard.SetText(this.progressStateLabel.Text);
			}
			else
			{
				Clipboard.SetText(" ");
			}
		}

		private void viewReportButton_Click(object sender, EventArgs e)
		{
			controller.ShowReport();
		}

		/// <summary>
		/// Handles the banner buttons. Cancel before completion asks for confirmation and aborts
		/// the restore. Any button after completion, when OK reads Done, only detaches events. OK
		/// before a restore runs the checks and then starts the restore, keeping the window open.
		/// </summary>
		private void ConfirmationForm_OnButtonClicked(object sender, ref BannerFormEventArgs e)
		{
			if (e.buttonClicked == BannerFormType.Cancel || restoreComplete)
			{
				if (!restoreComplete)
				{
					DialogResult dr;
					using (WarningPopup popup = new WarningPopup(lsText, lsCancelRestore))
					{
						dr = popup.ShowDialog(this);
					}

					// Declining the cancel prompt keeps both the window and the restore running.
					if (dr != System.Windows.Forms.DialogResult.OK)
					{
						// user cancelled aborting the restore so we can't exit
						e.OkToClose = false;
						return;
					}

					// the restore will exit when it has finished its current
					// update. It could take some time though.
					controller.Abort();
				}
				// Runs on every path that lets the window close, so no controller event reaches a
				// closed form.
				Unsubscribe();
			}
			else if (listView1.Items.Count == 0)
			{
				// With no rows there is nothing to restore, so the user is warned and the window
				// stays open.
				MessageBox.Show(lsNothingToRestore, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.OkToClose = false;
			}
			else
			{
				// Gathers running backup jobs for the warning, one name per line indented four
				// spaces. A running job the proxy can't fetch still sets backupRunning but adds no
				// name.
				var jobProxy = FlexibleBADaemonProxy.Instance;
				BackupJobCurrentExecutionStatus [] activeStatuses = jobProxy.Jobs.FetchCurrentJobStatuses();
				StringBuilder sb = new StringBuilder();

				bool backupRunning = false;
				foreach (var status in activeStatuses)
				{
					if (status.CurrentOverallStatus == BackupJobOverallStatus.Running)
					{
						backupRunning = true;
						BackupJob job = jobProxy.Jobs.FetchJob(status.JobKey);
						if (job != null)
						{
							sb.Append("    ");
							sb.AppendLine(job.Name);
						}
					}
				}

				// The restore proceeds only if the user confirms with OK in the warning popup.
				if (backupRunning)
				{
					String message = string.Format(lsBackupIsRunning, sb.ToString());

					DialogResult dr;
					using (WarningPopup popup = new WarningPopup(lsText, message))
					{
						dr = popup.ShowDialog(this);
					}

					if (dr != DialogResult.OK)
					{
						// continue running this form because the user
						// decided to cancel so they can stop the backup
						// and try again 
						e.OkToClose = false;
						return;
					}

				}

				// The Exchange check runs unless a SpecificPathRestoreDestination is chosen;
				// having no destination counts as restoring to the original place. An exception
				// from the check is treated as an empty list. If any server needs SP2, its name is
				// listed, the events are detached and the method returns without starting the
				// restore.
				if (controller.AlternateDestination == null || (controller.AlternateDestination != null && !(controller.AlternateDestination is SpecificPathRestoreDestination)))
				{
					// check Exchange 
					bool exSP2Required = false;
					List<string> faildedExchangeServer = new List<string>();
					try
					{
						faildedExchangeServer = this.getExchange2003ServersNeedingSP2();
					}
					catch
					{ 
					}

					StringBuilder sb2 = new StringBuilder();
					sb2.AppendLine(lsExchange2003SP2Message);

					foreach (string tempstr in faildedExchangeServer)
					{
						exSP2Required = true;
						sb2.AppendLine(tempstr);
					}

					if (exSP2Required)
					{
						MessageBox.Show(sb2.ToString(), lsExchange2003SP2NotInstalledCaption, MessageBoxButtons.OK);
						Unsubscribe();
						return;
					}
				}

				////////////////// Start Restore 
				controller.CreateFileList = checkBox_GenerateFileList.Checked;
				// The options are locked once their values are copied to the controller, so the
				// restore runs with what was shown.
				checkBox_GenerateFileList.Enabled = false;
				checkBox_queueBackupJob.Enabled = false;
				controller.QueueBackupWhenRestoreIsRunning = checkBox_queueBackupJob.Checked;
				

				// OK stays disabled until restoreCompleted. Committing the text box here picks up
				// a path typed without leaving the box, before the panels are hidden.
				this.OKButtonEnabled = false;
				// in case user modefied the text without defocus it
				SetAlternateSourceFromTextBox();
				SetRestoreMode(true);

				// Keeps the window open so it can show progress; the close happens on the later
				// Done click.
				e.OkToClose = false;


				// send event handle to controller
				controller.startTask += this.controller_startTask;
				// All seven handlers are attached before controller.Restore, so even the first
				// task start reaches the form; Unsubscribe removes the same set.
				controller.restoreCompleted += this.controller_restoreCompleted;
				controller.fileRestored += this.controller_fileRestored;
				controller.fileRestoring += this.controller_fileRestoring;
				controller.progressUpdated += this.controller_progressUpdated;
				controller.restorePointFailed += this.controller_restorePointFailed;
				controller.endTask += this.controller_endTask;

				// init progress bar max value
				restoreProgressBar.Maximum = GetRestoreProgressBarMaximum(controller.RestoreSizeTotal);

				// start update timer
				updateTimer.Enabled = true;

				// clean UI
				this.hideTapeRestoreUIControl();

				// start restore
				controller.Restore();
			}
		}

		/// <summary>
		/// Offers the tape tool only when the restore object is a single backup whose catalogue is
		/// on tape and whose result type is numerically above Succeeded. It then shows an OK-only
		/// explanation and grows the result panel to 66 pixels to reveal the button at y=40.
		/// Returns whether the button was shown.
		/// </summary>
		private bool recommendTapeRestoreUI()
		{
			var so = this.controller.RestoreObject as ISingleBackupRestoreObject;

			if (so == null)
				return false;

			if (so.Catalogue.Medium != WelmeVio.FileCatalogue.FileCatalogue.MediumType.Tape)
			{
				return false;
			}

			if ((int)this.controller.Report.Result.ResultType <= (int)WelmeVio.BA.Images.ResultImagesType.Succeeded)
			{
				return false;
			}

			// pop up a message for the customer to know the reason of shwoing the tapeRestoreButton_Click button
			using (WarningPopup popup = new WarningPopup(@"PrineRex Restore Console", lsLaunchCopyFromTapeUIMessage))
			{
				// hide cancel button
				popup.OKButtonOnly = true;
				popup.ShowDialog(this);
			}

			// show tape restore button
			this.resultBorderedPanel.SuspendLayout();
			this.resultBorderedPanel.Height = 66;
			this.tapeRestoreButton.Enabled = true;
			this.tapeRestoreButton.Visible = true;
			this.resultBorderedPanel.ResumeLayout();

			return true;
		}

		/// <summary>
		/// Resets the result panel to 45 pixels and hides the tape button; runs before each restore
		/// so an earlier suggestion does not remain.
		/// </summary>
		private void hideTapeRestoreUIControl()
		{
			// going back to original state
			this.resultBorderedPanel.SuspendLayout();
			this.resultBorderedPanel.Height = 45;
			this.tapeRestoreButton.Enabled = false;
			this.tapeRestoreButton.Visible = false;
			this.resultBorderedPanel.ResumeLayout();
		}

		/// <summary>
		/// Removing a handler that was never attached does nothing in C#, so this is also fine on a
		/// cancel before any restore began.
		/// </summary>
		private void Unsubscribe()
		{
			controller.startTask -= this.controller_startTask;
			controller.restoreCompleted -= this.controller_restoreCompleted;
			controller.fileRestored -= this.controller_fileRestored;
			controller.fileRestoring -= this.controller_fileRestoring;
			controller.progressUpdated -= this.controller_progressUpdated;
			controller.restorePointFailed -= this.controller_restorePointFailed;
			controller.endTask -= this.controller_endTask;
		}

		/// <summary>
		/// Invoke blocks the worker until the UI has processed the start. The previously active row
		/// is marked with lsDone, the new row becomes the one the timer updates, and its result
		/// icon is reset by casting the blank image index to TaskOutcome.
		/// </summary>
		void controller_startTask(RestoreTask obj)
		{
			if (InvokeRequired)
			{
				this.Invoke(new Action<RestoreTask>(controller_startTask), obj);
				return;
			}

			var confirmationItem = GetConfirmationListViewItemByTask(obj);

			if (confirmationItem != null)
			{
				if (activeConfirmationListViewItem != null)
				{
					activeConfirmationListViewItem.ProgressString = lsDone;
				}

				activeConfirmationListViewItem = confirmationItem;
				confirmationItem.SetResult((TaskOutcome)ResultImages.Instance.GetBlankImageIndex());
			}
		}

		/// <summary>
		/// Matches rows by reference to their task and skips rows whose Completed flag is set, so a
		/// finished or unknown task gives null and its events are ignored.
		/// </summary>
		private ConfirmationListViewItem GetConfirmationListViewItemByTask(RestoreTask task)
		{
			foreach (ConfirmationListViewItem item in listView1.Items)
			{
				if (item.Completed)
					continue;

				if (item.Task == task)
					return item;
			}
			return null;
		}

		/// <summary>
		/// Handles the event where the file has been successfully restored by the restore code
		/// </summary>
		/// <param name="obj">the file that was restored</param>
		void controller_fileRestored(Path obj, UInt64 size)
		{
			// Only adds the size to the byte total and counts the file; UpdateProgress shows both
			// on the next timer tick.
			if (InvokeRequired)
			{
				this.Invoke(new Action<Path, UInt64>(controller_fileRestored), obj, size);
				return;
			}

			// advance the counter
			progressValue += size;
			restoredItems++;

		}

		/// <summary>
		///Handles the event when the file is about to be started while it is restored 
		///by the restore code
		///</summary >
		/// <param name = "obj" > the file that was restored</param >
		/// <param name="size">the file size.</param >
		void controller_fileRestoring(Path obj, ulong size)
		{
			if (InvokeRequired)
			{
				this.Invoke(new Action<Path, ulong>(controller_fileRestoring), obj, size);
				return;
			}
			// Remembers the file being worked on; the timer shows it with its size, and the size
			// is omitted when it is zero.
			restoringItemName = obj.LogicalPath;
			restoringItemSize = size;
		}

		/// <summary>
		/// restoreComplete decides how the banner button acts. progressValue is restored bytes,
		/// scaled by multiplier for the bar. An empty restoringItemName makes the label show
		/// progressString instead.
		/// </summary>
		private bool restoreComplete = false;
		private int restoredItems = 0;
		private ulong restoringItemSize;
		private ulong progressValue = 0ul;
		private string restoringItemName = "";
		private ConfirmationListViewItem activeConfirmationListViewItem = null;

		void updateTimer_Tick(object sender, EventArgs e)
		{
			UpdateProgress();
		}

		/// <summary>
		/// Divides the byte total by multiplier so it fits the Int32 progress bar. The label reads
		/// "Restoring: name (size)" while a file name is set, and otherwise shows the latest
		/// progress string.
		/// </summary>
		void UpdateProgress()
		{
			if (InvokeRequired)
			{
				this.BeginInvoke(new Action(UpdateProgress));
				return;
			}
			Int32 progValue = (Int32)(progressValue / multiplier);
			this.restoreProgressBar.Value = progValue;

			bool hasItemName = !string.IsNullOrWhiteSpace(restoringItemName);

			string labelRestoringText = "";
			if (hasItemName)
			{
				labelRestoringText = string.Format(lsRestoringItem, restoringItemName);
				if (restoringItemSize > 0)
				{
					labelRestoringText += string.Format("  ({0})", WelmeVio.Text.SimpleByteSizeFormatter.FormatSize(restoringItemSize));
				}
			}
			else
			{
				labelRestoringText = progressString;
			}
			labelRestoring.Text = labelRestoringText;

			if (activeConfirmationListViewItem != null && hasItemName)
			{
				// The row shows the item currently in progress, one past those finished, capped at
				// the total. With RestoreItems 10: restoredItems 4 gives "Processing 5 out of 10
				// item(s)", and restoredItems 10 gives 11, which is capped to 10. With no known
				// total it shows "Restoring ..." instead.
				int itemCount = restoredItems + 1;
				if (controller.RestoreItems > 0
					&& itemCount > controller.RestoreItems)
				{
					itemCount = controller.RestoreItems;
				}
				string itemProgressText;

				if (controller.RestoreItems > 0)
				{
					itemProgressText = string.Format(lsProgress, itemCount, controller.RestoreItems);
				}
				else
				{
					itemProgressText = string.Format(lsProcessingItem, "...");
				}

				activeConfirmationListViewItem.ProgressString = itemProgressText;
			}

		}

		/// <summary>
		/// The verification numbers on these strings equal their placeholder counts: one, two and
		/// one.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		private static string lsRestoringItem = "Restoring: {0}";

		[LocalizedSetting]
		[LocalizedSettingVerification(2)]
		private static string lsProgress = "Processing {0} out of {1} item(s)";

		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		private static string lsProcessingItem = "Restoring {0}";

		/// <summary>
		/// Divisor that keeps byte counts within Int32 for the progress bar. It starts at 1 and is
		/// set at most once.
		/// </summary>
		private ulong multiplier = 1;

		/// <summary>
		/// Only totals above Int32.MaxValue (2,147,483,647) set a multiplier. For example,
		/// 5,000,000,000 bytes gives a ratio of about 2.33, rounded up to 3, so the maximum is
		/// 1,666,666,666. Later calls keep that multiplier and only rescale the maximum.
		/// </summary>
		private int GetRestoreProgressBarMaximum(ulong restoreTotalSize)
		{
			if (multiplier == 1 && Int32.MaxValue < restoreTotalSize)
			{
				decimal doubleMultiplier = (decimal)restoreTotalSize / Int32.MaxValue;
				multiplier = (ulong)Math.Ceiling(doubleMultiplier);
			}

			return (Int32)(restoreTotalSize / multiplier);
		}

		/// <summary>
		/// Keeps the bar maximum in step when the controller's total changes during setup or the
		/// restore.
		/// </summary>
		void controller_restoreSizeTotalChanged(object sender, EventArgs e)
		{
			restoreProgressBar.Maximum = GetRestoreProgressBarMaximum(controller.RestoreSizeTotal);
		}

		/// <summary>
		/// Stops the timer and clears the file name so the final UpdateProgress shows the last
		/// progress string. It then shows the result icon and text, saves the report, re-enables OK
		/// as Done and sets restoreComplete so the next click closes the window. The bar is filled
		/// unless the result is Failed. The tape check comes last because it may open a dialog.
		/// </summary>
		void controller_restoreCompleted(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				this.Invoke(new EventHandler(controller_restoreCompleted), sender, e);
				return;
			}

			updateTimer.Enabled = false;
			restoringItemName = "";
			UpdateProgress();

			if (activeConfirmationListViewItem != null)
			{
				activeConfirmationListViewItem.ProgressString = lsDone;
			}

			resultPictureBox.Image = controller.Report.Result.GetImage();
			resultValueLinkLabel.Text = controller.Report.Result.ToString();

			viewReportButton.Visible = true;

			controller.Report.SaveSettings();

			this.OKButtonEnabled = true;
			this.OKButtonText = lsDone;

			restoreComplete = true;

			if (controller.Report.Result.ResultType != WelmeVio.BA.Images.ResultImagesType.Failed)
			{
				restoreProgressBar.Value = restoreProgressBar.Maximum;
			}

			// try to get the recommendation UI
			recommendTapeRestoreUI();


		}

		void controller_progressUpdated(object sender, WelmeVio.Activities.ProgressEventArgs args)
		{
			if (InvokeRequired)
			{
				this.Invoke(new WelmeVio.Activities.ProgressEventHandler(controller_progressUpdated), sender, args);
				return;
			}

			// The newest status line is put above the earlier ones, so the scrolling label reads
			// newest first; progressString keeps only the latest for the timer.
			progressStateLabel.Text = args.ProgressString + "   \n" + progressStateLabel.Text;
			progressString = args.ProgressString;
		}

		void controller_endTask(RestoreTask x1, TaskOutcome x2)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<RestoreTask, TaskOutcome>(controller_endTask), x1, x2);
				return;
			}

			// Sets the final result icon on the row for the finished task, if that row is not
			// already marked Completed.
			var item = GetConfirmationListViewItemByTask(x1);

			if (item != null)
			{
				item.SetResult(x2);
			}
		}

		/// <summary>
		/// Shows the snapshot failure dialog modally and writes the user's choice into
		/// args.Response for the raiser to read.
		/// </summary>
		void controller_restorePointFailed(FailureEventArgs args)
		{
			using (var form = new SnapshotFailedForm())
			{
				form.ShowDialog(this);
				args.Response = form.Response;
			}
		}

		private void controller_MailboxMatcherHandler(object sender, MailboxMatcherEventArgs args)
		{
			if (InvokeRequired)
			{
				this.Invoke(new EventHandler<MailboxMatcherEventArgs>(controller_MailboxMatcherHandler), sender, args);
				return;
			}

			using (MailboxMatcherForm form = new MailboxMatcherForm())
			{
				form.EventArgs = args;

				form.UpdateMailboxMatcher();
				// Cancelling the matcher dialog sets args.Cancel; the dialog is owned by the
				// form's owner.
				args.Cancel = form.ShowDialog(Owner) == DialogResult.Cancel;
			}

		}

		/// <summary>
		/// Gathers the ServerInfo of each mailbox task's destination server once, comparing with
		/// List.Contains, and returns the names of those that NeedToInstallExchange2003SP2 flags.
		/// Tasks with no server or no ServerInfo are skipped.
		/// </summary>
		private List<string> getExchange2003ServersNeedingSP2()
		{
			List<string> rtnList = new List<string>();

			CheckExchange2003SP2 checkExSP2 = new CheckExchange2003SP2();
			List<ServerInfo> originalserverList = new List<ServerInfo>();
			foreach (var item in controller.RestoreObject.GetTasks())
			{
				if (item is MailboxRestoreTask)
				{
					var mailboxRestoreTask = item as MailboxRestoreTask;
					ExchangeServer exchangeServer = mailboxRestoreTask.DestinationServer;
					if (exchangeServer != null)
					{
						if (originalserverList.Contains(exchangeServer.ServerInfo) == false)
						{
							ServerInfo serverInfo = exchangeServer.ServerInfo;
							if (serverInfo != null)
							{
								originalserverList.Add(serverInfo);
							}
						}
					}
				}
			}

			foreach (ServerInfo serverInfo in originalserverList)
			{
				if (checkExSP2.NeedToInstallExchange2003SP2(serverInfo))
				{
					rtnList.Add(serverInfo.Name);
				}
			}

			return rtnList;
		}



		/// <summary>
		/// Starts taperestoreui.exe by file name. Disposing the Process object frees only its
		/// handle, so the launched tool keeps running.
		/// </summary>
		private void tapeRestoreButton_Click(object sender, EventArgs e)
		{
            using (System.Diagnostics.Process proc = new System.Diagnostics.Process())
			{
                proc.StartInfo.FileName = "taperestoreui.exe";
			 	proc.Start();
			}
        }

		#region Strings
		/// <summary>
		/// Each TargetedLocalizedSetting names a control, or the form itself, and the property path
		/// whose text LocalizeControl sets in the constructor; the defaults match the designer
		/// texts.
		/// </summary>
		[TargetedLocalizedSetting("linkLabel2", "Text")]
		private static string lsLinkLabel2Text = "Copy to clipboard";

		[TargetedLocalizedSetting("label2", "Text")]
		private static string lsLabel2Text = "Progress status:";

		[TargetedLocalizedSetting("linkLabel1", "Text")]
		private static string lsLinkLabel1Text = "Copy to clipboard";

		[TargetedLocalizedSetting("label1", "Text")]
		private static string lsLabel1Text = "Progress status:";

		[TargetedLocalizedSetting("checkBox_queueBackupJob", "Text")]
		private static string lsCheckBox_queueBackupJobText = "Queue all backup jobs when a restore is running";

		[TargetedLocalizedSetting("checkBox_GenerateFileList", "Text")]
		private static string lsCheckBox_GenerateFileListText = "Create a log file listing all processed files";

		[TargetedLocalizedSetting("Title")]
		private static string lsTitle = "You are about to restore the following files and applications";

		[TargetedLocalizedSetting("OKButtonText")]
		private static string lsOKButtonText = "Restore";

		[TargetedLocalizedSetting("Text")]
		private static string lsText = "PrineRex - Restore";

		[TargetedLocalizedSetting("progressStateHeaderLabel", "Text")]
		private static string lsProgressStateHeaderLabelText = "Progress status:";

		[TargetedLocalizedSetting("progressStateCopyLinkLabel", "Text")]
		private static string lsProgressStateCopyLinkLabelText = "Copy to clipboard";

		[TargetedLocalizedSetting("resultLabel", "Text")]
		private static string lsResultLabelText = "Restore result:";

		[TargetedLocalizedSetting("alternateSourceBrowseTextBox", "Validator", "FieldDescription")]
		private static string lsAlternateSourceBrowseTextBoxValidatorFieldDescription = "Backup location";

		[TargetedLocalizedSetting("alternateSourceBrowseLabel", "Text")]
		private static string lsAlternateSourceBrowseLabelText = "Backup location:";

		[TargetedLocalizedSetting("alternateSourceBrowseButton", "Text")]
		private static string lsAlternateSourceBrowseButtonText = "...";

		[TargetedLocalizedSetting("alternateSourceBrowseSetButton", "Text")]
		private static string lsAlternateSourceBrowseSetButtonText = "Set";

		[TargetedLocalizedSetting("alternateSourceLabel", "Text")]
		private static string lsAlternateSourceLabelText = "Backup location:";

		[TargetedLocalizedSetting("progressHeader", "Text")]
		private static string lsProgressHeaderText = "Progress";

		[TargetedLocalizedSetting("destinationHeader", "Text")]
		private static string lsDestinationHeaderText = "Restore to";

		[TargetedLocalizedSetting("viewReportButton", "Text")]
		private static string lsViewReportButtonText = "&Report";

		[TargetedLocalizedSetting("sourceHeader", "Text")]
		private static string lsSourceHeaderText = "From backup location";

		[TargetedLocalizedSetting("tapeRestoreButton", "Text")]
		private static string lsTapeControlButtonText = "Retrieve full zip archive from tape";

		/// <summary>
		/// These plain LocalizedSetting strings are read directly by the code above for dialogs,
		/// combo items and progress text.
		/// </summary>
		[LocalizedSetting]
		private static string lsSelectSourcePath = "Select the folder containing this backup";

		[LocalizedSetting]
		private static string lsDone = "Completed";

		[LocalizedSetting]
		private static string lsOriginalBackupLocation = "The original backup location";

		[LocalizedSetting]
		private static string lsAlternateBackupLocation = "An alternate backup location";

		[LocalizedSetting]
		private static string lsCancelRestore = "Cancel restore?";

		[LocalizedSetting]
		private static string lsExchange2003SP2NotInstalledCaption = "Exchange 2003 SP2 is not installed";

		[LocalizedSetting]
		private static string lsExchange2003SP2Message = "You are using Exchange 2003 without Service Pack 2 installed. Attempting to restore mailboxes without Service Pack 2"
			+ " may corrupt the Exchange server. Please install Exchange 2003 Service Pack 2 on the following Exchange 2003 server(s):";

		[LocalizedSetting]
		private static string lsLaunchCopyFromTapeUIMessage = "Some or all files failed to be restored. Please use the Copy From Tape utility to retrieve your zip backups from tape and then restore files and folders manually.";

		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		private static string lsBackupIsRunning = "The following backup job(s) is currently running: \n{0}\nPerforming a backup and restore at the same time can corrupt data. Are you "
														+ "sure you want to proceed with this restore?";
		#endregion
	}
}
