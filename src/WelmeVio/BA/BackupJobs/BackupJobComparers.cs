/*
 * Holds sort comparers for BackupJob objects: one orders jobs by when they will next run and one
 * orders them by name. Each comparer can run in reverse, chosen by its constructor. The
 * non-generic Compare returns 0 when either argument is not a BackupJob, and otherwise hands off
 * to the typed overload.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;
using WelmeVio.Functional;
using WelmeVio.Data;
using WelmeVio.Security;
using WelmeVio.Settings;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupSources;
using WelmeVio.BA.BackupVerification;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Poller;

namespace WelmeVio.BA.BackupJobs
{
	[Serializable]
	public class BackupJobComparers
	{
		public BackupJobComparers()
		{
		}

		/// <summary>
		/// A comparer that compares the date when the job will run the next time.
		/// </summary>
		[Serializable]
		public class NextStartTime : IComparer
		{
			/// <summary>
			/// When set, the order is reversed.
			/// </summary>
			private bool reverse;

			public NextStartTime()
			{
				this.reverse = false;
			}

			public NextStartTime(bool reverse)
			{
				this.reverse = reverse;
			}

			/// <summary>
			/// An argument that is not a BackupJob makes this return 0, so a mixed or null entry
			/// counts as equal to its neighbour.
			/// </summary>
			public int Compare(object x, object y)
			{
				BackupJob a = x as BackupJob;

				if ( a == null ) {
					return 0;
				}

				BackupJob b = y as BackupJob;

				if ( b == null ) {
					return 0;
				}

				return Compare(a, b);
			}

			public int Compare(BackupJob x, BackupJob y)
			{
				// Each job's next backup time is looked up from now to seven days ahead through
				// its destination's scheme, and the job's Suspended flag is passed along. Now is
				// read once for each job.
				DateTime nextX = x.Destination.BackupScheme.GetNextBackupTimeFromNowTo( DateTimeEx.Now.AddDays(7), x.Suspended );
				DateTime nextY = y.Destination.BackupScheme.GetNextBackupTimeFromNowTo( DateTimeEx.Now.AddDays(7), y.Suspended );
				// Reverse swaps the arguments rather than negating the result. For example, a job
				// due Monday sorts before one due Tuesday, unless reverse is set.
				return reverse ? DateTime.Compare(nextY, nextX) : DateTime.Compare(nextX, nextY);
			}
		}

		/// <summary>
		/// A comparer that sorts alphabetically.
		/// </summary>
		[Serializable]
		public class Alphabetical : IComparer
		{
			private bool reverse;

			public Alphabetical()
			{
				this.reverse = false;
			}

			public Alphabetical(bool reverse)
			{
				this.reverse = reverse;
			}

			public int Compare(object x, object y)
			{
				BackupJob a = x as BackupJob;

				if ( a == null ) {
					return 0;
				}

				BackupJob b = y as BackupJob;

				if ( b == null ) {
					return 0;
				}

				return Compare(a, b);
			}

			public int Compare(BackupJob x, BackupJob y)
			{
				// String.Compare is culture-sensitive and sorts a null name before any other name.
				return reverse ? String.Compare( y.Name, x.Name ) : String.Compare( x.Name, y.Name );
			}
		}
	}
}
