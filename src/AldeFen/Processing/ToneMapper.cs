/*
 * Turns a loaded HDR photo into an 8-bit image for previews or a 16-bit one otherwise, using
 * either ToneCompressor or DetailsEnhancer as picked by Method, an int in the property table. The
 * result is wrapped in a new PhotoImage with the input's metadata, a "_tonemapped" name and the
 * current settings parameters. The method-taking constructors turn off loading and alignment,
 * PercentileWhitePoint can trigger a DetailsEnhancer run on demand, and PostProcess calls
 * Qwertyuiop only for DetailsEnhancer output.
 */
using System;

using Quarevel.Misc;
using Quarevel.Utils;
using AldeFen.Processing.Settings;

namespace AldeFen.Processing
{
	/// <summary>
	/// ToneMapper
	/// </summary>
	public partial class ToneMapper : PhotoProcessor
	{
		#region Private Members
		private float[] pixDim = null;

		private float exponentDef = 0.0f;
		private bool firstTime = true;
		private int[] dimensions = null;
		private int[] histo = null;
		private bool percentileWhitePointCalculated = false;
		private byte[] basePreviewInputBuffer = null;
		private int basePreviewWidth = 0;
		private int basePreviewHeight = 0;
		private float percentileWhitePoint = 0.0f;
       	private DateTime stt;
       	private TimeSpan elapsedTMS, elapsedTM1, elapsedTM2, elapsedTM3;
		private bool threadOptimize = false;

		#endregion Private Members

		#region Public Members
       	public TimeSpan ElapsedTMS { get { return elapsedTMS; } }
		public TimeSpan ElapsedTM1 { get { return elapsedTM1; } }
		public TimeSpan ElapsedTM2 { get { return elapsedTM2; } }
		public TimeSpan ElapsedTM3 { get { return elapsedTM3; } }
		public bool ThreadOptimize
		{
			set { threadOptimize = value; }
			get { return threadOptimize; }
		}
		public int[] Histogram
		{
			get { return histo; }
		}
		public byte[] BasePreviewInputBuffer
		{
			get { return basePreviewInputBuffer; }
			set { basePreviewInputBuffer = value; }
		}
		public int BasePreviewWidth
		{
			get { return basePreviewWidth; }
			set { basePreviewWidth = value; }
		}
		public int BasePreviewHeight
		{
			get { return basePreviewHeight; }
			set { basePreviewHeight = value; }
		}
		public EToneMappingMethod Method
		{
			get { return (EToneMappingMethod) GetPropertyInt("Method"); }
			set { this["Method"] = (int) value; }
		}
		/// <summary>
		/// When the calculated flag is clear the getter runs DetailsEnhancer first, so reading it
		/// can cost a full tone-mapping pass.
		/// </summary>
		public float PercentileWhitePoint
		{
			get
			{
				if (!percentileWhitePointCalculated)
					DetailsEnhancer();
				return percentileWhitePoint;
			}
		}
		protected string ToneMappingMessage
		{
			get { return String.Format(LocalText.TextToneMappingProcessingStatus,
				LocalText.GetMethodName(Method)); }
		}
		EHdrDocumentType DocumentType
		{
			get { return InputPhoto.DocumentType; }
		}
		public ToneMappingSettings CurrentSettings
		{
			get { return (ToneMappingSettings)settings; }
		}
		protected override string FileSuffix
		{
			get { return "_tonemapped"; }
		}
		#endregion Public Members

		#region Constructors and Initialization

		public ToneMapper(EHdrDocumentType docType)
		{
			Name = "ToneMapper";
			
			threadOptimize = false;

			settings = new ToneMappingSettings();
			((ToneMappingSettings)settings).DocumentType = docType;
		} // ctor
		public ToneMapper():
			this(EHdrDocumentType.Hdr)
		{
		} // ctor
		/// <summary>
		/// Builds settings for docType, then sets the method and turns off batch loading, image
		/// loading and alignment.
		/// </summary>
		public ToneMapper(EToneMappingMethod method, EHdrDocumentType docType):
			this(docType)
		{
			Method = method;
			
			loadAsBatch = false;
			doLoadImages = false;
			AlignImages = false;
			
		} // ctor
		public ToneMapper(EToneMappingMethod method):
			this(method, EHdrDocumentType.Hdr)
		{
		} // ctor
		#endregion Constructors and Initialization

		#region Process
		protected override void ProcessPhoto()
		{
			byte[] resultDataBuffer = null;

			// ToneMap Preview image
			bpsOut = 8;
			if (!isPreview)
				bpsOut = 16; // 16 bits otherwise

			// No default branch: any other method leaves the result null and OutputPhoto
			// unchanged.
			switch (Method)
			{
                case EToneMappingMethod.ToneCompressor:
					resultDataBuffer = ToneCompressor();
					break;
				case EToneMappingMethod.DetailsEnhancer:
                    MiscUtils.TraceEnvironment();
					resultDataBuffer = DetailsEnhancer();
                    MiscUtils.TraceEnvironment();
                    break;
			}

			if (resultDataBuffer != null)
			{
				// Set up result data
				PhotoImage result = new PhotoImage(w, h, spp, bpsOut);
				
				// The name comes from the base processor's fileName with the suffix added.
				result.FileName = FileUtils.AddSuffixTofile(fileName,
					FileSuffix);
				result.ProfileLen = profileLen;
				result.IptcLen = ipctLen;
				result.KeywordAdded = 0;
				result.DPI = dpi;
				result.Orientation = orientation;
				result.IccProfile = profileBuffer;
				result.IptcBuffer = iptcBuffer;
				result.ExifBuffer = exifBuffer;
				result.GpsBuffer = gpsBuffer;
				// The parameters in effect are stored on the result alongside the pixels.
				result.ToneMappingSettings = CurrentSettings.GetParams();

				result.ImageBuffer = resultDataBuffer;
				OutputPhoto = result;
			}
		}

        public void LoadXmpParams(string xmpFileName)
        {
            CurrentSettings.LoadXmpParams(xmpFileName);
        }

		/// <summary>
		/// Array.Copy boxes each int into the object array that the settings take.
		/// </summary>
		private void SetParams(int[] tmParams)
		{
			Object[] prms = new Object[tmParams.Length];
			Array.Copy(tmParams, prms, tmParams.Length);
			CurrentSettings.SetParams(prms);
		}

		private float[] GetParams()
		{
			return CurrentSettings.GetParams();
		}

		protected override void PostProcess()
		{
			base.PostProcess();
			// Runs after base.PostProcess and only for DetailsEnhancer output.
			if (Method == EToneMappingMethod.DetailsEnhancer)
                OutputPhoto.Qwertyuiop();

		}
        public override void Dispose()
        {
			// Drops the histogram before the base disposal.
			histo = null;
            base.Dispose();
        }
		#endregion Process
	}
} // Namespace AldeFen.Processing
