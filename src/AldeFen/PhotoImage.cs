using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;

using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using Quarevel.Utils;

namespace AldeFen
{
	/// <summary>
	/// This class handles all aspects of image gathering and storage.
	/// </summary>
	public partial class PhotoImage : IDisposable
	{
		#region Private Members

		private int							w;
		private int							h;
		private int							spp;
		private int							bps;
		private int							profileLen;
		private int							iptcLen;
		private int							dpi;
		private int							orientation;
		private int							flip;
		private int							bpsSave;
		private int							keywordAdded;

		private EPhotoImageType				pType;
		
		private int							colorTemperature;
		private EColorProfile					outputColorSpace;

		private EImageFormatType				imageFormat;
		private EImageFormatType				realType;

		private string						photoFileName;

		private byte[]						bufImage;

		private IntPtr						globalBuffer;
		private bool							isBufferFlat;

		private ImageInfo						info;

		private bool							load16As8;

		private ProgressNotifier				progNotifier;

		// Profile information

			// Rgbe
		private float[]						rgbwCoords;

			// Misc
		private int[]							exifBuffer;
		private int[]							gpsBuffer;
		private byte[]						iccProfile;
		private byte[]						iptcBuffer;

		// Tone Mapping Settings
		private float[]						toneMappingSettings;

		// Histogram Info
		private float							pixelMin;
		private float							pixelMax;
		private float							pixelAverage;
		private int[]							histogram;

		// Rgbe to Reference Matrix
		private	float[]						inToOutMatrix;

		private bool							lowQuality		= false;

		private int							globIndex		= -1;


		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="w">Image Width</param>
		/// <param name="h">Image Height</param>
		/// <param name="spp">Samples Per Pixel</param>
		/// <param name="bps">Bits Per Sample</param>
		/// <param name="format">Format</param>
		/// <param name="type">Type of Image</param>
		public PhotoImage(int w,
							int h, 
							int spp, 
							int bps, 
							EImageFormatType format, 
							EPhotoImageType type)
		{
			this.w				= w;
			this.h				= h;
			this.spp			= spp;
			this.bps			= bps;
			this.imageFormat	= format;
			this.pType			= type;
		}

		public PhotoImage(int w, 
							int h, 
							int spp, 
							int bps) : 
			this (w, h, spp, bps, 
					(bps == 8 ? EImageFormatType.Jpeg : EImageFormatType.Tiff), 
					EPhotoImageType.Normal)
		{
		}

		public PhotoImage(PhotoImage srcImage) : 
			this (srcImage.Width, srcImage.Height, 
					srcImage.SamplesPerPixel, 
					srcImage.BitsPerSample, 
					srcImage.ImageFormat, 
					srcImage.PhotoType)
		{
		}

		public PhotoImage(string photoFileName, bool loadBuffer)
		{
			this.pType = EPhotoImageType.Normal;
			this.photoFileName = photoFileName;

			MiscUtils.TraceMsg("About to load image {0}",
								this.photoFileName);
			this.SetFileInfo();
			MiscUtils.TraceMsg("Info looaded for {0}",
								this.photoFileName);

			if (loadBuffer) this.LoadBuffer();
			
			MiscUtils.TraceMsg("PhotoImage {0} loaded", this.photoFileName);
		}


		public PhotoImage(string photoFileName) : 
			this(photoFileName, true)
		{
		}



		#endregion

		#region Public Properties

		 /// <summary>
		/// Gets/Sets the minimum pixel value (in candelas).
		/// </summary>
		public float PixelMin
		{
			get{return this.pixelMin;}
			set{this.pixelMin = value;}
		}

		/// <summary>
		/// Gets/Sets the maximum pixel value (in candelas).
		/// </summary>
		public float PixelMax
		{
			get{return this.pixelMax;}
			set{this.pixelMax = value;}
		}
		
			/// <summary>
		/// Gets/Sets the mean pixel value (in candelas).
		/// </summary>
		public float PixelAverage
		{
			get{return this.pixelAverage;}
			set{this.pixelAverage = value;}
		}

		public int PixelDepth
		{
			get 
			{
				return(BitsPerSample * SamplesPerPixel);
			}
		
		}


		/// <summary>
		/// Gets/Sets the output colorSpace.
		/// </summary>
		public EColorProfile	OutputColorSpace
		{
			get{return this.outputColorSpace;}
			set{this.outputColorSpace = value;}
		}

		public int ColorTemperature
		{
			get {return this.colorTemperature;}
			set {this.colorTemperature = value;}
		}
		
		public int RowStride
		{
			get {return QuarevelLib.CalcRowStride(w, spp);}
		}

		/// <summary>
		/// Returns the Image Width
		/// </summary>
		public int Width
		{
			get{return w;}
			set{w = value;}
		}

		public int Height
		{
			get{return h;}
			set{h = value;}
		}

		public int LongestSide
		{
			get{return (Width > Height ? Width : Height);}
		}
			
		public Size Size
		{
			get { return new Size(w, h); }
			set 
			{
				this.w = value.Width;
				this.h = value.Height;
			}
		}

		public int SamplesPerPixel
		{
			get{return spp;}
			set{spp = value;}
		}

		public int BitsPerSample
		{
			get{return bps;}
			set{bps = value;}
		}

		/// <summary>
		/// Get/Sets the IccProfile length.
		/// </summary>
		public int	ProfileLen
		{
			get{return this.profileLen;}
			set{this.profileLen = value;}
		}

		/// <summary>
		/// Get/Sets the Iptc length.
		/// </summary>
		public int	IptcLen
		{
			get{return this.iptcLen;}
			set{this.iptcLen = value;}
		}

		/// <summary>
		/// Get/Sets the Number of Keyword Added.
		/// </summary>
		public int	KeywordAdded
		{
			get{return this.keywordAdded;}
			set{this.keywordAdded = value;}
		}

		/// <summary>
		/// Returns the DPI
		/// </summary>
		public int DPI
		{
			get{return dpi;}
			set{dpi = value;}
		}

		/// <summary>
		/// Returns the Orientation
		/// </summary>
		public int Orientation
		{
			get{return orientation;}
			set{orientation = value;}
		}

		/// <summary>
		/// Returns the Flip
		/// </summary>
		public int Flip
		{
			get{return flip;}
			set{flip = value;}
		}

		/// <summary>
		/// Returns Number of Bytes per Pixel
		/// </summary>
		public int BytesPerPixel
		{
			get{return (bps / 8);}
		}

		/// <summary>
		/// Get or set the type of the photo that the image object points to.
		/// </summary>
		public EPhotoImageType PhotoType
		{
			get{return pType;}
			set{pType = value;}
		}


		/// <summary>
		/// Get or set the format of the photo that the image object points to.
		/// </summary>
		public EImageFormatType ImageFormat
		{
			get{return imageFormat;}
			set{imageFormat = value;}
		}

		/// <summary>
		/// Returns the real type of file, this is different from imageType
		/// e.g. tif32 and psd32
		/// </summary>
		public EImageFormatType RealFormat
		{ 
			// Before loading, realType is not set, so the format guessed from the file is
			// reported.
			get{return (HasBuffer ? realType : imageFormat);} 
			set{realType = value;} 
		}

		/// <summary>
		/// pointer to the complete image file name eg. c:\images\nice\1.tif
		/// </summary>
		public string FileName
		{
			get{return photoFileName;}
			set{photoFileName = value;}
		}

		/// <summary>
		/// pointer to the short image file name eg. 1.tif
		/// </summary>
		public string ShortFileName
		{
			get{return FileUtils.GetFileOnly(photoFileName);}
		}

		/// <summary>
		/// pointer to the short image file name, without extension eg. 1
		/// </summary>
		public string ShortFileNameNoExt
		{
			get{return FileUtils.GetFileWithoutExt(photoFileName, false);}
		}

		/// <summary>
		/// pointer to the complete image directory path eg. c:\images\nice
		/// </summary>
		public string FilePath
		{
			get{return FileUtils.GetFilePath(photoFileName);}
		}
		
		/// <summary>
		/// Returns the image buffer
		/// </summary>
		public byte[] ImageBuffer
		{
			get{return bufImage;}
			set{bufImage = value;}
		}

		/// <summary>
		/// To optimize image processing, the whole image data for each selected image is 
		/// concatenated in a 1-dimension global buffer.
		/// This represents the address of the first byte in the buffer
		/// </summary>
		public IntPtr GlobalImageBuffer
		{
			get{return globalBuffer;}
			set{globalBuffer = value;}
		}

		/// <summary>
		/// To optimize image processing, the whole image data for each selected image is 
		/// concatenated in a 1-dimension global buffer.
		/// Index of this image in the global buffer. -1 if not
		/// </summary>
		public int GlobalIndex
		{
			get{return globIndex;}
			set{globIndex = value;}
		}

