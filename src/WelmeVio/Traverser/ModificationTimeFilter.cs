/*
 * Specialises DateTimeFilter to a file's modification time by returning it from
 * dateTimeFromFileInfo; both constructors pass their DateTime or TimeSpan straight to the base.
 */
using System;

namespace WelmeVio.Traverser
{
	[Serializable]
	public class ModificationTimeFilter : DateTimeFilter
	{
		public ModificationTimeFilter(DateTime dateTime)
			: base(dateTime)
        {
        }

		public ModificationTimeFilter(TimeSpan timeSpan)
			: base(timeSpan)
        {
        }

		protected override DateTime dateTimeFromFileInfo(FileInfo fileInfo)
		{
			return fileInfo.ModificationTime;
		}
	}
}
