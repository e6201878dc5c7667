/*
 * A user control for choosing active weekdays, active months, and whether the first or last active
 * day of the month is meant. Each read of Occurrence builds an ArchiveMonthOccurrence from those
 * choices. Every check or radio change in the four child controls is passed on through the one
 * Changed event, with the child control as sender, so a host can read Occurrence again after any
 * edit.
 */
using System;
using System.Windows.Forms;

namespace WelmeVio.Scheduling.Occurrences.Simple.Controls
{
    public partial class ArchiveMonthOccurrenceEditor : UserControl, WelmeVio.Scheduling.Controls.IOccurrenceEditor
    {
        public ArchiveMonthOccurrenceEditor()
        {
            InitializeComponent();

            // Runs after InitializeComponent, which is where radFirst and radLast, the controls
            // named by the attributed fields below, are created.
            Globalization.LocalizedSettings.LocalizeControl(this, typeof(ArchiveMonthOccurrenceEditor));
        }

        public Occurrence Occurrence
        {
            get
            {
                // A new object is built on every read, so edits to the returned occurrence never
                // reach the controls. The third argument is true for "first active day"; when
                // radLast is chosen, radFirst is unchecked and false is passed.
                return new ArchiveMonthOccurrence(daysOfWeekCheckboxList1.Value, monthsOfYearCheckboxList1.Value, radFirst.Checked);
            }
            set
            {
                // A null value leaves the current selections as they are.
                if (value == null)
                {
                    return;
                }
                throw new System.Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Listeners receive the child control that changed as sender, not this editor.
        /// </summary>
        public event EventHandler Changed;

        private void daysOfWeekCheckboxList1_CheckChanged(object sender, EventArgs e)
        {
            if (Changed != null)
            {
                Changed(sender, e);
            }
        }

        private void monthsOfYearCheckboxList1_CheckChanged(object sender, EventArgs e)
        {
            if (Changed != null)
            {
                Changed(sender, e);
            }
        }

        /// <summary>
        /// Default text for radFirst; the attribute names the control and the property this string
        /// targets.
        /// </summary>
        [Globalization.TargetedLocalizedSetting(new string[] { "radFirst", "Text" })]
        protected static string lsRadFirstText = "First active day of the month";
        /// <summary>
        /// Switching between the two radio buttons fires CheckedChanged on both of them, so one
        /// switch raises Changed twice: once from here and once from radLast_CheckedChanged.
        /// </summary>
        private void radFirst_CheckedChanged(object sender, EventArgs e)
        {
            if (Changed != null)
            {
                Changed(sender, e);
            }
        }
        /// <summary>
        /// Default text for radLast, paired with its control and property in the same way as
        /// radFirst.
        /// </summary>
        [Globalization.TargetedLocalizedSetting(new string[] { "radLast", "Text" })]
        protected static string lsRadLastText = "Last active day of the month";

        private void radLast_CheckedChanged(object sender, EventArgs e)
        {
            if (Changed != null)
            {
                Changed(sender, e);
            }
        }


    }
}