			/// <summary>
		/// returns a deep copy of the image buffer
		/// </summary>
		public byte[] ImageBufferCopy
		{
			get
			{
				if (bufImage != null)
					return (byte[]) bufImage.Clone();
				else
					return(null);
			}
		}

		public bool IsBufferFlat
		{
			get{return this.isBufferFlat;}
			set{isBufferFlat = value;}
		}

		public ImageInfo Info
		{
			get {return info;}
			set {info = value;}
		}


		/// <summary>
		/// Get/Sets the Exif buffer.
		/// </summary>
		public int[]			ExifBuffer
		{
			get{return this.exifBuffer;}
			set{this.exifBuffer = value;}
		}

		/// <summary>
		/// Get/Sets the GPS buffer.
		/// </summary>
		public int[]			GpsBuffer
		{
			get{return this.gpsBuffer;}
			set{this.gpsBuffer = value;}
		}

		/// <summary>
		/// Get/Sets the Icc profile buffer.
		/// </summary>
		public byte[]			IccProfile
		{
			get{return this.iccProfile;}
			set{this.iccProfile = value;}
		}

		/// <summary>
		/// Get/Sets the Iptc buffer.
		/// </summary>
		public byte[]			IptcBuffer
		{
			get{return this.iptcBuffer;}
			set{this.iptcBuffer = value;}
		}
		/// <summary>
		/// Get/Sets the ToneMappingSettings buffer.
		/// </summary>
		public float[]			ToneMappingSettings
		{
			get{return this.toneMappingSettings;}
			set{this.toneMappingSettings = value;}
		}
		
			/// <summary>
		/// Gets/Sets the image Min, Max, and Average in a single array.
		/// </summary>
		public float[] PixelDimensions
		{
			get
			{
				float[] p = new float[3];
				p[0] = this.pixelMin;
				p[1] = this.pixelMax;
				p[2] = this.pixelAverage;
				return(p);
			}
			set
			{
				this.pixelMin = value[0];
				this.pixelMax = value[1];
				this.pixelAverage = value[2];
			}
		}

		public bool	HasBuffer
		{
			get {return (this.ImageBuffer != null ? true : false);}
		}

		#endregion

		#region File Type Public Properties

		public bool	IsHdr
		{
			get
			{
				return (this.imageFormat == EImageFormatType.Hdr  ||
						this.imageFormat == EImageFormatType.Exr  ||
						this.imageFormat == EImageFormatType.Psd32  ||
						this.imageFormat == EImageFormatType.Tif32  ||
						this.imageFormat == EImageFormatType.Raw);
			}
		}

		public bool	IsToneMappable
		{
			get
			{
				return (this.BitsPerSample == 32 ||
						   this.BitsPerSample == 16);
			}
		}

		public bool	IsLdr
		{
			get 
			{
				return (this.IsHdr == false);
			}
		}

		public bool	IsPseudoHdr
		{
			get
			{
				return(this.imageFormat == EImageFormatType.Raw);
			}
		}

		public bool	IsRaw
		{
			get
			{
				return(this.imageFormat == EImageFormatType.Raw);
			}
		}

		public bool	IsPureHdr
		{
			get 
			{
				return (this.IsHdr && this.IsPseudoHdr == false);
			}
		}

		public bool	IsVertical
		{
			get 
			{
				return (this.Height > this.Width);
			}
		}

		public bool	IsHorizontal
		{
			get 
			{
				return (this.IsVertical == false);
			}
		}

		
		public bool IsLowQualityRaw
		{
			get {return lowQuality;}
			set {lowQuality = value;}
		}

		#endregion

		#region Other useful stuff

		public int ImageMedian
		{
			get
			{
				return(InteropWrapper.GetImageMedian(1, w, h, RowStride, spp, bps, this.ImageBuffer)[0]);
			}
		}

		public int MegaPixels
		{
			// Integer division truncates: 3999x1000 counts as 3 megapixels.
			get {return (Width * Height / 1000000);}
		}

		public bool IsLargeFile
		{
			get 
			{
				
				// Only 16- or 32-bit images that were not loaded as raw, EXR or 32-bit PSD/TIFF
				// qualify, so mainly 16-bit TIFF and PSD files.
				return (
					(MegaPixels >= RegistryAccess.LargeFileTriggerMP)
					&& (IsToneMappable)
					&& (! IsRaw)
					&& (ImageFormat != EImageFormatType.Exr)
					&& (ImageFormat != EImageFormatType.Psd32)
					&& (ImageFormat != EImageFormatType.Tif32)
					);
			}
		}

		/// <summary>
		/// Returns the type of HDR document
		/// </summary>
		public EHdrDocumentType DocumentType
		{
			get
			{
				// Depends only on bit depth. An 8-bit image from an HDR container still counts as
				// Eight.
				if (BitsPerSample == 32)
					return(EHdrDocumentType.Hdr);
				
				if (BitsPerSample == 16)
					return(EHdrDocumentType.Tiff);
				
				
				// pseudo-32 (tif or psd), basically no need for tone mapping
				return(EHdrDocumentType.Ldr);
			}
		}

		/// <summary>
		/// Returns the HDR Histogram
		/// </summary>
		public int[] Histogram
		{
			get{return histogram;}
		}

		/// <summary>
		/// When loading an tiff file, load it as 8bits (2bits are reduced to 6)
		/// </summary>
		public bool Load16As8
		{
			get {return load16As8;}
			set {load16As8 = value;}
		}

		public ProgressNotifier NotifierForProgress
		{
			get
			{
				return(progNotifier);
			}
			set
			{
				progNotifier = value;
			}
		}

		#endregion

		#region Loading Functions
        public void LoadBuffer(bool isBatch, int nbImages)
        {
            isBufferFlat = isBatch;
            realType = imageFormat;	// initialize


            MiscUtils.TraceMsg("About to load buff w={0}, h={1}, spp={2} bps={3}",
                Width,
                Height,
                SamplesPerPixel,
                BitsPerSample);

            switch (imageFormat)
            {
                case EImageFormatType.Bmp:
                    ImportFromBmp(isBatch);
                    break;

                case EImageFormatType.Exr:
                    ImportFromExr();
                    break;

                case EImageFormatType.Hdr:
                    ImportFromHdr();
                    break;

                case EImageFormatType.Jpeg:
                    ImportFromJpeg(isBatch);
                    break;

                case EImageFormatType.Psd:
                    ImportFromPsd(isBatch);
                    break;

                case EImageFormatType.Psd32:
                    ImportFromPsd32();
                    break;

                case EImageFormatType.Raw:
                    ImportFromRaw();
                    break;

                case EImageFormatType.Tiff:
                    ImportFromTiff(isBatch);
                    break;

                case EImageFormatType.Tif32:
                    ImportFromTif32();
                    break;

                default:
                    ImportFromUnknown();
                    break;
            }
        }

        public void LoadBuffer(bool isBatch)
        {
            LoadBuffer(isBatch, 1);
        }
		
		public void LoadBuffer()
		{
			this.LoadBuffer(false);
		}

		public int GetImageBufferSize(bool isBatch) 
		{
			return(QuarevelLib.GetImageBufferSize(isBatch, w, h, this.RowStride, spp, BytesPerPixel));
		}

		public int GetImageBufferSize() 
		{
			return(GetImageBufferSize(true));// not nec. a batch, but one image buffer is the count of a batch anyway
		}

		private unsafe void ImportFromJpeg(bool isBatch)
        {
			if (GlobalIndex >= 0)
			{
				// Each image occupies one equal slot of GetImageBufferSize bytes, found by its
				// index in the global buffer.
				int index = GlobalIndex * this.GetImageBufferSize(isBatch);
		        InteropWrapper.ReadJpegFile(isBatch, photoFileName, w, h, RowStride, spp, (byte*) (GlobalImageBuffer + index));
			}
			else
				bufImage = InteropWrapper.ReadJpegFile(isBatch, photoFileName, w, h, RowStride, spp);
		}

		private unsafe void ImportFromTiff(bool isBatch)
		{
			// Two- and four-channel TIFFs are read without their last channel, so gray+alpha
			// becomes gray and RGBA becomes RGB.
			if (spp == 4 || spp == 2)  // weird
				spp--;

			if (GlobalIndex >= 0)
			{
				int index = GlobalIndex * this.GetImageBufferSize(isBatch);
				// With Load16As8 each global slot holds 8-bit data, half the size
				// GetImageBufferSize reports for 16 bits.
				if (Load16As8) 
					index = index / 2;

				InteropWrapper.ReadTiffFile(isBatch, this.FileName, w, h, RowStride, spp, BytesPerPixel, (byte*) (GlobalImageBuffer + index));
			}
			else
				bufImage = InteropWrapper.ReadTiffFile(isBatch, this.FileName, w, h, RowStride, spp, BytesPerPixel);

			if (Load16As8)
				ReduceBitDepth(isBatch, 8);
		}

