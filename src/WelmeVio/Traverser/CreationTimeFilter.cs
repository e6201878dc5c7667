/*
 * Date filter that checks each file's creation time against the DateTimeFilter cutoff, given
 * either as an absolute moment or as a span back from now.
 */
using System;

namespace WelmeVio.Traverser {
	[System.Serializable]
	public class CreationTimeFilter : DateTimeFilter {
		public CreationTimeFilter (DateTime dateTime)
			: base(dateTime)
		{
		}

		public CreationTimeFilter (TimeSpan timeSpan)
			: base(timeSpan)
		{
		}

		protected override DateTime dateTimeFromFileInfo (FileInfo fileInfo)
		{
			return fileInfo.CreationTime;
		}
	}
}
