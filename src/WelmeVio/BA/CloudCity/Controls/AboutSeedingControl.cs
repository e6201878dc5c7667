/*
 * A settings panel that shows a bold title and an explanation of seeding, with one underlined span
 * that opens a help topic. The constructor builds the designer controls and fills them from the
 * static localized strings. It then turns the marked span of lsMainText into the link's clickable
 * area. A click resolves a help key through the help dictionary and displays that topic. A size
 * handler keeps the text label's width equal to the table's width, so the text rewraps.
 */
using WelmeVio.BA.Help.Keys;
using References = WelmeVio.BA.Help.Keys.References;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelmeVio.BA.CloudCity.Controls
{
  public class AboutSeedingControl : SettingContainer
  {
    // Localized fields
    [TargetedLocalizedSetting(new string[] { "labelTitle", "Text" })]
    private static string lsLabelTitleText = "Seeding";

    /// <summary>
    /// The link text is built from lsMainText at runtime, so the designer's placeholder is left out
    /// of localization.
    /// </summary>
    [IgnoreTargetedLocalizedSetting(new string[] { "linkMainText", "Text" })]
    private static string lsLinkMainText_Ignore = "@text";

    /// <summary>
    /// The verification pair requires exactly one [U]...[/U] span; SetupLinkArea turns it into the
    /// clickable help link.
    /// </summary>
    [LocalizedSetting, LocalizedSettingVerification("[U]", "[/U]")]
    private static string lsMainText = "If there is too much data to send across the internet in the first full backup, you may need to consider seeding the backup destination. Seeding involves putting the data on a removable drive and sending it to your cloud provider (or private cloud) so they can copy the data to your cloud container. The backup job will then detect the data in the container the first time it runs, and only back up data that has changed." +

"\n\nConsider seeding if the time required to back up all the data on a Cloud Backup's first run would be too long and impact other processes. This will depend on the amount data you have selected and the performance of your connection. " +

"\n\nYou can start the seeding process by selecting the Manage menu's Seeding Tool when Editing the job." +

       "\n\nBefore seeding, you should review the [U]Seeding guide[/U].";

    /// <summary>
    /// Never assigned by InitializeComponent, so it stays null and Dispose's null check skips it.
    /// </summary>
    private IContainer components;
    private TableLayoutPanel tableContent;
    private LinkLabel linkMainText;
    private Label labelTitle;

    public AboutSeedingControl()
      : base()
    {
      // The targeted settings name labelTitle and linkMainText, so these controls must exist
      // before LocalizeControl runs.
      InitializeComponent();

      LocalizedSettings.LocalizeControl(this, typeof(AboutSeedingControl));

      // Must run after LocalizeControl so the link area is worked out from the translated text.
      LocalizedSettings.SetupLinkArea(linkMainText, lsMainText);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.tableContent = new System.Windows.Forms.TableLayoutPanel();
      this.linkMainText = new System.Windows.Forms.LinkLabel();
      this.labelTitle = new System.Windows.Forms.Label();
      this.tableContent.SuspendLayout();
      this.SuspendLayout();
      // 
      // tableContent
      // 
      this.tableContent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.tableContent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.tableContent.ColumnCount = 1;
      this.tableContent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tableContent.Controls.Add(this.linkMainText, 0, 1);
      this.tableContent.Controls.Add(this.labelTitle, 0, 0);
      this.tableContent.Location = new System.Drawing.Point(12, 3);
      this.tableContent.Margin = new System.Windows.Forms.Padding(0, 3, 3, 0);
      this.tableContent.Name = "tableContent";
      this.tableContent.RowCount = 2;
      this.tableContent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
      this.tableContent.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableContent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.tableContent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.tableContent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.tableContent.Size = new System.Drawing.Size(576, 294);
      this.tableContent.TabIndex = 12;
      // 
      // linkMainText
      // 
      this.linkMainText.Dock = System.Windows.Forms.DockStyle.Fill;
      this.linkMainText.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
      this.linkMainText.Location = new System.Drawing.Point(0, 34);
      this.linkMainText.Margin = new System.Windows.Forms.Padding(0, 6, 0, 6);
      this.linkMainText.Name = "linkMainText";
      this.linkMainText.Size = new System.Drawing.Size(576, 254);
      this.linkMainText.TabIndex = 12;
      this.linkMainText.Text = "@text";
      this.linkMainText.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkMainText_LinkClicked);
      // 
      // labelTitle
      // 
      this.labelTitle.AutoSize = true;
      this.labelTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.labelTitle.ForeColor = System.Drawing.SystemColors.Highlight;
      this.labelTitle.Location = new System.Drawing.Point(0, 6);
      this.labelTitle.Margin = new System.Windows.Forms.Padding(0, 6, 0, 6);
      this.labelTitle.Name = "labelTitle";
      this.labelTitle.Size = new System.Drawing.Size(56, 14);
      this.labelTitle.TabIndex = 5;
      this.labelTitle.Text = "Seeding";
      // 
      // AboutSeedingControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tableContent);
      this.Name = "AboutSeedingControl";
      this.Size = new System.Drawing.Size(600, 300);
      this.SizeChanged += new System.EventHandler(this.AboutSeedingControl_SizeChanged);
      this.tableContent.ResumeLayout(false);
      this.tableContent.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    /// <summary>
    /// Return the help resource link
    /// </summary>
    private string HelpLink
    {
      get
      {
        // Resolves the help key through the help dictionary, so the topic can be remapped without
        // changing this code.
        References.Main lk = References.Main.setUpCloudDestination;
        var dict = HelpFactory.GetHelpDictionary();
        return dict.Get(lk);
      }
    }

    /// <summary>
    /// Every click in the link area opens the same topic, because the handler never reads which
    /// link in e was clicked.
    /// </summary>
    private void linkMainText_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      HelpFile.DisplayTopic(HelpLink);
    }

    /// <summary>
    /// The label is docked but its width is reset to the table's width, so text wraps to fit after
    /// a resize.
    /// </summary>
    private void AboutSeedingControl_SizeChanged(object sender, EventArgs e)
    {
      // The table is anchored left and right, so its width follows this control's width; the
      // label's height is left unchanged, so only its wrapping width is updated.
      int parentWidth = tableContent.Width;
      linkMainText.Size = new System.Drawing.Size(parentWidth, linkMainText.Height);
    }

  }
}
