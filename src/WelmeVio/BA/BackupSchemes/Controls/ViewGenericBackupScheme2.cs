/*
 * Frames a scheduling view on a white surface with a left spacer, two legends docked along the
 * bottom and a note box that starts hidden. The bool properties pass straight through to the pool
 * color and media storage legends, so callers can choose which legend entries appear without
 * touching the child controls. Setting AdditionalNoteText also decides whether the note box is
 * visible. When the control loads, both bottom legends are resized.
 */
using System;
using System.Windows.Forms;

using IDesign.Helpers;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    [Settings.SettingContext("View scheduling, used in the wizard and when editing a job", "4DVDDailyWeekly.png")]
    public partial class ViewGenericBackupScheme2 : UserControl
    {
        public ViewGenericBackupScheme2()
        {
            InitializeComponent();

            // Localization runs after InitializeComponent so that the designer-built child
            // controls already exist when their text is replaced.
            Globalization.LocalizedSettings.LocalizeControl(this, typeof(ViewGenericBackupScheme2));
        }

        /// <summary>
        /// Additional note Text
        /// </summary>
        public string AdditionalNoteText
        {
            // The note text lives only in the legend control, so the getter returns whatever was
            // last assigned there.
            get { return additionalNoteLegend.NoteText; }
            set
            {
                additionalNoteLegend.NoteText = value;
                // A null or empty value hides the note box, so assigning "" clears it from view,
                // while any non-empty text shows it.
                additionalNoteLegend.Visible = !string.IsNullOrEmpty(value);
            }
        }


        /// <summary>
        /// PoolColorLegendControl property
        /// </summary>
        public bool ShowDaily
        { get { return poolColorLegendControl1.ShowDaily; } set { poolColorLegendControl1.ShowDaily = value; } }
        /// <summary>
        /// PoolColorLegendControl property
        /// </summary>
        public bool ShowWeekly
        { get { return poolColorLegendControl1.ShowWeekly; } set { poolColorLegendControl1.ShowWeekly = value; } }
        /// <summary>
        /// PoolColorLegendControl property
        /// </summary>
        public bool ShowMonthly
        { get { return poolColorLegendControl1.ShowMonthly; } set { poolColorLegendControl1.ShowMonthly = value; } }
        /// <summary>
        /// PoolColorLegendControl property
        /// </summary>
        public bool ShowQuarterly
        { get { return poolColorLegendControl1.ShowQuarterly; } set { poolColorLegendControl1.ShowQuarterly = value; } }

        /// <summary>
        /// PoolColorLegendControl property
        /// </summary>
        public bool ShowYearly
        { get { return poolColorLegendControl1.ShowYearly; } set { poolColorLegendControl1.ShowYearly = value; } }

        /// <summary>
        /// PoolColorLegendControl property
        /// </summary>
        public bool ShowWeeklySet
        { get { return poolColorLegendControl1.ShowWeeklySet; } set { poolColorLegendControl1.ShowWeeklySet = value; } }

        /// <summary>
        /// MediaStorageLegend property
        /// </summary>
        public bool ShowOnsite
        { get { return mediaStorageLegend1.ShowOnsite; } set { mediaStorageLegend1.ShowOnsite = value; } }
        /// <summary>
        /// MediaStorageLegend property
        /// </summary>
        public bool ShowOffsite
        { get { return mediaStorageLegend1.ShowOffsite; } set { mediaStorageLegend1.ShowOffsite = value; } }
        /// <summary>
        /// MediaStorageLegend property
        /// </summary>
        public bool ShowArchive
        { get { return mediaStorageLegend1.ShowArchive; } set { mediaStorageLegend1.ShowArchive = value; } }

        private void ViewGenericBackupScheme2_Load(object sender, EventArgs e)
        {
            // Resizing waits until Load rather than the constructor, so Show flags set after
            // construction are already in place when the legends size themselves.
            mediaStorageLegend1.DoAutoResize();
            poolColorLegendControl1.DoAutoResize();
        }
    }
}