		private unsafe void ImportFromPsd(bool isBatch)
		{
			if (GlobalIndex >= 0)
			{
				int index = GlobalIndex * this.GetImageBufferSize(isBatch);
				if (Load16As8) 
					index = index / 2;

				InteropWrapper.ReadPsdFile(isBatch, this.photoFileName, w, h, RowStride, spp, BytesPerPixel, this.info.DataOffset, (byte*) (GlobalImageBuffer + index));
			}
			else
				bufImage = InteropWrapper.ReadPsdFile(isBatch, this.photoFileName, w, h, RowStride, spp, BytesPerPixel, this.info.DataOffset);

			if (Load16As8)
				ReduceBitDepth(isBatch, 8);
		}

		private unsafe void ImportFromBmp(bool isBatch)
		{
			if (GlobalIndex < 0)
				bufImage = new byte[RowStride * Height];

			Bitmap bitmap = new Bitmap(photoFileName); 
			BitmapData bmData = bitmap.LockBits(new Rectangle(0, 0,
				bitmap.Width, bitmap.Height),
                ImageLockMode.ReadOnly, 
				bitmap.PixelFormat);

			// use pointers to transfer between buffers
			int	bmFillCols	= SamplesPerPixel;
			int bmFillRows	= 0;
			int imgFillCols = 0;

			int blueSource	= 0;
			// With spp=3 the offsets are 0, 1 and 2. With spp=1 all three are 0, so the single
			// gray byte is copied onto itself three times.
			int greenSource = (bmFillCols - 1) / 2;
			int redSource	= bmFillCols - 1;

			int blueDest	= blueSource;
			int greenDest	= greenSource;
			int redDest		= redSource;

			
			// Only three-channel pixels are reordered. The managed buffer keeps the BGR order of
			// BitmapData.
			if (isBatch && (bmFillCols == 3))
			{	// in batch mode color order is RGB and not BGR as it is in BitmapData
				blueDest = 2;
				redDest = 0;
			}

			// the decoded bitmap must match the geometry the buffers were sized for
			if (bitmap.Width != this.w || bitmap.Height != this.h || bmData.Stride != this.RowStride)
			{
				bitmap.UnlockBits(bmData);
				bitmap.Dispose();
				throw new UknownFileTypeException(LocalText.TextMsgErrBadFileType);
			}

			// A one-byte dummy array gives the fixed statement something to pin when the pixels go
			// to the global buffer instead of bufImage.
			fixed (byte* imgPtr = &((GlobalIndex >= 0) ? new byte[1] : bufImage)[0])
			{
				byte* destPtr;
				if (GlobalIndex >= 0)
				{
					IntPtr ip = this.GlobalImageBuffer;
					ip = new IntPtr(ip.ToInt64() + GlobalIndex * this.GetImageBufferSize(isBatch));
					destPtr = (byte*) ip.ToPointer();
				}
				else destPtr = imgPtr;
				
				byte* srcPtr = (byte*) bmData.Scan0;
	
				for (int y = 0; y < this.h; y++)
				{
					bmFillRows	= y * this.RowStride;
					imgFillCols = y * bmData.Stride;

					for (int x = 0; x < this.w; x++)
					{
						destPtr[imgFillCols+blueDest]	= srcPtr[bmFillRows+blueSource];
						destPtr[imgFillCols+greenDest]	= srcPtr[bmFillRows+greenSource];
						destPtr[imgFillCols+redDest]	= srcPtr[bmFillRows+redSource];

						imgFillCols += bmFillCols;
						bmFillRows	+= bmFillCols;
					}
				}
			} // fixed block

			bitmap.Dispose();// finished with bitmap data
		}

		private unsafe void ImportFromHdr()
        {
            this.ImageBuffer = InteropWrapper.GetHdrImage(this.FileName, this.w, this.Height, this.info.FileSize);

			// pixel dimensions and histogram recalculated each time
			// so image doesn't depend on source file being unchanged
			this.SetHdrPixelDimensions();

			this.SetHdrHistogram();

			
			// for Rgbe based images

			this.inToOutMatrix = new float[10];
			
			fixed(float *inToOut = &inToOutMatrix[0])
			{
				float[] matrixForward = new float[10];
				fixed(float *matrix = &matrixForward[0])
				{
					// The matrix is only built from chromaticities that are present and whose red
					// x is positive; otherwise it stays zero.
					if (rgbwCoords != null && rgbwCoords[0] > 0) // the first one should be the red x value, always positive
					{
						fixed(float *coords = &(rgbwCoords[0]))
						{
							if (InteropPM.GetRgbwToMatrix(coords, matrix) > 0)
								InteropPM.GetInToOutMatrix(matrix, inToOut);
						}
					}
				}
			}
			
			this.inToOutMatrix[0] = 0.0f;
			
		}

		private void ImportFromExr()
         {
            // Get the HDR data buffer -- Convert to RGBE format
            this.bufImage = new byte[this.Width * this.Height * 4];

            this.PixelDimensions = InteropWrapper.GetExrPixelDimensionsAndBuffer(
                            this.FileName, this.ImageBuffer);

            this.SetHdrHistogram();
        }

		private void ImportFromPsd32()
        {
            this.ImageBuffer = InteropWrapper.ReadPsd32File(this.FileName, 
                this.info.InfoBuffer, this.BitsPerSample, this.info.DataOffset);
            
            this.SetHdrPixelDimensions();
            this.SetHdrHistogram();
        }

		private void ImportFromTif32()
        {
            this.ImageBuffer = InteropWrapper.ReadTif32File(this.FileName, this.w, this.h);
            
            this.SetHdrPixelDimensions();
            this.SetHdrHistogram();
        }
		#endregion

		#region Raw
		
		public unsafe byte[] GetRawBuffer(int /* EDecRawType */ conversionType, int /* EColorProfile */ outColorSpace, int colorTemperature)
		{
			DateTime before = DateTime.Now;
			byte[] ret = null;
			
			if (GlobalIndex >= 0)
			{
				int index = GlobalIndex * this.GetImageBufferSize(true);
				if (Load16As8) index = index / 2;
				
				MiscUtils.TraceMsg("<*<*<*<*<*Raw Start Offset is: {0} ({1})>*>*>*>*>*", index, GlobalIndex);
				InteropWrapper.RawConvert(FileName, conversionType, outColorSpace, colorTemperature, info.InfoBuffer, 
					0, false, (byte*) (GlobalImageBuffer + index));
			}
			else
			{
				// the buffer size is not known in advance -- allocate extra
				int bufLen = info.Width * info.Height * 4 * 2;
				ret = new byte[bufLen];
				fixed (byte *retPtr = &ret[0])
				{
					InteropWrapper.RawConvert(FileName, conversionType, 
						outColorSpace, colorTemperature, info.InfoBuffer, 0, false, retPtr);
				}
				
			}

			// RAW files can have their geometry re-mapped by ExifTool --
			// just make sure we use the real ones
			Width = info.Width;
			Height = info.Height;

			MiscUtils.TraceMsg("Raw conversion took: {0}", (DateTime.Now - before).TotalMilliseconds);

			if (Load16As8)
				ReduceBitDepth(true, 8);

			return(ret);
		}

		public byte[] GetRawBuffer(int /* EDecRawType */ conversionType)
		{
			return(GetRawBuffer(conversionType, (int) this.OutputColorSpace, this.ColorTemperature));
		}

		public byte[] GetRawBuffer()
		{
			EDemosaicingQuality demosaicingQuality = 
				(this.IsLowQualityRaw ? EDemosaicingQuality.Low : 
				RegistryAccess.DemosaicingQuality);
			return(GetRawBuffer((int) demosaicingQuality));
		}

		public void SetDefaultColorProfile()
		{
			MiscUtils.TraceMsg("*PFN* In SetDefaultColorProfile");

			byte [] profileBuffer;
			profileBuffer = QuarevelLib.GetColorProfileBuffer(RegistryAccess.DefaultColorProfile);

			if (profileBuffer != null && profileBuffer.Length > 0)
			{
				this.IccProfile = profileBuffer;
				this.ProfileLen = profileBuffer.Length;

				// Tracing Profile info.
				MiscUtils.TraceMsg("*PFN* Loaded Profile:\n{0}", MiscUtils.DumpArray(this.IccProfile));
			}

			MiscUtils.TraceMsg("*PFN* Out of SetDefaultColorProfile");

		}

