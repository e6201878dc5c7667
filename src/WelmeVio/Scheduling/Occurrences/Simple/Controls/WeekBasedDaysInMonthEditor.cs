/*
 * Edits a WeekBasedDaysInMonthOccurrence through a weekday checkbox list and a week-of-month
 * checkbox list. Reading Occurrence builds a new occurrence from the two lists' bool arrays, and
 * setting it copies the occurrence's arrays back into the lists. Each list's CheckChanged is
 * passed on through Changed.
 */
using System;
using System.Windows.Forms;

namespace WelmeVio.Scheduling.Occurrences.Simple.Controls
{
    public partial class WeekBasedDaysInMonthEditor : UserControl, WelmeVio.Scheduling.Controls.IOccurrenceEditor
    {
        public WeekBasedDaysInMonthEditor()
        {
            this.InitializeComponent();
        }

        public Occurrence Occurrence
        {
            get
            {
                // A fresh object is built on every read from the lists' current arrays: 7 weekday
                // flags and 5 week flags.
                return new WeekBasedDaysInMonthOccurrence(this.daysOfWeekCheckboxList1.Value, this.weeksOfMonthCheckboxList1.Value);
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                // Only a WeekBasedDaysInMonthOccurrence or a subclass of it is accepted; any other
                // non-null type makes this cast throw InvalidCastException.
                WeekBasedDaysInMonthOccurrence occurrence = (WeekBasedDaysInMonthOccurrence)value;
                this.daysOfWeekCheckboxList1.Value = occurrence.ActiveDays;
                this.weeksOfMonthCheckboxList1.Value = occurrence.ActiveWeeks;
            }
        }

        /// <summary>
        /// Raised with the checkbox list that changed as sender.
        /// </summary>
        public event EventHandler Changed;

        private void weeksOfMonthCheckboxList1_CheckChanged(object sender, EventArgs e)
        {
            if (this.Changed != null)
            {
                this.Changed(sender, e);
            }
        }

        private void daysOfWeekCheckboxList1_CheckChanged(object sender, EventArgs e)
        {
            if (this.Changed != null)
            {
                this.Changed(sender, e);
            }
        }
    }
}
