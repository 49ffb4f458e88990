/*
 * Unwraps a single input photo in place: a native routine returns an image twice as wide, which
 * replaces the photo's buffer, size and file name, and the photo itself is the output since
 * OutputPhotos returns the inputs. The interpolation method given to the constructor is passed on
 * as a small integer.
 */
using System;
using System.Drawing;

using Quarevel.Misc;
using Quarevel.Utils;
using AldeFen.Processing.Settings;

namespace AldeFen.Processing
{
	/// <summary>
	/// MirrorBallUnwrapper
	/// </summary>
	public class MirrorBallUnwrapper : PhotoProcessor
	{
        #region Private Members
		private EInterpolationMethod method;
        #endregion Private Members
        #region Public Members
		public override PhotoImage[] OutputPhotos
		{
			get	{ return InputPhotos; }
			set	{ base.OutputPhotos = value;  }
		}
		protected override string FileSuffix
		{
			get { return "_unwrapped"; }
		}
        #endregion Public Members

        #region Constructors and Initialization
        
        public MirrorBallUnwrapper(EInterpolationMethod method)
		{
			settings = new LoadingSettings();
            this.method = method;

			AlignImages = false;
			LoadImagesRequired = false;
			loadAsBatch = false;
		} // ctor
        #endregion Constructors and Initialization
        #region Process
        protected override void ProcessPhoto()
        {
			PhotoImage imageToProcess = InputPhoto;
			// A missing photo, or one without a buffer, is left untouched.
			if (imageToProcess != null && imageToProcess.HasBuffer)
			{
				ProgressMeter.SetProgress(String.Format("Unwrapping - {0}",
					imageToProcess.ShortFileName), 0, 1);

				int methodInt = 0;
				// Bilinear maps to 1, Bicubic to 2, and any other method to 0.
				if (method == EInterpolationMethod.Bilinear)
					methodInt = 1;
				else if (method == EInterpolationMethod.Bicubic)
					methodInt = 2;
				// Row stride for the output, computed for double the width.
				int rowStride2 = QuarevelLib.CalcRowStride(2*imageToProcess.Width, imageToProcess.SamplesPerPixel);

				byte[] resultDataBuffer = InteropWrapper.getUnwrappedImage(
					methodInt, imageToProcess.BitsPerSample,
					imageToProcess.Width, imageToProcess.Height,
					imageToProcess.SamplesPerPixel, imageToProcess.RowStride, rowStride2,
					imageToProcess.ImageBuffer);

				// Resized only after the native call, which still needed the original width and
				// stride.
				imageToProcess.Size = new Size(imageToProcess.Width * 2,
					imageToProcess.Height);
				imageToProcess.ImageBuffer = resultDataBuffer;
				imageToProcess.FileName = FileUtils.AddSuffixTofile(imageToProcess.FileName, FileSuffix);
			}
        }
        #endregion Process
    } // Class MirrorBallUnwrapper
} // Namespace AldeFen.Processing