		private unsafe void ImportFromRaw()
		{
			try
			{
				//conversion
				ColorTemperature = RegistryAccess.DefaultWhiteBalance;
				OutputColorSpace = RegistryAccess.DefaultColorProfile;
                
				MiscUtils.TraceMsg("Before gcpb");

				// The default profile is only attached when header info exists.
				if (info != null) SetDefaultColorProfile();

				MiscUtils.TraceMsg("Before Get Raw Buff");

				byte[] img = GetRawBuffer();
                
				
				// guess ev from raw histo
				float[] raw_lut = new float[7];
				raw_lut[0] = info.InfoBuffer[7];     // dynamic range to look for in % - min
				raw_lut[1] = 10000.00f;     // dynamic range to look for in % - max
				raw_lut[2] = info.InfoBuffer[8];  // histograp percentage threshold - min
				raw_lut[3] = 10000.00f;  // histograp percentage threshold - max
				raw_lut[5] = info.InfoBuffer[9];  // margin above threshold (% of range)
                
				MiscUtils.TraceMsg("Before guess ({0})", MiscUtils.DumpArray(raw_lut));

				// A zero minimum dynamic range means none was given, so the exposure range is
				// guessed from the histogram instead.
				if (raw_lut[0] == 0)
				{
					int[] guesses = new int[2];
					InteropWrapper.GuessEV(false, 1, 1.0f, guesses, raw_lut);
				}
				else
					InteropWrapper.GetEV(1, raw_lut);

				float[] minmax = new float[2];
				minmax[0] = raw_lut[0];

				float[] pre_lut = new float[0x10000];
				float[] post_lut = new float[3];

				if (GlobalIndex >= 0)
				{
					int index = GlobalIndex * this.GetImageBufferSize(true);
					InteropWrapper.GenerateHdr(1, 1, w, h, SamplesPerPixel, BitsPerSample, 0, pre_lut, 1.0f, minmax, img, post_lut, 
						(byte*) (GlobalImageBuffer + index));
				}
				else
					bufImage = InteropWrapper.GenerateHdr(1, 1, w, h, SamplesPerPixel, BitsPerSample, 0, pre_lut, 1.0f, minmax, img, post_lut);
				
				// rotate if flip is 5 or 6
				if ((Flip == 5) || (Flip == 6))
				{
					ImageBuffer = InteropWrapper.GetRotatedHdr(this, (Flip == 5 ? 270 : 90));
					Size = new Size(Height, Width);
				}
				
				//denoise
				
				if (RegistryAccess.RawCorrectCA)
				{
					if (progNotifier != null) progNotifier.SetProgress(LocalText.TextTxtReduceCA, 0, 1);
					ReduceCA(32);
				}
				
				if (RegistryAccess.RawReduceNoise)
				{
					if (progNotifier != null) progNotifier.SetProgress(LocalText.TextTxtReduceNoise, 0, 1);
					ReduceNoise(1);
				}
					
				// pixel dimensions and histogram recalculated each time
				// so image doesn't depend on source file being unchanged

				this.SetHdrPixelDimensions();

				this.SetHdrHistogram();

				// From here on the image counts as a plain Rgbe HDR: IsRaw is false, and Save
				// writes .hdr.
				BitsPerSample = 32;  // Always 32bits after raw conversion
				ImageFormat = EImageFormatType.Hdr;
				
			}
			catch (SystemException ex)
			{
				// Native failures surface as SystemException and are rethrown with the
				// raw-conversion cause attached.
				throw new CantOpenImageException(CantOpenImageException.ELoadingImageError.RawConversionFailed, ex);
			}
		}

		/// <summary>
		/// Gets a Low Quality raw image
		/// </summary>
		public static PhotoImage GetLowQualityRaw(string fileName)
		{
			PhotoImage result = new PhotoImage(fileName, false);
			result.IsLowQualityRaw = true;
			result.LoadBuffer();
			return(result);
		}
		#endregion



		private void ImportFromUnknown()
		{
			throw new UknownFileTypeException(LocalText.TextMsgErrBadFileType);
		}

		#region Save Functions

		private	int[] GetSaveInfoBuffer()
		{
			int[] buf = new int[QuarevelConstants.ImageInfoLength];
			
			buf[0] = w;
			buf[1] = h;
			buf[2] = spp;
			buf[3] = bps;

			// After From16To8 the file is written at 8 bits, whatever bps the buffer holds.
			if (bpsSave == 8) buf[3] = bpsSave;

			// DPI values under 72 are treated as unset and replaced by 300. The field itself
			// changes, so later saves and DPI also see 300.
			if (dpi < 72) dpi = 300;

			buf[4] = dpi;
			buf[5] = dpi;
			buf[6] = ProfileLen;
			buf[7] = 0;

			// Flag telling the writer to narrow 16-bit samples to 8 bits on output.
			if (bpsSave == 8) buf[7] = 1;

			buf[10] = orientation;

			return(buf);
		}

		private float[] GetToneMappingSettings()
		{
			// With no settings, an array of 19 zeros is used, so SaveAsTiff can always read slot
			// 18.
			if (ToneMappingSettings != null)
				return(ToneMappingSettings);
			
			return(new float[19]);
		}

		public void From16To8()
		{
			bpsSave = 8;
		}


		/// <summary>
		/// Add a keyword to closed loop image
		/// </summary>
		private void AddIptcKeyword(string strKeyword)
		{
			// Each keyword adds 5 bytes of overhead plus its characters, and an empty block also
			// needs 7 header bytes. For example, "HDR" added to an empty block gives 0+5+3+7=15.
			// This counts characters, not encoded bytes.
			int iptcLen = IptcLen + 5 + strKeyword.Length;
			if (IptcLen == 0) 
				iptcLen += 7;

			// The field this.iptcLen holds the current length and the local iptcLen the new one;
			// the native call needs both.
			byte [] iptcBuf = InteropWrapper.AddIptcKeyword(iptcBuffer, this.iptcLen, iptcLen, strKeyword);
		
			// On a null result the buffer, length and keyword count are left unchanged, so a later
			// save tries again.
			if (iptcBuf != null)
			{
				IptcBuffer = iptcBuf;
				IptcLen = iptcLen;
				keywordAdded++;
			}
		}


		public bool SaveAsJpeg()
		{
			MiscUtils.TraceMsg("*PFN* In SaveAsJpeg");

			// keywordAdded stops the tag keyword from being appended again on each repeated save
			// of the same image.
			if (MiscUtils.StringIsSet(RegistryAccess.TagKeyword) && keywordAdded == 0)
				AddIptcKeyword(RegistryAccess.TagKeyword);

			// The buffer is stored BGR but written RGB. The same swap after the write puts it
			// back, so each swap must run exactly once.
			if (spp > 1) InteropWrapper.BgrToRgb(w, h, RowStride, spp, bps, ImageBuffer);

			MiscUtils.TraceMsg("*PFN* About to write Jpeg Profile is:\n{0}", MiscUtils.DumpArray(this.IccProfile));
			bool retVal = InteropWrapper.WriteJpeg(photoFileName, 
				RegistryAccess.JpegQuality, 
				GetSaveInfoBuffer(),
				RowStride,
				IccProfile,
				ExifBuffer,
				GpsBuffer,
				IptcLen,
				IptcBuffer,
				ImageBuffer) > 0;
			if (spp > 1) InteropWrapper.BgrToRgb(w, h, RowStride, spp, bps, ImageBuffer);

			return(retVal);
		}
		

		public bool SaveAsTiff()
		{
			MiscUtils.TraceMsg("In SaveAsTiff, spp={0} fileName={1}", spp, FileName);

			if (MiscUtils.StringIsSet(RegistryAccess.TagKeyword) && keywordAdded == 0)
				AddIptcKeyword(RegistryAccess.TagKeyword);

			// Bgr needs to be converted to Rgb before writing file.
			if (spp > 1) InteropWrapper.BgrToRgb(w, h, RowStride, spp, bps, ImageBuffer);
			int[] saveInfoBuf = GetSaveInfoBuffer();
			MiscUtils.TraceMsg("save info buf={0}", MiscUtils.DumpArray(saveInfoBuf));

			float[] tmparams = GetToneMappingSettings();
			MiscUtils.TraceMsg("tmparams={0}", MiscUtils.DumpArray(tmparams));
			
			MiscUtils.TraceMsg("tmparams={0}", MiscUtils.DumpArray(tmparams));

			bool retVal = 
				InteropWrapper.Buf2Tif(ImageBuffer,
				saveInfoBuf, 
				RowStride * (saveInfoBuf[3] >> 3),
				IccProfile, 
				ExifBuffer, 
				GpsBuffer, 
				IptcLen, 
				IptcBuffer, 
				(int) tmparams[18], 
				tmparams, 
				photoFileName) > 0;
			MiscUtils.TraceMsg("After Buf2Tif");

			// restore Bgr format since memory may not have been released, 
            // we need to change back the conversion done above
			if (spp > 1) InteropWrapper.BgrToRgb(w, h, RowStride, spp, bps, ImageBuffer);
			MiscUtils.TraceMsg("Exiting SaveAsTiff");

			return(retVal);
		}

