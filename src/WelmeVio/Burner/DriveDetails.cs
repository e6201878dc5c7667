using System;
using System.Collections;

using WelmeVio.Globalization;

namespace WelmeVio.Burner
{
	/// <summary>
	/// Contains information about a given drive and its supported burn speeds
	/// </summary>
	[Serializable]
	public class DriveDetails
	{
		#region fields
		[LocalizedSetting, LocalizedSettingVerification( 2 )]
		static string lsDriveDetailsFormat0Letter1Description = "{0}: {1}";
		
		char letter; 
		string description;
		ArrayList supportedSpeeds;
		#endregion
	
		#region properties
		/// <summary>
		/// The drive letter
		/// </summary>
		public char Letter
		{
			get { return letter; }
		}

		/// <summary>
		/// The drive description
		/// </summary>
		public string Description
		{
			get { return description; }
		}
	
		/// <summary>
		/// The supported burn speeds
		/// </summary>
		public BurnSpeed[] BurnSpeeds
		{
			get { return (BurnSpeed[])supportedSpeeds.ToArray( typeof( BurnSpeed ) ); }
		}

		#endregion
	
		#region constructor
		static DriveDetails()
		{
			LocalizedSettings.Load( typeof( DriveDetails ) );
		}

		/// <param name="letter">The drive letter</param>
		/// <param name="description">The drive description</param>
		public DriveDetails( char letter, string description )
		{
			this.letter = letter;
			this.description = description;
			supportedSpeeds = new ArrayList();
		}
		#endregion
	
		#region internal methods
		internal void AddBurnSpeed( int speedKB )
		{
			supportedSpeeds.Add( new BurnSpeed( speedKB ) );
		}

		#endregion
	
		#region overriden methods

		/// <summary>
		/// Gives a textual description of the property using letter and description
		/// </summary>
		public override string ToString()
		{
			return string.Format( lsDriveDetailsFormat0Letter1Description, letter, description );
		}

		#endregion

		#region public static
		/// <summary>
		/// Get all drives on the system, and record their details.
		/// </summary>
		/// <returns>Drive details of all drives.</returns>
		public static DriveDetails[] GetDrives()
		{
			// Lists each drive and adds every configured DVD speed for it, not the speeds the
			// drive reports.
			var retVal = new ArrayList();

			using( var deviceList = hpcdeEngine.Engine.GetDevices() )
			{
				for( var i = 0; i < deviceList.Count; i++ )
				{
					using( var device = deviceList.GetItem( i ) )
					{
						var driveDetails = new DriveDetails( device.DriveLetter, device.Description );
						// The stack reverses the list, so speeds are added fastest first. Example:
						// 16, 12, 8 ... 1.
						var speedStack = new Stack();
						foreach( var multiplier in BurnSpeed.DVDmultipliers )
						{
							speedStack.Push( multiplier );
						}
						while( speedStack.Count > 0 )
						{
							var speedInEnglish = ( double )speedStack.Pop();
							driveDetails.AddBurnSpeed( ( int )(speedInEnglish * SolteLin.Burner.Speed1xKB.DVD) );
						}
						retVal.Add( driveDetails );
					}
				}
				return ( DriveDetails[] ) retVal.ToArray( typeof( DriveDetails ) );
			}
		}
		
		#endregion
	}
}
