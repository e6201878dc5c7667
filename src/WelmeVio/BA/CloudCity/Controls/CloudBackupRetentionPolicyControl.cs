/*
 * Edits a backup retention number through one NumericUpDown, bound to either a basic policy with a
 * change notifier or a yearly policy, depending on which constructor runs. Exactly one of _scheme
 * and _yearlyScheme is set, and each load, save and visibility step branches on which one is
 * non-null. ReloadProperties copies the stored value into the field and sets the label, checkbox
 * and visibility. SaveMe writes the field back, and the change handlers set HasChanged. In basic
 * mode the notifier carries immutability changes in and the retention days out.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.CloudCity.Controls
{
        /// <summary>
        /// Edits one retention number in one of two modes: the yearly mode (years to keep, with an
        /// opt-in checkbox) or the basic mode (a count of backups or of days, per the scheme's
        /// policy kind).
        /// </summary>
        public class CloudBackupRetentionPolicyControl : AutosizingSettingContainer, ISaveLoadableEndPoint
        {

                /// <summary>
                /// Shown when the stored years are 0, which means no yearly limit is set; it fits
                /// under the yearly Maximum of 99.
                /// </summary>
                private const uint DefaultYearsToKeep = 5;

                /// <summary>
                /// Set only by the basic constructor and null in the yearly mode.
                /// </summary>
                private IBasicBackupRetentionPolicy _scheme;
                /// <summary>
                /// Used in both directions: the control listens on it for immutability changes and
                /// publishes the retention days on it. It is null in the yearly mode.
                /// </summary>
                private INotifyUIControlChanged _notifier;

                /// <summary>
                /// Set only by the yearly constructor; whether it is non-null is what selects the
                /// yearly mode in every method.
                /// </summary>
                private IUniqueLabelBackupRetentionPolicy _yearlyScheme;

                public CloudBackupRetentionPolicyControl(IBasicBackupRetentionPolicy scheme, INotifyUIControlChanged notifier)
                {
                        _scheme = scheme;
                        _notifier = notifier;

                        // Immutable storage keeps backups by age, so turning it on switches the
                        // policy to days and turning it off switches it back to backups; the
                        // reload then shows the matching label and stored value.
                        _notifier.UIControlChanged += (s, e) =>
                        {
                                // A null event argument and other property names are ignored.
                                if (e?.PropertyName == "IsImmutabilityEnabled")
                                {
                                        // The cast assumes the value is a boxed bool; any other
                                        // type would throw InvalidCastException inside the
                                        // handler.
                                        var isImmutableEnabled = (bool)e.PropertyValue;
                                        _scheme.RetentionPolicyKind = isImmutableEnabled ? BackupRetentionPolicyKind.PolicyDays : BackupRetentionPolicyKind.PolicyBackups;
                                        // If the reload changes numToKeep.Value, PolicyChanged
                                        // fires and publishes ImmutabilityRetentionDays, a
                                        // different property name, so this handler does not run
                                        // again for it.
                                        ReloadProperties();
                                }
                        };
                        
                        InitializeComponent();
                        LocalizedSettings.LocalizeControl(this, typeof(CloudBackupRetentionPolicyControl));
                        ReloadProperties();
                        // Set after the reload, so the Minimum of 1 does not constrain the value
                        // loaded from the scheme; with the designer's default Minimum of 0, a
                        // stored 0 is shown as is.
                        numToKeep.Minimum = 1;
                }

                /// <summary>
                /// No notifier is passed, so in this mode PolicyChanged only sets HasChanged.
                /// </summary>
                public CloudBackupRetentionPolicyControl(IUniqueLabelBackupRetentionPolicy yearlyScheme)
                {
                        _yearlyScheme = yearlyScheme;

                        InitializeComponent();
                        LocalizedSettings.LocalizeControl(this, typeof(CloudBackupRetentionPolicyControl));
                        // Set before the reload so that ClampToMaximum caps stored years at 99
                        // rather than at the designer's 999.
                        numToKeep.Maximum = 99;
                        ReloadProperties();
                        // With Minimum 1, a ticked box always saves at least one year; a stored 0
                        // comes back unticked with the default of 5 instead.
                        numToKeep.Minimum = 1;
                }

                /// <summary>
                /// Hides the control's own title and passes its localized text to
                /// ExpandableSettingControl.Create instead.
                /// </summary>
                public ExpandableSettingControl ToExpandableControl()
                {
                        lblTitle.Visible = false;
                        return ExpandableSettingControl.Create(this, lblTitle.Text);
                }

                /// <summary>
                /// Reloading after the base load replaces any unsaved edits in the field with the
                /// scheme's stored values.
                /// </summary>
                public override void LoadMe()
                {
                        base.LoadMe();
                        ReloadProperties();
                }

                public override void SaveMe()
                {
                        // The yearly scheme is checked first. If neither scheme is set, nothing is
                        // written, but base.SaveMe still runs.
                        if (_yearlyScheme!=null)
                        {
                                // An unchecked box is saved as 0 years, which the reload reads
                                // back as "no yearly limit".
                                _yearlyScheme.YearsOfBackupsToKeep = (uint)(chkLimitYearly.Checked ? Convert.ToUInt32(numToKeep.Value) : 0);
                        }
                        else if (_scheme!=null)
                        {
                                // Only the field for the current policy kind is written; the other
                                // one keeps its stored value.
                                if (_scheme.RetentionPolicyKind == BackupRetentionPolicyKind.PolicyBackups)
                                {
                                        // Once constructed, the field holds whole numbers from 1
                                        // to 999, so the conversion to uint cannot overflow.
                                        _scheme.MaximumNumberOfBackupsToKeep = Convert.ToUInt32(numToKeep.Value);
                                }
                                else
                                {
                                        _scheme.MaximumNumberOfDaysToKeep = Convert.ToUInt32(numToKeep.Value);
                                }
                        }

                        // Runs after the scheme fields are written, in every mode.
                        base.SaveMe();
                }

                /// <summary>
                /// Bound to numToKeep.ValueChanged, so it also fires when a reload sets the value
                /// programmatically.
                /// </summary>
                private void PolicyChanged(object sender, EventArgs e)
                {

                        // In the yearly mode both fields are null, so no notification is sent.
                        if (_scheme!=null && _notifier!=null)
                        {
                                // Reports the number as retention days only under the days policy;
                                // under the backups policy it reports null.
                                _notifier.FireUIControlChanged("ImmutabilityRetentionDays", _scheme.RetentionPolicyKind != BackupRetentionPolicyKind.PolicyBackups ? (uint?) numToKeep.Value : null);
                        }
                        
                        // Set for every value change, including ones made by ReloadProperties when
                        // the new value differs from the old one.
                        HasChanged = true;
                }

                private void chkLimitYearly_CheckedChanged(object sender, EventArgs e)
                {
                        // Only visibility changes here, so unticking and ticking again shows the
                        // number entered before.
                        UpdateYearlyLimitVisibility();
                        HasChanged = true;
                }

                #region Load/Save

                /// <summary>
                /// Example in the yearly mode: a stored 120 ticks the box and shows min(120, 99) =
                /// 99, while a stored 0 clears the box and shows 5.
                /// </summary>
                private void ReloadProperties()
                {
                        // The checkbox appears only in the yearly mode; in the basic mode it stays
                        // hidden and unchecked.
                        chkLimitYearly.Visible = _yearlyScheme!=null;
                        if (_yearlyScheme!=null)
                        {
                                lblToKeep.Text = lsLblYearlyToKeepText;
                                // A stored 0 means no yearly limit: the box is cleared and the
                                // field shows the 5-year default, ready if the user ticks it.
                                var yearleftToKeepIsNoEmpty = _yearlyScheme.YearsOfBackupsToKeep != 0;
                                chkLimitYearly.Checked = yearleftToKeepIsNoEmpty;
                                numToKeep.Value = yearleftToKeepIsNoEmpty ? ClampToMaximum(_yearlyScheme.YearsOfBackupsToKeep) : DefaultYearsToKeep;
                        }
                        else if (_scheme!=null)
                        {
                                lblToKeep.Text = _scheme.RetentionPolicyKind == BackupRetentionPolicyKind.PolicyBackups
                                        ? lsLblBackupsToKeepText
                                        : lsLblDaysToKeepText;
                                // Reads the stored field that matches the current policy kind,
                                // which is the same field SaveMe writes.
                                var numToKeepValue = _scheme.RetentionPolicyKind == BackupRetentionPolicyKind.PolicyBackups
                                        ? _scheme.MaximumNumberOfBackupsToKeep
                                        : _scheme.MaximumNumberOfDaysToKeep;
                                // Stored values above the field's Maximum would make
                                // NumericUpDown.Value throw, so they are capped; with a Maximum of
                                // 999, a stored 1500 shows as 999 and is saved as 999.
                                numToKeep.Value = Math.Max(numToKeep.Minimum, ClampToMaximum(numToKeepValue));
                        }

                        // Runs last because it reads chkLimitYearly.Checked, which the yearly
                        // branch has just set.
                        UpdateYearlyLimitVisibility();
                }

                /// <summary>
                /// The uint widens to decimal, so any persisted value compares safely against
                /// Maximum.
                /// </summary>
                private decimal ClampToMaximum(uint persistedValue)
                {
                        // Example: with a Maximum of 99, a persisted 120 returns 99, and a
                        // persisted 7 returns 7.
                        return Math.Min(persistedValue, numToKeep.Maximum);
                }

                /// <summary>
                /// Called after every reload and every checkbox toggle, so the label and the field
                /// always follow the current mode and box state.
                /// </summary>
                private void UpdateYearlyLimitVisibility()
                {
                        // In the basic mode the number is always shown; in the yearly mode it is
                        // shown only while the limit box is ticked.
                        var showNumberFields = _yearlyScheme == null || chkLimitYearly.Checked;
                        lblToKeep.Visible = showNumberFields;
                        numToKeep.Visible = showNumberFields;
                }

                #endregion

                #region Dispose
                /// <summary> 
                /// Clean up any resources being used.
                /// </summary>
                protected override void Dispose(bool disposing)
                {
                        // The designer code never assigns components, so in practice only
                        // base.Dispose does any work here.
                        if (disposing && components != null)
                        {
                                components.Dispose();
                        }
                        base.Dispose(disposing);
                }
                #endregion

                #region Component Designer generated code

                /// <summary> 
                /// Required designer variable.
                /// </summary>
                private System.ComponentModel.IContainer components = null;

                private System.Windows.Forms.TableLayoutPanel tableLayout;
                private System.Windows.Forms.Label lblTitle;
                private System.Windows.Forms.Label lblToKeep;
                /// <summary>
                /// The designer sets Maximum to 999 and the yearly constructor lowers it to 99.
                /// Minimum stays at 0 until the constructors raise it to 1 after the first reload,
                /// so a stored 0 reloaded later shows as 1.
                /// </summary>
                private System.Windows.Forms.NumericUpDown numToKeep;
                private System.Windows.Forms.CheckBox chkLimitYearly;


                /// <summary>
                /// LocalizeControl applies this text to lblToKeep, but ReloadProperties then
                /// overwrites the label text in both modes.
                /// </summary>
                [TargetedLocalizedSettingAttribute("lblToKeep", "Text")] private static string lsLblToKeepText = "Number of backups to keep";
                [TargetedLocalizedSettingAttribute("lblTitle", "Text")] private static string lsLblTitleText = "Backup retention policy";
                [TargetedLocalizedSettingAttribute("chkLimitYearly", "Text")] private static string lsChkLimitYearlyText = "Limit years of backups to keep";
                /// <summary>
                /// This and the next two strings are not bound to a control; ReloadProperties
                /// chooses one of them from the mode and the policy kind.
                /// </summary>
                [LocalizedSettingAttribute] private static string lsLblBackupsToKeepText = "Number of backups to keep";
                [LocalizedSettingAttribute] private static string lsLblDaysToKeepText = "Number of days to keep backup";
                [LocalizedSettingAttribute] private static string lsLblYearlyToKeepText = "Years of backups to keep:";

                /// <summary>
                ///  Required method for Designer support - do not modify
                ///  the contents of this method with the code editor.
                /// </summary>
                private void InitializeComponent()
                {
                        this.tableLayout = new System.Windows.Forms.TableLayoutPanel();
                        this.lblTitle = new System.Windows.Forms.Label();
                        this.chkLimitYearly = new System.Windows.Forms.CheckBox();
                        this.lblToKeep = new System.Windows.Forms.Label();
                        this.numToKeep = new System.Windows.Forms.NumericUpDown();
                        this.tableLayout.SuspendLayout();
                        ((System.ComponentModel.ISupportInitialize)(this.numToKeep)).BeginInit();
                        this.SuspendLayout();
                        // 
                        // tableLayout
                        // 
                        this.tableLayout.ColumnCount = 3;
                        this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
                        this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
                        this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 165F));
                        this.tableLayout.Controls.Add(this.lblTitle, 0, 0);
                        this.tableLayout.Controls.Add(this.chkLimitYearly, 0, 1);
                        this.tableLayout.Controls.Add(this.lblToKeep, 0, 2);
                        this.tableLayout.Controls.Add(this.numToKeep, 1, 2);
                        this.tableLayout.AutoSize = true;
                        this.tableLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                        this.tableLayout.Dock = System.Windows.Forms.DockStyle.Top;
                        this.tableLayout.Location = new System.Drawing.Point(0, 0);
                        this.tableLayout.Name = "tableLayout";
                        this.tableLayout.RowCount = 4;
                        this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
                        this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
                        this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
                        this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
                        this.tableLayout.Size = new System.Drawing.Size(413, 48);
                        this.tableLayout.TabIndex = 0;
                        // 
                        // lblTitle
                        // 
                        this.lblTitle.AutoSize = true;
                        this.tableLayout.SetColumnSpan(this.lblTitle, 3);
                        this.lblTitle.Dock = System.Windows.Forms.DockStyle.Left;
                        this.lblTitle.ForeColor = System.Drawing.Color.DarkBlue;
                        this.lblTitle.Location = new System.Drawing.Point(0, 0);
                        this.lblTitle.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
                        this.lblTitle.Name = "lblTitle";
                        this.lblTitle.Size = new System.Drawing.Size(264, 13);
                        this.lblTitle.TabIndex = 1;
                        this.lblTitle.Text = "Backup retention policy";
                        this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        // 
                        // chkLimitYearly
                        // 
                        this.chkLimitYearly.AutoSize = true;
                        this.tableLayout.SetColumnSpan(this.chkLimitYearly, 3);
                        this.chkLimitYearly.Dock = System.Windows.Forms.DockStyle.Left;
                        this.chkLimitYearly.Location = new System.Drawing.Point(15, 19);
                        this.chkLimitYearly.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
                        this.chkLimitYearly.Name = "chkLimitYearly";
                        this.chkLimitYearly.Size = new System.Drawing.Size(220, 17);
                        this.chkLimitYearly.TabIndex = 2;
                        this.chkLimitYearly.Text = "Limit years of backups to keep";
                        this.chkLimitYearly.UseVisualStyleBackColor = true;
                        this.chkLimitYearly.CheckedChanged += new System.EventHandler(this.chkLimitYearly_CheckedChanged);
                        // 
                        // lblToKeep
                        // 
                        this.lblToKeep.AutoSize = true;
                        this.lblToKeep.Dock = System.Windows.Forms.DockStyle.Left;
                        this.lblToKeep.Location = new System.Drawing.Point(15, 42);
                        this.lblToKeep.Margin = new System.Windows.Forms.Padding(15, 3, 3, 0);
                        this.lblToKeep.Name = "lblBackupsToKeep";
                        this.lblToKeep.Size = new System.Drawing.Size(138, 27);
                        this.lblToKeep.TabIndex = 3;
                        this.lblToKeep.Text = "Number of backups to keep";
                        this.lblToKeep.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        // 
                        // numToKeep
                        // 
                        this.numToKeep.Location = new System.Drawing.Point(159, 45);
                        this.numToKeep.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
                        this.numToKeep.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
                        this.numToKeep.Name = "numBackupsToKeep";
                        this.numToKeep.Size = new System.Drawing.Size(85, 21);
                        this.numToKeep.TabIndex = 5;
                        this.numToKeep.ValueChanged += new System.EventHandler(this.PolicyChanged);
                        // 
                        // CloudBackupRetentionPolicyControl
                        // 
                        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                        this.AutoSize = true;
                        this.Controls.Add(this.tableLayout);
                        this.Name = "CloudBackupRetentionPolicyControl";
                        this.Size = new System.Drawing.Size(413, 49);
                        this.tableLayout.ResumeLayout(false);
                        this.tableLayout.PerformLayout();
                        ((System.ComponentModel.ISupportInitialize)(this.numToKeep)).EndInit();
                        this.ResumeLayout(false);

                }
        #endregion
        }
}