		/// <summary>
		/// Save the buffer as bitmap
		/// </summary>
		public bool SaveAsBmp()
		{
			// Bgr needs to be converted to Rgb before writing file.
			if (spp > 1) InteropWrapper.BgrToRgb(w, h, RowStride, spp, bps, ImageBuffer);
			bool retVal = InteropWrapper.WriteBmp(this.photoFileName, w, h, RowStride, spp, bps, this.bufImage) > 0;
			// restore Bgr format since memory may not have been released, 
			// we need to change back the conversion done above
			if (spp > 1) InteropWrapper.BgrToRgb(w, h, RowStride, spp, bps, ImageBuffer);

			return(retVal);
		}
		
		/// <summary>
		/// Saves image as Rgbe (.hdr) -- Pixel Average may be set by user
		/// </summary>
		public bool SaveAsRgbe()
		{
			int[]		exifBuf		= this.ExifBuffer;
			float[]		rgbwCoords	= this.rgbwCoords;
			byte[]      profileName	= new byte[32];

			// Exif Buffer can not be null.
			if (exifBuf == null)
				exifBuf = new int[QuarevelConstants.ExifLength];

			// Rgbw Coords can not be null
			if (rgbwCoords == null)
				rgbwCoords = new float[7];

			// Profile name is optional but not useful for re-importing the image.
			bool retVal = false;
			// The profile name is only looked up when a profile exists; otherwise the 32-byte name
			// stays zeroed. The returned flag is replaced by the write result below.
			if (ProfileLen > 0 && IccProfile != null)
				retVal = InteropWrapper.GetProfileName(ProfileLen, this.IccProfile, profileName) > 0;


			retVal = InteropWrapper.WriteRgbe(this.photoFileName, w, h, exifBuf, rgbwCoords, profileName, this.bufImage) > 0;
			
			return(retVal);

		}

		public bool SaveAsExr(bool compress)
		{
			return(InteropWrapper.WriteExr(this.photoFileName, w, h, (compress ? 4 : 3), this.bufImage) > 0);
		}
        
		public bool SaveAsFloatingPointTiff()
		{
            return(InteropWrapper.WriteFloatingPointTiff(this.photoFileName, w, h, this.bufImage) > 0);
		}

		public bool Save(EImageFormatType format)
		{
			switch (format)
			{
                case EImageFormatType.Jpeg:
					return(this.SaveAsJpeg());

                case EImageFormatType.Tiff:
					return(this.SaveAsTiff());

                case EImageFormatType.Bmp:
					return(this.SaveAsBmp());

				case EImageFormatType.Hdr:
					return(this.SaveAsRgbe());
				
                case EImageFormatType.Exr:
					return(this.SaveAsExr(true));
				
				case EImageFormatType.Tif32:
					return(this.SaveAsFloatingPointTiff());
				
				default:
					// Psd, Psd32 and Raw images cannot be written back and end up here.
					throw new UknownFileTypeException(LocalText.TextMsgErrBadFileType);
			}			
		}

		public bool Save()
		{
			return(Save(this.ImageFormat));
		}

		#endregion

		#region HDR Image Memory Transfer Functions

		public unsafe void SetHdrHistogram()
		{
			if (GlobalIndex >= 0)
			{
				int index = GlobalIndex * this.GetImageBufferSize(true);
				histogram = InteropWrapper.GetHdrHistogram(w, h, (byte*) (this.GlobalImageBuffer + index), this.PixelDimensions);
			}
			else
				histogram = InteropWrapper.GetHdrHistogram(w, h, this.ImageBuffer, this.PixelDimensions);
		}

		public float[] GetInfoHdrHisto()
		{
			// No histogram exists until one of the HDR loaders has run.
			if (histogram == null) 
				return null;
			return (InteropWrapper.GetInfoHdrHisto(this.PixelDimensions, this.BitsPerSample, histogram));
		}

		public unsafe void SetHdrPixelDimensions()
		{
			float[] pd = null;
			
			if (this.GlobalIndex >= 0)
			{
				int index = GlobalIndex * this.GetImageBufferSize(true);
				pd = InteropWrapper.GetHdrPixelDimensions(w, h, (byte*) (this.GlobalImageBuffer + index));
			}
			else
			{
				pd = InteropWrapper.GetHdrPixelDimensions(w, h, this.ImageBuffer);
			}

			// Missing statistics mean the HDR data could not be read, so loading fails here rather
			// than later.
			if (pd == null)
				throw new CantOpenHdrException(0, CantOpenHdrException.ExceptionLocation.MinMax);

			this.PixelDimensions = pd;
		}


		#endregion

		#region Static Members

		// Guess the format from file name
		private static bool ListHasElement(string elem, string[] list)
		{
			foreach (string s in list)
				if (s == elem) return(true);

			return(false);
		}

		public static EImageFormatType GetProbableFileFormat(string fileName)
		{
			EImageFormatType retFormat = EImageFormatType.Unknown;
			// Only the text after the last dot counts, compared in lower case: "a.b.JPG" gives
			// "jpg". A name with no dot yields Unknown.
			string[] splitStr= fileName.Split(".".ToCharArray());
			if (splitStr != null && splitStr.Length > 1)
			{
				string xt = splitStr[splitStr.Length-1].ToLower();

				if (ListHasElement(xt, QuarevelConstants.JpegExtensions))
					retFormat = EImageFormatType.Jpeg;
				
				else if (ListHasElement(xt, QuarevelConstants.TiffExtensions))
					retFormat = EImageFormatType.Tiff;
				
				else if (ListHasElement(xt, QuarevelConstants.PsdExtensions))
					retFormat = EImageFormatType.Psd;
				
				else if (ListHasElement(xt, QuarevelConstants.BmpExtensions))
					retFormat = EImageFormatType.Bmp;
				
				else if (ListHasElement(xt, QuarevelConstants.HdrExtensions))
					retFormat = EImageFormatType.Hdr;
				
				else if (ListHasElement(xt, QuarevelConstants.ExrExtensions))
					retFormat = EImageFormatType.Exr;
				
				else if (ListHasElement(xt, QuarevelConstants.RawExtensions))
					retFormat = EImageFormatType.Raw;
			}
				
 			return(retFormat);
		}

		private unsafe bool TifIsRaw(string fileName)
		{
			
				int[] info = new int[QuarevelConstants.ImageInfoLength];
				float[] rgbwCoords = null;
				fixed (int* infoptr = &info[0])
				{
					rgbwCoords = new float[13];   // 10 is min size
					fixed (float* ecoords = &rgbwCoords[0])
					{
						InteropPM.GetRawInfo(fileName, ecoords, infoptr);
					}
				}
				return(info[10] == 45);
		}

		#endregion

		#region Helper Functions

		/// <summary>
		/// Buffer the File Header.
		/// </summary>
		private void SetFileInfo()
		{
			MiscUtils.TraceMsg("About to guess format");
			this.imageFormat = GetProbableFileFormat(this.photoFileName);
			MiscUtils.TraceMsg("Format is {0}", (int) this.imageFormat);
			// The TIFF-as-raw probe opens the file natively, so it only runs when the setting asks
			// for it.
			if (this.imageFormat == EImageFormatType.Tiff && RegistryAccess.ConsiderTiffAsRaw && TifIsRaw(this.photoFileName))
				this.imageFormat = EImageFormatType.Raw;
			MiscUtils.TraceMsg("Before info");


			if (this.imageFormat != EImageFormatType.Unknown)
			{
				this.info = QuarevelLib.GetImageFileInfo(this.photoFileName, this.imageFormat);
				if (this.info != null)
				{
					this.Width = this.info.Width;
					this.Height = this.info.Height;
					this.SamplesPerPixel = this.info.SamplesPerPixel;
					this.BitsPerSample = this.info.BitsPerSample;
					this.DPI = this.info.XResolution;
					this.Orientation = this.info.Orientation;
					this.Flip = this.info.Flip;

					this.rgbwCoords = this.info.RgbwCoords;
					this.exifBuffer = this.info.ExifBuffer;
					this.gpsBuffer = this.info.GpsBuffer;
					this.iccProfile = this.info.IccProfile;
					this.iptcBuffer = this.info.IptcBuffer;

					this.ProfileLen = this.info.IccProfileLength;
					this.IptcLen = this.info.IptcLen;
					this.KeywordAdded = 0;

					// do some reality checks on the image type
					if (this.imageFormat == EImageFormatType.Psd
						&& this.info.BitsPerSample == 32)
					{
						this.imageFormat = EImageFormatType.Psd32;
					}

					if (this.imageFormat == EImageFormatType.Tiff
						&& this.info.BitsPerSample == 32)
					{
						this.imageFormat = EImageFormatType.Tif32;
					}
				}
				else
				{
					// When the header cannot be read the format becomes Unknown, which LoadBuffer
					// refuses.
					this.imageFormat = EImageFormatType.Unknown;
				}
			}			
		}

