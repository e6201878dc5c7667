/*
 * Base for time-based filters: it fixes a UTC cutoff once, at construction, and passes a file only
 * when the time picked by the subclass is strictly later than that cutoff.
 */
using System;
using WelmeVio.Functional;

namespace WelmeVio.Traverser {
	public abstract class DateTimeFilter : Filter {
		private DateTime utcDateTime;

		protected abstract DateTime dateTimeFromFileInfo (FileInfo fileInfo);

		public DateTimeFilter (DateTime dateTime)
		{
			utcDateTime = dateTime.ToUniversalTime();
		}

		public DateTimeFilter (TimeSpan timeSpan)
		{
			// The cutoff is taken once, not for each file: a one-day span passes files newer than
			// 24 hours before the filter was built.
			utcDateTime = DateTimeEx.UtcNow - timeSpan;
		}

		protected override bool FilterFile (FileInfo fileInfo)
		{
			return utcDateTime < dateTimeFromFileInfo(fileInfo);
		}
	}
}
