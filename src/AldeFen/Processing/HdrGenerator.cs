/*
 * Builds a 32-bit HDR image from a set of bracketed exposures held in one shared native buffer.
 * The constructor turns on alignment, threaded loading and the shared buffer; PreLoading swaps in
 * the output color profile when raws are present, and LoadImageBuffer decodes raw inputs itself.
 * ProcessPhoto must compute the exposure deltas before the response curve, since curve recovery
 * reads them, then merges everything into a four-bytes-per-pixel buffer with or without
 * moving-object handling. Optional chromatic aberration and noise stages follow, and the merge
 * statistics and input metadata are copied onto the result.
 */
using System;
using System.Drawing;

using Quarevel.Misc;
using Quarevel.Utils;
using AldeFen.Processing.Settings;

namespace AldeFen.Processing
{
	/// <summary>
	/// HdrGenerator
	/// </summary>
	public class HdrGenerator : PhotoProcessor
	{
		#region Private Members
		/// <summary>
		/// Set only when curve recovery returns zero; UsedToneCurve reports its inverse.
		/// </summary>
		private bool noToneCurve = false;
		private Single[] deltaT;
		private Single[] curve;

		#endregion Private Members

		#region Public Members
	    public bool Is16Bits
	    {
	        get
	        {
				bool is16Bits = false;
				// True as soon as any input has 16 bits per sample; null or empty inputs give
				// false.
				if (InputPhotos != null && InputPhotos.Length > 0)
				{
					foreach (PhotoImage image in InputPhotos)
						if (image.BitsPerSample == 16)
							is16Bits = true;
				}
				return is16Bits;
	        }
	    }
	    public HdrSettings CurrentSettings
		{
			get { return settings as HdrSettings; }
		}
        public bool UsedToneCurve
	    {
            get { return ! noToneCurve; }
	    }
        public ECurveType CurveType
        {
            get { return (ECurveType)GetPropertyInt("CurveType"); }
            set { this["CurveType"] = (int)value; }
        }
        /// <summary>
        /// Shares the "CurveType" key with CurveType, so SetCurve writing 1 here also changes what
        /// CurveType returns.
        /// </summary>
        public int CurveTypeInt
        {
            get { return GetPropertyInt("CurveType"); }
            set { this["CurveType"] = value; }
        }
        public EGhostingType GhostingType
		{
			get { return (EGhostingType)GetPropertyInt("Ghosting"); }
			set { this["Ghosting"] = (int)value; }
		}
		public EGhostingDetection GhostingDetection
		{
			get { return (EGhostingDetection)GetPropertyInt("GhostingDetection"); }
			set { this["GhostingDetection"] = (int)value; }
		}
		public int ColorTemperature
		{
			get { return GetPropertyInt("ColorTemperature"); }
			set { this["ColorTemperature"] = value; }
		}
		
		#endregion Public Members

