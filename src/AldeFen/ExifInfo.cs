using System;
using System.Text;
using System.Globalization;

namespace AldeFen
{
	public class ExifInfo
	{
		private int[] buffer;

		public ExifInfo(int[] buffer)
		{
			this.buffer = buffer;
		}

		/// <summary>
		/// Each value is a fraction stored as numerator and denominator in adjacent ints. A zero
		/// denominator gives infinity or NaN, not an exception.
		/// </summary>
		public double Exposure //in seconds
		{
			get
			{
				double num = buffer[0];
				double den = buffer[1];
				return (num/den);
			}
		}
		
		/// <summary>
		/// ISO 0 is treated as 100. For example, 1/100 s at ISO 100 and f/2 gives 0.01*100/4 =
		/// 0.25, whose log2 is -2.
		/// </summary>
		public double ExposureValue
		{
			get
			{
				int iso = ISO;
				if ( iso == 0 )
					iso = 100;
				return ( ( Exposure * iso ) / ( Aperture * Aperture ) );
			}
		}
		
		public double Log2ExposureValue
		{
			get
			{
                return Math.Log( ExposureValue, 2 );
			}
		}
		
		public double Aperture
		{
			get
			{
				double num = buffer[2];
				double den = buffer[3];
				return (num / den);
			}
		}

		public int ISO
		{
			get
			{
				return buffer[ 5 ];
			}
		}
		public double FocalLength
		{
			get
			{
				double num = buffer[ 10 ];
				double den = buffer[ 11 ];
				return (num / den);
			}
		}

		const int IndexModel = 21;
		public const int IndexTime = 37;
        public static readonly DateTime MissingDateTime = new DateTime( 1, 1, 1, 0, 0, 0, DateTimeKind.Unspecified );

		public DateTime Timestamp
		{
			get
			{
				//transate from int to byte
				byte[] byteArr = new byte[20];
				// This copies ints 37 to 41 into 20 bytes; 19 of them are then read as "yyyy:MM:dd
				// HH:mm:ss".
				for( int i=IndexTime; i<IndexModel*2; i++ )
					System.Array.Copy( BitConverter.GetBytes( buffer[ i ] ), 0, byteArr, (i-IndexTime)*4, 4 );
				
				//Check first character - no tag
				if ( byteArr[0] == 0 )
					return MissingDateTime;

				//convert to string
				string t = Encoding.ASCII.GetString( byteArr, 0, 19 );

				//Check to see if we got a blank string
				if ( t.Trim() == "" )
					return MissingDateTime;
				
				//parse into DateTime
				try
				{                    
                    // A malformed date returns MissingDateTime rather than throwing, so callers
                    // must compare against that sentinel. EXIF dates are Gregorian with colons,
                    // whatever the user's culture.
                    return DateTime.ParseExact(t, "yyyy:MM:dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowWhiteSpaces);
				}
				catch(FormatException)
				{
					return MissingDateTime;
				}
			}
		}

		/// <summary>
		/// Ints 21 to 36 give 64 bytes. If no terminating zero is present, IndexOf returns -1 and
		/// GetString throws.
		/// </summary>
		public string Model
		{
			get
			{
				const int bufferLen = 64;
				byte[] buff = new byte[ bufferLen ];
				
				//convert from ints to bytes
				for( int i=IndexModel; i<IndexTime; i++ )
					System.Array.Copy( BitConverter.GetBytes( buffer[ i ] ), 0, buff, (i-IndexModel)*4, 4 );
				
				//get the string, based on null terminated char
				return Encoding.ASCII.GetString(
					buff,
					0,
					System.Array.IndexOf( buff, (byte) 0 )
					);
			}
		}

		public override string ToString()
		{
			// Argument indexes are out of order on purpose: {5} refers to Log2ExposureValue, the
			// last argument.
			return string.Format(
				"Exposure={0:F4} Aperture={1:F2} ISO={2:D} Log2Exposure={5:F4} Model={3} TimeStamp={4}",
				this.Exposure,
				this.Aperture,
				this.ISO,
				this.Model,
				this.Timestamp,
                this.Log2ExposureValue
				);
		}
	}
}
