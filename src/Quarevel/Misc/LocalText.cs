/*
 * Holds the program's English display texts as constants, plus lookups that turn registry values
 * and method codes into text. The address properties ask RegistryAccess for a value in the General
 * section on every read, passing a built-in address with the key, and cast the result to string.
 * The method-name lookups map tone mapping methods through an array indexed by the enum's integer
 * value and blending types through a switch, and an integer code picks between the two by range.
 * Texts with placeholders are filled by callers, for example with String.Format, using the
 * arguments named in their comments.
 */
using System;

namespace Quarevel.Misc
{
	/// <summary>
	/// The texts the program shows, in English. Texts formatted by their callers take the
	/// arguments named in their comment.
	/// </summary>
	public static class LocalText
	{
		#region Addresses
		/// <summary>
		/// Registry values (General section) that point the update feed and the online help at
		/// other addresses. The feed may be a local file path.
		/// </summary>
		private const string KeyUpdateUrl = "UpdateUrl";
		private const string KeySupportUrl = "SupportUrl";
		/// <summary>
		/// Read by UrlFAQ in the same way that KeySupportUrl is read by UrlSupport.
		/// </summary>
		private const string KeyFaqUrl = "FaqUrl";

		/// <summary>
		/// The RSS feed that VersionRssReader reads.
		/// </summary>
		public static string TextUpdateUrl2Check
		{
			// Nothing is cached, so a changed registry value takes effect on the next read. The
			// cast is a plain cast: a null result stays null, and a stored value of a type other
			// than string throws InvalidCastException.
			get { return (string)RegistryAccess.GetQuarevelKey(RegistryAccess.GeneralSection, KeyUpdateUrl, "http://localhost/quarevel/versions.rss"); }
		}
		public static string UrlSupport
		{
			// Same lookup as TextUpdateUrl2Check, under the SupportUrl value.
			get { return (string)RegistryAccess.GetQuarevelKey(RegistryAccess.GeneralSection, KeySupportUrl, "http://localhost/quarevel/support.html"); }
		}
		public static string UrlFAQ
		{
			// Same lookup as TextUpdateUrl2Check, under the FaqUrl value.
			get { return (string)RegistryAccess.GetQuarevelKey(RegistryAccess.GeneralSection, KeyFaqUrl, "http://localhost/quarevel/faq.html"); }
		}
		#endregion Addresses

		#region Method names
		/// <summary>
		/// Position i holds the name of the tone mapping method whose integer value is i, so these
		/// entries must follow the enum's order. The array's four entries also set the range of
		/// codes that GetMethodName(int) treats as tone mapping.
		/// </summary>
		private static readonly string[] ToneMappingNames = { "Unknown", "Details Enhancer", "Tone Compressor", "Contrast Optimizer" };

		public static string GetMethodName(EToneMappingMethod method)
		{
			// There is no fallback here. A value outside 0 to 3, such as a code of 4 cast to the
			// enum, throws IndexOutOfRangeException.
			return ToneMappingNames[(int)method];
		}

		/// <summary>
		/// The file name part for settings of the method, e.g. "DetailsEnhancer".
		/// </summary>
		public static string GetMethodNameShort(EToneMappingMethod method)
		{
			// The enum identifier is returned as it stands, so renaming a member changes the
			// settings file names built from it. An undefined value comes back as its digits.
			return method.ToString();
		}

		public static string GetMethodName(EBlendingType method)
		{
			// Only three blending types have their own wording, and every other member shows its
			// identifier.
			switch (method)
			{
				case EBlendingType.TwoImages: return "Two Images";
				case EBlendingType.BlendAverageTm: return "Average, tone mapped";
				case EBlendingType.BlendAverageTmEnhanced: return "Average, details enhanced";
				// An undefined value cast to the enum shows as its number, for example "7".
				default: return method.ToString();
			}
		}

		/// <summary>
		/// A code from 0 to 3 names a tone mapping method, any other a blending type (the
		/// blending types Auto, Average and TwoImages share codes with tone mapping methods).
		/// </summary>
		public static string GetMethodName(int method)
		{
			// The bound comes from the array length, so codes 0 to 3 name tone mapping methods.
			// For example, 2 gives "Tone Compressor", while -1 and 4 go on to the blending switch.
			if (method >= 0 && method < ToneMappingNames.Length)
				return GetMethodName((EToneMappingMethod)method);
			// Negative codes also land here. A code with no blending member is returned as its
			// digits rather than failing.
			return GetMethodName((EBlendingType)method);
		}
		#endregion Method names

		#region Labels and tool tips
		public const string TextAllImagesExtensionLabel = "All images";
		public const string TextExportDefaultProgram = "Default viewer";
		public const string BlendingImage1 = "First image";
		public const string BlendingImage2 = "Second image";
		/// <summary>
		/// Names of the built-in Details Enhancer presets, ':'-separated, in the order of
		/// PresetControl's files Natural, SmoothSkies, Painterly, Grunge.
		/// </summary>
		public const string TextDetailsEnhancerBuiltinPresetNames = "Natural:Smooth Skies:Painterly:Grunge";