		#region Graphics Operations

		public unsafe Bitmap GetAsBitmap()
		{
			PixelFormat pf = PixelFormat.Format24bppRgb;
			if (SamplesPerPixel == 1)
				pf = PixelFormat.Format8bppIndexed;

			Bitmap bmap = new Bitmap(Width, Height, pf);	
			// One byte per pixel through a grey palette, as the copies below write one byte a sample
			if (SamplesPerPixel == 1)
			{
				ColorPalette palette = bmap.Palette;
				for (int i = 0; i < 256; i++)
					palette.Entries[i] = Color.FromArgb(i, i, i);
				bmap.Palette = palette;
			}

			Rectangle imageBounds = new Rectangle(0, 0, Width, Height);
			BitmapData bmData = bmap.LockBits(imageBounds, ImageLockMode.WriteOnly, pf);

			if (BitsPerSample == 8)
			{
				// Copies no more than the smaller of the two sizes, so a buffer whose stride
				// differs from the bitmap's cannot overrun it.
				Marshal.Copy(ImageBuffer, 0, bmData.Scan0, Math.Min(ImageBuffer.Length, bmData.Stride * bmData.Height)); 
			}
			else if (BitsPerSample == 16) // fill in manually
			{
				byte *scan = (byte *) bmData.Scan0.ToPointer();
				int index;
				int count = Math.Min(bufImage.Length / 2, bmData.Stride * bmData.Height);
				for (index = 0; index < count; index++)
					scan[index] = bufImage[index * 2 + 1];	// Put the higher bits of the 16bits image
			}

			bmap.UnlockBits(bmData);
			return(bmap);
		}

		public Size GetPreviewSize(int maxWidth, int maxHeight)
		{
			int newWidth = maxWidth, newHeight = maxHeight;
			// For example, 6000x4000 into 800x600 gives 800x533, and 4000x6000 gives 400x600. A
			// square image takes the second branch, so its width follows maxHeight.
			float aspectRatio = ((float) Height / (float) Width);
			if (Width > Height)
				newHeight = (int) (aspectRatio * newWidth);
			else
			{
				aspectRatio = 1.0f / aspectRatio;
				newWidth = (int) (aspectRatio * newHeight);
			}

			return(new Size(newWidth, newHeight));
		}

		public PhotoImage GetRawpreviewImage(int maxWidth, int maxHeight, int temperature)
		{
			// We have to do funky things if the raw is sideways
			int rotate = Flip;
			bool isSideWays = ((rotate == 5) || (rotate == 6));

			Size newSize = GetPreviewSize(maxWidth, maxHeight);
			
			// A sideways raw is decoded at the unrotated size, then turned so its final size
			// matches newSize.
			PhotoImage newImg = new PhotoImage(isSideWays ? newSize.Height : newSize.Width, 
				isSideWays ? newSize.Width : newSize.Height, SamplesPerPixel, 8);
			
			newImg.ImageBuffer = GetRawPreviewBuffer(newSize.Width, newSize.Height, temperature, isSideWays);
			
			if (isSideWays)
			{
				newImg.ImageBuffer = InteropWrapper.GetRotatedLdr(newImg, (rotate == 5 ? 270 : 90));
				newImg.Size = new Size(newImg.Height, newImg.Width);
			}
			
			// this is needed for saving (?)
			newImg.Info = this.Info;
			newImg.IccProfile = this.IccProfile;
			newImg.ProfileLen = this.ProfileLen;
			
			return newImg;
		}

		/// <summary>
		/// Decodes the raw file reduced to an 8-bit BGR buffer of width x height, or of height x
		/// width for a sideways raw, which GetRawpreviewImage turns afterwards.
		/// </summary>
		private unsafe byte[] GetRawPreviewBuffer(int width, int height, int temperature, bool isSideWays)
		{
			int[] rrb = new int[41];
			rrb[0] = Width;
			rrb[1] = Height;
			rrb[2] = isSideWays ? height : width;
			rrb[3] = isSideWays ? width : height;
			byte[] buffer = new byte[QuarevelLib.CalcRowStride(rrb[2], SamplesPerPixel) * rrb[3]];

			fixed (int *rrbPtr = &rrb[0])
			fixed (byte *bufferPtr = &buffer[0])
			{
				InteropPM.ReadRawFile(FileName, (int) EDemosaicingQuality.VeryLow, (int) OutputColorSpace, temperature, 
					rrbPtr, bufferPtr);
			}
			return buffer;
		}

 		public unsafe Bitmap GetPreview(int maxWidth, int maxHeight, int temperature)
		{
			Bitmap previewBmap = null;
 
			// get preview size
			Size newSize = GetPreviewSize(maxWidth, maxHeight);
			
			float scaleFactor = (float) Width / (float) newSize.Width;
			previewBmap = new Bitmap(newSize.Width, newSize.Height, PixelFormat.Format24bppRgb);

			BitmapData previewData = previewBmap.LockBits(new Rectangle(new Point(0, 0), 
				previewBmap.Size), ImageLockMode.ReadWrite, previewBmap.PixelFormat);

			if (IsLdr)
			{
				bool hadNoBuffer = !this.HasBuffer;
				int globSave = -1;
				// GlobalIndex is cleared so LoadBuffer fills the managed buffer that ZoomImage
				// reads. It is restored once the temporary buffer is freed.
				if (hadNoBuffer)
				{
					globSave = GlobalIndex;
					this.GlobalIndex = -1;
					this.LoadBuffer();
				}
			
				fixed (byte *src = &ImageBuffer[0])
				{
					InteropPM.ZoomImage(scaleFactor, Width, Height, RowStride,
						newSize.Width, newSize.Height, previewData.Stride, SamplesPerPixel, 
						BitsPerSample, src, previewData.Scan0);
				}
 
				if (hadNoBuffer)
				{
					// The preview keeps only the small bitmap. Freeing the full buffer leaves the
					// object in the state it was in before this call.
					this.RemoveBuffer();   // don't need the big version anymore
					this.GlobalIndex = globSave;
				}
				
				
			}
			else // HDR and RAW
			{
				if (IsRaw)
				{
					int[] rrb = new int[41];
					rrb[0] = Width;
					rrb[1] = Height;
					rrb[2] = newSize.Width;
					rrb[3] = newSize.Height;
					rrb[4] = rrb[5] = rrb[6] = rrb[7] = rrb[8] = 0;

					fixed(int *rrbptr = &rrb[0])
					{
						InteropPM.ReadRawFile(FileName, (int) EDemosaicingQuality.VeryLow, (int) EColorProfile.sRgb, temperature, 
							rrbptr, previewData.Scan0);
					}
				}
				else if (IsHdr) // use Rgbe
				{
					bool hadNoBuffer = !this.HasBuffer;
					if (hadNoBuffer) 
						this.LoadBuffer();
					// Receives an 8-bit rendering of the Rgbe data, which is why the zoom below is
					// told 8 bits per sample.
					byte[] smallRgbe = new byte[Height * RowStride * spp];
					fixed (byte *imgPtr = &ImageBuffer[0], smallPtr = &smallRgbe[0])
					{
						InteropPM.ReproduceRgbe(Width, 
							Height, 
							RowStride, 
							this.PixelAverage, 
							imgPtr, 
							smallPtr);
						InteropPM.ZoomImage(scaleFactor, Width, Height, RowStride,
							newSize.Width, newSize.Height, previewData.Stride, SamplesPerPixel, 
							8, smallPtr, previewData.Scan0);
					}

					if (hadNoBuffer) 
						this.RemoveBuffer();
				}
			}

			previewBmap.UnlockBits(previewData);

			return(previewBmap);
		}

		public Bitmap GetPreview(int maxWidth, int maxHeight)
		{
			return(GetPreview(maxWidth, maxHeight, RegistryAccess.DefaultWhiteBalance));
		}
		#endregion

