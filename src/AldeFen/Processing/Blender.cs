/*
 * Fuses a set of loaded exposures into one ordinary image by handing the shared images buffer to a
 * native blending routine picked by BlendingType. The constructor stores the type in a
 * BlendingSettings object, and ProcessPhoto reads that type back along with the intensive-mapping
 * values from the same settings. ProcessPhoto chooses 8-bit output for previews and 16-bit
 * otherwise, shrinks the radius and sigma for non-loupe previews, then wraps the native result in
 * a PhotoImage carrying the base processor's metadata. PostProcess then calls Qwertyuiop on that
 * output for three of the five blending types.
 */
using System;
using System.Drawing;

using Quarevel.Misc;
using Quarevel.Utils;
using AldeFen.Processing.Settings;

namespace AldeFen.Processing
{
	/// <summary>
	/// Blender
	/// </summary>
	public class Blender : PhotoProcessor
	{
        #region Private Members
        /// <summary>
        /// Sent to every native blending call as 1 when true and 0 when false; it starts true.
        /// </summary>
        private bool processBGR = true;

        #endregion Private Members

        #region Public Members
        public bool ProcessBGR2RGB
        {
            get { return processBGR; }
            set { processBGR = value; }
        }
        public EBlendingType BlendingType
        {
            // Kept as an int under the "BlendingType" property key and cast back to the enum on
            // read.
            get { return (EBlendingType)GetPropertyInt("BlendingType"); }
            set { this["BlendingType"] = (int)value; }
        }
        public BlendingSettings CurrentSettings
        {
            get { return (BlendingSettings)settings; }
        }
        protected override string FileSuffix
        {
            get { return "_fused"; }
        }
        public override bool Downsize16To8
        {
            // Allows the 16-to-8 reduction only when the base allows it and more than three images
            // are blended; with three or fewer this is false.
            get { return base.Downsize16To8 && NbImages > 3; }
        }
        #endregion Public Members

        #region Constructors and Initialization

        public Blender(EBlendingType blendingType)
        {
            Name = "Blender";
            settings = new BlendingSettings(blendingType);
            loadAsBatch = false;

        } // ctor
        /// <summary>
        /// Falls back to the blending type saved in RegistryAccess.
        /// </summary>
        public Blender()
            : this(RegistryAccess.BlendingType)
        {
        } // ctor
        #endregion Constructors and Initialization

