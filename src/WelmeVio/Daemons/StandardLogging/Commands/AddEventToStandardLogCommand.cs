/*
 * Holds the fields of one log event as a serializable command that, when executed, passes them in
 * a fixed order to eventLogger.AddEvent. If eventLogger is null, the command hands itself to
 * LoggingServiceQueue.RequestCommand instead of writing the event.
 */
namespace WelmeVio.Daemons.StandardLogging.Commands
{
	using System;
	
	[Serializable()]
	public class AddEventToStandardLogCommand : StandardLoggingDaemonCommand
	{
		private string level;
		private string category;
		private string title;
		private string description;
		private string errorNumber;
		private Exception exception;
		/// <summary>
		/// The setter stores the caller's array itself, so later changes to that array show up in
		/// what Execute passes on.
		/// </summary>
		private string[] attachments;
		
		public string Level
		{
			get
			{
				return this.level;
			}
			set
			{
				this.level = value;
			}
		}

		
		public string Category
		{
			get
			{
				return this.category;
			}
			set
			{
				this.category = value;
			}
		}

		
		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				this.title = value;
			}
		}

		
		
		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				this.description = value;
			}
		}

		
		public string ErrorNumber
		{
			get
			{
				return this.errorNumber;
			}
			set
			{
				this.errorNumber = value;
			}
		}
		
		public Exception Exception
		{
			get
			{
				return this.exception;
			}
			set
			{
				this.exception = value;
			}
		}
		
		public string[] Attachments
		{
			get
			{
				return this.attachments;
			}
			set
			{
				this.attachments = value;
			}
		}

		
		public AddEventToStandardLogCommand()
		{
		}

		/// <summary>
		/// Write the event to the log.
		/// </summary>
		protected override void Execute()
		{
			if (eventLogger == null)
			{
				// The return after this call is what stops AddEvent from being called on a null
				// eventLogger.
				LoggingServiceQueue.RequestCommand(this);
				return;
			}
			eventLogger.AddEvent(this.Level, this.Category, this.Title, this.Description, this.ErrorNumber, this.Exception, this.attachments);
		}
	}
}
