/*
 * Loads and aligns the input photos ahead of later processing; ProcessPhoto does nothing, so all
 * the work comes from the base loading steps, shaped by the flags set in the constructor. Raw
 * files are decoded at medium demosaicing quality in the chosen color space with the default white
 * balance, and when raws are present PreLoading swaps in the matching color profile.
 */
using Quarevel.Misc;
using Quarevel.Utils;
using AldeFen.Processing.Settings;

namespace AldeFen.Processing
{
	/// <summary>
	/// PreLoader
	/// </summary>
	public class PreLoader : PhotoProcessor
	{
        #region Public Members
        public bool alignOnExit = false;
        public bool loadImagesOnExit = false;
		#endregion Public Members

		#region Private Members
		private string progressText = "Sample text";
		private bool secPass = false;
		#endregion Private Members

		#region Public Members
		public string ProgressText
		{
			get { return progressText; }
			set { progressText = value; }
		}
		public override PhotoImage[] OutputPhotos
		{
			get	{ return InputPhotos; }
			set	{ base.OutputPhotos = value;  }
		}
		#endregion Public Members

		#region Constructors and Initialization
		public PreLoader()
		{
			Name = "PreLoader";
			settings = new LoadingSettings();
			// Alignment cropping, required loading, batch loading and the shared buffer are all on
			// for this processor.
			AlignmentCrop = true;
			LoadImagesRequired = true;
			loadAsBatch = true;
			useGlobalBuffer = true;
			OutputColorSpace = RegistryAccess.DefaultColorProfile;
			loadThreaded = true;
			
		} // ctor
		
        /// Scan for raw files - if any then set the OutputColorSpace
        /// profile
		private void SetProfile()
		{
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
        protected override void PreLoading()
        {
            base.PreLoading();
            SetProfile();
        }
        #endregion Constructors and Initialization

        #region Process
        protected override void  LoadImageBuffer(int imageIndex)
		{
			PhotoImage photo = InputPhotos[imageIndex];
			// Any format but raw loads through the photo itself; raw is decoded here with fixed
			// medium quality.
			if (photo.ImageFormat != EImageFormatType.Raw)
				photo.LoadBuffer(loadAsBatch);
			else
                photo.ImageBuffer = photo.GetRawBuffer((int)EDemosaicingQuality.Medium, (int)OutputColorSpace, Quarevel.Misc.RegistryAccess.DefaultWhiteBalance);
		}
		protected override void ProcessPhoto()
		{
		}
		
		private void LoadingProgressed(string text, int progress, int total)
		{
		}
		#endregion Process

	} // Class PreLoader
}
