/*
 * Shows the volume and current operation of a running engine job and lets the user cancel it.
 * Setting ActivityDetail stores the status and refreshes the fields. The cancel button uses that
 * stored status to find the job to stop through the daemon proxy.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.BA.Activities;
using WelmeVio.BA.Daemons.Core;

namespace WelmeVio.Lazarus.LazarusEngine.Controls
{
	public sealed partial class LazarusEngineStatusDisplay : UserControl, IActivityDetail, IUseBAProxy
    {
		#region ctors

        public LazarusEngineStatusDisplay()
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(LazarusEngineStatusDisplay));
        }

        #endregion

        #region IActivityDetail Members

        public object ActivityDetail
        {
            set
            {
                // A value of another type stores null, so the labels keep their old text and
                // cancel does nothing.
                status = value as LazarusEngineStatus;
                if (status != null) { Update(status); }
            }
        }

        #endregion

        private void Update(LazarusEngineStatus status)
        {
            operationBox.Text = LazarusOperations.GetDescription(status.Operation);
            volumeBox.Text = status.Volume;
            
            cancelButton.Enabled = status.CancelButtonEnabled;
        }

        #region IUseBAProxy Members

        public FlexibleBADaemonProxy BAProxy
        {
            get
            {
                // With no proxy assigned, the shared Instance is used, so setting null restores
                // that default.
                if (baProxy == null)
                {
                    return FlexibleBADaemonProxy.Instance;
                }
                return baProxy;
            }
            set
            {
                baProxy = value;
            } 
        } private FlexibleBADaemonProxy baProxy;
        #endregion

        private void cancelButton_Click(object sender, EventArgs e)
        {
            if (status == null) { return; }
            BAProxy.Jobs.CancelJobExecution(status.ExecutionKey);

            // Stays disabled until the next status update sets it from CancelButtonEnabled.
            cancelButton.Enabled = false;
        }

        private LazarusEngineStatus status = null;
    }
}