		public unsafe PhotoImage GetThumbnailImage()
		{
			PhotoImage ret = null;
			byte[] thumbBufImage = null;

			// Slots 16 and 17 of the EXIF buffer hold the embedded thumbnail's file offset and
			// byte size. A buffer of 17 entries or fewer has no thumbnail data.
			if (this.info != null && this.info.ExifBuffer != null && 
				this.info.ExifBuffer.Length > QuarevelConstants.IndexExifThumbOffset 
				&& this.info.ExifBuffer.Length > QuarevelConstants.IndexExifThumbLength)
			{
				int thumbOffset			= this.info.ExifBuffer[QuarevelConstants.IndexExifThumbOffset];
				int thumbSize			= this.info.ExifBuffer[QuarevelConstants.IndexExifThumbLength];
				// Sizes of 32 bytes or less, or 3,000,000 bytes or more, are skipped, so a bad
				// size in the tag never drives the allocation below.
				if (thumbOffset						 > 0  && 
					thumbSize						>  32 && 
					thumbSize						<  3000000)
				{
					byte[] thumbTempBuffer	= new byte[thumbSize];
					FileStream ifs			= null;
					
					try
					{
						ifs = new FileStream(this.FileName, FileMode.Open, FileAccess.Read);
						ifs.Seek(thumbOffset, SeekOrigin.Begin);
							
						int w = 0; int h = 0;
						if (ifs.Read(thumbTempBuffer, 0, thumbSize) == thumbSize)
							if (thumbTempBuffer[0] == 0xFF 
								&& thumbTempBuffer[1] == 0xD8
								&& thumbTempBuffer[(thumbSize - 2)] == 0xFF
								&& thumbTempBuffer[(thumbSize - 1)] == 0xD9)
							fixed (byte *fixedPtr = &thumbTempBuffer[0])
							{
								// The first call only reports the thumbnail's width and height so
								// the buffer can be sized. The second call decodes into it.
								int len = InteropPM.ReadJpgThumbnail(fixedPtr, thumbSize, 1, ref w, 
									ref h, 0, null);
								if (len > 0)
								{
									int stride = QuarevelLib.CalcRowStride(w, 3);
									thumbBufImage = InteropWrapper.AllocateImageBuffer(false, w, h, stride, 
										3, 1);

									fixed (byte *imgPtr = &thumbBufImage[0])
									{
										// get the thumbnail data (format must be RGB)
										len = InteropPM.ReadJpgThumbnail(fixedPtr, thumbSize, 0, ref 
											w, ref h, stride, imgPtr);
									}

									if (len > 0)
									{
										// Construct the return Image 
										ret = new PhotoImage(w, h, 3,
											8,
											EImageFormatType.Jpeg,
											EPhotoImageType.Normal);

										ret.ImageBuffer = thumbBufImage;
									}
								}
							}
					}
					finally
					{
						if (ifs != null)
							ifs.Close();
					}
					
				}
			}
			return(ret);

		}

		public unsafe byte[] GetProfileTransformedBuffer(string profileName)
		{
			// If we do not have a valid profile name or buffer change nothing.
			byte[] destBuffer = this.ImageBuffer;

			// The transform writes into ImageBuffer itself, and the array returned is that same
			// buffer, changed or not. Only three-channel images are handled.
			if (this.ProfileLen <= 0 ||
				this.iccProfile == null ||
				this.SamplesPerPixel != 3 ||
				! MiscUtils.StringIsSet(profileName))
					return(destBuffer);

			// Set Error
			InteropPM.Cms.ErrorAction(2);

			// SrcProfile
			int srcHandler;
			fixed (byte *srcPtr = &this.IccProfile[0])
			{
				srcHandler = InteropPM.Cms.OpenProfileFromMem(srcPtr, this.ProfileLen);
			}
			if (srcHandler <= 0)
			{
				return(destBuffer);
			}

			// DestProfile
			int destHandler = InteropPM.Cms.OpenProfileFromFile(profileName, "r");
			if (destHandler <= 0)
			{
				InteropPM.Cms.CloseProfile(srcHandler);
				return(destBuffer);
			}

			// CreateTransform
			int cmsHandler = InteropPM.Cms.CreateTransform(srcHandler, 263193, 
				destHandler, 263193, 0, 0);
			if (cmsHandler <= 0)
			{
				InteropPM.Cms.CloseProfile(srcHandler);
				InteropPM.Cms.CloseProfile(destHandler);
				return(destBuffer);
			}

			// Convert image
			fixed (byte *inputPtr = &this.ImageBuffer[0])
			{
				fixed (byte *outputPtr = &this.ImageBuffer[0])
				{
					int index = 0;
					// Rows are transformed one at a time because each row is padded to RowStride
					// bytes while only Width pixels are converted.
					for (int i = 0; i < this.Height; i++)
					{
						InteropPM.Cms.DoTransform(cmsHandler, inputPtr + index, 
							outputPtr + index, this.Width);

						index += this.RowStride;
					}
				}

			}
			InteropPM.Cms.DeleteTransform(cmsHandler);
			InteropPM.Cms.CloseProfile(srcHandler);
			InteropPM.Cms.CloseProfile(destHandler);
			return(destBuffer);
		}

		public byte[] GetProfileTransformedBuffer()
		{
			return(this.GetProfileTransformedBuffer(QuarevelLib.GetDefaultDisplayProfileName()));
		}

		public void RemoveBuffer()
		{
			if (bufImage != null)
			{
				// Only the generation the buffer lived in is collected, so large images are
				// released without a full collection.
				int gen = GC.GetGeneration(this.bufImage);
				bufImage = null;
				GC.Collect(gen);
			}
		}

