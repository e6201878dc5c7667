using System;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.Burner
{
	/// <summary>
	/// Holds details about a given write speed and any matching CD and DVD multipliers.
	/// CD/DVD multipliers are in the range of 0.0 (not supported at all) to 52.0 (at
	/// the time this code was written), though the 52x multiplier is highly uncommon.
	/// </summary>
	[Serializable]
	public class BurnSpeed
	{
		#region fields
		[LocalizedSetting, LocalizedSettingVerification( 3 )]
		static string lsBurnSpeedFormat = "{0} kb/sec (DVD: x{1}, CD: x{2})";

		int speedKB; 
		double multDVD; 
		double multCD;

		[StaticSetting]
		public static double[] DVDmultipliers = new double[] { 1, 2, 2.4, 4, 8, 12, 16 };
		[StaticSetting]
		public static double[] CDmultipliers = new double[] { 1, 2, 4, 8, 16, 24, 32, 48, 52 };
		#endregion

		#region properties

		public int KBperSec
		{
			get { return speedKB; }
		}

		public double xDVD
		{
			get { return multDVD; }
		}

		public double xCD
		{
			get { return multCD; }
		}
		#endregion
	
		#region constructor
		static BurnSpeed()
		{
			StaticSettings.Load( typeof( BurnSpeed ) );
		}

		/// <param name="kb_per_sec">The write speed</param>
		public BurnSpeed( int kb_per_sec )
		{
			speedKB = kb_per_sec;
			// The lists must be in ascending order, since the loop stops at the first multiplier
			// that is too fast. A speed below 1x keeps the multiplier at 0. Example: 11080 kb/s
			// against a 1385 DVD 1x gives 8.
			foreach( double multiplier in DVDmultipliers )
			{
				if( multiplier * SolteLin.Burner.Speed1xKB.DVD > kb_per_sec )
					break;
				multDVD = multiplier;
			}
			foreach( double multiplier in CDmultipliers )
			{
				if( multiplier * SolteLin.Burner.Speed1xKB.CD > kb_per_sec )
					break;
				multCD = multiplier;
			}
		}
		#endregion

		#region overriden methods

		/// <summary>
		/// Describes the property name/value
		/// </summary>
		public override string ToString()
		{
			return string.Format( lsBurnSpeedFormat, speedKB, multDVD, multCD );
		}

		#endregion
	}
}
