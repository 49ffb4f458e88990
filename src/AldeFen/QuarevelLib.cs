/*
 * Gathers image metadata through native calls in InteropPM and offers standalone pixel and size
 * arithmetic. GetImageFileInfo is the entry point. It fills an int info array through a
 * format-specific native call and wraps it in ImageInfo. It then runs SetExif, SetIptcData and
 * SetIccProfile in that order, because the later two read offsets, a length and a colour space
 * from the Exif buffer the first one fills. ImageInfo exposes fixed slots of that shared info
 * array as properties. The other static methods average image stacks, size buffers, compute
 * histogram statistics and pyramid levels, and swap channels.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using Quarevel.Utils;

namespace AldeFen
{
	/// <summary>
	/// Carries a progress value and its label to progress handlers; the constructor fills both
	/// public fields.
	/// </summary>
	public class ProgressEventArgs: EventArgs
	{
		public int val;			// new progress bar value
		public string txt;		// new progress bar label 
		public ProgressEventArgs(int v, string s)
		{
			val = v;
			txt = s;
		}
	}

	/// <summary>
	/// Summary description for QuarevelLib.
	/// </summary>
	public class QuarevelLib
	{
		public static bool CheckPhotoSimilarity(PhotoImage[] photos)
		{
			return true;
		}

		/// <summary>
		/// Averages z images stored back to back in imgs into resImage, which needs room for
		/// rowStride*h bytes. imgs is pinned while its raw pointer is used and released afterwards.
		/// The output byte is rewritten on every pass of the inner loop, so the value left is the
		/// one written after the last image: sum/z with integer division. For example, z=3 with
		/// samples 10, 20 and 31 gives 61/3 = 20. Returns 0.
		/// </summary>
		public static unsafe long Average(int z, int w, int h, int rowStride, int bps, int sppImage, byte[] imgs, IntPtr resImage)
		{
			GCHandle bf = GCHandle.Alloc(imgs, GCHandleType.Pinned);
			byte* r = (byte*)bf.AddrOfPinnedObject().ToPointer();
			byte* d = (byte*)resImage.ToPointer();
			// Bytes per image, so image pos starts at pos*offset in imgs.
			int offset = rowStride * h;
			// Scan through pixels
			for(int y = 0; y < h; ++y)
				for(int x = 0; x < rowStride; x++)
				{
					int sum = 0;
					for(int pos = 0; pos < z; pos++)
					{
						sum += r[pos * offset + y * rowStride + x];
						d[y * rowStride + x] = (byte)(sum / z);
					}
				}
			bf.Free();
			return 0;

		}

		/// <summary>
		/// Gives the same result as Average but indexes imgs as a managed array, so no pinning is
		/// needed and an out-of-range read throws IndexOutOfRangeException.
		/// </summary>
		public static unsafe long Average2(int z, int w, int h, int rowStride, int bps, int sppImage, byte[] imgs, IntPtr resImage)
		{
			byte* d = (byte*)resImage;
			int offset = rowStride * h;
			// Scan through pixels
			for(int y = 0; y < h; ++y)
				for(int x = 0; x < rowStride; x++)
				{
					int sum = 0;
					for(int pos = 0; pos < z; pos++)
					{
						sum += imgs[pos * offset + y * rowStride + x];
						d[y * rowStride + x] = (byte)(sum / z);
					}
				}
			return 0;
		}

		/// <summary>
		/// Rounds w*spp up to the next multiple of 4; for example w=5 and spp=3 give 15/4 = 3.75,
		/// ceiling 4, stride 16.
		/// </summary>
		public static int CalcRowStride(int w, int spp)
		{
			// rowStride must be a multiple of 4
			return (int)Math.Ceiling(w * spp / 4.0f) * 4;
		}

		/// <summary>
		/// Batch buffers are packed without row padding, others use the padded stride; w=5, h=2,
		/// spp=3, nBytes=2 gives 60 in batch mode and 16*2*2 = 64 otherwise.
		/// </summary>
		public static int GetImageBufferSize(bool isBatch, int w, int h, int rowStride, int spp, int nBytes)
		{
			return isBatch ? (w * h * spp * nBytes) : (rowStride * h * nBytes);
		}

		/// <summary>
		/// returns mean and median values of luminance histogram
		/// </summary>
		/// <param name="hi">32-bit array containing the histogram for the luminance</param>
		/// <param name="w">width of the image</param>
		/// <param name="h">height of the image</param>
		/// <param name="bps">bit depth of the image</param>
		/// <param name="mean">mean value of the luminance</param>
		/// <param name="median">median value of the luminance</param>
		public static void CalcMeanAndMedian(int[] hi, int w, int h, int bps, ref int mean, ref int median)
		{
			int x = 0;
			// find mean value

			long sum = 0;
			int wxh = w * h;
			// Sums bin index times bin count; the long accumulator keeps large pixel counts from
			// overflowing int.
			for (x = 0; x < hi.Length; x++) sum += (long)hi[x] * x;
			int count = 0;
			// The median is the first bin where the running count reaches half the pixel count
			// (integer half), or 256 if it never does. Example: w=h=2 with hi[10]=1 and hi[20]=3:
			// the half is 2, the count is 1 at bin 10 and 4 at bin 20, so the median is 20.
			median = 0;
			// iterate array until we reach half the pixel count
			while( median < 256 )
			{
				count += hi[ median ];
				if ( count >= (wxh / 2) )
				{
					break;
				}
				++median;
			}

			// Integer mean over all pixels; the same example gives (10+60)/4 = 17. A zero width or
			// height throws DivideByZeroException here.
			mean = (int)(sum / (w * h));

			// Bins are on an 8-bit scale, so for 16-bit images both values are multiplied by 256;
			// the example gives 4352 and 5120.
			int scaleFactor = (bps == 16) ? 256 : 1;
			mean *= scaleFactor;
			median *= scaleFactor;
		}

		/// <summary>
		/// receives a size whose width of height is size retains the original proportions
		/// </summary>
		/// <param name="originalSize">original size</param>
		/// <param name="size">width or height</param>
		/// <returns></returns>
		public static Size GetProportionalSize(Size originalSize, int size)
		{
			// The longer side becomes size and the other side follows the aspect ratio, truncated.
			// For example, 400x300 with size 100 gives ratio 0.75 and 100x75, while 300x400 gives
			// 75x100. Square inputs take the else branch and return size by size.
			int newW = size, newH = size;
			float ratio = (float)originalSize.Height / (float)(originalSize.Width);

			// by multiplying by the inverse of ratio, we enforce float division
			if (originalSize.Width > originalSize.Height)
				newH = (int)(ratio * newW);
			else
				newW = (int)((1.0f / ratio) * newH);

			return new Size(newW, newH);
		}

		/// <summary>
		/// calculates the size of the preview image based on the original size and the ratio to the original
		/// </summary>
		/// <param name="originalSize"></param>
		/// <param name="ratioToOriginal"></param>
		/// <returns></returns>
		public static Size GetBasePreviewSize(Size originalSize, int ratioToOriginal)
		{
			int newW = 0, newH = 0;
			int w = originalSize.Width;
			int h = originalSize.Height;
			int levels = 0, i;

			// levels ends as floor(log2(ratioToOriginal)): 8 gives 3 and 6 gives 2. A value of 1
			// or less gives 0, so the original size comes back unchanged.
			for (; ratioToOriginal > 1; levels++)
				ratioToOriginal >>= 1;

			// Each level halves both sides, rounding up, and stops shrinking once either side is 3
			// or less; 1000x750 at ratio 4 becomes 500x375, then 250x188.
			for(i = 0; i < levels; i++)
				if (w > 3 && h > 3)
				{
					w = (w >> 1) + (w % 2);
					h = (h >> 1) + (h % 2);
				}

			newW = w;
			newH = h;
			return new Size(newW, newH);
		}

		/// <summary>
		/// calculate the scaling level for the image in a level-pyramid, i.e.
		/// during the iterations the image gets scaled down to 1/2 of its size
		/// </summary>
		/// <param name="targetDim">desired thumbnail dimension</param>
		/// <param name="wImage">width of the image</param>
		/// <param name="hImage">height of the image</param>
		/// <returns>the level where the image gets scaled for the thumbnail</returns>
		public static int LevelForTargetDim(int targetDim, int wImage, int hImage)
		{
			int numLevel = 0;
			// floor(log2) of the mean side bounds how many halvings are tried; if no break
			// happens, that bound is the level used.
			int averageDim = (int)(Math.Log((wImage + hImage) *.5) / Math.Log(2));
			int maxIteration = wImage;
			int prevIteration = maxIteration;

			// Halves the same way as GetBasePreviewSize and stops at the first level whose longer
			// side fits targetDim. prevIteration keeps the longer side from one level earlier; at
			// level 0 that is the starting width.
			for (numLevel = 0; numLevel < averageDim; numLevel++)
			{
				prevIteration = maxIteration;
				if (wImage > 3 && hImage > 3)
				{
					wImage = (wImage >> 1) + (wImage % 2);
					hImage = (hImage >> 1) + (hImage % 2);
				}
				maxIteration = (wImage < hImage) ? hImage : wImage;
				if (maxIteration <= targetDim)
				{
					break;
				}
			}

			// Steps back one level when the size above the target is closer to it than the one
			// below. For target 100 with 1000x800, the loop breaks at level 3 (63x50). Since
			// 125-100 = 25 is less than 100-63 = 37, level 2 (125x100) is returned.
			if ( ( prevIteration - targetDim ) < ( targetDim - maxIteration ) )
			{
				numLevel--;
			}
			// A step back from level 0 would give -1, so it is clamped here.
			if (numLevel < 0) numLevel = 0;
			return numLevel;
		}

		/// <summary>
		/// converts from RGB to BGR and viceversa
		/// </summary>
		/// <param name="w">width of the image</param>
		/// <param name="h">height of the image</param>
		/// <param name="stride">stride of the image</param>
		/// <param name="bps">bits per sample</param>
		/// <param name="spp">samples per pixel</param>
		/// <param name="img">pointer to the buffer</param>
		public static unsafe void RgbToBgr(int w, int h, int stride, int bps, int spp, byte* img)
		{
			// favor lessen complexity
			int nBytes = bps/8;
			// Row padding beyond the w pixels, added to the pointer after each row.
			int offset = stride - w * spp;
			byte* data = img;
			ushort* data16 = null;
			// Two bytes per sample switch to a ushort pointer, so whole 16-bit samples are
			// swapped.
			if (nBytes == 2) data16 = (ushort*)img;
			ushort tmp;

			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					// Swaps the first and third samples of each pixel in place and leaves any
					// further samples untouched; spp must be at least 3.
					if (nBytes == 2)
					{
						tmp = *data16;
						*data16 = *(data16 + 2);
						*(data16 + 2) = tmp;
						data16 += spp;
					}
					else
					{
						tmp = *data;
						*data = *(data + 2);
						*(data + 2) = (byte) tmp;
						data += spp;
					}
				}
				if (nBytes == 2) data16 += offset;
				else data += offset;
			}
		}

		public static unsafe void SetIptcData(ImageInfo info, string fileName, int iptcOffset, int iptcLen)
		{
			byte[] iptcbuffer = null;
			int status = 0;

			// Reads only when the block lies wholly inside the file; the long cast stops offset
			// plus length from overflowing int.
			if (iptcLen > 0 && iptcOffset >= 0 &&
				(long)iptcOffset + iptcLen <= new System.IO.FileInfo(fileName).Length)
			{
				iptcbuffer = new byte[ iptcLen ];
				fixed (byte* p = &iptcbuffer[0])
				{
					status = InteropPM.GetIptcData(fileName, iptcLen, iptcOffset, p);
				}
			}
			else		// null buffers seem to raise exceptions in unmanaged code, always keep a buffer allocated
				iptcbuffer = new byte[1];

			// IptcLen stays 0 unless the native read reported success, so IptcLen, not the buffer
			// length, shows whether data is present.
			if (status > 0)
				info.IptcLen = iptcLen;
			else
				info.IptcLen = 0;

			info.IptcBuffer = iptcbuffer;
		}

		public static unsafe byte[] GetColorProfileBuffer(EColorProfile profile)
		{
			// Expected profile size: 1076 for ProPhotoRgb, 560 for AdobeRgb and 940 for every
			// other value. SetExif assigns these same sizes for HDR images.
			int len = 940;
			switch (profile)
			{
				case EColorProfile.ProPhotoRgb:
					len = 1076;
					break;
				case EColorProfile.AdobeRgb:
					len = 560;
					break;
			}

			byte[] buffer = new byte[len];
			int res;
			fixed (byte* p1 = &buffer[0])
			{
				res = InteropPM.ExtractColorProfile((int)profile, p1);
			}
			// If the native extraction returns a different size, the result is null rather than a
			// partial buffer.
			return (res == len) ? buffer : null;
		}

		public static unsafe void SetIccProfile(ImageInfo info, string fileName, 
			EImageFormatType format, int outputColorSpace)
		{
			byte[] iccBuffer = null;
			// Reads a profile only when its length is positive and the image is not 32-bit; HDR is
			// the exception and still gets one. Otherwise a 1-byte placeholder is stored.
			if (((info.BitsPerSample != 32) || (format == EImageFormatType.Hdr)) && (info.IccProfileLength > 0))
			{
				int res = 0;
				iccBuffer = new byte[info.IccProfileLength];
				fixed (byte* p = &iccBuffer[0])
				{
					if (format == EImageFormatType.Jpeg)
						res = InteropPM.GetJpegIccProfile(fileName, p);
					if (format == EImageFormatType.Psd)
						res = InteropPM.GetPsdIccProfile(fileName, p);
					if (format == EImageFormatType.Tiff)
						res = InteropPM.GetTiffIccProfile(fileName, 0, p);
					// For HDR a profile is generated for outputColorSpace, which GetImageFileInfo
					// takes from Exif slot 7. On failure IccProfileLength is zeroed, while the
					// allocated buffer is still stored.
					if (format == EImageFormatType.Hdr && info.IccProfileLength > 0)
					{
						res = InteropPM.ExtractColorProfile(outputColorSpace, p);
						if (res <= 0) info.IccProfileLength = 0;
					}
				}
			}
			else
				iccBuffer = new byte[1];

			info.IccProfile = iccBuffer;
		}

		public static unsafe string GetDefaultDisplayProfileName()
		{
			InteropPM.Cms.DISPLAY_DEVICE dd = new InteropPM.Cms.DISPLAY_DEVICE();
			dd.cb = Marshal.SizeOf(dd);
			// Checks screens in order and returns the first accepted profile name, or null if no
			// screen yields one.
			for (int deviceID = 0; deviceID < System.Windows.Forms.Screen.AllScreens.Length; deviceID++)
			{
				System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.AllScreens[deviceID];
				string deviceName = new string(screen.DeviceName.ToCharArray());

				// get the color profile
				int hdc = InteropPM.Cms.CreateDC(deviceName, string.Empty, 0, 0);
				// Screens whose device context can't be created or can't switch ICM on are
				// skipped.
				if (hdc != 0)
				{
					int ok = InteropPM.Cms.SetICMMode(hdc, InteropPM.Cms.ICM_ON);
					if (ok > 0)
					{
						int[] pdwProfile = new int[2];
						byte[] profileName = new byte[512];
						System.Text.StringBuilder profile = new System.Text.StringBuilder(string.Empty);
						fixed (int* p1 = &pdwProfile[0])
						{
							fixed (byte* p2 = &profileName[0])
							{
								ok = InteropPM.Cms.GetICMProfile(hdc, p1, p2);
							}
						}
						// Copies pdwProfile[0]-1 bytes, each widened to a char. A name is accepted
						// only when pdwProfile[0] exceeds 6; otherwise the next screen is tried.
						if (ok != 0)
						{
							// profile name is located in buffer
							for (int i = 0; i < pdwProfile[0] - 1; i++)
								profile.Append(((char) profileName[i]));
							if (pdwProfile[0] > 6) return profile.ToString();
						}
					}
				}
			}
			return null;
		}

		public static unsafe void SetExif(ImageInfo info, string fileName, EImageFormatType format)
		{
			int[] exif = null;
			// New zeroed Exif and GPS arrays are assigned before the format check, so unsupported
			// formats still end with zero-filled buffers. Setting ExifBuffer also builds a new
			// ExifInfo.
			exif = new int[ QuarevelConstants.ExifLength ];
			info.ExifBuffer = exif;

			int[] gps = new int[ QuarevelConstants.GpsLength ];
			info.GpsBuffer = gps;

			if ((format != EImageFormatType.Jpeg) &&
				(format != EImageFormatType.Tiff) &&
				(format != EImageFormatType.Psd) &&
				(format != EImageFormatType.Raw) &&
				(format != EImageFormatType.Hdr)) return;

			int status = 0;
			fixed (int* p1 = &exif[0])
			{
				fixed (int* p2 = &gps[0])
				{
					// Raw metadata is taken from the info buffer that GetRawInfo already filled,
					// not from the file: fixed slots and constants go into Exif slots, plus two
					// block copies.
					if (format == EImageFormatType.Raw)
					{
						int[] infoBuffer = info.InfoBuffer;
						exif[0] = infoBuffer[7];
						exif[1] = 100000;
						exif[2] = infoBuffer[8];
						exif[3] = 100000;
						exif[5] = infoBuffer[9];
						exif[6] = 0;
						exif[4] = 0;
						exif[10] = infoBuffer[11];
						exif[11] = 100000;
						exif[12] = infoBuffer[12];
						exif[13] = infoBuffer[13];
						exif[14] = 100000;
						exif[15] = infoBuffer[14];
						exif[16] = infoBuffer[16];
						exif[17] = infoBuffer[17];
						info.Flip = infoBuffer[18];
						fixed (int* p3 = &infoBuffer[0])
						{
							// camera
							status = InteropPM.MemCopyInt(p1, 84, p3, 80, 64);
							// program
							status = InteropPM.MemCopyInt(p1, 148, p3, 144, 20);
						}
					}
					else if ((format == EImageFormatType.Jpeg) ||
						(format == EImageFormatType.Tiff) ||
						(format == EImageFormatType.Psd))
					{
						int nType = 0;

						// Maps the format to the type code passed to GetExifData.
						switch (format)
						{
							case EImageFormatType.Tiff: nType = 0; break;
							case EImageFormatType.Jpeg: nType = 1; break;
							case EImageFormatType.Psd: nType = 2; break;
						}

						status = InteropPM.GetExifData(fileName, nType , p1, p2);
						// Only JPEG takes its orientation from Exif slot 20.
						if (format == EImageFormatType.Jpeg) info.Orientation = exif[20];
					}
					else if (format == EImageFormatType.Hdr)
						status = InteropPM.GetRadianceMetadata(fileName, p1);
				}
			}

			// For Raw, status is the result of the second block copy.
			if (status > 0)
			{
				// Reassigning after the native fill builds ExifInfo again from the filled buffer.
				info.ExifBuffer = exif;
				info.GpsBuffer = gps;

				// For HDR, Exif slot 7 names the colour profile, and its size is stored for
				// SetIccProfile to check. A value matching none of the cases leaves the length
				// unchanged.
				if ((format == EImageFormatType.Hdr) && (exif[7] >= 0))
				{
					switch (exif[7])
					{
						case (int)EColorProfile.ProPhotoRgb: info.IccProfileLength = 1076; break;
						case (int)EColorProfile.AdobeRgb: info.IccProfileLength = 560; break;
						case (int)EColorProfile.sRgb: info.IccProfileLength = 940; break;
					}
				}

			}
		}

		public static unsafe ImageInfo GetImageFileInfo(string fileName, EImageFormatType format)
		{
			ImageInfo imageInfo = null;
			int[] infobuf = new int[QuarevelConstants.ImageInfoLength];
			float[] rgbwCoords = null;
			int status = -1;

			MiscUtils.TraceMsg("Getting imageFileInfo({0})", (int)format);
			// Only the reader for the given format runs. A format with no reader leaves status at
			// -1 and ends in the exception below.
			fixed (int* p = &infobuf[0])
			{
				if (format == EImageFormatType.Jpeg)
					status = InteropPM.GetJpegInfo(fileName, p);
				if (format == EImageFormatType.Tiff)
					status = InteropPM.GetTiffInfo(fileName, 0, p);
				if (format == EImageFormatType.Psd)
					status = InteropPM.GetPsdInfo(fileName, p);
				if (format == EImageFormatType.Bmp)
					status = InteropPM.GetBmpInfo(fileName, p);
				if (format == EImageFormatType.Exr)
					status = InteropPM.GetExrInfo(fileName, p);
				// Always allocated with 13 floats, though only the HDR and Raw readers receive it.
				rgbwCoords = new float[13];

				fixed (float* f = &rgbwCoords[0])
				{
					if (format == EImageFormatType.Hdr)
						status = InteropPM.GetRgbeInfo(fileName, f, p);
					if (format == EImageFormatType.Raw)
						status = InteropPM.GetRawInfo(fileName, f, p);
				}
			}

			// A TIFF whose info slot 7 is 8 is refused; ImageInfo.IsCompressed applies the same
			// test.
			bool isCompressed = (format == EImageFormatType.Tiff ) && (status > 0) && (infobuf[7] == 8);
			if ((status > 0) && !isCompressed )
			{
				MiscUtils.TraceMsg("Getting image info ({0})", MiscUtils.DumpArray(infobuf));
				// status becomes infoStatus, which ImageInfo stores as BitsPerSample for formats
				// other than HDR.
				imageInfo = new ImageInfo(infobuf, status, format, rgbwCoords);
			}
			else
			{
				MiscUtils.TraceMsg("Couldn't open image ({0})", status);
				// The reason stays 0 unless the PSD status -3 case or the compressed TIFF case
				// applies.
				CantOpenImageException.ELoadingImageError reason = 0;
				if ((status == -3) && (format == EImageFormatType.Psd))
					reason = CantOpenImageException.ELoadingImageError.PsdNotRgb;
				else if (isCompressed)
					reason = CantOpenImageException.ELoadingImageError.TiffIsZip;
				throw new CantOpenImageException(reason, fileName);
			}

			if (format == EImageFormatType.Exr)
			{
				imageInfo.SamplesPerPixel = 3;
				imageInfo.BitsPerSample = 32;
			}

			// SetExif must run first: the IPTC offset and length come from Exif slots 18 and 19
			// and the colour space from slot 7. For HDR it also sets the IccProfileLength that
			// SetIccProfile checks.
			MiscUtils.TraceMsg("Getting Exif");
			SetExif(imageInfo, fileName, format);
			MiscUtils.TraceMsg("Getting Iptc");
			SetIptcData(imageInfo, fileName, imageInfo.ExifBuffer[18], imageInfo.ExifBuffer[19]);
			MiscUtils.TraceMsg("Getting ICC");
			SetIccProfile(imageInfo, fileName, format, imageInfo.ExifBuffer[7]);

			return imageInfo;
		}


		public QuarevelLib()
		{

		}
	}

	/// <summary>
	/// Contains general information about an image
	/// </summary>
	public class ImageInfo: IDisposable
	{
		/// <summary>
		/// Shared with the native info call; most properties read and write fixed slots, so a
		/// property write changes the array the caller passed in.
		/// </summary>
		private int[] info;				// array containing fileInfo
		private float[] rgbwCoords;		// array containing x,y coords for rgb primaries + white point
		private int[] exifBuffer;		// the Exif buffer
		private ExifInfo exifInfo;		// the ExifInfo object built off the exif info
		private int[] gpsBuffer;		// the GPS buffer
		private int infoStatus;			// status returned when reading the info
		private int iptcLen;			// length of the IPTC buffer
		private byte[] iccProfile;		// icc profile
		private byte[] iptcBuffer;
		private int fileSize;			// file size
		private EImageFormatType imageFormat;	// format of the image
		private int dataOffset;			// data offset

		public ImageInfo(int[] infoBuffer, int infoStatus, EImageFormatType format, float[] rgbwCoords)
		{
			info = infoBuffer;
			this.infoStatus = infoStatus;
			imageFormat = format;
			this.rgbwCoords = rgbwCoords;
			// Slot 3 is read as the PSD data offset before BitsPerSample overwrites that same
			// slot; swapping these steps would lose the offset.
			if (format == EImageFormatType.Psd)
				dataOffset = info[3];
			if (format == EImageFormatType.Hdr)
			{
				// Slot 2 is read as the HDR file size before SamplesPerPixel overwrites it.
				fileSize = info[2];
				SamplesPerPixel = 3;
				BitsPerSample = 32;
			}
			else
			{
				BitsPerSample = infoStatus;
			}

		}

		public int Width
		{
			get { return info[0]; }
			set { info[0] = value; }
		}

		public int Height
		{
			get { return info[1]; }
			set { info[1] = value; }
		}

		public int SamplesPerPixel
		{
			get { return info[2]; }
			set { info[2] = value; }
		}

		public int BitsPerSample
		{
			get { return info[3]; }
			set { info[3] = value; }
		}

		public int DataOffset
		{
			get { return dataOffset; }
			set { dataOffset = value; }
		}
		public int XResolution
		{
			get { return info[4]; }
			set { info[4] = value; }
		}

		public int YResolution
		{
			get { return info[5]; }
			set { info[5] = value; }
		}

		public int Orientation
		{
			get { return info[10]; }
			set { info[10] = value; }
		}

		public int Flip
		{
			get { return info[18]; }
			set { info[18] = value; }
		}
		public int IccProfileLength
		{
			get { return info[6]; }
			set { info[6] = value; }
		}

		public int IptcLen
		{
			get { return iptcLen; }
			set { iptcLen = value; }
		}

		public bool IsCompressed
		{
			get { return (imageFormat == EImageFormatType.Tiff ) && (infoStatus > 0) && (info[7] == 8); }
		}

		public float[] RgbwCoords
		{
			get { return rgbwCoords; }
			set { rgbwCoords = value; }
		}

		public int[] ExifBuffer
		{
			get { return exifBuffer; }
			// Every assignment constructs a new ExifInfo from the given buffer.
			set
			{
				exifBuffer = value;
				exifInfo = new ExifInfo(exifBuffer);
			}
		}

		public ExifInfo ExifInfo
		{
			get
			{
				return exifInfo;
			}
		}

		public int[] GpsBuffer
		{
			get { return gpsBuffer; }
			set { gpsBuffer = value; }
		}

		public byte[] IccProfile
		{
			get { return iccProfile; }
			set { iccProfile = value; }
		}

		public byte[] IptcBuffer
		{
			get { return iptcBuffer; }
			set { iptcBuffer = value; }
		}

		/// <summary>
		/// Set only by the constructor for HDR; 0 for other formats.
		/// </summary>
		public int FileSize
		{
			get { return fileSize; }
		}

		public int[] InfoBuffer
		{
			get { return info; }
			set { info = value; }
		}

		#region IDisposable Members

		/// <summary>
		/// Drops the array references, then forces a full collection, waits for finalizers and
		/// collects again.
		/// </summary>
		public void Dispose()
		{
			info = null;
			exifBuffer = null;
			rgbwCoords = null;
			iptcBuffer = null;
			gpsBuffer = null;
			iccProfile = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		#endregion
	}




}
