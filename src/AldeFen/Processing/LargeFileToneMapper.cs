/*
 * Tone maps a single HDR file straight from disk to a destination file by running a Converter
 * batch job, instead of working on loaded buffers; the constructor turns loading and alignment
 * off. CheckIntegrity only confirms the source file exists. The converter's two progress events
 * feed ProgressMeter, and the empty PostProcess keeps the base tone mapper's post step from
 * running.
 */
using System;
using System.IO;

using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using Quarevel.Utils;
using AldeFen.Processing.Batch;

namespace AldeFen.Processing
{
	/// <summary>
	/// LargeFileToneMapper - ToneMap a file that is too large to ToneMap in
	/// preview mode can fail - this will bypass the preview and apply
	/// the ToneMapping directly from the command line processor
	/// </summary>
	public class LargeFileToneMapper : ToneMapper
	{
		#region Private Members
		private EImageFormatType destFormat;
		private string largeFileName;
		private string destFile;
		/// <summary>
		/// Set once a numeric progress report arrives; after that, plain progress messages stop
		/// resetting the meter to 0 of 1.
		/// </summary>
		private bool localReached = false;

		#endregion Private Members

		#region Public Members
		public string DestinationFile
		{
			get	{ return destFile; }
			set	{ destFile = value; }
		}
		#endregion Public Members

		#region Constructors and Initialization
		public LargeFileToneMapper(EToneMappingMethod method, string fileName,
			string destFileName, EImageFormatType destFormat):
			base(method)
		{
			Name = "LargeToneMapper";
			largeFileName = fileName;
			destFile = destFileName;
			this.destFormat = destFormat;
			
			Method = method;
			
			loadAsBatch = false;
			doLoadImages = false;
			AlignImages = false;
			
		} // ctor
		#endregion Constructors and Initialization

		#region Process
		protected override void ProcessPhoto()
		{
			try
			{
				Converter converter = new Converter();
				converter.InputImages = new string[] {largeFileName};
				converter.OutputImages = new string[] {destFile};
				converter.OutputImageFormat = destFormat;
				converter.ConversionType = EConvertType.HdrToLdr;
				converter.OutputPath = FileUtils.GetFilePath(destFile);
				// Only the chosen method sets its flag true, while the same settings object is
				// given for both.
				converter.DetailsEnhance = (Method == EToneMappingMethod.DetailsEnhancer);
				converter.ToneCompress = (Method == EToneMappingMethod.ToneCompressor);
				converter.RemoveWatermark = false;
				converter.GenerateHdr = false;
				converter.ScratchDisk = 1;
				converter.BatchProgressedLocally += new QuarevelEvents.BatchProgressNumberHandler(this.BatchProgressedLocally);
				converter.BatchProgressing += new QuarevelEvents.BatchProgressHandler(this.BatchProgressing);
				converter.DetailsEnhancerSettings = this.CurrentSettings;
				converter.ToneCompressorSettings = this.CurrentSettings;
				// Runs only after every option and both event handlers are in place.
				converter.StartBatchProcess();	//Call once we have all our settings
			}
			catch (Exception ex)
			{
				// A ProcessException with the OutOfMemory code becomes an OutOfMemoryException
				// with the localized message and the original as inner exception; anything else is
				// rethrown with its stack intact.
				if (ex is QuarevelException && ex is ProcessException)
				{
					ProcessException pex = ex as ProcessException;
					if (pex.ReturnCode == EReturnCode.OutOfMemory)
					{	// Get the localized error message
						throw new OutOfMemoryException(LocalText.TextMsgOutOfMemCombine, pex);		// Throw a better error string
					}
				}
				throw;      // error will be captured by GUI
			}
		}

		/// <summary>
		/// Empty, so neither the base post step nor Qwertyuiop runs on this processor's output.
		/// </summary>
		protected override void PostProcess()
		{
		}
		public override void CheckIntegrity()
		{
			FileInfo fi = new FileInfo(largeFileName);
			isIntegre = fi.Exists;

			if (!isIntegre)
				throw new Exception(String.Format("Unable to find file to process ({0}", largeFileName));
		}
		private void BatchProgressedLocally(int curVal, int maxVal)
		{
			localReached = true;
			ProgressMeter.SetProgress(ToneMappingMessage, curVal, maxVal);
		}
		private void BatchProgressing(string progressMessage, ELoggingType messageType)
		{
			if(!localReached)
				ProgressMeter.SetProgress(ToneMappingMessage, 0, 1);
		}
		#endregion Process
	}
} // Namespace AldeFen.Processing
