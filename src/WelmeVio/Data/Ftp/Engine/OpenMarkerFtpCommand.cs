namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>Represents a marker used by an <see cref="FtpCommandSequence" /> representing an open bracket.</summary>
	internal class OpenMarkerFtpCommand : MarkerFtpCommand
	{
		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="OpenMarkerFtpCommand" /> class.</summary>
		/// <param name="uniqueID">The unique identifier of the marker.</param>
		public OpenMarkerFtpCommand(int uniqueID) : base(uniqueID)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="OpenMarkerFtpCommand" /> class.</summary>
		/// <param name="template">The template used to create this instance.</param>
		protected OpenMarkerFtpCommand(OpenMarkerFtpCommand template) : base(template)
		{
		}

		#endregion

		#region Exposed

		/// <summary>Returns an exact copy of this command.</summary>
		/// <returns>An exact copy of this command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			// The copy keeps the template's unique ID, as the base copy constructor receives the
			// template.
			return(new OpenMarkerFtpCommand(this));
		}

		#endregion
	}
}