		public void Dispose()
		{
			if (this.HasBuffer)
				this.RemoveBuffer();
			if (info != null) info.Dispose();
			
			exifBuffer = null;
 			rgbwCoords = null;
			iptcBuffer = null;
			gpsBuffer = null;
 			iccProfile = null;
			histogram = null;
			// Collect, wait for finalizers, then collect again, so memory freed by finalizers
			// (including info's) is reclaimed before returning.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		public Color GetPixel(int x, int y)
		{
			if (x < Width && y < Height)
			{
				// Three bytes are read as B, G, R, the order of an 8-bit buffer, so this suits
				// three-channel 8-bit images. Out-of-range x or y give black.
				int index = y * RowStride + x * SamplesPerPixel;
				return(Color.FromArgb(ImageBuffer[index + 2], 
									  ImageBuffer[index + 1], 
								      ImageBuffer[index]));
			}

			return(Color.Black);
		}

		public override string ToString()
		{
			// Return the path name as the ToString method should always represent
			// a unique image.
			return(ShortFileName);
		}

		public void ResizeQuickly(Size newSize)
		{
			// Zoom Factor
			if (newSize.Width < 1) return;

			float zoomFactor = (float) Width / (float) newSize.Width; 

			byte[] newImg = InteropWrapper.GetZoomedImage(zoomFactor, Width, Height, RowStride, 
				newSize.Width, newSize.Height, 
				QuarevelLib.CalcRowStride(newSize.Width, SamplesPerPixel), 
				SamplesPerPixel, BitsPerSample, ImageBuffer);

			RemoveBuffer();
			this.ImageBuffer = newImg;
			this.Size = newSize;
		}

		/// <summary>
		/// Resize the PhotoImage. Uses Zoom function.
		/// </summary>
		/// <param name="newSize"><see cref="Size"/></param>
		public unsafe void Resize(Size newSize, bool directlyFromFile)
		{
			// We will copy our old buffer to the new one.
			byte[] oldBuffer = this.ImageBuffer;
            
			byte[] zoomedImageBuffer = null;

			MiscUtils.TraceMsg("rr.1 {0} {1}", newSize, directlyFromFile);
			// Reading from the file only applies to HDR images whose file still exists. Otherwise
			// the buffer must be loaded first.
			bool useFileToResize = 
				(
				directlyFromFile 
				&& this.photoFileName != null 
				&& File.Exists(this.photoFileName) 
				&& this.IsHdr
				);

			MiscUtils.TraceMsg("rr.2 {0} {1}", this.HasBuffer, useFileToResize);
			if (! this.HasBuffer && ! useFileToResize)
			{
				this.LoadBuffer();
			}

			MiscUtils.TraceMsg("rr.3");
			if (this.IsLdr)
			{
				MiscUtils.TraceMsg("rr.31");
				zoomedImageBuffer = InteropWrapper.GetResizedImage(this, newSize.Width, newSize.Height);
			}

		    else if (this.IsHdr)
		    {
				// Allocate the image buffer to hold the thumbnail.
				MiscUtils.TraceMsg("rr.4");
				// Rgbe stores 4 bytes per pixel with no row padding.
				zoomedImageBuffer = new byte[(newSize.Width * newSize.Height * 4)];
				MiscUtils.TraceMsg("rr.5");
				fixed (byte *zoomedImagePtr = &zoomedImageBuffer[0])
				{
					MiscUtils.TraceMsg("rr.6 {0}", this.photoFileName);
					MiscUtils.TraceMsg(this.GetDebugDump());
					// Read HDR stuff from the file, if it is possible. 
					// Else try to get as much as we can from the buffer ...
					if (this.photoFileName != null && File.Exists(this.photoFileName))
					{
						InteropPM.Read_Preview_RGBE(Width, Height, 
							newSize.Width, newSize.Height, 
							this.photoFileName, zoomedImagePtr);
					}
					else
					{
						MiscUtils.TraceMsg("rr.7");
						fixed (byte *imgPtr = &this.ImageBuffer[0])
						{
							InteropPM.Extract_Preview(0, Width, Height, 
								SamplesPerPixel, RowStride, 
								QuarevelLib.CalcRowStride(newSize.Width, 
										SamplesPerPixel), 
								newSize.Width, newSize.Height, 
								imgPtr, zoomedImagePtr);
						}
					}
					MiscUtils.TraceMsg(this.GetDebugDump());
				}
				
			}

			// Set the size.
			MiscUtils.TraceMsg("rr.8");
			// The size must be set before the buffer so RowStride matches the new buffer.
			this.Size = newSize;

			// Set new buffer
	
			MiscUtils.TraceMsg("rr.9");
			this.ImageBuffer = zoomedImageBuffer;
			MiscUtils.TraceMsg("rr.10");
			if (oldBuffer != null)
			{
				MiscUtils.TraceMsg("rr.11");
                int age = GC.GetGeneration(oldBuffer);
				MiscUtils.TraceMsg("rr.12");
				oldBuffer = null;
				MiscUtils.TraceMsg("rr.13");
                GC.Collect(age);
			}
		}

		/// <summary>
		/// Resize the PhotoImage. Uses Zoom function.
		/// </summary>
		/// <param name="newSize"><see cref="Size"/></param>
		public void Resize(Size newSize)
		{
			Resize(newSize, true);
		}

		public unsafe void ReduceBitDepth(bool isBatch, int newBps)
		{
			if (bps != 16 || newBps != 8)
				throw new Exception("Invalid usage for ReduceBitDepth");

			int destSize = (isBatch ? this.w * spp : this.RowStride);
			// Each image's slot in the global buffer is sized for 16-bit samples, so the 8-bit
			// copy sits at half that offset. Source and destination start at the same byte: the
			// short pointer advances two bytes per step, so adding half the byte offset lands on
			// it.
			int globIndexInBytes = this.GlobalIndex*this.GetImageBufferSize(isBatch)/2;
			int i, j, srcIndex, destIndex=0;

			// Without a global slot the image's own buffer is reduced; a one-byte dummy array
			// gives the fixed statement something to pin otherwise.
			fixed (byte* imgPtr = &((GlobalIndex >= 0) ? new byte[1] : bufImage)[0])
			{
				byte* destPtr = imgPtr;
				ushort *srcPtr = (ushort*) imgPtr;
				if (GlobalIndex >= 0)
				{
					destPtr = (byte *) this.GlobalImageBuffer + globIndexInBytes;
					srcPtr = (ushort*) ((short*) this.GlobalImageBuffer + (globIndexInBytes >> 1));
				}
				
				// The reduction runs in place. The destination moves one byte per sample while the
				// source moves two, so a write never overtakes a sample not yet read. For example,
				// with w=4000 and spp=3, each row holds 12000 samples: 24000 bytes read and 12000
				// written.
				for (i = 0; i < this.h; i++)
				{
					srcIndex = i * destSize;
					for (j = 0; j < this.w * spp; j++)
					{
						// Only the high byte survives, so 0xABCD becomes 0xAB and the low 8 bits are
						// dropped.
						destPtr[destIndex] = (byte) (srcPtr[srcIndex] >> 8); // extract MSByte
						srcIndex++;
						destIndex++;
					}
				}
			}
			
			// Updated last, so BytesPerPixel and RowStride-based sizes still describe 16-bit data
			// while the loop runs.
			bps = newBps;
		}

		public void Rescale(Size maxSize)
		{
			int newWidth, newHeight;
			// For example, 6000x4000 within 800x800 gives 800x533, and 4000x6000 gives 533x800.
			float aspectRatio = (float) this.Width / (float) this.Height;
			if (aspectRatio >= 1f) // we either are wider or square
			{
				newWidth = maxSize.Width;
				newHeight = (int) (newWidth / aspectRatio); // integer roundoff will adjust it by a pixel at most

			}
			else
			{
				newHeight = maxSize.Height;
				newWidth = (int) (newHeight * aspectRatio);
			}

			this.Resize(new Size(newWidth, newHeight));
		}
		#endregion

		#region Advanced Functions for Cover Pages

		public unsafe void SetContrastBrightness(float contrast, int brightness)
		{
			fixed (byte *imgPtr = &ImageBuffer[0])
			{
				int res = InteropPM.ContrastBrightness(contrast, brightness, BitsPerSample,
					Width, Height, RowStride, SamplesPerPixel, imgPtr);
			}
		}

		public unsafe void Qwertyuiop()
		{

			 int res = InteropPM.Asdfghjkl(
				RegistryAccess.RegistrationUserID, 
				RegistryAccess.RegistrationKey);
 
			 if (res < 3)
			 {
				fixed (byte *imgPtr = &this.ImageBuffer[0])
				{
					res = InteropPM.pmgj(Width, Height, RowStride, SamplesPerPixel, BitsPerSample,
						RegistryAccess.MainApplicationPath + @"\pm.dat", 
						imgPtr);
 
					if (res < 0)
						InteropPM.procf(w, h, RowStride, SamplesPerPixel, BitsPerSample, imgPtr);
				}
			 }
		}

		#endregion
		
		#region Tests
		public string GetDebugDump()
		{
			StringBuilder sb = new StringBuilder("");
			sb.AppendFormat("***Begin Dump of image {0}\r\n", this.ToString());
			sb.AppendFormat("Width={0}({1})\r\n", Width, w);
			sb.AppendFormat("Height={0}({1})\r\n", Height, h);
			sb.AppendFormat("BPS={0}({1})\r\n", BitsPerSample, bps);
			sb.AppendFormat("SPP={0}({1})\r\n", SamplesPerPixel, spp);
			sb.AppendFormat("Stride={0}\r\n", RowStride, w);
			
			if (this.HasBuffer)
				sb.AppendFormat("Buff({0})={1}\r\n", ImageBuffer.Length, 
					MiscUtils.DumpArrayRange(this.ImageBuffer,0,10));
			else
				sb.Append("---No buffer\r\n");
			
			if (ExifBuffer != null)
				sb.AppendFormat("Exif({0})={1}\r\n", ExifBuffer.Length, 
					MiscUtils.DumpArrayRange(this.ExifBuffer,0,10));
			else
				sb.Append("---No Exif buffer\r\n");

			if (IccProfile != null)
				sb.AppendFormat("IccProfile({0}({2}))={1}\r\n", IccProfile.Length, 
					MiscUtils.DumpArrayRange(this.IccProfile,0,10), profileLen);
			else
				sb.Append("---No IccProfile\r\n");

			if (Histogram != null)
				sb.AppendFormat("Histogram({0})={1}\r\n", Histogram.Length, 
					MiscUtils.DumpArrayRange(this.Histogram,0,10));
			else
				sb.Append("---No Histogram\r\n");

			if (info == null)
			   sb.Append("!!!Info is null\r\n");

			sb.AppendFormat("***End Dump of image {0}\r\n", this.ToString());
			return(sb.ToString());
		}
		#endregion

		#region Quarevel Raw Denoise and CA removal

		public void ReduceCA(int realBps)
		{
			// 32-bit rows are packed at 4 bytes per pixel, with no padding to RowStride.
			int array_size = this.RowStride * this.BytesPerPixel;

			if (realBps == 32)
				array_size = this.w * 4;

			InteropWrapper.CorrectCA(this.w, this.h, array_size, realBps, this.bufImage);
		}

		public void ReduceCA()
		{
			this.ReduceCA(this.bps);
		}

		public void ReduceNoise(int denoisingType)
		{
			int retCode = InteropWrapper.Denoise(denoisingType, this.w, this.h, 
				0, 3, 32, this.bufImage);  // denoisingLevel always 0 for now
		}

		public void ReduceNoise()
		{
			this.ReduceNoise(0);
		}
		#endregion

		public bool CompareImages(PhotoImage img)
		{
			// Images match only with equal depth, channels, size and byte-for-byte content. A
			// missing buffer on either side gives false.
			if (img != null && img.HasBuffer && this.HasBuffer && this.ImageBuffer.Length == img.ImageBuffer.Length &&
				this.bps == img.bps && this.spp == img.spp && 
				this.Width == img.Width && this.Height == img.Height)
			{
				for (int i = 0; i < this.ImageBuffer.Length; i++)
					if (this.ImageBuffer[i] != img.ImageBuffer[i])
						return(false);

				return(true);
			}

			return(false);
		}
	}
}