		#region Constructors and Initialization
		public HdrGenerator()
		{
			Name = "HdrGenerator";
			settings = new HdrSettings();
			AlignImages = true;
            CurveType = ECurveType.FromColorProfile;
			useGlobalBuffer = true;
			LoadThreaded = true;
		}
		/// <summary>
		/// Returns None as soon as any image lacks an EXIF buffer, and Same when any pair agrees at
		/// entries 0, 1, 2, 3 and 5 (entry 4 is not compared); otherwise Standard. With one image
		/// that has a buffer, or with no images, there is no pair and the answer is Standard.
		/// </summary>
		public EExposureInfo ExifMissing()
		{
			for (int i = 0; i < NbImages; i++)
			{
				int[] buf1 = InputPhotos[i].ExifBuffer;
				if (buf1 == null)
					return (EExposureInfo.None);

                for (int j = i + 1; j < NbImages; j++)
                {
					int[] buf2 = InputPhotos[j].ExifBuffer;
					if (buf2 == null)
						return (EExposureInfo.None);

					if (buf1[0] == buf2[0] && buf1[1] == buf2[1]
						&& buf1[2] == buf2[2] && buf1[3] == buf2[3]
						&& buf1[5] == buf2[5])
						return (EExposureInfo.Same);
				}
			}
			return (EExposureInfo.Standard);
		}
		private void SetDelta()
		{
			deltaT = GetDelta();
		}
		private void SetCurve()
		{
			// One float per input level, 256 for 8-bit and 65536 for 16-bit input; in both
			// branches below the first entry is overwritten with a single number.
			curve = new Single[1 << bpsIn];
            if (CurveType == ECurveType.Recovered)
			{
				// The native call fills the curve from the images and the deltaT set just before,
				// and returns a whole number that is stored scaled by 1/1000.
				int delta = InteropWrapper.CalculateCurve(NbImages, w, h, bpsIn,
					spp, deltaT, imagesBuffer, curve);
				// A zero return marks the curve as unused and substitutes 2200, so curve[0]
				// becomes 2.2.
				if (delta == 0)
				{
					noToneCurve = true;
					delta = 2200;
				}
				curve[0] = delta / 1000f;
			}
			else if (CurveType == ECurveType.FromColorProfile && profileLen > 0 && profileBuffer != null)
			{
				float[] profGamma = new float[1];
				int foundTRC = InteropWrapper.TrcFromProfile(profileBuffer,
					profileLen, profGamma);
				// The profile value is used only when a curve was found and it lies strictly
				// between 0.99 and 2.9; otherwise the curve stays zero and CurveType is left
				// unchanged.
				if (foundTRC > 0 && profGamma[0] > 0.99 && profGamma[0] < 2.9) {
					curve[0] = profGamma[0];		//Overide curve with profile TRC
					CurveTypeInt = 1;			 //Curves to apply
				}
			}
		}
		protected override void LoadImageBuffer(int imageIndex)
		{
			PhotoImage photo = InputPhotos[imageIndex];
			if (photo.IsRaw)
			{
				// Raw inputs get InfoBuffer entries 4 to 8 cleared and the generator's color space
				// and temperature applied before decoding; other formats load through the base
				// class.
				photo.Info.InfoBuffer[5] = photo.Info.InfoBuffer[6] =
					photo.Info.InfoBuffer[7] = photo.Info.InfoBuffer[8] = photo.Info.InfoBuffer[4] = 0;
				photo.OutputColorSpace = OutputColorSpace;
				photo.ColorTemperature = ColorTemperature;
				photo.ImageBuffer = photo.GetRawBuffer();
				bytesUnAligned = false;
			}
			else
				base.LoadImageBuffer(imageIndex);
		}
		protected override void PreLoading()
		{
			base.PreLoading ();
			SetProfile ();
		}
		private void SetProfile()
		{
			// Only raw inputs replace the profile, and only when the library returns a non-empty
			// buffer for OutputColorSpace.
			if (HasRaws)
			{
				byte[] prBuffer = QuarevelLib.GetColorProfileBuffer(OutputColorSpace);
				if (prBuffer != null && prBuffer.Length > 0)
				{
					profileBuffer = prBuffer;
					profileLen = prBuffer.Length;
				}
			}
		}
		protected override void InitProcess()
		{
			base.InitProcess ();
			// Adds one progress step per optional stage enabled, so the CA and noise steps fit
			// inside NumSteps.
			numSteps += CurrentSettings.ReduceNoise ? 1 : 0;
			numSteps += CurrentSettings.ReduceChromaticAberrations ? 1 : 0;

		}
		#endregion Constructors and Initialization