        #region Process
        protected override void ProcessPhoto()
        {
            // Fuse images (at 8 bit depth)
            bpsOut = 8;
            if (!isPreview) bpsOut = 16; // 16 bits otherwise
            byte[] resultDataBuffer = null;
            
            //Get radius for intensive mapping
            int radius = CurrentSettings.IntensiveRadius;
            // Sigma starts at 5 and keeps that value for full-size and loupe runs; only non-loupe
            // previews rescale it.
            int sigma = 5;
            if ( IsPreview && !isLoupe)
            {
                //Scale radius to preview (smaller)
                float val = radius * previewToSourceRatio;
                radius = (int) val;
                // Rounds to nearest, with an exact half kept low: radius 20 at ratio 0.25 gives 5,
                // while radius 10 at ratio 0.25 gives 2.5, which stays 2.
                if (val - radius > .5)
                    radius ++;
                
                val = sigma * previewToSourceRatio;
                sigma = (int)val;
                if (val - sigma > .5)
                    sigma ++;
                // After rounding, sigma is raised by one and held at 2 or more: at ratio 0.5, 2.5
                // rounds to 2 and becomes 3; at ratio 0.25, 1.25 becomes 1, then 2.
                sigma += 1;
                if (sigma < 2)
                    sigma = 2;
            }
            ProgressMeter.SetProgress(String.Format(LocalText.TextBlendingProcessingStatus, LocalText.GetMethodName(BlendingType)), 1, 2);
            MiscUtils.TraceMemory("bbmem");

			// There is no default branch, so a type outside these five leaves resultDataBuffer
			// null and no OutputPhoto is set.
			switch (BlendingType)
			{
                case EBlendingType.Average:
                    resultDataBuffer = InteropWrapper.Average(NbImages, w, h, stride, (processBGR) ? 1 : 0, spp, bpsIn, bpsOut, imagesBuffer);
                    break;
                case EBlendingType.Auto :
                    resultDataBuffer = InteropWrapper.HSAuto(NbImages, w, h, stride, (processBGR) ? 1 : 0, spp, bpsIn, bpsOut, imagesBuffer);
                    break;
                case EBlendingType.Adjust:
                    float[] blendParams = CurrentSettings.GetParams();
                    // Adjust alone takes the parameter array from the settings, plus an extra flag
                    // that is 1 only for 360 settings outside preview.
                    resultDataBuffer = InteropWrapper.HSAdjust(
                        blendParams, NbImages, w, h, stride,
                        (processBGR) ? 1 : 0, spp, bpsIn, bpsOut, 
                        (CurrentSettings.Is360 && !IsPreview) ? 1 : 0, //Force extended 
                        imagesBuffer);
                    break;
                case EBlendingType.TwoImages :
                    // Blends only the two images whose indices the settings hold, out of the
                    // NbImages in the buffer.
                    resultDataBuffer = InteropWrapper.HS2images(NbImages, CurrentSettings.TwoImagesIndexImage1,
                        CurrentSettings.TwoImagesIndexImage2, w, h, stride, (processBGR) ? 1 : 0, bpsIn, bpsOut, spp, imagesBuffer);
                    break;
                case EBlendingType.Intensive :
                    resultDataBuffer = InteropWrapper.HSIntensive(sigma, 
                        radius, CurrentSettings.IntensiveStrength, CurrentSettings.IntensiveColorSaturation, NbImages, w, h, stride, (processBGR) ? 1 : 0, spp, bpsIn, bpsOut, imagesBuffer);

                    break;
			}
			// When the native call returns null, OutputPhoto is left as it was.
			if (resultDataBuffer != null)
			{
				// Set up HDR-LDR file and properties
				PhotoImage result8bit = new PhotoImage(w, h, spp, bpsOut);
				result8bit.ImageBuffer = resultDataBuffer;
				
				if (rawInfo != null)
					if (rawInfo.Flip == 5 || rawInfo.Flip == 6)
					{
						// Flip 5 turns the image by 270 and flip 6 by 90; either turn swaps width
						// and height, so Size is reset to match.
						result8bit.ImageBuffer = InteropWrapper.GetRotatedLdr(result8bit, (rawInfo.Flip == 5) ? 270 : 90);
						result8bit.Size = new Size(result8bit.Height, result8bit.Width);
					}

				result8bit.BitsPerSample = bpsOut;
				result8bit.DPI = dpi;
				result8bit.Orientation = orientation;
				result8bit.ExifBuffer = exifBuffer;
				result8bit.GpsBuffer = gpsBuffer;
				result8bit.IccProfile = profileBuffer;
				result8bit.ProfileLen = profileLen;
				result8bit.IptcBuffer = iptcBuffer;
				result8bit.IptcLen = ipctLen;
				result8bit.KeywordAdded = 0;

				// Build a fileName from the input files names
				string combinedFileName = FileUtils.AddSuffixTofile(GetCombinedFileName(),
					FileSuffix);
				// With no combined name, the result's FileName is not set here.
				if (combinedFileName != null) 
					result8bit.FileName = result8bit.FilePath + combinedFileName;

				// The final OutputPhoto of the processor's chain is the blended (fused) photo
				OutputPhoto = result8bit;
			}
		}
        protected override void PostProcess()
        {
            base.PostProcess();
            // Runs after base.PostProcess, and only for Auto, Adjust and Intensive; Average and
            // TwoImages outputs are left as the base step left them.
            if (BlendingType == EBlendingType.Auto ||
                BlendingType == EBlendingType.Adjust ||
                BlendingType == EBlendingType.Intensive)
                OutputPhoto.Qwertyuiop();
        }
        #endregion Process

    } // Class Blender
} // Namespace AldeFen.Processing
