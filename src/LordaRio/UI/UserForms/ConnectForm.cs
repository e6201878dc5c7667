/*
 * Collects a host, an optional mailbox and either explicit or current Windows credentials, then
 * connects on a background thread and closes when the connection succeeds. One constructor opens a
 * fresh dialog, or one tied to a caller-supplied original mailbox, and restores the last check
 * states and user name from static fields. The other constructor opens the dialog from a saved
 * ConnectInfo and connects as soon as the form is shown. btConnect_Click packs the fields into a
 * ConnectInfo, disables the inputs and hands the ConnectInfo to ConnectToEs. ConnectToEs calls the
 * controller's EsWrapper, publishes the result through mPublisher notifications and callbacks, and
 * closes the form through Invoke; on failure it shows a diagnosis and re-enables the inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.Resources;

namespace LordaRio.UI.UserForms
{
	public class ConnectForm : Form
	{
		/// <summary>
		/// These static defaults are shared by every instance. Only the first constructor reads
		/// them, and ConnectToEs writes them after a successful normal connect.
		/// </summary>
		static bool _useImpersonationChecked; 
		static bool _useCurUserChecked = true; 
		/// <summary>
		/// Both constructors copy this into the checkbox. ConnectToEs stores the checkbox state
		/// here before it sends OnConnected, so handlers of that notification see the new value.
		/// </summary>
		public static bool SavePassword = false;
		static string _hostName;
		static string _userName;

        /// <summary>
        /// True only when the first constructor got a non-empty originalMailbox. It stays fixed for
        /// the form's life and makes the click and connect code take the original-mailbox path.
        /// </summary>
        readonly bool _fromOriginal;

		/// <summary>
		/// This controller supplies EsWrapper and the node callbacks, and receives every Notify and
		/// Request call made here.
		/// </summary>
		public UGController mPublisher;

		// ReSharper disable FieldCanBeMadeReadOnly.Local
		string _exchangeImpersonationLink = "http://blogs.msdn.com/b/exchangedev/archive/2009/06/15/exchange-impersonation-vs-delegate-access.aspx";
		/// <summary>
		/// InitializeStrings overwrites these from resources before InitInfoLable reads them. "{0}"
		/// in the info text marks where the link text is inserted and where the clickable area
		/// starts.
		/// </summary>
		private string _linkText = "Exchange impersonation";
		private string _infoText = "{0} lets you connect to a mailbox other than the default one for your credentials. To use the feature, access permissions need to be configured at Exchange Server.";
		string _formTitle = "Connect to Exchange Server";
		// ReSharper restore FieldCanBeMadeReadOnly.Local

		public bool ConnectAfterShown;
		/// <summary>
		/// Dispose disposes this container when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label HostLabel;
		private System.Windows.Forms.Label MailboxLabel;
		private System.Windows.Forms.Label UserNameLabel;
		private System.Windows.Forms.Label PasswordLabel;
		public System.Windows.Forms.TextBox HostText;
		public System.Windows.Forms.TextBox MailboxText;
		public System.Windows.Forms.TextBox UserNameText;
		private System.Windows.Forms.TextBox PasswordText;
		private System.Windows.Forms.Button btConnect;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Label splitLabel;
		private System.Windows.Forms.Label Error;
		public System.Windows.Forms.CheckBox UseCurUserCheckBox;
		public System.Windows.Forms.CheckBox UseImpersonationCheckBox;
		private System.Windows.Forms.LinkLabel InfoLable;
		private System.Windows.Forms.CheckBox SavePasswordCheckBox;
		private System.Windows.Forms.Panel pError;
		private System.Windows.Forms.Panel pMain;
		private System.Windows.Forms.TableLayoutPanel credentialsLayoutPanel;
		private System.Windows.Forms.TableLayoutPanel hostLayoutPanel;
		private System.Windows.Forms.TableLayoutPanel mailboxLayoutPanel;

		/// <summary>
		/// host fills HostText; originalMailbox, when not empty, fills MailboxText and hides the
		/// impersonation choice.
		/// </summary>
		public ConnectForm(UGController controller, Icon icon, string originalMailbox, string host = "")
		{
			// The control fields are null until this runs, and every later step touches them.
			InitializeComponent();
			if (!string.IsNullOrEmpty(originalMailbox))
			{
				_fromOriginal = true;
			}

			Icon = icon;
			mPublisher = controller;
			InitializeStrings();

			// Setting Checked raises CheckedChanged only when the value changes. With the default
			// true against the unchecked starting state, the handler disables the user and
			// password boxes and re-evaluates Connect.
			UseCurUserCheckBox.Checked = _useCurUserChecked;
			UseImpersonationCheckBox.Checked = _useImpersonationChecked;
			SavePasswordCheckBox.Checked = SavePassword;

			// Setting the text raises TextChanged, and that handler runs SetBtConnectState.
			HostText.Text = host;
			UserNameText.Text = _userName;
			
			// A final explicit check covers the case where no assignment above changed a value and
			// so no handler ran, for example an empty host with the checks unchanged.
			SetBtConnectState();

			// When opened for an original mailbox, the mailbox comes from the caller and
			// impersonation is never offered.
			if (_fromOriginal)
			{
				UseImpersonationCheckBox.Visible = false;

			    Text = _formTitle;
                MailboxText.Text = originalMailbox;
			}
			else if (mPublisher.UseImpersonationAlways)
			{
				UseImpersonationCheckBox.Visible = false; 
				UseImpersonationCheckBox.Checked = true;

				// The mailbox fields take the info label's place, the credentials panel moves
				// below them, and the form grows by one label height. The tab order is rewired so
				// Mailbox follows Host.
				mailboxLayoutPanel.Location = new Point(credentialsLayoutPanel.Left, InfoLable.Top);
				// The credentials panel sits 4 px below the mailbox box.
				credentialsLayoutPanel.Top = MailboxText.Bottom + 4;
				Height += MailboxLabel.Height;

				MailboxLabel.TabIndex = HostText.TabIndex + 1;
				MailboxText.TabIndex = MailboxLabel.TabIndex + 1;
				credentialsLayoutPanel.TabIndex = MailboxText.TabIndex + 1;

			}

			// This runs after any repositioning above, because it derives the info label, mailbox
			// and form sizes from the current panel positions.
			ResizeControls();
			SetColors();
			SetFontSettings();

			// These are attached last. The saved-info constructor does not attach them, so on that
			// form box colours change only through EnableControls and the current-user handler.
			UserNameText.EnabledChanged += TextBoxOnEnabledChanged;
			PasswordText.EnabledChanged += TextBoxOnEnabledChanged;
			MailboxText.EnabledChanged += TextBoxOnEnabledChanged;
        }

	    /// <summary>
	    /// The font keeps its family and takes the configured size. Only the first constructor
	    /// calls this.
	    /// </summary>
	    void SetFontSettings()
	    {
            Font = new Font(Font.FontFamily, LordaRio.Resources.Common.FontSize);
        }

	    /// <summary>
	    /// Keeps a box's back colour in step with its Enabled state whenever that changes.
	    /// </summary>
	    void TextBoxOnEnabledChanged(object sender, EventArgs eventArgs)
	    {
	        // The cast holds because only the three text boxes are subscribed.
	        TextBox textBox = (TextBox) sender;
	        SetTextBoxColor(textBox);
	    }

	    void SetTextBoxColor(TextBox tb)
	    {
	        tb.BackColor = tb.Enabled ? Colors.TextBoxBackColor : Colors.TextBoxDisabledBackColor;
	    }

		/// <summary>
		/// The user and password boxes are not coloured here. Their colours follow their Enabled
		/// state through the current-user handler and EnableControls.
		/// </summary>
		void SetColors()
		{
		    BackColor = Colors.FormBackColor;
            HostText.BackColor = Colors.TextBoxBackColor;
			MailboxText.BackColor = Colors.TextBoxBackColor;

            btConnect.BackColor = Colors.ButtonBackColor;
           btCancel.BackColor = Colors.ButtonBackColor;

            ForeColor = Colors.FontColor;
            HostText.ForeColor = Colors.FontColor;
            MailboxText.ForeColor = Colors.FontColor;
            InfoLable.LinkColor = Colors.LinkColor;

		}

		/// <summary>
		/// Reopens the dialog from a saved ConnectInfo. ConnectAfterShown makes the Shown handler
		/// connect at once when the fields are enough, and otherwise focus the password box.
		/// </summary>
		public ConnectForm(UGController controller, Icon icon, ConnectInfo ci)
		{
			InitializeComponent();
			Icon = icon;
			mPublisher = controller;
			InitializeStrings();
			SavePasswordCheckBox.Checked = SavePassword;

			// The Shown handler reads this flag, and only this constructor sets it.
			ConnectAfterShown = true;

			HostText.Text = ci.Host;
			// An empty saved user name means current Windows credentials.
			if (string.IsNullOrEmpty(ci.Username))
			{
				UseCurUserCheckBox.Checked = true;
			}
			else
			{
				UseCurUserCheckBox.Checked = false;
				UserNameText.Text = ci.Username;
				PasswordText.Focus();
			}

			// Only an encrypted password that is present is decrypted. Otherwise the password box
			// stays empty and Connect stays disabled for explicit credentials.
			if (!string.IsNullOrEmpty(ci.EncryptedPassword))
				PasswordText.Text = Common.CommonUtils.Decrypt(ci.EncryptedPassword);

			if (string.IsNullOrEmpty(ci.Mailbox))
			{
				UseImpersonationCheckBox.Checked = false;
			}
			else
			{
				UseImpersonationCheckBox.Checked = true;
				MailboxText.Text = ci.Mailbox;
			}

			// This runs after the host, user, password and mailbox fields are filled, so the Shown
			// handler sees the final enabled state of Connect.
			SetBtConnectState();

			if (mPublisher.UseImpersonationAlways)
			{
				UseImpersonationCheckBox.Visible = false;
				UseImpersonationCheckBox.Checked = true;

				mailboxLayoutPanel.Location = new Point(credentialsLayoutPanel.Left, InfoLable.Top);
				credentialsLayoutPanel.Top = MailboxText.Bottom + 4;
				Height += MailboxLabel.Height;

				MailboxLabel.TabIndex = HostText.TabIndex + 1;
				MailboxText.TabIndex = MailboxLabel.TabIndex + 1;
				credentialsLayoutPanel.TabIndex = MailboxText.TabIndex + 1;
			}

			ResizeControls();
			SetColors();
		}

		private void Log(LogType type, string text)
		{
			// Every entry gets the form prefix, for example "[ConnectForm]ConnectToES error: ...".
			Logger.Log(type, string.Format("[ConnectForm]{0}", text));
		}

		private void InitializeStrings()
		{
			HostLabel.Text = GetString("Host");
			UserNameLabel.Text = GetString("UserName");
			PasswordLabel.Text = GetString("Password");
			UseCurUserCheckBox.Text = GetString("UseCurrentUser");
			UseImpersonationCheckBox.Text = GetString("UseImpersonation");
			MailboxLabel.Text = GetString("Mailbox");
			btConnect.Text = GetString("Connect");
			btCancel.Text = GetString("Cancel");
			Text = GetString("Caption");
			_exchangeImpersonationLink = GetString("ExchangeImpersonationLink");
			_linkText = GetString("Link");
			_infoText = GetString("Info");
			SavePasswordCheckBox.Text = GetString("SavePassword");
			// This must follow the reads of the info and link text, because InitInfoLable formats
			// them.
			InitInfoLable();
			Text = _formTitle = GetString("Caption");
		}

		private string GetString(string path)
		{
			// For example, "Host" reads the resource at App/Strings/ConnectForm/Host.
			string strPath = string.Format("App/Strings/ConnectForm/{0}", path);
			return ProductManager.ReadResource(strPath);
		}

		/// <summary>
		/// With the default text, "{0}" is at index 0, so the link covers characters 0 to 21, the
		/// 22 characters of "Exchange impersonation". Any exception is logged, and the label keeps
		/// whatever was set before it.
		/// </summary>
		private void InitInfoLable()
		{
			try
			{
				// The link starts at the placeholder's index in the raw text. Text before "{0}" is
				// unchanged by Format, so the link lands exactly on _linkText. With no
				// placeholder, no part of the text is a link.
				var index = _infoText.IndexOf("{0}");
				if (index == -1)
				{
					InfoLable.Text = _infoText;
					InfoLable.LinkArea = new LinkArea(0, 0);
				}
				else
				{
					InfoLable.Text = string.Format(_infoText,_linkText);
					// This removes the designer's starting link, so only the area added below, if
					// any, stays clickable.
					InfoLable.Links.Clear();
					// When CheckServerCoreOs returns true, the link area is emptied, so nothing is
					// clickable.
					if (!CommonUtils.CheckServerCoreOs())
						InfoLable.Links.Add(index, _linkText.Length);
					else
						InfoLable.LinkArea = new LinkArea(0, 0);
				}
			}
			catch (Exception ex)
			{
				Log(LogType.Error, "InitInfoLable error: " + ex.Message + "  " + ex.StackTrace);
			}
		}

		private void ConnectForm_Load(object sender, EventArgs e)
		{
			// splitLabel starts at X = -14 and uses a 0.1 pt font with a 3D border. Padding it
			// with spaces stretches it into a separator until its right edge reaches the form
			// width. Each space is a pixel wide under GDI; where spaces measure no width (Mono),
			// the padding stops at one space a pixel of the form.
			while (splitLabel.Location.X + splitLabel.Size.Width < Size.Width && splitLabel.Text.Length < Size.Width)
			{
				splitLabel.Text += " ";
			}
		}

		private void btConnect_Click(object sender, EventArgs e)
		{
			// The field values are captured on the UI thread into the ConnectInfo that the worker
			// receives.
			var ci = new ConnectInfo {Host = HostText.Text};
			// The mailbox is sent only when it applies. Otherwise ci.Mailbox keeps its default,
			// even if the hidden box still holds text.
			if (UseImpersonationCheckBox.Checked || _fromOriginal)
			{
				ci.Mailbox = MailboxText.Text;
			}
			
			ci.Username = UserNameText.Text;
			ci.Password = PasswordText.Text;

			// Any diagnosis from an earlier failed attempt is cleared.
			Error.Text = "";

			// The inputs stay disabled while the worker runs. Only the failure path re-enables
			// them, because success closes the form.
			EnableControls(false);

			Cursor = Cursors.WaitCursor;
			// The connection runs on an STA background thread so the dialog stays responsive. A
			// background thread does not keep the process alive if the app exits mid-connect.
			var t = new Thread(ConnectToEs) {Name = "ConnectToES"};
			t.SetApartmentState(ApartmentState.STA);
			t.IsBackground = true;
			t.Start(ci);
		}

		private void EnableControls(bool state)
		{
			// Connect and Cancel follow the state directly, so Cancel is off while a connection
			// runs.
			btConnect.Enabled = state;
			btCancel.Enabled = state;
			HostText.Enabled = state;
			MailboxText.Enabled = state;

			// On re-enable, the user and password boxes stay disabled while "use current user" is
			// checked. On disable, they are always turned off.
			if (UseCurUserCheckBox.Checked == false || state == false)
			{
				UserNameText.Enabled = state;
				PasswordText.Enabled = state;
			}
			UseCurUserCheckBox.Enabled = state;
			UseImpersonationCheckBox.Enabled = state;
			SavePasswordCheckBox.Enabled = state;
		    // Colours are refreshed explicitly, because the EnabledChanged handlers are not
		    // attached on every form.
		    SetTextBoxColor(UserNameText);
		    SetTextBoxColor(PasswordText);
		    SetTextBoxColor(HostText);
		    SetTextBoxColor(MailboxText);
		}

		/// <summary>
		/// Runs on the worker thread started by btConnect_Click. Every step that closes the form or
		/// edits controls goes through Invoke when InvokeRequired. Any failure, including a missing
		/// mailbox node, ends in the catch block, which shows the diagnosis.
		/// </summary>
		public void ConnectToEs(object obj)
		{
			MethodInvoker showDiagnosis = null;

			try
			{
				var ci = (ConnectInfo)obj;

				// With current Windows credentials both values are passed as null, so any text
				// left in the boxes is ignored.
				var username = UseCurUserCheckBox.Checked ? null : ci.Username;
				var password = UseCurUserCheckBox.Checked ? null : ci.Password;

				var r = mPublisher.EsWrapper.ConnectToMailbox(ci.Host,
															username,
															password,
															ci.Mailbox,
															UseCurUserCheckBox.Checked,
															false);
				// A result without a mailbox node is turned into an exception, so the catch block
				// handles it like any other failure.
				if (r.MailboxNode == null)
					throw new Exception("Unable connect to server");
				
				// These values fill the ConnectInfo that goes out with OnConnected.
				ci.MenuItemText = r.MailboxNode.Name;
				ci.MainSourceNode = r.MailboxNode.Description.base_id;
				ci.ServerNode = r.ServerNode.Description.base_id;

				// This path closes with DialogResult.OK and returns before the static defaults and
				// SavePassword are stored. Those are kept only for a normal connect.
				if (_fromOriginal)
				{
					// These store the raw text of the boxes, even when current Windows credentials
					// were checked.
					UGStartup.InjectionUser = ci.Username;
					UGStartup.InjectionPassword = ci.Password;

					mPublisher.StandartInjectionHost = ci.Host;
					mPublisher.Notify(UGCommand.RequestMailboxes, null);
					DialogResult = DialogResult.OK;

					try
					{
						// Close is marshalled to the UI thread, and a failure here is only logged.
						Invoke(new MethodInvoker(Close));
					}
					catch (Exception ex)
					{
						Log(LogType.Error, "ConnectToES Close error: " + ex.Message + "  " + ex.StackTrace);
					}
					return;
				}

				// The cast assumes the controller answers with a List<ulong> of the destination
				// tree's root ids.
				var treeRootList = (List<ulong>)mPublisher.Request(UGCommand.GetTreeRootIdList, null, ControlOwned.Destination.ToString());
				// If the mailbox is already a root of the destination tree, the existing node is
				// selected and the form closes without loading it again.
				if (treeRootList.Contains(((AsyncClient.DataTypes.Full.BaseId)r.MailboxNode.Description.obj_id).Id))
				{
					mPublisher.Notify(UGCommand.SelectNode, r.MailboxNode.Description.base_id);
					var act = new MethodInvoker(Close);
					if (InvokeRequired)
						Invoke(act);
					else
						act();

					return;
				}

				// The order is: enable the destination tab, deliver the server node, deliver the
				// mailbox node, then deliver the mailbox's first sub-layer when it is not empty.
				// Each callback is skipped when nothing is subscribed to it.
				mPublisher.Notify(UGCommand.EnableDestinationTab, null);
				if (mPublisher.ServerNodeGot != null) mPublisher.ServerNodeGot(r.ServerNode, ControlOwned.Destination.ToString());
				if (mPublisher.MailboxNodeGot != null) mPublisher.MailboxNodeGot(r.MailboxNode, ControlOwned.Destination.ToString());
				
				var subNodes = mPublisher.EsWrapper.GetSubLayer(r.MailboxNode.Description.obj_id);
				if (subNodes != null && subNodes.Count > 0)
					if (mPublisher.NodesGot != null) mPublisher.NodesGot(subNodes, ControlOwned.Destination.ToString());

				// The notification carries this form, so handlers of OnConnected can reach it.
				ci.ConnectForm = this;

				// The checkbox state is read on the worker thread before the form closes.
				SavePassword = SavePasswordCheckBox.Checked;

				mPublisher.Notify(UGCommand.OnConnected, ci);

				// The static fields outlive this form. Only a successful normal connect sets them,
				// and the next ConnectForm created with originalMailbox/host reads back the check
				// states and user name.
				_useCurUserChecked = UseCurUserCheckBox.Checked;
				_useImpersonationChecked = UseImpersonationCheckBox.Checked;
				_hostName = ci.Host;
				_userName = ci.Username;

				var mi = new MethodInvoker(Close);
				if (InvokeRequired)
					Invoke(mi);
				else
					mi.Invoke();
			}
			catch (Exception e)
			{
				// The message and stack trace are logged before the diagnosis is built.
				Log(LogType.Error, "ConnectToES error: " + e.Message + "  " + e.StackTrace);
				showDiagnosis = showDiagnosis ??
					  (MethodInvoker)(() =>
					  {
						  // Runs on the UI thread. It restores the controls and cursor that
						  // btConnect_Click disabled, so the user can try again.
						  Error.ForeColor = Color.Red;
						  var ci = (ConnectInfo) obj;
						  var strDiag = mPublisher.EsWrapper.GetDiagnosticsForExpert(
									  new eswrapper.ConnectionParameters(
									  ci.Host,
									  ci.Username,
									  ci.Password,
									  ci.Mailbox,
									  UseCurUserCheckBox.Checked));

						  Error.Text = Utils.ParseString(strDiag, true, false);
						  // The panel height is recomputed so that a wrapped, longer diagnosis
						  // stays fully visible.
						  ResizeControls();
						  EnableControls(true);
						  Cursor = Cursors.Default;
						  Invalidate();
					  });
				var mi = showDiagnosis;
				try
				{
					// Invoke runs the diagnosis on the UI thread, and any exception it throws is
					// logged.
					if (InvokeRequired)
						Invoke(mi);
					else
						mi();
				}
				catch (Exception ex)
				{
					Log(LogType.Error, "ConnectToES diagnostics error: " + ex.Message + "  " + ex.StackTrace);
				}
			}
		}

		private void ResizeControls()
		{

			// With the designer values (Error top 10, height 13), the error panel is 27 px high.
			// It grows as a longer diagnosis wraps within Error's 500 px maximum width.
			pError.Height = Error.Top + Error.Height + 4;


			// With the designer values, the credentials panel ends at 28 + 218 = 246, so the info
			// label starts at 276. The divider painted at 256 sits between them.
			InfoLable.Left = credentialsLayoutPanel.Right + 30;

			UseImpersonationCheckBox.Left = InfoLable.Left;
			mailboxLayoutPanel.Left = UseImpersonationCheckBox.Left;
			var r = Math.Max(InfoLable.Right, UseImpersonationCheckBox.Right);
			r = Math.Max(r, mailboxLayoutPanel.Right);
			r = Math.Max(r, MailboxText.Right);
			// The width is the rightmost of the info label, checkbox and mailbox fields plus a 10
			// px margin. The height is the sum of both docked panels.
			ClientSize = new Size(r + 10, pError.Height + pMain.Height);
			// This aligns the mailbox box's right edge with the host panel. For example, 28 + 473
			// = 501 and 501 - 276 - 0 = 225 px.
			MailboxText.Width = hostLayoutPanel.Right - mailboxLayoutPanel.Left - MailboxText.Margin.Left;
			// A height of 0 leaves the height unlimited, so the info text wraps within the width
			// up to the host panel's right edge.
			InfoLable.MaximumSize = new Size(hostLayoutPanel.Right - InfoLable.Left, 0);
			
			// Keeps a 6 px gap before Cancel. With the designer values this is 418 - 6 - 100 =
			// 312.
			btConnect.Left = btCancel.Left - 6 - btConnect.Width;
		}

		/// <summary>
		/// With current Windows credentials, the user, password and save-password controls are
		/// disabled and shaded.
		/// </summary>
		private void UseCurUserCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (UseCurUserCheckBox.Checked)
			{
				UserNameText.Enabled = false;
				PasswordText.Enabled = false;
                SavePasswordCheckBox.Enabled = false;
				UserNameText.BackColor = Colors.TextBoxDisabledBackColor;
				PasswordText.BackColor = Colors.TextBoxDisabledBackColor;
			}
			else
			{
				UserNameText.Enabled = true;
				PasswordText.Enabled = true;
                SavePasswordCheckBox.Enabled = true;
				UserNameText.BackColor = Colors.TextBoxBackColor;
				PasswordText.BackColor = Colors.TextBoxBackColor;
			}

			SetBtConnectState();
		}

		/// <summary>
		/// This controls only visibility. Whether the mailbox is sent depends on Checked, or on the
		/// original-mailbox flag, in btConnect_Click.
		/// </summary>
		private void UseImpersonationCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (UseImpersonationCheckBox.Checked)
			{
				MailboxLabel.Visible = true;
				MailboxText.Visible = true;
			}
			else
			{
				MailboxLabel.Visible = false;
				MailboxText.Visible = false;
			}
		}

		/// <summary>
		/// For example, host "mail" with current user checked enables Connect, while an unchecked
		/// box with user "u" and an empty password disables it.
		/// </summary>
		private void SetBtConnectState()
		{
            // Connect needs a host. Without current Windows credentials it also needs both a user
            // name and a password.
            if ((string.IsNullOrEmpty(HostText.Text)) || ((!UseCurUserCheckBox.Checked) && ((string.IsNullOrEmpty(UserNameText.Text)) || (string.IsNullOrEmpty(PasswordText.Text))))) 
			{
				btConnect.Enabled = false;
			}
			else
			{
				btConnect.Enabled = true;
			}
		}

		/// <summary>
		/// Each edit to host, user or password re-evaluates Connect.
		/// </summary>
		private void HostText_TextChanged(object sender, EventArgs e)
		{
			SetBtConnectState();
		}

		private void UserNameText_TextChanged(object sender, EventArgs e)
		{
			SetBtConnectState();
		}

		private void PasswordText_TextChanged(object sender, EventArgs e)
		{
			SetBtConnectState();
		}

		/// <summary>
		/// Only the saved-info constructor sets ConnectAfterShown. With complete fields the dialog
		/// connects immediately; otherwise the password box takes focus.
		/// </summary>
		private void ConnectForm_Shown(object sender, EventArgs e)
		{
			if (ConnectAfterShown)
			{
				if (btConnect.Enabled)
					btConnect.PerformClick();
				else
					PasswordText.Focus();
			}
		}

		private void InfoLable_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// The link string comes from resources and is handed to the shell. A failure to
				// open it is only logged.
				Process.Start(_exchangeImpersonationLink);
			}
			catch (Exception ex)
			{
				Log(LogType.Error, "InfoLable_LinkClicked error: " + ex.Message + "  " + ex.StackTrace);
			}
		}

		private void MainPanel_Paint(object sender, PaintEventArgs e)
		{
			// Draws a three-pixel vertical divider 10 px right of the credentials panel. It runs
			// from 28 px below the host box to 28 px above splitLabel.
			var xpos = credentialsLayoutPanel.Right + 10;

			var ypos = HostText.Location.Y + HostText.Height + 28;
			var ypos2 = splitLabel.Location.Y - 28;

			// Three one-pixel lines in light, control and window colours sit side by side and form
			// a recessed groove.
			Pen p = new Pen(SystemColors.ControlLight, 1);
			e.Graphics.DrawLine(p, xpos, ypos, xpos, ypos2);

			// The next line moves one pen width to the right.
			xpos = xpos + (int)p.Width;

			p = new Pen(SystemColors.Control, 1);
			e.Graphics.DrawLine(p, xpos, ypos, xpos, ypos2);
			xpos = xpos + (int)p.Width;

			p = new Pen(SystemColors.Window, 1);
			e.Graphics.DrawLine(p, xpos, ypos, xpos, ypos2);
		}

		protected override void Dispose(bool disposing)
		{
			// Only managed components are disposed, and only when disposing is true.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectForm));
			this.HostLabel = new System.Windows.Forms.Label();
			this.MailboxLabel = new System.Windows.Forms.Label();
			this.UserNameLabel = new System.Windows.Forms.Label();
			this.PasswordLabel = new System.Windows.Forms.Label();
			this.HostText = new System.Windows.Forms.TextBox();
			this.MailboxText = new System.Windows.Forms.TextBox();
			this.UserNameText = new System.Windows.Forms.TextBox();
			this.PasswordText = new System.Windows.Forms.TextBox();
			this.btConnect = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.splitLabel = new System.Windows.Forms.Label();
			this.Error = new System.Windows.Forms.Label();
			this.UseCurUserCheckBox = new System.Windows.Forms.CheckBox();
			this.UseImpersonationCheckBox = new System.Windows.Forms.CheckBox();
			this.InfoLable = new System.Windows.Forms.LinkLabel();
			this.SavePasswordCheckBox = new System.Windows.Forms.CheckBox();
			this.pError = new System.Windows.Forms.Panel();
			this.pMain = new System.Windows.Forms.Panel();
			this.credentialsLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.hostLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.mailboxLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.pError.SuspendLayout();
			this.pMain.SuspendLayout();
			this.credentialsLayoutPanel.SuspendLayout();
			this.hostLayoutPanel.SuspendLayout();
			this.mailboxLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// HostLabel
			// 
			this.HostLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.HostLabel.AutoSize = true;
			this.HostLabel.Location = new System.Drawing.Point(3, 0);
			this.HostLabel.Name = "HostLabel";
			this.HostLabel.Size = new System.Drawing.Size(194, 13);
			this.HostLabel.TabIndex = 0;
			this.HostLabel.Text = "&Host (ex.: contoso.com or 192.168.0.5):";
			// 
			// MailboxLabel
			// 
			this.MailboxLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.MailboxLabel.AutoSize = true;
			this.MailboxLabel.Location = new System.Drawing.Point(0, 0);
			this.MailboxLabel.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
			this.MailboxLabel.Name = "MailboxLabel";
			this.MailboxLabel.Size = new System.Drawing.Size(154, 26);
			this.MailboxLabel.TabIndex = 0;
			this.MailboxLabel.Text = "Mailbox Owner SMTP Add&ress \r\n(ex.: user1@contoso.com):";
			this.MailboxLabel.Visible = false;
			// 
			// UserNameLabel
			// 
			this.UserNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.UserNameLabel.AutoSize = true;
			this.UserNameLabel.Location = new System.Drawing.Point(3, 33);
			this.UserNameLabel.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
			this.UserNameLabel.Name = "UserNameLabel";
			this.UserNameLabel.Size = new System.Drawing.Size(151, 13);
			this.UserNameLabel.TabIndex = 1;
			this.UserNameLabel.Text = "User L&ogon Name (ex.: user1):";
			// 
			// PasswordLabel
			// 
			this.PasswordLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.PasswordLabel.AutoSize = true;
			this.PasswordLabel.Location = new System.Drawing.Point(3, 82);
			this.PasswordLabel.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
			this.PasswordLabel.Name = "PasswordLabel";
			this.PasswordLabel.Size = new System.Drawing.Size(56, 13);
			this.PasswordLabel.TabIndex = 3;
			this.PasswordLabel.Text = "&Password:";
			// 
			// HostText
			// 
			this.HostText.Location = new System.Drawing.Point(3, 14);
			this.HostText.Margin = new System.Windows.Forms.Padding(3, 1, 0, 1);
			this.HostText.Name = "HostText";
			this.HostText.Size = new System.Drawing.Size(470, 20);
			this.HostText.TabIndex = 1;
			this.HostText.TextChanged += new System.EventHandler(this.HostText_TextChanged);
			// 
			// MailboxText
			// 
			this.MailboxText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.MailboxText.Location = new System.Drawing.Point(0, 30);
			this.MailboxText.Margin = new System.Windows.Forms.Padding(0, 1, 0, 1);
			this.MailboxText.Name = "MailboxText";
			this.MailboxText.Size = new System.Drawing.Size(201, 20);
			this.MailboxText.TabIndex = 1;
			this.MailboxText.Visible = false;
			// 
			// UserNameText
			// 
			this.UserNameText.Location = new System.Drawing.Point(3, 49);
			this.UserNameText.Name = "UserNameText";
			this.UserNameText.Size = new System.Drawing.Size(200, 20);
			this.UserNameText.TabIndex = 2;
			this.UserNameText.TextChanged += new System.EventHandler(this.UserNameText_TextChanged);
			// 
			// PasswordText
			// 
			this.PasswordText.Location = new System.Drawing.Point(3, 98);
			this.PasswordText.Name = "PasswordText";
			this.PasswordText.PasswordChar = '*';
			this.PasswordText.Size = new System.Drawing.Size(200, 20);
			this.PasswordText.TabIndex = 4;
			this.PasswordText.TextChanged += new System.EventHandler(this.PasswordText_TextChanged);
			// 
			// btConnect
			// 
			this.btConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btConnect.AutoSize = true;
			this.btConnect.Location = new System.Drawing.Point(312, 286);
			this.btConnect.Name = "btConnect";
			this.btConnect.Size = new System.Drawing.Size(100, 23);
			this.btConnect.TabIndex = 5;
			this.btConnect.Text = "&Connect";
			this.btConnect.UseVisualStyleBackColor = true;
			this.btConnect.Click += new System.EventHandler(this.btConnect_Click);
			// 
			// btCancel
			// 
			this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btCancel.AutoSize = true;
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(418, 286);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(100, 23);
			this.btCancel.TabIndex = 6;
			this.btCancel.Text = "Ca&ncel";
			this.btCancel.UseVisualStyleBackColor = true;
			// 
			// splitLabel
			// 
			this.splitLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.splitLabel.AutoSize = true;
			this.splitLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 0.1F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.splitLabel.Location = new System.Drawing.Point(-14, 272);
			this.splitLabel.Name = "splitLabel";
			this.splitLabel.Size = new System.Drawing.Size(416, 4);
			this.splitLabel.TabIndex = 10;
			this.splitLabel.Text = resources.GetString("splitLabel.Text");
			// 
			// Error
			// 
			this.Error.AutoSize = true;
			this.Error.Location = new System.Drawing.Point(28, 10);
			this.Error.MaximumSize = new System.Drawing.Size(500, 0);
			this.Error.Name = "Error";
			this.Error.Size = new System.Drawing.Size(0, 13);
			this.Error.TabIndex = 11;
			// 
			// UseCurUserCheckBox
			// 
			this.UseCurUserCheckBox.AutoSize = true;
			this.UseCurUserCheckBox.Location = new System.Drawing.Point(3, 3);
			this.UseCurUserCheckBox.Name = "UseCurUserCheckBox";
			this.UseCurUserCheckBox.Size = new System.Drawing.Size(185, 17);
			this.UseCurUserCheckBox.TabIndex = 0;
			this.UseCurUserCheckBox.Text = "&Use current Windows credentials ";
			this.UseCurUserCheckBox.UseVisualStyleBackColor = true;
			this.UseCurUserCheckBox.CheckedChanged += new System.EventHandler(this.UseCurUserCheckBox_CheckedChanged);
			// 
			// UseImpersonationCheckBox
			// 
			this.UseImpersonationCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.UseImpersonationCheckBox.AutoSize = true;
			this.UseImpersonationCheckBox.BackColor = System.Drawing.Color.Transparent;
			this.UseImpersonationCheckBox.Location = new System.Drawing.Point(299, 164);
			this.UseImpersonationCheckBox.Name = "UseImpersonationCheckBox";
			this.UseImpersonationCheckBox.Size = new System.Drawing.Size(166, 17);
			this.UseImpersonationCheckBox.TabIndex = 3;
			this.UseImpersonationCheckBox.Text = "Connect to a different mailbox";
			this.UseImpersonationCheckBox.UseVisualStyleBackColor = false;
			this.UseImpersonationCheckBox.CheckedChanged += new System.EventHandler(this.UseImpersonationCheckBox_CheckedChanged);
			// 
			// InfoLable
			// 
			this.InfoLable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.InfoLable.AutoSize = true;
			this.InfoLable.BackColor = System.Drawing.Color.Transparent;
			this.InfoLable.LinkArea = new System.Windows.Forms.LinkArea(0, 22);
			this.InfoLable.Location = new System.Drawing.Point(299, 70);
			this.InfoLable.MaximumSize = new System.Drawing.Size(190, 0);
			this.InfoLable.Name = "InfoLable";
			this.InfoLable.Size = new System.Drawing.Size(187, 80);
			this.InfoLable.TabIndex = 2;
			this.InfoLable.TabStop = true;
			this.InfoLable.Text = "Exchange Impersonation lets you connect to a mailbox other than the default one f" +
    "or your credentials. To use the feature, access permissions need to be configure" +
    "d at Exchange Server.";
			this.InfoLable.UseCompatibleTextRendering = true;
			this.InfoLable.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.InfoLable_LinkClicked);
			// 
			// SavePasswordCheckBox
			// 
			this.SavePasswordCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.SavePasswordCheckBox.AutoSize = true;
			this.SavePasswordCheckBox.Location = new System.Drawing.Point(3, 129);
			this.SavePasswordCheckBox.Name = "SavePasswordCheckBox";
			this.SavePasswordCheckBox.Size = new System.Drawing.Size(99, 17);
			this.SavePasswordCheckBox.TabIndex = 5;
			this.SavePasswordCheckBox.Text = "Save password";
			this.SavePasswordCheckBox.UseVisualStyleBackColor = true;
			// 
			// pError
			// 
			this.pError.Controls.Add(this.Error);
			this.pError.Dock = System.Windows.Forms.DockStyle.Top;
			this.pError.Location = new System.Drawing.Point(0, 0);
			this.pError.Name = "pError";
			this.pError.Size = new System.Drawing.Size(530, 26);
			this.pError.TabIndex = 14;
			// 
			// pMain
			// 
			this.pMain.Controls.Add(this.mailboxLayoutPanel);
			this.pMain.Controls.Add(this.hostLayoutPanel);
			this.pMain.Controls.Add(this.credentialsLayoutPanel);
			this.pMain.Controls.Add(this.InfoLable);
			this.pMain.Controls.Add(this.UseImpersonationCheckBox);
			this.pMain.Controls.Add(this.btConnect);
			this.pMain.Controls.Add(this.splitLabel);
			this.pMain.Controls.Add(this.btCancel);
			this.pMain.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pMain.Location = new System.Drawing.Point(0, 27);
			this.pMain.Name = "pMain";
			this.pMain.Size = new System.Drawing.Size(530, 317);
			this.pMain.TabIndex = 15;
			this.pMain.Paint += new System.Windows.Forms.PaintEventHandler(this.MainPanel_Paint);
			// 
			// credentialsLayoutPanel
			// 
			this.credentialsLayoutPanel.AutoSize = true;
			this.credentialsLayoutPanel.ColumnCount = 1;
			this.credentialsLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.credentialsLayoutPanel.Controls.Add(this.SavePasswordCheckBox, 0, 5);
			this.credentialsLayoutPanel.Controls.Add(this.UseCurUserCheckBox, 0, 0);
			this.credentialsLayoutPanel.Controls.Add(this.PasswordText, 0, 4);
			this.credentialsLayoutPanel.Controls.Add(this.PasswordLabel, 0, 3);
			this.credentialsLayoutPanel.Controls.Add(this.UserNameLabel, 0, 1);
			this.credentialsLayoutPanel.Controls.Add(this.UserNameText, 0, 2);
			this.credentialsLayoutPanel.Location = new System.Drawing.Point(28, 62);
			this.credentialsLayoutPanel.Name = "credentialsLayoutPanel";
			this.credentialsLayoutPanel.RowCount = 6;
			this.credentialsLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.credentialsLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.credentialsLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.credentialsLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.credentialsLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.credentialsLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.credentialsLayoutPanel.Size = new System.Drawing.Size(218, 149);
			this.credentialsLayoutPanel.TabIndex = 1;
			// 
			// hostLayoutPanel
			// 
			this.hostLayoutPanel.AutoSize = true;
			this.hostLayoutPanel.ColumnCount = 1;
			this.hostLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.hostLayoutPanel.Controls.Add(this.HostText, 0, 1);
			this.hostLayoutPanel.Controls.Add(this.HostLabel, 0, 0);
			this.hostLayoutPanel.Location = new System.Drawing.Point(28, 0);
			this.hostLayoutPanel.Name = "hostLayoutPanel";
			this.hostLayoutPanel.RowCount = 2;
			this.hostLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.hostLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.hostLayoutPanel.Size = new System.Drawing.Size(473, 35);
			this.hostLayoutPanel.TabIndex = 0;
			// 
			// mailboxLayoutPanel
			// 
			this.mailboxLayoutPanel.AutoSize = true;
			this.mailboxLayoutPanel.ColumnCount = 1;
			this.mailboxLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.mailboxLayoutPanel.Controls.Add(this.MailboxLabel, 0, 0);
			this.mailboxLayoutPanel.Controls.Add(this.MailboxText, 0, 1);
			this.mailboxLayoutPanel.Location = new System.Drawing.Point(298, 191);
			this.mailboxLayoutPanel.Name = "mailboxLayoutPanel";
			this.mailboxLayoutPanel.RowCount = 2;
			this.mailboxLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.mailboxLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.mailboxLayoutPanel.Size = new System.Drawing.Size(202, 51);
			this.mailboxLayoutPanel.TabIndex = 4;
			// 
			// ConnectForm
			// 
			this.AcceptButton = this.btConnect;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(530, 344);
			this.Controls.Add(this.pMain);
			this.Controls.Add(this.pError);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(540, 376);
			this.Name = "ConnectForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Connect to Exchange Server Mailbox";
			this.Load += new System.EventHandler(this.ConnectForm_Load);
			this.Shown += new System.EventHandler(this.ConnectForm_Shown);
			this.pError.ResumeLayout(false);
			this.pError.PerformLayout();
			this.pMain.ResumeLayout(false);
			this.pMain.PerformLayout();
			this.credentialsLayoutPanel.ResumeLayout(false);
			this.credentialsLayoutPanel.PerformLayout();
			this.hostLayoutPanel.ResumeLayout(false);
			this.hostLayoutPanel.PerformLayout();
			this.mailboxLayoutPanel.ResumeLayout(false);
			this.mailboxLayoutPanel.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
