using System;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Collections;

using Quarevel;
using Quarevel.Utils;
using Quarevel.Misc;
using static Quarevel.Misc.QuarevelEvents;
using AldeFen.Processing.Settings;

namespace AldeFen.Processing.Batch
{
	/// <summary>
	/// BatchProcessor performs HDR batch generation, and exporting of LDR images
	/// </summary>
	public class BatchProcessor : IProcess
	{
		#region Events
		///<summary>Passes text to be printed on the TextBox/Log (does not actually draw with GDI)</summary>
		public event BatchProgressHandler BatchProgressing;
		///<summary>Passes all text to be printed on the TextBox/Log + the log type (enabled in registry by advanced user or developer)</summary>
		protected void NotifyProgress(String progressText, ELoggingType messageType) 
		{ 
			// When an override message is set, it replaces the text of every progress message,
			// including error and final messages. The log type is still passed through unchanged.
			if (msgOverride!=null) progressText = msgOverride;
			if (BatchProgressing!=null) BatchProgressing(progressText, messageType);
			if (notifier!=null) notifier.SetProgress(progressText, 0, 1);
		}
		///<summary>Passes relative number of img sets solved with total img set (for progress bar)</summary>
		public event BatchProgressNumberHandler BatchProgressedGlobally;
		///<summary>Passes relative number of current img set process elements somehow solved (similar to math operation i/N)</summary>
		public event BatchProgressNumberHandler BatchProgressedLocally;
		///<summary>Passes the number of progress for numbers, to be drawn in a progress bar, relatively (cur,max)</summary>
		protected void NotifyProgress(bool local, int curVal, int maxVal) 
		{ 
			if (local)
			{
				if (BatchProgressedLocally != null) BatchProgressedLocally(curVal, maxVal);
			}
			else
			{
				if (BatchProgressedGlobally != null) BatchProgressedGlobally(curVal, maxVal);
			}
		}

		///<summary>Raised when the batch ends, passes whether it was cancelled</summary>
		public event BatchFinishedHandler BatchFinished;
		#endregion
		#region Constants

		//Code Progress for Process traking :
		private const int CodeProcessRaw = 1001;
		private const int CodeAlign = 1010;
		private const int CodeGenerateHdr = 1103;
		private const int CodeStripGenerateHdr = 1110;
		private const int CodeStripProcess = 1500;
		private const int CodeToneMapDE = 1201;
		private const int CodeToneMapTC = 1202;
		private const int CodeBlendingAverage = 1100;
		private const int CodeBlendingAuto = 1101;
		private const int CodeBlendingAdjust = 1102;
		private const int CodeBlendingIntensive = 1104;
		private const int CodeAtLeastOneOutputOK = 5000;
		#endregion
		#region Members

		//member process variable
		Process procQuarevelCL;
		bool cancelled = false;

		//calling settings input variables
		private string[]           inputImages      = null;
		private string             outputPath       = null;
		private bool               outputRelativeToSource = false;
		private int                indexImage       = 0;
		private bool               generateHdr      = false;
		private bool               detailsEnhance   = false;
		private bool               toneCompress     = false;
		private bool 				blendAverage	= false;
		private bool               blendHSAuto      = false;
		private bool               blendHSAdjust    = false;
		private bool               blendHSIntensive = false;
		private float              adjustAccentuation = 0.0f;
		private float              adjustBlendingPoint = 0.0f;
		private float              adjustShadows    = 0.0f;
		private float              adjustSaturation = 0.0f;
		private float              adjustWhite      = 0.0f;
		private float              adjustBlack      = 0.0f;
		private float              adjustMidtone    = 0.0f;
		private int                adjustIs360      = 0;
		private int                intensiveRadius  = 40;
		private float              intensiveStrength = 0.0f;
		private float              intensiveSaturation = 0.0f;
		private int                ldrBits          = 0;
		private int[]              numberOfImagesInSet = null;
		private int                stripNumber      = 1;
		private int                jpegQuality      = 100;
		private bool               alignImages      = true;
		private int                alignmentType    = 0;
		private bool               noCrop           = false;
		private bool               saveAlignedOutput = false;
		private bool               customLocation   = false;
		private bool			   deleteHdr		= false;
		private bool               findSettingsTCFromFile = false;
		private bool               findSettingsDEFromFile = false;
		private Hashtable          folderXMPTCFiles = null;
		private Hashtable          folderXMPDEFiles = null;
		private ToneMappingSettings settingsTC      = null;
		private ToneMappingSettings settingsDE      = null;
		private HdrSettings        settingsHdr      = null;
		private EImageFormatType   hdrSaveType      = EImageFormatType.Hdr;
		private EImageFormatType   ldrSaveType      = EImageFormatType.Jpeg;
		private ENamingType        namingType       = ENamingType.FirstImage;
		private string             namingSuffix     = String.Empty;

		//object state and progress variables
		private int maxGlobalProgress     = 0;
		private int maxLocalProgress      = 0;
		private int progressGlobal        = 0;
		private int progressLocal         = 0;
		private Hashtable outputDirs = null;
		#endregion
		#region Code Indexing System
		public enum ENamingType { FirstImage=0, SetNumberStartLong=1, SetNumberStartShort=2, SetNumberEndLong=3, SetNumberEndShort=4, FolderName=5 };
		#endregion
		#region Object State Observers/Setter