		#region Process
        protected override void ProcessPhoto()
		{
			// Counting resumes after one step per loaded image, one more, and the alignment steps.
			int stepNo = NbImages + 1 + AlignSteps;
			
			// While preprocessing handled errors like deghosting
			SetDelta();
			
			// Still have to process some images for Ghosting identification 
			// and for generating a tone curve
			MiscUtils.TraceMsg("({0}) Setting delta", Name);
            MiscUtils.TraceMsg("({0}) Setting curve", Name);

            SetCurve();
			// Step4: Expand to HDR
			float[] stats = new float[] { 0, 0, 0 }; // pix Min, pix Max, pix Average
			ProgressMeter.SetProgress(LocalText.TextTxtCombiHdr, ++stepNo, NumSteps);
			
			int ghostThresh = (int)GhostingDetection;
			// Ripples mode is told apart by adding 10 to the detection level; the first byte of
			// the HDR buffer then records the level without that offset.
			if (GhostingType == EGhostingType.Ripples)
				ghostThresh += 10;
            // Four bytes per pixel, sized from w and h alone; spp does not enter the size.
            byte[] hdrDataBuffer = new byte[ w * h * 4];
            //* 4 is a 32 bit per sample HDR... one Ghostflag byte per pixel 
			if (ghostThresh > 10)
				hdrDataBuffer[0]=(byte) (ghostThresh - 10);			//first byte of Hdr is set to ghostThresh used
			
            MiscUtils.TraceMsg("({0}) About to generate HDR", Name);

            if (GhostingType == EGhostingType.Moving)
            {
                MiscUtils.TraceMsg("({0}) Generating HDR ghosted", Name);
                
                // The moving-object call receives detection levels 1 and 2 swapped; other levels
                // pass through as they are.
                if(ghostThresh==1)
                    ghostThresh = 2;
                else if(ghostThresh==2)
                 ghostThresh =1;
                
                InteropWrapper.GenerateHdrGhosted(loadImage ? 1 : 0, ghostThresh, NbImages, w, h, spp, bpsIn,
                CurveTypeInt, curve, 1.0f,
                deltaT, imagesBuffer, stats, hdrDataBuffer);
            }
            else
            {
                // Every type other than Moving, Ripples included, takes this path, which receives
                // no threshold.
                InteropWrapper.GenerateHdr(loadImage ? 1 : 0, NbImages, w, h, spp, bpsIn,
                CurveTypeInt, curve, 1.0f,
                deltaT, imagesBuffer, stats, hdrDataBuffer);
               
            }
            MiscUtils.TraceMsg("({0}) Creating results HDR image", Name);
            // Created with three samples and the input depth; BitsPerSample is set to 32 further
            // down, once the buffer is final.
            PhotoImage resultHdr = new PhotoImage(w, h, 3, bpsIn,
                EImageFormatType.Hdr, EPhotoImageType.Normal);
            
            resultHdr.ImageBuffer = hdrDataBuffer;

			// The turn comes from the input photo's flip value: 5 gives 270, 6 gives 90, and the
			// size is swapped to match.
			if (InputPhoto.IsRaw)
				if (InputPhoto.Flip == 5 || InputPhoto.Flip == 6)
				{
					resultHdr.ImageBuffer = InteropWrapper.GetRotatedHdr(resultHdr,
						(InputPhoto.Flip == 5) ? 270 : 90);
					resultHdr.Size = new Size(resultHdr.Height, resultHdr.Width);
				}

            if (CurrentSettings.ReduceChromaticAberrations)
			{
                MiscUtils.TraceMsg("({0}) Removing CA", Name);
                    
                // The source exposures are released before each optional stage; when both stages
                // run this is called twice.
                DisposeImagesBuffer();
				ProgressMeter.SetProgress(LocalText.TextTxtReduceCA, ++stepNo, NumSteps);
    			resultHdr.ReduceCA(32);
			}

			if (CurrentSettings.ReduceNoise)
			{
                MiscUtils.TraceMsg("({0}) Reducing noise", Name);
                    
				DisposeImagesBuffer();
				ProgressMeter.SetProgress(LocalText.TextTxtReduceNoise, ++stepNo, NumSteps);
                resultHdr.ReduceNoise(0);
            }

            MiscUtils.TraceMsg("({0}) Finalizing HDR image", Name);
                
            // The native merge filled stats with minimum, maximum and average, in that order.
            resultHdr.PixelMin = stats[0];
			resultHdr.PixelMax = stats[1];
			resultHdr.PixelAverage = stats[2];
			resultHdr.SetHdrPixelDimensions();
			resultHdr.SetHdrHistogram();
			resultHdr.BitsPerSample = 32;
			resultHdr.DPI = dpi;
			resultHdr.Orientation = orientation;
			resultHdr.ExifBuffer = exifBuffer;
			resultHdr.GpsBuffer = gpsBuffer;
			resultHdr.IccProfile = profileBuffer;
			resultHdr.ProfileLen = profileLen;
			resultHdr.IptcBuffer = iptcBuffer;
			resultHdr.IptcLen = ipctLen;
			resultHdr.KeywordAdded = 0;

			// Build a fileName from the input files names
			string combinedFileName = GetCombinedFileName();
			if (combinedFileName != null) 
				resultHdr.FileName = resultHdr.FilePath + combinedFileName;
				
            MiscUtils.TraceMsg("({0}) Photo '{1}' created", Name, resultHdr.FileName);
                
			// The final OutputPhoto of the processor's chain is the HDR photo
			OutputPhoto = resultHdr;
            MiscUtils.TraceMsg("({0}) Done processing photo", Name);
		}
		#endregion Process

	} // Class HdrGenerator
} // Namespace AldeFen.Processing
