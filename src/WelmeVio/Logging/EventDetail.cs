/*
 * Holds one event's level, title, description and error number, which cannot change after
 * construction; the constructor's eventNumber argument is stored in ErrorNumber.
 */
using System;

namespace WelmeVio.Logging
{
	[Serializable]
	public class EventDetail
	{
		public readonly String EventLevel;
		public readonly String EventTitle;
		public readonly String EventDescription;
		public readonly String ErrorNumber;

		public EventDetail(String eventLevel, String eventTitle, String eventDescription, String eventNumber)
		{
			this.EventLevel = eventLevel;
			this.EventTitle = eventTitle;
			this.EventDescription = eventDescription;
			this.ErrorNumber = eventNumber;
		}
	}
}