		// Object state variables
		private string msgOverride = null;
		//progress accessor with message logging
		protected int ProgressGlobal { 
			get {return progressGlobal;}
			set {progressGlobal = value; NotifyProgress(false, progressGlobal, maxGlobalProgress);} 
		}
		//progress accessor with message logging
		private int ProgressLocal { 
			get {return progressLocal;} 
			set { progressLocal = value; NotifyProgress(true, progressLocal, maxLocalProgress);} 
		}
		private int lastReturnCode = 0;
		public string[] InputImages
		{
			get {return inputImages;}
			set {inputImages = value;}
		}
		/// <value>Path where to save the processed things</value>
		/// <remarks>Setter concats final "\" if needed</remarks>
		public string OutputPath
		{
			get {return outputPath;}
			// Guarantees a trailing backslash so file names can be appended directly. For example,
			// "C:\out" becomes "C:\out\", while "C:\out\" is kept as is. A null value throws here.
			set {outputPath = value + (value.LastIndexOf(@"\")!=value.Length-1 ? @"\" : "");}
		}
		public bool OutputRelativeToSource
		{
			get { return outputRelativeToSource;  }
			set { outputRelativeToSource=value; }
		}
		public string[] PopulatedOutputFolders 
		{
			get {return GetFolderList(true);}
		}
		public string[] UnpopulatedOutputFolders 
		{
			get {return GetFolderList(false);}
		}
		public bool GenerateHdr
		{
			get {return generateHdr;}
			set {generateHdr = value;}
		}
		public bool DetailsEnhance
		{
			get {return detailsEnhance;}
			set {detailsEnhance = value;}
		}
		public bool ToneCompress
		{
			get {return toneCompress;}
			set {toneCompress = value;}
		}
		public bool BlendAverage
		{
			get {return blendAverage;}
			set {blendAverage = value;}
		}
		public bool BlendHSAuto
		{
			get {return blendHSAuto;}
			set {blendHSAuto = value;}
		}
		public bool BlendHSAdjust
		{
			get {return blendHSAdjust;}
			set {blendHSAdjust = value;}
		}
		public bool BlendHSIntensive
		{
			get { return blendHSIntensive; }
			set { blendHSIntensive = value; }
		}
		public float AdjustAccentuation
		{
			get {return adjustAccentuation;}
			set {adjustAccentuation = value;}
		}

		public float AdjustBlendingPoint
		{
			get {return adjustBlendingPoint;}
			set {adjustBlendingPoint = value;}
		}

		public float AdjustShadows
		{
			get {return adjustShadows;}
			set {adjustShadows = value;}
		}
		public float AdjustSaturation
		{
			get {return adjustSaturation;}
			set {adjustSaturation = value;}
		}
		public float AdjustWhite
		{
			get {return adjustWhite;}
			set {adjustWhite = value;}
		}
		public float AdjustBlack
		{
			get {return adjustBlack;}
			set {adjustBlack = value;}
		}
		public float AdjustMidtone
		{
			get {return adjustMidtone;}
			set {adjustMidtone = value;}
		}
		public int AdjustIs360
		{
			get {return adjustIs360;}
			set {adjustIs360 = value;}
		}

		public int IntensiveRadius
		{
			get { return intensiveRadius; }
			set { intensiveRadius = value; }
		}
		public float IntensiveStrength
		{
			get { return intensiveStrength; }
			set { intensiveStrength = value; }
		}
		public float IntensiveSaturation
		{
			get { return intensiveSaturation; }
			set { intensiveSaturation = value; }
		}
		public int[] NumberOfImagesInSet
		{
			get {return numberOfImagesInSet;}
			set {numberOfImagesInSet = value;}
		}
		public int JpegQuality
		{
			get {return jpegQuality;}
			set {jpegQuality = value;}
		}
		public bool AlignImages
		{
			get {return alignImages;}
			set {alignImages = value;}
		}
		public int AlignmentType
		{
			get {return alignmentType;}
			set {alignmentType = value;}
		}
		public bool NoCrop
		{
			get {return noCrop;}
			set {noCrop = value;}
		}
		public bool SaveAlignedOutput
		{
			get {return saveAlignedOutput;}
			set {saveAlignedOutput = value;}
		}
		public bool CustomLocation
		{
			get {return customLocation;}
			set {customLocation = value;}
		}
		public bool DeleteHdr
		{
			get {return deleteHdr;}
			set {deleteHdr = value;}
		}
		public EImageFormatType HdrSaveType
		{
			get {return hdrSaveType;}
			set {hdrSaveType = value;}
		}
		public EImageFormatType LdrSaveType
		{
			get {return ldrSaveType;}
			set {ldrSaveType = value;}
		}
		public bool FindDetailsEnhancerSettingsFromFile
		{
			get { return findSettingsDEFromFile; }
			set { findSettingsDEFromFile = value; }
		}
		public ToneMappingSettings DetailsEnhancerSettings
		{
			get { return settingsDE; }
			set { settingsDE = value; }
		}
		public bool FindToneCompressorSettingsFromFile
		{
			get { return findSettingsTCFromFile; }
			set { findSettingsTCFromFile = value; }
		}
		public ToneMappingSettings ToneCompressorSettings
		{
			get { return settingsTC; }
			set { settingsTC = value; }
		}
		public int LdrBits
		{
			get { return ldrBits; }
			set { ldrBits = value; }
		}
		public HdrSettings HdrGenerationSettings
		{
			get { return settingsHdr; }
			set { settingsHdr = value; }
		}
		public ENamingType NamingType
		{
			get {return namingType;}
			set {namingType = value;}
		}
		public string NamingSuffix
		{
			get {return namingSuffix;}
			set {namingSuffix = value;}
		}
		public string OverrideMessage
		{
			get { return msgOverride;  }
			set { msgOverride = value;  }
		}
		public int LastReturnCode
		{
			get { return lastReturnCode; } 
		}
		#endregion
		/// <summary>
		/// Simple Constructor
		/// </summary>
		public BatchProcessor() {}
		#region Protected Methods

		/// <summary>
		/// Verifies internal consistency of the class Batch processor
		/// </summary>
		/// <returns>If any logic in the class is not satisfied - false is returned, true otherwise</returns>
		protected bool VerifyIntegrity()
		{
			bool ok = true;
			ok = ok && (inputImages != null);
			ok = ok && (!DetailsEnhance || settingsDE!=null);
			ok = ok && (!ToneCompress   || settingsTC!=null);
			// Both tone mapping stages work on the HDR result, so enabling either one without
			// GenerateHdr fails the check.
			ok = ok && ((!DetailsEnhance && !ToneCompress) || GenerateHdr);
			return ok;
		}
		/// <summary>
		/// Prints settings warnings
		/// </summary>
		protected void PrintSettingsWarnings()
		{
			//print warning for strip by strip alignment
			if (HdrGenerationSettings!=null && HdrGenerationSettings.StripByStrip && AlignImages)
				NotifyProgress(LocalText.TextMsgBatchWarnStripAlign, ELoggingType.Normal);
		}
		/// <summary>
		/// Build the arguments to pass to the process
		/// </summary>
		/// <returns>Argument string</returns>
		protected virtual string BuildArguments()
		{
			// The local progress maximum is rebuilt for every set. It starts at 1 and each enabled
			// stage below adds one. For example, HDR with Details Enhancer and alignment gives 4.
			// This must run before any local progress is reported for the set.
			maxLocalProgress = 1;

			StringBuilder sb = new StringBuilder();
			sb.Append("-z ");
			PrintSettingsWarnings();
			// Batch has the -3 to close the image and purge the image set each time it runs
			if (GenerateHdr)
			{
				maxLocalProgress++;
				//hdri gen
				sb.AppendFormat("{0} ", "-3");

				// Number of processors
				sb.AppendFormat("-mp {0} ", RegistryAccess.NumberOfProcessorsToUse);

				//write the tree parameter in command line
				if (HdrGenerationSettings!=null)
				{
					// A ForceEvSpacing of 1 emits "-e", and 2 emits "-ef". Any other value sends
					// no EV option. F2 writes the EV with two decimals, so 1.5 becomes "1.50".
					if (HdrGenerationSettings.ForceEvSpacing==1)
						sb.AppendFormat("{0} {1:F2} ", "-e", HdrGenerationSettings.DefaultEV);
					if (HdrGenerationSettings.ForceEvSpacing==2)
						sb.AppendFormat("{0}f {1:F2} ", "-e", HdrGenerationSettings.DefaultEV);
					if (HdrGenerationSettings.ReduceChromaticAberrations)
						sb.AppendFormat("{0} ", "-ca");
					if (HdrGenerationSettings.ReduceNoise)
						sb.AppendFormat("{0} ", "-no");
					if (HdrGenerationSettings.GhostingType != EGhostingType.None)
						sb.AppendFormat("{0} {1}{2} ", "-g", HdrGenerationSettings.GhostingType==EGhostingType.Ripples ? "1" : "", (int)HdrGenerationSettings.GhostingDetection);
					if (HdrGenerationSettings.CurveType == ECurveType.Recovered)
						sb.AppendFormat("{0} 1 ", "-cu");
					if (HdrGenerationSettings.StripByStrip)
						sb.AppendFormat("{0} ", "-mh");
					// Only positive temperatures or the value -1 are passed on. Zero and other
					// negative values leave white balance unset.
					if (HdrGenerationSettings.ColorTemperature>0 || HdrGenerationSettings.ColorTemperature == (int)EWhiteBalance.Auto)
						sb.AppendFormat("{0} {1} ", "-wb", HdrGenerationSettings.ColorTemperature);
					// An output color space of 1 is left off the command line, and any other value
					// is sent explicitly.
					if (HdrGenerationSettings.OutputColorSpace != (int)EColorProfile.AdobeRgb)
						sb.AppendFormat("{0} {1} ", "-co", HdrGenerationSettings.OutputColorSpace);
				}
			}
			if (BlendAverage)
			{
				maxLocalProgress++;
				//averaging mixing
				sb.AppendFormat("{0} ", "-0");
			}
			if (BlendHSAdjust)
			{
				maxLocalProgress++;
				//adjust blending
				sb.AppendFormat("{0}a {1} ", "-2", AdjustAccentuation);
				sb.AppendFormat("{0}b {1} ", "-2", AdjustBlendingPoint);
				sb.AppendFormat("{0}s {1} ", "-2", AdjustShadows);
				sb.AppendFormat("{0}c {1} ", "-2", AdjustSaturation);
				sb.AppendFormat("{0}w {1} ", "-2", AdjustWhite);
				sb.AppendFormat("{0}k {1} ", "-2", AdjustBlack);
				sb.AppendFormat("{0}m {1} ", "-2", AdjustMidtone);
				if (AdjustIs360 == 1)
					sb.AppendFormat("{0} ", "-p");
			}
			if (BlendHSAuto)
			{
				maxLocalProgress++;
				//strong mixing
				sb.AppendFormat("{0} ", "-1");
			}
			if (BlendHSIntensive)
			{
				maxLocalProgress++;
				//intensive blending
				sb.AppendFormat("{0}r {1} ", "-4", IntensiveRadius);
				sb.AppendFormat("{0}s {1} ", "-4", IntensiveStrength);
				sb.AppendFormat("{0}c {1} ", "-4", IntensiveSaturation);
			}
			if (DetailsEnhance)
			{
				maxLocalProgress++;
				//details enhancer with setting parsing
				String xmpDE = null;
				// This may write a new XMP file into the current output folder, so the output path
				// must be valid before arguments are built.
				xmpDE = GetXMPSettingsFile(EToneMappingMethod.DetailsEnhancer, true);

				sb.AppendFormat("{0} ", "-t1");
				sb.AppendFormat("{0} \"{1}\" ", "-x1", xmpDE);
				// settingsDE is known to be non-null here only because VerifyIntegrity demands it
				// when DetailsEnhance is on.
				if(settingsDE.IsPano360)
					sb.AppendFormat("{0} ", "-p");

			}
			if (ToneCompress)
			{
				maxLocalProgress++;
				//tone compressor with setting parsing
				String xmpTC = null;
				xmpTC = GetXMPSettingsFile(EToneMappingMethod.ToneCompressor, true);

				sb.AppendFormat("{0} ", "-t2");
				sb.AppendFormat("{0} \"{1}\" ", "-x2", xmpTC);
			}

			if (AlignImages)
			{
				maxLocalProgress++;
				//alignment option and strip-to-strip
				sb.AppendFormat("{0}", "-a" + (AlignmentType + 1));
				if (NoCrop) sb.Append("n");
				else if (SaveAlignedOutput) sb.Append("s");
				sb.Append(" ");
			}

			// Keywords are always added
			sb.AppendFormat("{0} ", "-tr");
			if (MiscUtils.StringIsSet(RegistryAccess.TagKeyword))
				sb.AppendFormat("{0} \"{1}\" ", "-k", RegistryAccess.TagKeyword.Replace("\"",""));



			// Demosaicing
			int demosaicingQuality = (int)(RegistryAccess.DemosaicingQuality);
			// A quality of 0 or less leaves demosaicing at the tool's default.
			if (demosaicingQuality > 0)
				sb.AppendFormat("{0} {1} ", "-r", demosaicingQuality);

			//compute flags
			bool isByFolderWithAdditionalNumber = false;
			bool isByNumber = false;
			bool isSuffix = false;

			//naming options
			if (namingSuffix != null && namingSuffix.Length > 0)
			{
				sb.Append("-ns");
				isSuffix = true;
			}
			else
				sb.Append("-n");
				
			sb.Append(" ");
			switch (NamingType)
			{
				case ENamingType.FirstImage:		sb.Append("0"); break;
				case ENamingType.SetNumberStartShort:	sb.Append("2"); isByNumber = true; break;
				case ENamingType.SetNumberStartLong:	sb.Append("1"); isByNumber = true; break;
				case ENamingType.SetNumberEndShort:		sb.Append("4"); isByNumber = true; break;
				case ENamingType.SetNumberEndLong:		sb.Append("3"); isByNumber = true; break;
				//Based on folder, override the base path to point to another output + write the saving/option flags
				case ENamingType.FolderName:		sb.Append("9"); isByFolderWithAdditionalNumber = true; break;
			}

			sb.Append(" ");
			//if a suffix is set
			if (isSuffix)
				sb.AppendFormat("\"{0}\" ", namingSuffix.Replace("\"", "").TrimEnd('\\'));
			//if by number
			if (isByNumber)
				sb.AppendFormat("{0} {1} ", "-q", ProgressGlobal+1);
			if (isByFolderWithAdditionalNumber)
				sb.AppendFormat("{0} \"{1}\" ", "-o", FileUtils.GetImmediateFolderName(inputImages[indexImage]));


			if (LdrBits>0)
				sb.AppendFormat("{0} {1} ", "-bi", LdrBits);
			
			//Applying HDR Save a little before LDR to super impose "-h remove" after it.
			if (HdrSaveType == EImageFormatType.Exr)
				sb.AppendFormat("{0} {1} ", "-h", "exr");
			
			if (DeleteHdr)	//overrides the HDR save directive
				sb.AppendFormat("{0} {1} ", "-h", "remove");
				
			//jpeg quality
			if (LdrSaveType == EImageFormatType.Jpeg && JpegQuality!=100)
				sb.AppendFormat("{0} {1} ", "-j", JpegQuality);
			// Only Tiff selects TIFF. Every other LDR type is saved as JPEG.
			sb.AppendFormat("{0} {1} ", "-s", LdrSaveType==EImageFormatType.Tiff ? "tif" : "jpg");

			// The output path is always quoted. An extra backslash is written before the closing
			// quote.
			sb.AppendFormat("{0} \"{1}\\\" ", "-d", this.GetCurrentOutputPath());

			return sb.ToString();
		}
		protected string GetCurrentFiles()
		{
			StringBuilder sb = new StringBuilder();
			
			//concat backquoted images
			for (int k = indexImage; k < indexImage + numberOfImagesInSet[ProgressGlobal]; k++)
				if (k < inputImages.Length)
					sb.AppendFormat("\"{0}\" ", inputImages[k]);

			return sb.ToString();
		}
		protected bool CurrentFilesAreTIFF
		{
			get 
			{ 
				bool isTIFF = true; 
				// The test is case-sensitive and matches only ".tiff" or ".TIFF". A ".tif" file or
				// a mixed-case extension counts as not TIFF.
				for (int k = indexImage; k < indexImage + numberOfImagesInSet[ProgressGlobal]; k++)
					if(!(inputImages[k].EndsWith(".tiff") || inputImages[k].EndsWith(".TIFF")))
					{
						isTIFF = false;
						break;
					}
				return isTIFF; 
			}
		}
		protected string GetCurrentInputPath()
		{
			return FileUtils.GetFilePath(inputImages[indexImage]);
		}
		protected string GetCurrentOutputPath()
		{
			// The relative output folder is appended to the folder of the set's first image. For
			// example, source "D:\shots\a.jpg" with OutputPath "hdr\" gives "D:\shots\hdr\".
			if (OutputRelativeToSource)
			{
				string res = FileUtils.GetFilePath(inputImages[indexImage]);
				if (!res.EndsWith(@"\"))
					res = res + @"\";
				res = res + OutputPath;
				return res;
			}
			else 
				return OutputPath;
		}
		/// <summary>
		/// Returns the first XMP file in the folder that loads as settings for the method. Files
		/// that fail to load are skipped, and null is returned when none loads.
		/// </summary>
		protected string SearchForXMPFile(string folder, EToneMappingMethod method)
		{
			ArrayList solutions = new ArrayList();
			String[] xmpFiles = Directory.GetFiles(folder, "*.xmp");
			ToneMappingSettings settingsXMP = new ToneMappingSettings(method);
			foreach (String xmp in xmpFiles)
			{
				// The first loadable file wins. Which file that is depends on the order
				// Directory.GetFiles returns.
				try	{ settingsXMP.LoadXmpParams(xmp); return xmp; }
				catch (Exception) { continue; }
			}

			return null;
		}


		/// <summary>
		/// Retrieves a valid XMP settings file for a particular tone mapping method.
		/// If no file is found, a new one is created in the current output directory containing the current settings.
		/// </summary>
		/// <param name="method">Tone Mapping method, only accepting 1=DE or 2=TC as valid inputs (throws if others are passed)</param>
		/// <param name="log">Currently not used</param>
		/// <returns></returns>
		protected string GetXMPSettingsFile(EToneMappingMethod method, bool log)
		{
			string xmpFilename = null;

			//select appropriate settings according to input parameter
			bool testFromFile = false;
			ToneMappingSettings settings;
			Hashtable folderXMPFiles;
			// Each method has its own flag, settings and folder cache. Lookups for Details
			// Enhancer and Tone Compressor never share results.
			if (method == EToneMappingMethod.DetailsEnhancer)
			{
				testFromFile = FindDetailsEnhancerSettingsFromFile;
				settings = settingsDE;
				folderXMPFiles = folderXMPDEFiles;
			}
			else if (method == EToneMappingMethod.ToneCompressor)
			{
				testFromFile = FindToneCompressorSettingsFromFile;
				settings = settingsTC;
				folderXMPFiles = folderXMPTCFiles;
			}
			else
				//if parameter is another tone mapping method, fails
				throw new ArgumentException("Invalid tone mapping method " + method + " passed to GetXMPSettingsFile");

			//test for availability of special XMP file for the method
			if (testFromFile)
			{
				//test if the settings already exist in the folder lookup Hashtable
				if (folderXMPFiles.ContainsKey(GetCurrentInputPath()))
					xmpFilename = (string)folderXMPFiles[GetCurrentInputPath()];
				else
				{
					//search for an XMP files in the input/output current folder
					xmpFilename = SearchForXMPFile(GetCurrentInputPath(), method);
					// A null result is cached too, so each input folder is searched at most once
					// per batch even when it has no usable XMP file.
					folderXMPFiles[GetCurrentInputPath()] = xmpFilename;
				}
				//log whether a settings file was found
				if (xmpFilename != null)
					NotifyProgress(String.Format(LocalText.TextBatchUsingXMPFile, xmpFilename, LocalText.GetMethodName(method)), ELoggingType.Normal);
				else
					NotifyProgress(String.Format(LocalText.TextBatchNoXMPFileFound, LocalText.GetMethodName(method)), ELoggingType.Normal);
			}

			//if xmp file was not found from manual selection of folder search, make one
			if (xmpFilename == null)
			{
				// The generated file is named after the method's short name in the current output
				// folder. Sets sharing an output folder overwrite the same file with the same
				// settings.
				xmpFilename = GetCurrentOutputPath()+LocalText.GetMethodNameShort(method)+"."+QuarevelConstants.XmpDefaultExtension;
				settings.SaveXmpParams(xmpFilename);
			}

			return xmpFilename;
		}

		/// <summary>
		/// Gets only the list of folders where the program outputted files in this last batch process
		/// </summary>
		/// <returns></returns>
		protected string[] GetFolderList(bool withOutput)
		{
			// outputDirs exists only after a batch has started, so this is meaningful only from
			// then on.
			ArrayList result = new ArrayList();
			
			//gather all the keys (outputted folders) in the saved set
			foreach (string folder in outputDirs.Keys)
				if ((bool)outputDirs[folder] == withOutput)
					result.Add(folder);
			return (string[])result.ToArray(typeof(string));
		}
		#endregion
		#region Process/Thread Management
		protected void InitProcess()
		{
			procQuarevelCL = new Process();
			procQuarevelCL.StartInfo.FileName = string.Format("{0}QuarevelCL.exe", RegistryAccess.MainApplicationPath);
			procQuarevelCL.StartInfo.WorkingDirectory = RegistryAccess.MainApplicationPath;
			// Options come first and the quoted input files last.
			procQuarevelCL.StartInfo.Arguments = string.Format("{0} {1} ", BuildArguments(), GetCurrentFiles());
			NotifyProgress("Command: QuarevelCL " + procQuarevelCL.StartInfo.Arguments, ELoggingType.Debug);
			Console.WriteLine("Command: " + procQuarevelCL.StartInfo.Arguments);
			procQuarevelCL.StartInfo.UseShellExecute = false;
			procQuarevelCL.StartInfo.CreateNoWindow = true;
			
			// Standard output must be redirected because progress codes are read from it line by
			// line.
			procQuarevelCL.StartInfo.RedirectStandardOutput = true;
		}
		delegate void ReadOutputDelegate(StreamReader outputReader);
		/// <summary>
		/// Format a string to contain the number of photofiles and the hdr base file name
		/// </summary>
		/// <param name="text">The string to format</param>
		/// <returns>New formatted string</returns>
		private string FormatNumberFileName(string text)
		{
			// The indices are clamped to the last valid entry so the message can still be
			// formatted when the indices point past the end of their arrays.
			int fixedIndex = indexImage;
			if (fixedIndex >= inputImages.Length)
				fixedIndex = inputImages.Length - 1;
			int fixedProgress = progressGlobal;
			if (fixedProgress >= numberOfImagesInSet.Length)
				fixedProgress = numberOfImagesInSet.Length-1;
			return string.Format(text,
					numberOfImagesInSet[fixedProgress],
					FileUtils.GetFileOnly(inputImages[fixedIndex])
				);
		}
		/// <summary>
		/// Format the progress process to denote progression in TIFF strip process
		/// </summary>
		/// <param name="text">The string to format</param>
		/// <returns>New formatted string</returns>
		private string FormatStripProcess(string text)
		{
			return string.Format(text, stripNumber);
		}
		/// <summary>
		/// This function analyzes the code emitted by the output stream of QuarevelCL
		/// </summary>
		/// <param name="code">Code between [1500-2000) means strip process of strip number (Code-1500).
		/// Code 5000 means at least one output file generated (saved in output!).</param>
		protected void TreatCode(int code)
		{
			string msgProgress = null;
			//strip mapping code = CodeStripProcess + Strip #
			if (code >= CodeStripProcess && code < 2000)
			{
				stripNumber = code - CodeStripProcess;
				code = CodeStripProcess;
			}
			switch (code)
			{
				// Each stage code advances local progress by one, matching the per-stage
				// increments in BuildArguments. Strip and output codes do not advance it.
				case CodeProcessRaw:
					msgProgress = LocalText.TextTxtRaw;
					ProgressLocal++;break;
				case CodeAlign:
					msgProgress = LocalText.TextMsgBatchAlign;
					ProgressLocal++;break;
				case CodeStripGenerateHdr:
					msgProgress = LocalText.TextMsgBatchStripHdri;
					ProgressLocal++;break;
				case CodeGenerateHdr:
					msgProgress = LocalText.TextMsgBatchHdri;
					ProgressLocal++;break;
				case CodeBlendingAverage:
					msgProgress = LocalText.TextMsgBatchAve;
					ProgressLocal++;break;
				case CodeBlendingAdjust:
					msgProgress = LocalText.TextMsgBatchAdjust;
					ProgressLocal++;break;
				case CodeBlendingAuto:
					msgProgress = LocalText.TextMsgBatchAuto;
					ProgressLocal++;break;
				case CodeBlendingIntensive:
					msgProgress = LocalText.TextMsgBatchIntensive;
					ProgressLocal++;break;
				default:
					msgProgress = null;break;
				case CodeToneMapDE:
					msgProgress = LocalText.TextMsgBatchTm1;
					ProgressLocal++;break;
				case CodeToneMapTC:
					msgProgress = LocalText.TextMsgBatchTm2;
					ProgressLocal++;break;
				case CodeStripProcess:
					msgProgress = LocalText.TextMsgBatchStripProcess;
					break;
				// Marks the current output folder as populated. This feeds PopulatedOutputFolders
				// and the final message.
				case CodeAtLeastOneOutputOK:
					msgProgress = null; //ok result not print, only the final path
					outputDirs[GetCurrentOutputPath()] = true;
					break;
			}
			if (msgProgress != null)
			{
				string msg = null;
				// Strip messages are formatted with the strip number. All others are formatted
				// with the set size and the first file name.
				if (code == CodeStripProcess)
					msg = FormatStripProcess(msgProgress);
				else
					msg = FormatNumberFileName(msgProgress);
				NotifyProgress(msg, ELoggingType.Normal);
			}

		}
		protected void ReadOutput(StreamReader reader)
		{
			try
			{
				// Reads until the tool closes its output stream. Lines that are not integers are
				// logged as advanced output rather than treated as codes.
				for (string line =reader.ReadLine(); line != null && reader != null; line = reader.ReadLine())
				{
					//try reading int from stream
					try
					{
						//Code to perform
						int code = int.Parse(line);
						
						//process QuarevelCL process code over time
						TreatCode(code);
					}
					catch (FormatException)
					{
						NotifyProgress(String.Format("Output QuarevelCL: {0}", line), ELoggingType.Debug);
					}
				}
			}
			catch (Exception x)
			{
				// Any other read failure ends reading for this set, and only a debug log entry
				// is made.
				NotifyProgress("*** Error in read output: " + x.Message, ELoggingType.Debug);
			}
		}

		/// <summary>
		/// Stop the background process
		/// </summary>
		public void StopBatch()
		{
			// The flag stops the set loop before the next set. Kill only ends the set that is
			// currently running.
			cancelled = true;
			// The field is read once: the batch thread replaces, disposes and clears it between
			// sets. A process not started yet or already disposed has no state to read; the flag
			// then stops the batch after the set.
			Process proc = procQuarevelCL;
			try
			{
				if (proc != null && !proc.HasExited)
					proc.Kill();
			}
			catch (InvalidOperationException)
			{
			}
		}
		private void TreatReturnCode(int code)
		{
			NotifyProgress(String.Format("---Quitting process #{0} exit code is: {1}. Process really terminated: {2}", ProgressGlobal, procQuarevelCL.ExitCode, procQuarevelCL.HasExited), ELoggingType.Debug); 
			lastReturnCode = code;
			// Zero and positive exit codes count as success. Only negative codes get an error
			// message.
			if (code >= 0)
				return; //no error, return

			//compute error descriptions !
			String msg = null;
			
			switch (code)
			{
				case -43:  
				case -42:
				case -41:
				case -40:
				// The out-of-memory hint depends on context. Without HDR generation, or when
				// already in strip mode, only the plain message is shown. Otherwise the hint to
				// use strip mode differs by whether the inputs are already TIFF.
				case (int)EReturnCode.OutOfMemory: if (!GenerateHdr)  msg = LocalText.TextMsgOutOfMemoryBatch;
						else if (HdrGenerationSettings != null && HdrGenerationSettings.StripByStrip)
							     msg = LocalText.TextMsgOutOfMemoryBatch; 
						else if(CurrentFilesAreTIFF) 
							     msg = LocalText.TextMsgOutOfMemoryBatchUseStrip; 
						else msg = LocalText.TextMsgOutOfMemoryBatchConvertUseStrip;break; //OOM
				case -201: msg = LocalText.TextMsgBatchErrsize; break;
				case -112: msg = LocalText.TextMsgBatchErrload; break;
				case -301: msg = LocalText.TextMsgBatchErrcomp; break;
				case -202: msg = LocalText.TextMsgBatchChan; break;
				case -107: msg = LocalText.TextMsgBatchStripAlignErr; break;
				case -203: msg = LocalText.TextMsgBatchDepth; break;
				case -104:	msg = LocalText.TextMsgBatchRaw2; break;
				case -111:	msg = LocalText.TextMsgBatchErrev; break;
				case -110:	msg = LocalText.TextMsgBatchErrinfo; break;
				case -113:	msg = LocalText.TextMsgBatchErrload; break;
				case -105:	msg = LocalText.TextMsgBatchStripJpeg; break;//Strip-By-strip was selected together with JPEG output file format
			}

			// Unlisted negative codes still log the code, with an empty description.
			NotifyProgress(String.Format("{0} {1}\n{2}", LocalText.TextMsgBatchErrCode, code, msg), ELoggingType.Normal);

		}
		protected void StartProcess()
		{
			string newOutput = this.GetCurrentOutputPath();
			Console.WriteLine("Output path: " + this.GetCurrentOutputPath());

			cancelled = false;
			//init the process with correct settings
			InitProcess();
			//init state
			if (!outputDirs.ContainsKey(this.GetCurrentOutputPath()))
				//changed in TreatCode to true when an output file is generated
				outputDirs[GetCurrentOutputPath()] = false;
			
				
			// Local progress restarts for every set. Its maximum was set while building the
			// arguments.
			ProgressLocal = 0;

			try 
			{
				procQuarevelCL.Start();
				Console.WriteLine("Started QuarevelCL");

				MiscUtils.Process2Monitor = procQuarevelCL;

				ReadOutputDelegate rod = new ReadOutputDelegate(ReadOutput);
				// Output is read on a separate thread so the tool cannot block on a full output
				// pipe while this thread waits for it to exit.
				System.IAsyncResult outTask = rod.BeginInvoke(procQuarevelCL.StandardOutput, null, null);

				procQuarevelCL.WaitForExit();
				// Unix keeps only the low byte of an exit code: there 1..255 stand for -255..-1
				TreatReturnCode(Environment.OSVersion.Platform == PlatformID.Unix && procQuarevelCL.ExitCode > 0 ? procQuarevelCL.ExitCode - 256 : procQuarevelCL.ExitCode);
				// Waits for the reader to finish so that all codes from this set, including output
				// reports, are handled before the next set changes indexImage.
				outTask.AsyncWaitHandle.WaitOne();
			}
			catch (Exception x)
			{
						

				NotifyProgress("** Error occured during batch: " + x.Message, ELoggingType.Debug);
				Console.WriteLine("Got exception starting batch: " + x + "\r\n" + x.StackTrace);
				String msg = (x).Message;
			}
			finally
			{
				NotifyProgress(String.Format("\t\tMem used: {0}", MiscUtils.maxProcessMemory), ELoggingType.Debug);
				MiscUtils.Process2Monitor = null;

				//since we do not get to call ((System.Diagnostics.Process)procQuarevelCL).Close();
				//(because InvalidOperationException was thrown by WaitForExit() if the thread was killed
				//by user), we must take care of closing the handle through calling Dispose().
				//closing the handle should be done also after a blind kill of thread
				//use of Component.Dispose() : http://msdn2.microsoft.com/en-us/library/system.diagnostics.process.aspx
				procQuarevelCL.Dispose();

				//kinda policing way to check if the process has finished or not
				int generation = System.GC.GetGeneration(procQuarevelCL);
				// The field is cleared so StopBatch does not touch a disposed process between
				// sets.
				procQuarevelCL = null;
				GC.Collect(generation);
			}
		}
		#endregion
		#region Monopolistic Native/Managed Backbone call
		//represents the main call for the HDR/TM out-of-core mostek
		delegate void SpawnDelegate();
		protected void StartBatchProcess()
		{
			//Hashtable for the outputted directory
			outputDirs = new Hashtable();
			// Folder lookup caches are created only when the matching file search is enabled.
			// GetXMPSettingsFile uses them only in that case.
			if (FindDetailsEnhancerSettingsFromFile)
				folderXMPDEFiles = new Hashtable();
			if (FindToneCompressorSettingsFromFile)
				folderXMPTCFiles = new Hashtable();

			//final output message
			string msg = string.Empty;
			cancelled = false;
			try{
				//save the number of sets (max global progress)
				int count = numberOfImagesInSet.Length;
				maxGlobalProgress = count;
	
				//loop over the batch process & call StartProcess()
				indexImage = 0;
				// The loop counter is the property, so every step raises the global progress
				// event. The cancel flag is checked only between sets.
				for (ProgressGlobal = 0; ProgressGlobal < count && !cancelled; ProgressGlobal++)
				{
					NotifyProgress(FormatNumberFileName(LocalText.TextMsgBatchLoading), ELoggingType.Normal);

					StartProcess();

					// Moves to the first image of the next set. For example, with sets {3, 5}, the
					// second set starts at index 3.
					indexImage += numberOfImagesInSet[progressGlobal];
				}
				
				
				//final message output
				if (cancelled)
					msg = LocalText.TextMsgBatchStop;
				else if (PopulatedOutputFolders.Length == 0)
					msg = LocalText.TextMsgBatchEndNoOutput;
				else
				{
					string strDir;
					// For source-relative output, the report shows the relative folder, because
					// each set has a different absolute location.
					if (OutputRelativeToSource)
						strDir = outputPath;
					else
						strDir = MiscUtils.UrlToFormattedUrl(MiscUtils.PathToUrl(outputPath));
					msg = string.Format(LocalText.TextMsgBatchEnd,strDir);
				}
			}catch (SystemException x) { 
				String str = x.ToString();
				if (progressGlobal > 0)
					msg = string.Format(LocalText.TextMsgBatchEnd, outputPath);
				msg = LocalText.TextMsgBatchEnderror;
			}

			NotifyProgress(msg, ELoggingType.Normal);
		}

		/// <summary>
		/// Starts the spawn of the thread for the batch
		/// </summary>
		public void StartBatch()
		{
			SpawnDelegate spawn = new SpawnDelegate(this.StartBatchProcess);
			// The batch runs on a thread pool thread, and BatchDone is called on that thread too.
			// Event handlers are therefore raised off the UI thread and must marshal to it
			// themselves.
			spawn.BeginInvoke(new AsyncCallback(this.BatchDone), null);
		}
		protected void BatchDone(System.IAsyncResult res)
		{
			// The flag reflects whether StopBatch was called during the batch.
			if (BatchFinished!=null)
				BatchFinished(cancelled);
			if (notifierCallBack!=null)
				notifierCallBack(this, cancelled?EProcessDoneState.Cancel:EProcessDoneState.Success);
		}
		#endregion
		#region IProcess Members

		ProgressNotifier notifier = null;
		ProcessingDoneHandler notifierCallBack = null;

		/// <summary>
		/// Needs callback function to end the processing (that may be threaded)
		/// </summary>
		/// <param name="callBack">The callback who waits for ending</param>
		public void StartProcess(ProcessingDoneHandler callBack)
		{
			// The callback must be stored before the batch starts, because BatchDone reads it on
			// the worker thread.
			notifierCallBack = callBack;
			StartBatch();
		}
		/// <summary>
		/// Stops the batch process (calls StopBatch)
		/// </summary>
		public void StopProcessing()
		{
			StopBatch();
		}
		/// <summary>
		/// The progressing instance that notifies the progress to the handler
		/// </summary>
		public ProgressNotifier ProgressMeter
		{
			get { return notifier; }
			set { notifier = value; }
		}
		#endregion
	}
}
