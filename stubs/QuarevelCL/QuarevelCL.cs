// Stand-in for QuarevelCL.exe, the command-line processor that batch processing
// (AldeFen.Processing.Batch.BatchProcessor) runs once per set. It reads the switches of
// QuarevelConstants "Command line parameters" and the quoted input files, does the work with the
// program's own processors, prints one a line the progress codes BatchProcessor.TreatCode reads,
// and exits with 0 or a negative code that BatchProcessor.TreatReturnCode knows.
// Output names (this stand-in's own): base + suffix (-ns) + tag + extension in the -d folder. The
// base is the first image's name (-n 0), with the set number q (-q) as "Set<q>_" before it (-n 1),
// "<q>_" before it (-n 2), "_Set<q>" after it (-n 3) or "_<q>" after it (-n 4), or the -o name
// (-n 9), then numbered "_2", "_3"... while the set's first output exists. The HDR image has no tag;
// a tone mapped or fused image is tagged with its method ("_DetailsEnhancer", "_Average"), except
// under -n 9 when it is the only one.
using System;
using System.Collections;
using System.IO;

using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using AldeFen;
using AldeFen.Processing;

namespace QuarevelCL
{
	/// <summary>
	/// The command-line processor: one set of images in, the results the switches ask for out
	/// </summary>
	public class Program
	{
		#region Members
		private ArrayList inputs = new ArrayList();
		private bool generateHdr = false;
		private bool alignImages = false;
		private int alignmentType = 0;
		private bool noCrop = false;
		private bool pano360 = false;
		private bool reduceCA = false;
		private bool reduceNoise = false;
		private EGhostingType ghostingType = EGhostingType.None;
		private int ghostingDetection = (int)EGhostingDetection.Normal;
		private ECurveType curveType = ECurveType.FromColorProfile;
		private int colorTemperature = (int)EWhiteBalance.AsShot;
		private int outputColorSpace = (int)EColorProfile.AdobeRgb;
		private Hashtable xmpFiles = new Hashtable();		// EToneMappingMethod to XMP file
		private ArrayList toneMappings = new ArrayList();	// EToneMappingMethod
		private ArrayList blendings = new ArrayList();		// EBlendingType
		private Hashtable blendingValues = new Hashtable();	// settings key to value
		private int naming = 0;
		private string suffix = string.Empty;
		private string setNumber = "1";
		private string customName = string.Empty;
		private string hdrSaving = "hdr";
		private int ldrBits = 0;
		private int jpegQuality = 0;
		private string ldrFormat = QuarevelConstants.CommandLineSavingFormatJpeg;
		private string destPath = string.Empty;
		private string baseName = null;
		#endregion

		/// <summary>
		/// Runs one set; the exit code is 0 or the negative code of the failure
		/// </summary>
		public static int Main(string[] args)
		{
			RegistryAccess.MainAssembly = typeof(PhotoImage).Assembly;
			Program program = new Program();
			try
			{
				program.ParseArguments(args);
				return program.Run();
			}
			catch (OutOfMemoryException)
			{
				return (int)EReturnCode.OutOfMemory;
			}
			catch (Exception ex)
			{
				// Pixels that cannot be read; any other failure is told on a line of its own
				Console.WriteLine(ex.Message);
				return ex is QuarevelException || ex is IOException ? -112 : -1;
			}
		}

