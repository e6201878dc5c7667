/*
 * Settings tab that hosts an ExchangeVMCredentialControl for a backup job and decides whether the
 * tab should appear. The static ShouldDisplayTab gate checks the job, host Hyper-V support and the
 * job engine's support for VSS writer selections. It then uses ShouldEnableTab, which looks for
 * active VSS selections that include Hyper-V, and otherwise falls back to IsHyperV, which probes
 * WMI and then the VSS Hyper-V writer. On the instance side, the tab sets its help link, builds
 * the child control and lays it out over the whole tab through Initialize.
 */
using WelmeVio.BA.BackupJobs;
using WelmeVio.Globalization;
using WelmeVio.IO;
using static WelmeVio.Replicator.VssFactory;
using WelmeVio.Windows.Forms.Components;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.BA.IO.HyperVGuest
{
    public class ExchangeVMCredentialTab : SettingContainer, WelmeVio.Windows.Forms.ILazyControl, WelmeVio.Windows.Forms.IHaveHelpLink
    {
        private static readonly string hyperVGuestCredentialHelpLink;

        [LocalizedSetting]
        public static string lsTabName = "Exchange VM Detection";

        private ExchangeVMCredentialControl exchangeVMCredentialControl;

        private IContainer components;

        static ExchangeVMCredentialTab()
        {
            // Looked up once for the type, then copied into HelpLink by every instance.
            ExchangeVMCredentialTab.hyperVGuestCredentialHelpLink = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Backup.Main.hyperVBackups);
            LocalizedSettings.Load(typeof(ExchangeVMCredentialTab));
        }

        public ExchangeVMCredentialTab(BackupJob backupJob)
        {
            this.HelpLink = ExchangeVMCredentialTab.hyperVGuestCredentialHelpLink;
            // Created before Initialize runs, because Initialize adds the child control only when
            // it is not null.
            this.exchangeVMCredentialControl = new ExchangeVMCredentialControl(backupJob);
            if (!this.Initialized)
            {
                this.Initialize();
            }
        }

        public string HelpLink { get; set; }

        public bool Initialized { get; set; }

        private static bool DetectHyperVRoleUsingWMI()
        {
            // Matches server-feature entries with the ID given in the query; any returned row
            // counts as a hit.
            string query = "select * FROM " + WMIHelper.WMIClass_Win32_ServerFeature + " where ID=20";
            return WMIHelper.QueryWMI(query).Count > 0;
        }

        public static bool ShouldDisplayTab(BackupJob job)
        {
            bool shouldDisplay;
            if (job == null)
            {
                shouldDisplay = false;
            }
            else if (!WelmeVio.SupportedApplications.WindowsInfo.Instance.SupportsHyperV)
            {
                shouldDisplay = false;
            }
            else
            {
                WelmeVio.BA.BackupEngines.EngineCapabilities engineCapabilities = job.BackupEngine.EngineCapabilities;
                if (!(engineCapabilities.SupportsSelection(WelmeVio.BA.BackupSelections.SelectionTypeEnum.VSS_Writers_Complete) || engineCapabilities.SupportsSelection(WelmeVio.BA.BackupSelections.SelectionTypeEnum.VSS_Writers_Granular)))
                {
                    shouldDisplay = false;
                }
                else if (!ExchangeVMCredentialTab.ShouldEnableTab(job))
                {
                    // With no Hyper-V VSS selection active, the tab still shows on a machine
                    // detected as a Hyper-V host.
                    shouldDisplay = ExchangeVMCredentialTab.IsHyperV();
                }
                else
                {
                    shouldDisplay = true;
                }
            }
            return shouldDisplay;
        }

        public static bool IsHyperV()
        {
            if (!WelmeVio.SupportedApplications.WindowsInfo.Instance.SupportsHyperV)
            {
                return false;
            }
            // A failing WMI query is swallowed, so detection falls through to the VSS writer check
            // instead of throwing.
            try
            {
                if (ExchangeVMCredentialTab.DetectHyperVRoleUsingWMI())
                {
                    return true;
                }
            }
            catch
            {
            }
            return VssApplicationSupport.HasHyperVWriter;
        }

        public static bool ShouldEnableTab(BackupJob job)
        {
            if (job == null)
            {
                return false;
            }
            // Each step below returns false on a missing piece: selections that are not
            // VSS-capable, no VssSelections, or none of them active.
            WelmeVio.BA.BackupSelections.IVssSelectionsCollection selection = job.Selections as WelmeVio.BA.BackupSelections.IVssSelectionsCollection;
            if (selection == null)
            {
                return false;
            }
            WelmeVio.BA.BackupSelections.VssSelections vssSelection = selection.VssSelections;
            if (vssSelection == null)
            {
                return false;
            }
            if (!vssSelection.HasActiveSelections)
            {
                return false;
            }
            // Only reached with active VSS selections; the result depends on whether Hyper-V is
            // among them.
            return WelmeVio.Replicator.ClusterSharedVolume.ClusterSharedVolumeCollection.IsHyperVSelected(vssSelection);
        }

        public void Initialize()
        {
            this.InitializeComponent();
            if (this.exchangeVMCredentialControl != null)
            {
                base.SuspendLayout();
                // Anchored on all four sides and sized to the client area, so the control fills
                // the tab and follows later resizes.
                this.exchangeVMCredentialControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                this.exchangeVMCredentialControl.BackColor = SystemColors.Window;
                this.exchangeVMCredentialControl.Location = new Point(0, 0);
                this.exchangeVMCredentialControl.Name = "exchangeVMCredentialControl";
                this.exchangeVMCredentialControl.Size = base.ClientSize;
                this.exchangeVMCredentialControl.TabIndex = 0;
                base.Controls.Add(this.exchangeVMCredentialControl);
                base.ResumeLayout(false);
            }
            // Set last, so the constructor's guard and any caller checking Initialized see the tab
            // as built only after the child is added.
            this.Initialized = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            // The base dispose also disposes child controls, such as the credential control added
            // in Initialize.
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Name = "ExchangeVMCredentialTab";
            base.Size = new Size(648, 446);
            base.ResumeLayout(false);
        }
    }
}
