using System;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupDestinations.Controls
{
    /// <summary>
    /// A button that checks the destination the options control holds, and a line that shows
    /// the check's progress and result.
    /// </summary>
    public class ConnectionTesterControl : DestinationTesterBaseControl
    {
        [LocalizedSetting]
        private static string lsCheckDestination = "Check destination";
        [LocalizedSetting]
        private static string lsChecking = "Checking destination...";
        [LocalizedSetting]
        private static string lsCheckSucceeded = "The destination check succeeded";
        [LocalizedSetting]
        private static string lsCheckFailed = "The destination check failed";

        static ConnectionTesterControl()
        {
            LocalizedSettings.Load(typeof(ConnectionTesterControl));
        }

        private readonly Button checkButton;
        private readonly Label resultLabel;

        public ConnectionTesterControl()
        {
            checkButton = new Button { Text = lsCheckDestination, AutoSize = true, Location = new Point(0, 0) };
            resultLabel = new Label { AutoSize = true, Location = new Point(0, checkButton.Height + 4) };
            checkButton.Click += (sender, e) => StartTest();
            Controls.Add(checkButton);
            Controls.Add(resultLabel);
        }

        protected override void OnTestStarted()
        {
            checkButton.Enabled = false;
            resultLabel.Text = lsChecking;
            base.OnTestStarted();
        }

        protected override void OnTestCompleted(bool testSucceeded, string errorIfFailed)
        {
            base.OnTestCompleted(testSucceeded, errorIfFailed);
            checkButton.Enabled = true;
            resultLabel.Text = testSucceeded ? lsCheckSucceeded : (string.IsNullOrEmpty(errorIfFailed) ? lsCheckFailed : errorIfFailed);
        }
    }
}