		#region Switches
		/// <summary>
		/// Takes the switches in order, a later one replacing an earlier one of the same kind
		/// </summary>
		private void ParseArguments(string[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				string arg = args[i];
				if (!arg.StartsWith("-"))
				{
					inputs.Add(NativePath(arg));
					continue;
				}
				switch (arg)
				{
					case "-3": generateHdr = true; break;
					case "-0": blendings.Add(EBlendingType.Average); break;
					case "-1": blendings.Add(EBlendingType.Auto); break;
					case "-p": pano360 = true; break;
					case "-ca": reduceCA = true; break;
					case "-no": reduceNoise = true; break;
					case "-t1": toneMappings.Add(EToneMappingMethod.DetailsEnhancer); break;
					case "-t2": toneMappings.Add(EToneMappingMethod.ToneCompressor); break;
					case "-x1": xmpFiles[EToneMappingMethod.DetailsEnhancer] = NativePath(args[++i]); break;
					case "-x2": xmpFiles[EToneMappingMethod.ToneCompressor] = NativePath(args[++i]); break;
					case "-g":
						// the level, after a 1 for ripples
						string ghosting = args[++i];
						ghostingType = ghosting.Length > 1 ? EGhostingType.Ripples : EGhostingType.Moving;
						ghostingDetection = int.Parse(ghosting.Substring(ghosting.Length - 1));
						break;
					case "-cu": curveType = args[++i] == QuarevelConstants.CommandLineHdrTonalCurveRecover ? ECurveType.Recovered : ECurveType.FromColorProfile; break;
					case "-wb": colorTemperature = int.Parse(args[++i]); break;
					case "-co": outputColorSpace = int.Parse(args[++i]); break;
					case "-n": naming = int.Parse(args[++i]); suffix = string.Empty; break;
					case "-ns": naming = int.Parse(args[++i]); suffix = args[++i]; break;
					case "-q": setNumber = args[++i]; break;
					case "-o": customName = args[++i]; break;
					case "-bi": ldrBits = int.Parse(args[++i]); break;
					case "-h": hdrSaving = args[++i]; break;
					case "-j": jpegQuality = int.Parse(args[++i]); break;
					case "-s": ldrFormat = args[++i]; break;
					case "-d": destPath = NativePath(args[++i]); break;
					// EV spacing, processors, keyword (the saving reads it from the settings),
					// demosaicing and scratch disk: their value is not used here
					case "-e": case "-ef": case "-mp": case "-k": case "-r": case "-md": i++; break;
					// strip by strip, TIFF as raw and -z: the whole image is processed at once
					case "-mh": case "-tr": case "-z": break;
					default:
						if (arg.StartsWith(QuarevelConstants.CommandLineAlign))
						{
							alignImages = true;
							alignmentType = arg[2] - '1';
							noCrop = arg.EndsWith("n");
						}
						else if (arg.StartsWith(QuarevelConstants.CommandLineHSAdjust))
							AddBlending(EBlendingType.Adjust, arg[2], "abscwkm", new string[] { QuarevelConstants.PropertyAdjustAccentuation,
								QuarevelConstants.PropertyAdjustBlendingPoint, QuarevelConstants.PropertyAdjustShadows, QuarevelConstants.PropertyAdjustSaturation,
								QuarevelConstants.PropertyAdjustWhite, QuarevelConstants.PropertyAdjustBlack, QuarevelConstants.PropertyAdjustMidtone }, args[++i]);
						else if (arg.StartsWith(QuarevelConstants.CommandLineIntensive))
							AddBlending(EBlendingType.Intensive, arg[2], "rsc", new string[] { QuarevelConstants.PropertyBlendingIntensiveRadius,
								QuarevelConstants.PropertyBlendingIntensiveStrength, QuarevelConstants.PropertyBlendingIntensiveColorSaturation }, args[++i]);
						else
							throw new ArgumentException("Unknown switch " + arg);
						break;
				}
			}
		}

		/// <summary>
		/// Adds the blending once and keeps the value of its parameter named by the letter
		/// </summary>
		private void AddBlending(EBlendingType type, char letter, string letters, string[] keys, string value)
		{
			if (!blendings.Contains(type))
				blendings.Add(type);
			blendingValues[keys[letters.IndexOf(letter)]] = float.Parse(value);
		}

		/// <summary>
		/// The batch writes Windows paths; here the platform's separator is used
		/// </summary>
		private static string NativePath(string path)
		{
			return path.Replace('\\', Path.DirectorySeparatorChar);
		}
		#endregion

		#region Work
		/// <summary>
		/// Checks the set, then generates the HDR image, tone maps it (or the single input) and
		/// fuses the exposures, saving each result
		/// </summary>
		private int Run()
		{
			PhotoImage[] photos;
			try { photos = GetInputPhotos(); }
			catch (Exception) { return -110; }
			bool hasRaws = false;
			foreach (PhotoImage photo in photos)
			{
				if (photo.ImageFormat == EImageFormatType.Unknown)
					return -110;
				if (photo.Width != photos[0].Width || photo.Height != photos[0].Height)
					return -201;
				if (photo.SamplesPerPixel != photos[0].SamplesPerPixel)
					return -202;
				if (photo.BitsPerSample != photos[0].BitsPerSample)
					return -203;
				hasRaws |= photo.IsRaw;
			}
			Directory.CreateDirectory(destPath);
			if (hasRaws)
				Print(1001);
			if (alignImages && (generateHdr || blendings.Count > 0))
				Print(1010);

			PhotoImage toneMappingInput = null;
			if (generateHdr)
			{
				HdrGenerator generator = new HdrGenerator();
				generator.InputPhotos = photos;
				if (generator.ExifMissing() != EExposureInfo.Standard)
					return -111;
				Print(1103);
				SetAlignment(generator);
				generator.CurrentSettings.ReduceChromaticAberrations = reduceCA;
				generator.CurrentSettings.ReduceNoise = reduceNoise;
				generator.GhostingType = ghostingType;
				generator.GhostingDetection = (EGhostingDetection)ghostingDetection;
				generator.CurveType = curveType;
				generator.ColorTemperature = colorTemperature;
				generator.OutputColorSpace = (EColorProfile)outputColorSpace;
				toneMappingInput = Process(generator);
				generator.Dispose();
				if (hdrSaving != QuarevelConstants.CommandLineHdrSavingNone)
					Save(toneMappingInput, string.Empty, hdrSaving == QuarevelConstants.CommandLineHdrSavingExr ? EImageFormatType.Exr : EImageFormatType.Hdr);
			}
			else if (toneMappings.Count > 0)
				toneMappingInput = new PhotoImage((string)inputs[0]);

			foreach (EToneMappingMethod method in toneMappings)
			{
				Print(method == EToneMappingMethod.DetailsEnhancer ? 1201 : 1202);
				ToneMapper toneMapper = new ToneMapper(method, toneMappingInput.DocumentType);
				if (xmpFiles[method] != null)
					toneMapper.LoadXmpParams((string)xmpFiles[method]);
				if (pano360)
					toneMapper.CurrentSettings.IsPano360 = true;
				toneMapper.InputPhoto = toneMappingInput;
				toneMapper.DisposeInput = false;
				SaveLdr(Process(toneMapper), LocalText.GetMethodNameShort(method));
			}

			foreach (EBlendingType type in blendings)
			{
				Print(type == EBlendingType.Average ? 1100 : type == EBlendingType.Auto ? 1101 : type == EBlendingType.Adjust ? 1102 : 1104);
				Blender blender = new Blender(type);
				blender.InputPhotos = GetInputPhotos();
				SetAlignment(blender);
				blender.ApplySettings(blendingValues);
				blender.CurrentSettings.Is360 = pano360;
				SaveLdr(Process(blender), LocalText.GetMethodName(type));
				blender.Dispose();
			}
			return 0;
		}