		public const string TextHlpTmSat = "Colour saturation of the result";
		public const string TextHlpTmSmooth = "Light smoothing: higher levels give a more natural look with fewer halos";
		public const string TooltipSldColorTemp = "Colour temperature: cooler to the left, warmer to the right";
		public const string TooltipWhitePoint = "Share of the brightest pixels clipped to white";
		public const string TooltipBlackPoint = "Share of the darkest pixels clipped to black";
		public const string TextTooltipToneCompressorSldBrightness = "Overall brightness of the result";
		public const string TextTooltipToneCompressorSldTonalRange = "Tonal range compression: higher values bring highlights and shadows closer";
		public const string TextTooltipToneCompressorSldContrastAdaptation = "Contrast adaptation: how much the contrast follows the local brightness";
		public const string TextToolTipAdjustAccentuation = "Strength of the highlights and shadows fusion";
		public const string TextToolTipAdjustBlendingPoint = "Brightness level at which the exposures are blended";
		public const string TextToolTipAdjustShadows = "Brightens the shadows";
		/// <summary>
		/// Same wording as TooltipWhitePoint, but it is a separate constant, so editing one leaves
		/// the other unchanged.
		/// </summary>
		public const string TextToolTipAdjustWhiteClip = "Share of the brightest pixels clipped to white";
		/// <summary>
		/// Same wording as TooltipBlackPoint, kept as a separate constant.
		/// </summary>
		public const string TextToolTipAdjustBlackClip = "Share of the darkest pixels clipped to black";
		public const string TextToolTipAdjustMidtonesAdjustment = "Brightness of the midtones";
		public const string TooltipChkPano = "The image is a 360 degree panorama: its left and right edges join";
		public const string TooltipIntensiveRadius = "Radius of the area each pixel is blended over";
		public const string TooltipBlendingStrength = "Strength of the local blending";
		#endregion Labels and tool tips

		#region Progress
		/// <summary>{0}: method name.</summary>
		public const string TextToneMappingProcessingStatus = "Tone mapping ({0})...";
		/// <summary>{0}: method name.</summary>
		public const string TextBlendingProcessingStatus = "Fusing exposures ({0})...";
		/// <summary>
		/// Same wording as TextMsgBatchHdri. The two are independent, so they can drift apart if
		/// only one is edited.
		/// </summary>
		public const string TextTxtCombiHdr = "Generating HDR image...";
		public const string TextTxtReduceCA = "Reducing chromatic aberrations...";
		public const string TextTxtReduceNoise = "Reducing noise...";
		public const string TextTxtAlign = "Aligning images...";
		/// <summary>
		/// Has no placeholder. TextTxtLoad3 is the variant that names the raw file.
		/// </summary>
		public const string TextTxtLoad2 = "Loading images...";
		/// <summary>{0}: file name.</summary>
		public const string TextTxtLoad3 = "Converting raw file {0}...";
		#endregion Progress

