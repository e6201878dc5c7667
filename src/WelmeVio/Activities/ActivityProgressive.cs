using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Activities
{
	/// <summary>
	/// An Activity that has a defined progress rate.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class ActivityProgressive : ActivityStandalone
	{
		#region Instance Data
		/// <summary>
		/// Marker stored in maxProgress meaning the total is not yet known.
		/// </summary>
		static readonly double maxProgressUnknown = -1;
		[Setting]
		private double maxProgress;
		
		[Setting]
		private double currentProgress;

        [Setting]
        private ProgressType type;

        private enum UnitType
        {
            B,
            kB,
            MB,
            GB
        }
		#endregion

		#region Properties
		/// <summary>
		/// The total progress achieved during this activity.
		/// </summary>
		public virtual double MaxProgress {
			// Percent always reports 100 regardless of the stored field.
			get { if (type == ProgressType.Percent) return (100); else return (maxProgress); }
			// Zero is ignored, so setting 0 leaves the previous maximum in place.
			set { if (value != 0) maxProgress = value; }
		}

		/// <summary>
		/// Returns whether the MaxProgress is unknown.
		/// </summary>
		public virtual bool IsMaxProgressUnknown {
			// Reads the raw field, so for Percent it is false because the constructor stores 100.
			get { return (maxProgress == maxProgressUnknown); }
		}

		/// <summary>
		/// The current amount of progress achieved on this activity.
		/// </summary>
		public virtual double CurrentProgress {
			// On success with a known maximum it reports the maximum, e.g. 40 of 50 items shows as
			// 50 once the status is Success.
			get { if ((Status == ActivityStatus.Success) && !IsMaxProgressUnknown) return (MaxProgress); else return (currentProgress); }
			// Every write raises the progress event even when the value is unchanged.
			set { currentProgress = value; OnActivityProgressChanged(this); }
		}

		/// <summary>
		/// Indicates what kind of progress is being made.
		/// </summary>
		public virtual ProgressType ProgressType { get { return (type); } }
		#endregion

		#region Constructors
		/// <summary>
		/// Leaves type and maxProgress at their defaults; not used within this class.
		/// </summary>
		private ActivityProgressive(string key, string description) : base(key, description) {
		}

		/// <summary>
		/// Constructs an ActivityProgressive object.
		/// </summary>
		/// <param name="key">A unique key used to specify this Activity within an ActivityCollection.</param>
		/// <param name="description">Description of this Activity.</param>
		/// <param name="progType">The type of activity being described.</param>
		public ActivityProgressive(string key, string description, ProgressType progType) : base(key, description)
		{
			type = progType;
			if (type == ProgressType.Percent)
			{
				maxProgress = 100;
			}
			else
			{
				// Count-based types start with an unknown total until MaxProgress is set.
				maxProgress = maxProgressUnknown;
			}
			currentProgress = 0;
		}
		#endregion

		#region Deserialize
		/// <summary>
		/// Constructs an ActivityProgressive object during deserialization.
		/// </summary>
		/// <param name="info">The place to get the values from during deserialization.</param>
		/// <param name="context">The context being used during deserialization.</param>
		public ActivityProgressive(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion

        #region ToProgressString
        /// <summary>
        /// Returns a string representation of this ActivityProgressive object's progress.
        /// </summary>
        /// <returns>A string representation of this activity's progress</returns>
        public virtual string ToProgressString()
        {
            string progressString = String.Empty;
            // A type matching none of the checks below returns an empty string.
            if (this.ProgressType == ProgressType.Percent)
            {
                progressString = String.Format("{0:f1}%", this.CurrentProgress);
            }
            if (this.ProgressType == ProgressType.Steps)
            {
                if (this.IsMaxProgressUnknown)
                {
                    progressString = String.Format("{0}", this.CurrentProgress);
                }
                else
                {
                    progressString = String.Format("{0} / {1}", this.CurrentProgress, this.MaxProgress);
                }
            }
            if (this.ProgressType == ProgressType.Files)
            {
                if (this.IsMaxProgressUnknown)
                {
                    progressString = String.Format("{0:n}", this.CurrentProgress);
                }
                else
                {
                    progressString = String.Format("{0:n} / {1:n}", this.CurrentProgress, this.MaxProgress);
                }
            }
            if (this.ProgressType == ProgressType.Bytes)
            {
                UnitType unitType;
                double divisor;
                double maxProgressToCheck;
                if (this.IsMaxProgressUnknown)
                {
                    // With no known total the current value picks the unit; otherwise the maximum
                    // does, so both numbers share one unit.
                    maxProgressToCheck = this.CurrentProgress;
                }
                else
                {
                    maxProgressToCheck = this.MaxProgress;
                }
                // Thresholds are powers of 1024, e.g. 1,572,864 bytes falls in MB and prints as
                // 1.50 MB.
                if (maxProgressToCheck < 1024)
                {
                    unitType = UnitType.B;
                    divisor = 1;
                }
                else if (maxProgressToCheck < (1024 * 1024))
                {
                    unitType = UnitType.kB;
                    divisor = 1024;
                }
                else if (maxProgressToCheck < (1024 * 1024 * 1024))
                {
                    unitType = UnitType.MB;
                    divisor = 1024 * 1024;
                }
                else
                {
                    unitType = UnitType.GB;
                    // 1024^3 still fits in int, so this multiplication does not overflow.
                    divisor = 1024 * 1024 * 1024;
                }
                if (this.IsMaxProgressUnknown)
                {
                    progressString = String.Format("{0:n} {1:g}", this.CurrentProgress / divisor, unitType);
                }
                else
                {
                    progressString = String.Format("{0:n}/{1:n} {2:g}", this.CurrentProgress / divisor, this.MaxProgress / divisor, unitType);
                }
            }
            return (progressString);
        }
        #endregion


        #region ToString
        /// <summary>
		/// Returns a string representation of this ActivityProgressive object.
		/// </summary>
		/// <returns>A string representation of this activity.</returns>
		public override string ToString()
		{
			return (base.ToString() + String.Format(" [{0}]", ToProgressString()));
		}
		#endregion
	}

}