		/// <summary>
		/// Fresh images (information only): each processor loads the pixels in its own layout
		/// </summary>
		private PhotoImage[] GetInputPhotos()
		{
			PhotoImage[] photos = new PhotoImage[inputs.Count];
			for (int i = 0; i < photos.Length; i++)
				photos[i] = new PhotoImage((string)inputs[i], false);
			return photos;
		}

		private void SetAlignment(PhotoProcessor processor)
		{
			processor.AlignImages = alignImages;
			processor.AlignmentType = (EAlignmentType)alignmentType;
			processor.AlignmentCrop = !noCrop;
		}

		/// <summary>
		/// Runs the processor here and gives its result; a failure is thrown
		/// </summary>
		private static PhotoImage Process(PhotoProcessor processor)
		{
			processor.InvokeExecuteProcess();
			if (processor.LastException != null)
				throw processor.LastException;
			return processor.OutputPhoto;
		}
		#endregion

		#region Saving
		/// <summary>
		/// Saves a tone mapped or fused image: JPEG in 8 bits, TIFF in 16 bits unless -bi 8
		/// </summary>
		private void SaveLdr(PhotoImage photo, string method)
		{
			bool isTiff = ldrFormat == QuarevelConstants.CommandLineSavingFormatTiff;
			if (!isTiff || ldrBits == 8)
				photo.From16To8();
			string tag = naming.ToString() == QuarevelConstants.CommandLineNamingCustom && toneMappings.Count + blendings.Count == 1 ? string.Empty : "_" + method;
			Save(photo, tag, isTiff ? EImageFormatType.Tiff : EImageFormatType.Jpeg);
		}

		/// <summary>
		/// Saves the image under the set's name with the tag, and tells it (code 5000)
		/// </summary>
		private void Save(PhotoImage photo, string tag, EImageFormatType format)
		{
			if (baseName == null)
				SetBaseName(tag, format);
			photo.FileName = GetOutputName(tag, format);
			int quality = RegistryAccess.JpegQuality;
			if (jpegQuality > 0)
				RegistryAccess.JpegQuality = jpegQuality;
			try
			{
				if (!photo.Save(format))
					throw new IOException("Cannot write " + photo.FileName);
			}
			finally
			{
				RegistryAccess.JpegQuality = quality;
			}
			Print(5000);
		}

		/// <summary>
		/// The name all outputs of the set share, set at the first one
		/// </summary>
		private void SetBaseName(string tag, EImageFormatType format)
		{
			string first = Path.GetFileNameWithoutExtension((string)inputs[0]);
			switch (naming.ToString())
			{
				case QuarevelConstants.CommandLineNamingSetStartLong: baseName = "Set" + setNumber + "_" + first; break;
				case QuarevelConstants.CommandLineNamingSetStartShort: baseName = setNumber + "_" + first; break;
				case QuarevelConstants.CommandLineNamingSetEndLong: baseName = first + "_Set" + setNumber; break;
				case QuarevelConstants.CommandLineNamingSetEndShort: baseName = first + "_" + setNumber; break;
				case QuarevelConstants.CommandLineNamingCustom:
					baseName = customName;
					for (int number = 2; File.Exists(GetOutputName(tag, format)); number++)
						baseName = customName + "_" + number;
					break;
				default: baseName = first; break;
			}
		}

		private string GetOutputName(string tag, EImageFormatType format)
		{
			string extension = format == EImageFormatType.Hdr ? ".hdr" : format == EImageFormatType.Exr ? ".exr" : "." + ldrFormat;
			return Path.Combine(destPath, baseName + suffix + tag + extension);
		}

		private static void Print(int code)
		{
			Console.WriteLine(code);
			Console.Out.Flush();
		}
		#endregion
	}
}
