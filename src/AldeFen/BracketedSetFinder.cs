using System.Collections;
using System.Text;
using System.IO;
using System;
using Quarevel.Utils;

namespace AldeFen
{
	/// <summary>
	/// Walks a folder in name order and splits consecutive photos into runs. A run becomes a set
	/// when its size passes IsBracketedSet.
	/// </summary>
	public class BracketedSetFinder
	{
		private int minImages; //min number of pictures in a valid bracketed set
		private int maxImages; //max number of pictures in a valid bracketed set
		private bool allowEvenSets; //whether to allow even sets
		private double maxTimeDifference; //max time between bracketed set images
		private double maxTimeDifferenceRAW;//max time between bracketed set images
		
		public BracketedSetFinder(
			double maxTimeDifference,
			int minImages,
			int maxImages,
			bool allowEvenSets
			) : this( maxTimeDifference, maxTimeDifference, minImages, maxImages, allowEvenSets )
        {
        }

		public BracketedSetFinder(
			double maxTimeDifference,
			double maxTimeDifferenceRAW,
			int minImages,
			int maxImages,
			bool allowEvenSets
			)
		{
			//set locals
			this.maxTimeDifference = maxTimeDifference;
			this.maxTimeDifferenceRAW = maxTimeDifferenceRAW;
			this.minImages = minImages;
			this.maxImages = maxImages;
			this.allowEvenSets = allowEvenSets;
		}
		
		private static string ToString( int[] arr )
		{
			StringBuilder sb = new StringBuilder();
			sb.Append( "[" );
			bool first = true;
			foreach ( int i in arr )
			{
				if( first == false )
					sb.Append( "," );
				else
					first = false;
				sb.Append( i );
			}
			sb.Append( "]" );
			return sb.ToString();
		}

        /// <summary>
        /// For example, log2 values of 3.0 and 3.15 differ by less than 0.2, so the two shots count
        /// as the same exposure and start a new run.
        /// </summary>
        private double minLog2Diff = 0.2;  // Minimum Log2Exposure value difference that counts as being the same exposure value

		/// <summary>
		/// With minImages 3, maxImages 7 and even sets disallowed, only runs of 3, 5 or 7 images
		/// are accepted.
		/// </summary>
		private bool IsBracketedSet( ArrayList set )
		{
			if ( set.Count < this.minImages )
				return false;
			if ( set.Count > this.maxImages )
				return false;
			if ( (set.Count % 2 == 0) && (!this.allowEvenSets) )
				return false;
			return true;
		}

		private bool ContainsLog2Exposure( ArrayList set, double log2Exposure )
		{
			foreach ( PhotoImage pi in set )
			{
				if ( Math.Abs( pi.Info.ExifInfo.Log2ExposureValue - log2Exposure ) < minLog2Diff)
					return true;
			}
			return false;
		}

		public PhotoImage[][] GetSets(string path)
		{
            ArrayList files = new ArrayList();

            //use arraylist to track all sets
            ArrayList sets = new ArrayList();
            
			//get all the images of supported filetype in this folder sorted by name
			DirectoryInfo dir = new DirectoryInfo( path );
			FileInfo[] fileInfos = dir.GetFiles(); 
			// Sorting by full path gives a stable order; files from a bracketed sequence are
			// expected to be named consecutively.
			Array.Sort( fileInfos, new FileComparer() );

			//go through each file       
			foreach( FileInfo file in fileInfos )
			{
				PhotoImage image = new PhotoImage( file.FullName, false );

				//skip over non-supported images and images missing exif
				if ( image.ImageFormat == Quarevel.Misc.EImageFormatType.Unknown || image.ExifBuffer == null )
					continue;
				
				//get the exposure info
				ExifInfo ei = image.Info.ExifInfo;
				
				MiscUtils.TraceMsg( "-- {0}: {1}", file.Name, ei );
                
				//skip non-exposure images, like our output files
				if ( ei.Exposure <= 0 || ei.Aperture <= 0 || ei.Timestamp == ExifInfo.MissingDateTime )
					continue;
				
				//if there's something in the set already
				//check conditions that decide to put what
				//we have in the set into an array
				if ( files.Count > 0 )
				{
					PhotoImage lastImage = (PhotoImage) files[files.Count-1];
					DateTime lastTS = lastImage.Info.ExifInfo.Timestamp;
					// The start of this shot is compared with the end timestamp of the previous
					// one. For example, a 2 s exposure stamped 10:00:05 after a shot stamped
					// 10:00:04 gives a gap of -1 s, and Abs makes that 1 s.
					DateTime currStartTime = ei.Timestamp.AddSeconds(-ei.Exposure);
					TimeSpan ts = currStartTime.Subtract( lastTS );
					MiscUtils.TraceMsg( "-- Time from last one: {0}", ts.TotalSeconds );
					
					//the conditions that end the current set
					{
						// The limit is chosen by whether the current image is raw, even if the
						// previous one was not.
						double maxDiff = image.IsRaw ? this.maxTimeDifferenceRAW : this.maxTimeDifference;
						if (	
							(Math.Abs( ts.TotalSeconds ) > maxDiff ) ||
							( files.Count >= maxImages ) ||
							( lastImage.ImageFormat != image.ImageFormat ) ||
                            ContainsLog2Exposure( files, ei.Log2ExposureValue )
							)
						{
							//close what we've got
							MiscUtils.TraceMsg( "-- End of set.  Reason:" );
							
							if ( Math.Abs( ts.TotalSeconds ) > maxDiff )
								MiscUtils.TraceMsg( "-- Time between photos too long: {0}", ts.TotalSeconds );
							else if( files.Count >= maxImages )
								MiscUtils.TraceMsg( "-- Too many photos in set: already have {0}", files.Count );
							else if( lastImage.ImageFormat != image.ImageFormat )
								MiscUtils.TraceMsg( "-- Format switch: old format: {0}, new format: {1}", lastImage.ImageFormat, image.ImageFormat );
							else
								MiscUtils.TraceMsg( "-- Set already contains log2 exposure similar to {0}", ei.Log2ExposureValue );
							
							// A run that fails the size rules is dropped silently. The current
							// image still begins the next run.
							if( IsBracketedSet( files ) )
							{
                                sets.Add( files.ToArray( typeof( PhotoImage ) ) );
								MiscUtils.TraceMsg( "-- Adding set of length " + files.Count );
							}
							else
							{
								MiscUtils.TraceMsg( "-- Set length {0}: Not a set.", files.Count );
							}
							files.Clear();
						}
					}					
				}
				files.Add( image );
			}

			// The final run never meets a closing condition inside the loop, so it is checked
			// here.
			if ( IsBracketedSet( files ) )
			{
                sets.Add( files.ToArray( typeof( PhotoImage ) ) );
				MiscUtils.TraceMsg( "-- Adding set of length " + files.Count );
			}
			return (PhotoImage[][]) sets.ToArray( typeof( PhotoImage[] ));
		}

		private class FileComparer:IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{
				FileInfo fiX = (FileInfo)x;
				FileInfo fiY = (FileInfo)y;
				return fiX.FullName.CompareTo( fiY.FullName );
			}

			#endregion
		}	
	}
}
