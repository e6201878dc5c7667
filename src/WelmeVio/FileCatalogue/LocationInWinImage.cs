namespace WelmeVio.FileCatalogue
{
	using System;
	using System.IO;

	using Traverser;

	///<summary>
	///This class represents the location of component in WIM image
	///</summary>
	public class LocationInWinImage : LocationInBackup
	{
		/// <summary>
		/// The location is kept in a single byte, which matches NumberOfBytes.
		/// </summary>
		byte location;

		public LocationInWinImage( byte location )
		{
			this.location = location;
		}

		public override object Location
		{
			get
			{
				return location;
			}
            set
            {
                // Setting a value that is not a byte throws an invalid cast.
                this.location = (byte)value;
            }
		}

		public override int NumberOfBytes
		{
			get
			{
				return 1;
			}
		}

		public override void SaveInFile( System.IO.BinaryWriter bwriter_index )
		{
			if ( SaveInRecord )
			{
				bwriter_index.Write( location );
			} // if
		} // SaveLocationInFile

		public override void LoadFromFile( System.IO.BinaryReader breader_index, LocationInBackup location )
		{
			if ( SaveInRecord )
			{
				// Writes into the location passed in, not into this instance.
				location.Location = breader_index.ReadByte();
			} // if
		} // LoadFromFile


		#region Serialization Support

		///<summary>
		///Get string representation of this location
		///</summary>
		public override String ToString()
		{
			return location.ToString();
		}

		///<summary>
		///Restore from string description
		///</summary>
		public override void FromString( String str )
		{
			// Throws if the text is not a number from 0 to 255.
			this.location = Convert.ToByte( str );
		}
		#endregion
	} // LocationInWinImage
}
