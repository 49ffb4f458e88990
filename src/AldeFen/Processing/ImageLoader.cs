/*
 * Fills the buffers of the input photos without combining them, and hands the same photos back as
 * its output. ProcessPhoto goes through each photo that has no buffer yet, skipping ones a
 * thumbnail run can do without, and by default gives each a slot in one native block shared
 * through GlobalIndex and GlobalImageBuffer. The alignOnExit and loadImagesOnExit fields, set by
 * the caller, add alignment or a LoadImages pass at the end.
 */
using System;
using System.Drawing;

using Quarevel.Misc;
using Quarevel.Utils;
using AldeFen.Processing.Settings;

namespace AldeFen.Processing
{
	/// <summary>
	/// ImageLoader
	/// </summary>
	public class ImageLoader : PhotoProcessor
	{
        #region Public Members
        public bool alignOnExit = false;
        public bool loadImagesOnExit = false;
        public bool isThumbnail = false; 
		#endregion Public Members

		#region Private Members
		private string progressText = "Sample text";
		#endregion Private Members

		#region Public Members
		public string ProgressText
		{
			get { return progressText; }
			set { progressText = value; }
		}
		public override PhotoImage[] OutputPhotos
		{
			// Outputs are the input array itself, so the buffers loaded here are reached through
			// the same PhotoImage objects.
			get	{ return InputPhotos; }
			set	{ base.OutputPhotos = value;  }
		}
		#endregion Public Members

		#region Constructors and Initialization
		public ImageLoader()
		{
			Name = "ImageLoader";
			settings = new LoadingSettings();
			AlignImages = false;
			LoadImagesRequired = false;
			loadAsBatch = false;
            useGlobalBuffer = true;
            loadThreaded = false;
			
		} // ctor
		#endregion Constructors and Initialization

		#region Process
		protected override void  LoadImageBuffer(int imageIndex)
		{
			InputPhotos[imageIndex].LoadBuffer(loadAsBatch);
		}

		protected override void ProcessPhoto()
        {
            MiscUtils.TraceMemory(String.Format("Image Loader starting load of {0} images", InputPhotos.Length));
            for (int i = 0; i < InputPhotos.Length; i++)
            {

                PhotoImage thisPhoto = InputPhotos[i];

                ProgressMeter.SetProgress(progressText, i, InputPhotos.Length);
                if (!thisPhoto.HasBuffer)
                {
                    // In thumbnail mode a photo is skipped when its thumbnail already has a
                    // buffer, or when it is raw; a non-raw photo without a usable thumbnail still
                    // gets a full load.
                    if (isThumbnail)
                    {
                        PhotoImage thumbImage = thisPhoto.GetThumbnailImage();
                        if (thumbImage != null && thumbImage.HasBuffer)
                        {
                            continue;
                        } else if (thisPhoto.IsRaw)
                        { //dont do it on full image if no preview available
							continue;
                        }
                    }
					if (useGlobalBuffer)
					{
						thisPhoto.GlobalIndex = i;
						// The block is allocated once, on the first photo that needs loading, as
						// NbImages times that photo's buffer size, so every slot has that size.
						if (imagesBuffer == IntPtr.Zero)
							imagesBuffer = MemoryManager.AllocMem(NbImages * thisPhoto.GetImageBufferSize(loadAsBatch)).Address;
						thisPhoto.GlobalIndex = i;
						thisPhoto.GlobalImageBuffer = imagesBuffer;
					}
                    // The format is saved and put back so that loading leaves it as it was.
                    EImageFormatType savedFormat = thisPhoto.ImageFormat;
					LoadImageBuffer(i);
                    MiscUtils.TraceMemory(String.Format("Image Loader Loaded image #{0}", i));
					thisPhoto.ImageFormat = savedFormat;
				}
			}
			// Skipped by default, since the constructor turns the shared buffer on.
			if (!useGlobalBuffer && loadImagesOnExit)
				LoadImages(false);
            MiscUtils.TraceMemory(String.Format("Image Loader Loaded big image buffer image ({0})", imagesBuffer != IntPtr.Zero ? System.Runtime.InteropServices.Marshal.SizeOf(imagesBuffer).ToString() : "n/a"));
            if (alignOnExit)
				SetImagesAlignment();
            MiscUtils.TraceMemory("Images Loader finished aligning images");
        }
		
		private void LoadingProgressed(string text, int progress, int total)
		{
		}
		#endregion Process
	}
} // Namespace AldeFen.Processing
