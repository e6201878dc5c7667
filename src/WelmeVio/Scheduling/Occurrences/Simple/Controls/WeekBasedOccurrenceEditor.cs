/*
 * Edits a WeekBasedCycleOccurrence, with one control each for active weekdays, cycle length,
 * offset and start date. Reading Occurrence builds a new occurrence from all four controls, and
 * setting it writes the occurrence's values back into them in a fixed order. A value change in any
 * of the four controls is passed on through Changed with that control as sender. The attributed
 * static fields supply the default label texts.
 */
using System;
using System.Windows.Forms;


namespace WelmeVio.Scheduling.Occurrences.Simple.Controls
{
    public partial class WeekBasedOccurrenceEditor : UserControl, WelmeVio.Scheduling.Controls.IOccurrenceEditor
    {
        public WeekBasedOccurrenceEditor()
        {
            InitializeComponent();

            // Called after InitializeComponent so that the labels named in the attributes below
            // already exist.
            Globalization.LocalizedSettings.LocalizeControl(this, typeof(WeekBasedOccurrenceEditor));
        }

        private void daysOfWeekCheckboxList1_CheckChanged(object sender, EventArgs e)
        {
            if (Changed != null)
            {
                Changed(sender, e);
            }
        }

        private void numCycle_ValueChanged(object sender, EventArgs e)
        {
            if (Changed != null)
            {
                Changed(sender, e);
            }
        }

        private void numOffset_ValueChanged(object sender, EventArgs e)
        {
            if (Changed != null)
            {
                Changed(sender, e);
            }
        }

        private void dtpStart_ValueChanged(object sender, EventArgs e)
        {
            if (Changed != null)
            {
                Changed(sender, e);
            }
        }

        /// <summary>
        /// Also raised while the Occurrence setter writes into the controls, whenever a
        /// NumericUpDown or DateTimePicker value actually changes.
        /// </summary>
        public event EventHandler Changed;
        /// <summary>
        /// Default label texts; each attribute pairs its string with a control name and the Text
        /// property.
        /// </summary>
        [Globalization.TargetedLocalizedSetting(new string[] { "lblStartDate", "Text" })]
        protected static string lsLblStartDateText = "Start Date:";
        [Globalization.TargetedLocalizedSetting(new string[] { "lblCycleLength", "Text" })]
        protected static string lsLblCycleLengthText = "Cycle length:";
        [Globalization.TargetedLocalizedSetting(new string[] { "lblOffset", "Text" })]
        protected static string lsLblOffsetText = "Offset:";
        [Globalization.TargetedLocalizedSetting(new string[] { "lblArchivedays", "Text" })]
        protected static string lsLblArchivedaysText = "Active days:";

        public Occurrence Occurrence
        {
            get
            {
                // The casts to int only drop decimals, and DecimalPlaces is left at 0, so the
                // values are whole. numCycle's Minimum of 1 keeps the cycle length at least 1.
                // numOffset keeps the NumericUpDown default range of 0 to 100.
                return new WeekBasedCycleOccurrence(daysOfWeekCheckboxList1.Value,
                                                      dtpStart.Value,
                                                      (int)numCycle.Value,
                                                      (int)numOffset.Value);
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                // Any non-null value that is not a WeekBasedCycleOccurrence makes this cast throw
                // InvalidCastException.
                WeekBasedCycleOccurrence occurrence = (WeekBasedCycleOccurrence)value;
                daysOfWeekCheckboxList1.Value = occurrence.ActiveDays;
                // NumericUpDown throws ArgumentOutOfRangeException for values outside
                // Minimum..Maximum. A CycleLength below 1 or above 100, or an Offset outside
                // 0..100, throws here. The controls already written stay updated and the ones
                // after it do not.
                numCycle.Value = occurrence.CycleLength;
                numOffset.Value = occurrence.Offset;
                dtpStart.Value = occurrence.StartDate;
            }
        }
    }
}