		#region Batch
		// The progress texts below get {0}: number of images in the set, {1}: its first file.
		public const string TextMsgBatchLoading = "Processing set of {0} images starting with {1}";
		/// <summary>
		/// Has no placeholders. If it is formatted with the set's count and first file,
		/// String.Format ignores the extra arguments and returns the text unchanged.
		/// </summary>
		public const string TextTxtRaw = "Converting raw files...";
		public const string TextMsgBatchAlign = "Aligning images...";
		public const string TextMsgBatchHdri = "Generating HDR image...";
		/// <summary>
		/// Strip mode goes with the alignment texts below it. Images are not aligned in this mode,
		/// and JPEG output is refused.
		/// </summary>
		public const string TextMsgBatchStripHdri = "Generating HDR image strip by strip...";
		public const string TextMsgBatchAve = "Fusing exposures (Average)...";
		public const string TextMsgBatchAdjust = "Fusing exposures (Adjust)...";
		public const string TextMsgBatchAuto = "Fusing exposures (Auto)...";
		public const string TextMsgBatchIntensive = "Fusing exposures (Intensive)...";
		public const string TextMsgBatchTm1 = "Tone mapping (Details Enhancer)...";
		public const string TextMsgBatchTm2 = "Tone mapping (Tone Compressor)...";
		/// <summary>{0}: strip number.</summary>
		public const string TextMsgBatchStripProcess = "Processing strip {0}...";
		public const string TextMsgBatchWarnStripAlign = "Warning: images are not aligned when the HDR image is generated strip by strip.";
		/// <summary>{0}: file name, {1}: method name.</summary>
		public const string TextBatchUsingXMPFile = "Using settings file {0} for {1}.";
		/// <summary>{0}: method name.</summary>
		public const string TextBatchNoXMPFileFound = "No settings file found for {0}: the current settings are used.";
		/// <summary>
		/// A label with no placeholder. Any code shown with it must be joined on by the caller.
		/// </summary>
		public const string TextMsgBatchErrCode = "Error code";
		public const string TextMsgBatchErrsize = "The images of the set differ in size.";
		public const string TextMsgBatchErrload = "An image of the set could not be loaded.";
		public const string TextMsgBatchErrcomp = "An image of the set uses a compression that is not supported.";
		public const string TextMsgBatchChan = "The images of the set differ in number of channels.";
		public const string TextMsgBatchDepth = "The images of the set differ in bit depth.";
		public const string TextMsgBatchStripAlignErr = "Images cannot be aligned when the HDR image is generated strip by strip.";
		public const string TextMsgBatchRaw2 = "A raw file of the set could not be converted.";
		public const string TextMsgBatchErrev = "The exposures of the set could not be determined.";
		public const string TextMsgBatchErrinfo = "The image information of the set could not be read.";
		/// <summary>
		/// Names TIFF as the output format to choose when the HDR image is generated strip by
		/// strip.
		/// </summary>
		public const string TextMsgBatchStripJpeg = "Strip by strip processing cannot save JPEG files: choose TIFF.";
		public const string TextMsgBatchStop = "Batch processing stopped.";
		public const string TextMsgBatchEndNoOutput = "Batch processing finished: no image was saved.";
		/// <summary>{0}: output folder.</summary>
		public const string TextMsgBatchEnd = "Batch processing finished. The results are in {0}";
		public const string TextMsgBatchEnderror = "Batch processing stopped on an error.";
		public const string TextMsgOutOfMemoryBatch = "Not enough memory to process the set.";
		/// <summary>
		/// The out-of-memory texts go from plain, to suggesting strip mode, to suggesting
		/// conversion to TIFF plus strip mode.
		/// </summary>
		public const string TextMsgOutOfMemoryBatchUseStrip = "Not enough memory to process the set. Try generating the HDR image strip by strip.";
		/// <summary>
		/// Pairs the TIFF advice with TextMsgBatchStripJpeg: strip mode works with TIFF and not
		/// JPEG.
		/// </summary>
		public const string TextMsgOutOfMemoryBatchConvertUseStrip = "Not enough memory to process the set. Try converting the images to TIFF and generating the HDR image strip by strip.";
		#endregion Batch

		#region Errors
		/// <summary>{0}: file name.</summary>
		public const string TextMsgErrOpen = "The file {0} could not be opened.";
		/// <summary>{0}: file name.</summary>
		public const string TextMsgErrTifComp1 = "The TIFF file {0} could not be opened.";
		/// <summary>
		/// Has no placeholder. It reads as the second line after TextMsgErrTifComp1, which names
		/// the file.
		/// </summary>
		public const string TextMsgErrTifComp2 = "Its compression is not supported: save it uncompressed or with LZW compression.";
		public const string MsgPsdNotRgb = "Only RGB PSD files are supported.";
		public const string TextMsgErrRawConversion = "The raw file could not be converted.";
		public const string TextMsgErrBadFileType = "This type of file is not supported.";
		public const string TextMsgErrDim = "The images differ in size.";
		public const string TextMsgErrDepth = "The images differ in bit depth.";
		public const string TextMsgErrChannels = "The images differ in number of channels.";
		public const string TextMsgErrFormat = "The images differ in file format.";
		public const string TextMsgErrProcessNoImages = "There are no images to process.";
		/// <summary>
		/// Both exposure texts explain why no HDR image can be made: the exposures are either
		/// missing or all equal.
		/// </summary>
		public const string TextMsgHdrExposuresMissing = "The exposures of the images are missing: they cannot be merged into an HDR image.";
		public const string TextMsgHdrExposuresSame = "The images have the same exposure: they cannot be merged into an HDR image.";
		public const string TextMsgNotEnoughMemory = "Not enough memory.";
		public const string TextMsgOutOfMemCombine = "Not enough memory to tone map this image.";
		/// <summary>{0}: the detail below.</summary>
		public const string TextXmpLoadError = "The settings could not be loaded:\n{0}";
		// The details get {0}: file name, {1}: method name.
		public const string TextXmpNoFileError = "The file {0} does not exist.";
		/// <summary>
		/// Uses only {0}. A method name passed as {1} is ignored when formatting.
		/// </summary>
		public const string TextXmpInvalidFileError = "The file {0} is not a valid settings file.";
		/// <summary>
		/// The only detail text that uses {1}. For example, "a.xmp" and "Tone Compressor" give "The
		/// file a.xmp does not hold settings for Tone Compressor."
		/// </summary>
		public const string TextXmpWrongMethodError = "The file {0} does not hold settings for {1}.";
		/// <summary>
		/// Once formatted, each detail text becomes the {0} of TextXmpLoadError, after its line
		/// break.
		/// </summary>
		public const string TextXmpUnknownError = "The file {0} could not be read.";
		#endregion Errors
	}
}
