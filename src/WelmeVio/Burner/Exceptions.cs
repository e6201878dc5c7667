/*
 * Defines the exceptions raised when a burn cannot go ahead: a base BurnerException and five
 * subclasses of it. The no-drive, no-disc and not-enough-space exceptions carry a fixed,
 * localizable message, which each type's static constructor loads through LocalizedSettings, so
 * callers create them with no arguments. The erase and burn failures instead take a message built
 * by the caller. Each type keeps the (SerializationInfo, StreamingContext) constructor so the
 * runtime can rebuild instances when they are deserialized.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Globalization;

namespace WelmeVio.Burner
{
	/// <summary>
	/// Describes bad situations that can occur and prevent the disc being burned.
	/// </summary>
	[Serializable]
	public class BurnerException : Exception
	{
		#region constructor
		public BurnerException()
		{
		}

		public BurnerException( string message )
			: base( message )
		{
		}

		public BurnerException( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}
		#endregion
	}
	[Serializable]
	public class NoDriveException : BurnerException
	{
		#region fields
		[LocalizedSetting]
		static string lsMessage = "No such drive on the system.";
		#endregion

		#region constructor
		/// <summary>
		/// Runs before the first instance is built, so lsMessage already holds any localized text
		/// when the instance constructor passes it to the base.
		/// </summary>
		static NoDriveException()
		{
			LocalizedSettings.Load( typeof( NoDriveException ) );
		}

		public NoDriveException( )
			: base( lsMessage )
		{
		}

		public NoDriveException( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}
		#endregion
	}


	[Serializable]
	public class NoDiscInsertedException : BurnerException
	{
		#region fields
		[LocalizedSetting]
		static string lsMessage = "No disc is inserted in the drive.";
		#endregion

		#region constructor
		static NoDiscInsertedException()
		{
			LocalizedSettings.Load( typeof( NoDiscInsertedException ) );
		}

		public NoDiscInsertedException( )
			: base( lsMessage )
		{
		}

		public NoDiscInsertedException( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}
		#endregion
	}


	[Serializable]
	public class NotEnoughSpaceException : BurnerException
	{
		#region fields
		[LocalizedSetting]
		static string lsMessage = "Not enough space on the disc.";
		#endregion

		#region constructor
		static NotEnoughSpaceException()
		{
			LocalizedSettings.Load( typeof( NotEnoughSpaceException ) );
		}

		public NotEnoughSpaceException( )
			: base( lsMessage )
		{
		}

		public NotEnoughSpaceException( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}
		#endregion
	}

	[Serializable]
	public class EraseFailedException : BurnerException
	{
		#region constructor
		/// <summary>
		/// Takes text built by the caller, such as the device error string produced when an erase
		/// returns false.
		/// </summary>
		public EraseFailedException( string message )
			: base( message )
		{
		}

		public EraseFailedException( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}
		#endregion
	}

	[Serializable]
	public class BurnFailedException : BurnerException
	{
		#region constructor
		public BurnFailedException( string message )
			: base( message )
		{
		}

		public BurnFailedException( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}
		#endregion
	}
}
