using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.PrineRex.ConsoleLock;
using WelmeVio.PrineRex.UI.Popups;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Validation.Validators;

namespace WelmeVio.PrineRex.Diagnostics.UI
{
	/// <summary>
	/// The fields of a support request (email address, subject, message, whether the system
	/// diagnostics go with it) and its sending: the request is compiled and posted behind a
	/// progress popup and the outcome is shown in the results window.
	/// </summary>
	[SettingContext("Fields of a support request sent with the system diagnostics", "MC_sup_bug.jpg")]
	public class SendInfoControl : SettingContainer
	{
		[LocalizedSetting]
		public static string lsNoEmailWarning = "Please enter a valid email address, so that the support team can reply.";

		[LocalizedSetting]
		public static string lsAskToIncludeDiagnostics = "The system diagnostics help the support team find the cause of the problem. Please consider sending them with your request.";

		[LocalizedSetting]
		private static string lsNoMessage = "Please describe the problem.";

		[TargetedLocalizedSetting("lblEmail", "Text")]
		private static string lsLblEmailText = "Email address:";
		[TargetedLocalizedSetting("lblSubject", "Text")]
		private static string lsLblSubjectText = "Subject:";
		[TargetedLocalizedSetting("lblMessage", "Text")]
		private static string lsLblMessageText = "Please let us know what happened:";
		[TargetedLocalizedSetting("chkIncludeDiagnostics", "Text")]
		private static string lsChkIncludeDiagnosticsText = "Submit system diagnostics with your request";

		private readonly SendInfoControlController controller = new SendInfoControlController(SendInfoType.Error);

		private Label lblEmail;
		private TextBox txtEmail;
		private Label lblSubject;
		private TextBox txtSubject;
		private Label lblMessage;
		private TextBox txtMessage;
		private CheckBox chkIncludeDiagnostics;

		static SendInfoControl()
		{
			LocalizedSettings.Load(typeof(SendInfoControl));
		}

		public SendInfoControl()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(SendInfoControl));
			txtEmail.Text = controller.Email;
		}

		/// <summary>
		/// Raised with the new state whenever the diagnostics box is ticked or cleared.
		/// </summary>
		public event Action<object, bool> IncludeDiagnosticsCheckboxChanged;

		/// <summary>
		/// Why the console is locked, as PrefillFields was given it.
		/// </summary>
		public ConsoleLockedCondition ConsoleLockedCondition { get; private set; }

		/// <summary>
		/// Fills the subject with the reason the console is locked and ticks the diagnostics box.
		/// </summary>
		public void PrefillFields(ConsoleLockedCondition lockedCondition)
		{
			ConsoleLockedCondition = lockedCondition;
			txtSubject.Text = LocalizedEnums.ToString(lockedCondition);
			chkIncludeDiagnostics.Checked = true;
		}

		public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
		{
			bool valid = base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
			if (!new EmailAddressValidator(false).Validate(txtEmail.Text, string.Empty, new List<string>()))
			{
				errorStringList.Add(lsNoEmailWarning);
				valid = false;
			}
			if (string.IsNullOrWhiteSpace(txtMessage.Text))
			{
				errorStringList.Add(lsNoMessage);
				valid = false;
			}
			return valid;
		}

		/// <summary>
		/// Posts the request and shows the outcome.
		/// </summary>
		public void Send()
		{
			controller.Email = txtEmail.Text.Trim();
			controller.Subject = txtSubject.Text;
			controller.Message = txtMessage.Text;
			controller.IncludeDiagnostics = chkIncludeDiagnostics.Checked;
			using (ProgressPopup2 popup = new ProgressPopup2())
			{
				popup.MethodToRun = new Func<bool>(controller.Send2);
				popup.ProgressState = Diagnostics.progressState;
				if (popup.ShowDialog(this) != DialogResult.OK)
					return;
				SendInfoControlController.SendInfoResult result = controller.GetResult((bool)popup.Result);
				using (SubmitResultForm resultForm = new SubmitResultForm(result))
					resultForm.ShowDialog(this);
			}
		}

		private void chkIncludeDiagnostics_CheckedChanged(object sender, EventArgs e)
		{
			HasChanged = true;
			if (IncludeDiagnosticsCheckboxChanged != null)
				IncludeDiagnosticsCheckboxChanged(this, chkIncludeDiagnostics.Checked);
		}

		private static Label NewLabel(string name, string text, Point location)
		{
			return new Label { AutoSize = true, ForeColor = Color.DarkBlue, Location = location, Name = name, Text = text };
		}

		private void InitializeComponent()
		{
			lblEmail = NewLabel("lblEmail", "Email address:", new Point(10, 13));
			txtEmail = new TextBox { Location = new Point(110, 10), Name = "txtEmail", Size = new Size(310, 21), TabIndex = 1 };
			lblSubject = NewLabel("lblSubject", "Subject:", new Point(10, 43));
			txtSubject = new TextBox { Location = new Point(110, 40), Name = "txtSubject", Size = new Size(310, 21), TabIndex = 2 };
			lblMessage = NewLabel("lblMessage", "Please let us know what happened:", new Point(10, 73));
			txtMessage = new TextBox { Location = new Point(10, 92), Name = "txtMessage", Size = new Size(410, 220), Multiline = true, ScrollBars = ScrollBars.Vertical, TabIndex = 3,
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
			chkIncludeDiagnostics = new CheckBox { AutoSize = true, Location = new Point(10, 322), Name = "chkIncludeDiagnostics", TabIndex = 4,
				Text = "Submit system diagnostics with your request", Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			chkIncludeDiagnostics.CheckedChanged += chkIncludeDiagnostics_CheckedChanged;
			SuspendLayout();
			Controls.Add(lblEmail);
			Controls.Add(txtEmail);
			Controls.Add(lblSubject);
			Controls.Add(txtSubject);
			Controls.Add(lblMessage);
			Controls.Add(txtMessage);
			Controls.Add(chkIncludeDiagnostics);
			Name = "SendInfoControl";
			Size = new Size(439, 394);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
