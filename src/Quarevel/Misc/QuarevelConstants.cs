/*
 * Holds fixed values shared across the application: record lengths for metadata blocks, extension
 * tables grouped by image format, save-dialog filter strings, window layout defaults, property key
 * names and command-line switches. Every member is static, so no instance is needed to read them.
 * Several tables are built from one another: the JPEG, TIFF and EXR extension arrays reuse
 * command-line value strings, the default-extension properties read index 0 of those arrays, and
 * the grouped extension table collects the arrays declared above it.
 */
using System;
using System.IO;
using System.Collections;   // For ArrayList
using System.Xml;           // For Xml format to store settings
using System.Globalization; // for CultureInfo
using System.Threading;     // Needed for Mutex
using System.Reflection;    // for Assembly

using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace Quarevel.Misc
{
    /// <summary>
    /// Summary description for QuarevelConstants.
    /// </summary>
    public class QuarevelConstants
    {
        /// <summary>
        /// Const values are copied into every assembly that reads them at compile time, so after
        /// changing one, the assemblies that depend on it must be rebuilt to see the new value.
        /// </summary>
        public const int XmpParamsLength = 18;
        public const int LumParamMax = 7;

        // Exif0
        public const int Exif0Length = 21;
        public const int ModelLength = 64;
        public const int TimeLength = 20;                   // length of Exif time string
        public const int ExifLength = 42;
        // RawInfo0
        public const int RawInfo0Length = 20;
        // Gps0
        public const int Gps0Length = 20;
        /// <summary>
        /// Adds two entries on each side of the Gps0 block, giving 2 + 20 + 2 = 24. Because
        /// Gps0Length is const, changing it moves this total at compile time as well.
        /// </summary>
        public const int GpsLength = 2 + Gps0Length + 2;
        // ImageInfo
        public const int ImageInfoLength = 41;

        public const int IptcTagHeaderLength = 5;

        public const int BlendingParamsLength = 7;

        /// <summary>
        /// Both indices derive from Exif0Length so they move with it. With 21, the offset index is
        /// 21 - 4 - 1 = 16 and the length index is 21 - 4 = 17, so the offset entry sits directly
        /// before the length entry.
        /// </summary>
        public const int IndexExifThumbOffset = Exif0Length - 4 - 1;
        public const int IndexExifThumbLength = Exif0Length - 4;

        public const int ExpositionLength = 7;              // Exif.FNumber.Numerator, Exif.FNumber.Denominator, Exif.ExposureTime.Numerator, Exif.ExposureTime.Denominator, Exif.ISOSpeedRatings / Raw.ISOSpeed, ExifEx.ExposureIndex.Numerator, ExifEx.ExposureIndex.Denominator

        public const double ToneMapHDRLargeImageMPix = 50.0;

        // Text For Extension Labels
        public const string TextJpegExtensionLabel = "JPEG";
        public const string TextTiffExtensionLabel = "TIFF";
        public const string TextPsdExtensionLabel = "PSD";
        public const string TextRawExtensionLabel = "RAW";

        // File filter for 'Save as' dialog boxes
        public const string FileFilterSaveHdr =
            ".hdr <Radiance RGBE> " + "|*.hdr"
            + "|.exr <OpenEXR - ZIP Compression>" + "|*.exr"
            + "|.exr <OpenEXR - PIZ Compression>" + "|*.exr"
            + "|.tif <Floating Point TIFF>" + "|*.tif";
        /// <summary>
        /// Like the HDR filter above, each string alternates a label and a pattern separated by
        /// '|', the layout a WinForms FileDialog.Filter takes. Here both TIFF entries share *.tif,
        /// so only the chosen filter index (1-based in that API) tells 16-bit from 8-bit.
        /// Reordering the entries changes what each index means.
        /// </summary>
        public const string FileFilterSave16bit =
            ".tif <TIFF 16-bit>" + "|*.tif"
            + "|.tif <TIFF 8-bit>" + "|*.tif"
            + "|.jpg <JPEG>" + "|*.jpg";
        /// <summary>
        /// This list puts JPEG first, where the 16-bit list puts 16-bit TIFF first, so filter index
        /// 1 means a different format in each string.
        /// </summary>
        public const string FileFilterSave8bit =
            ".jpg <JPEG>" + "|*.jpg"
            + "|.tif <TIFF>" + "|*.tif"
            + "|.bmp <Windows Bitmap>" + "|*.bmp";

        #region Supported image formats
        // Extensions
        public static readonly string[] JpegExtensions = { CommandLineSavingFormatJpeg, "jpeg" };       // File extensions used for JPEG files, first is the default
        /// <summary>
        /// As in the JPEG array above, index 0 is a command-line value ("tif"), so the TIFF default
        /// extension and the -s format value are one string and editing CommandLineSavingFormatTiff
        /// changes both. Consts can be used here even though they are declared further down.
        /// </summary>
        public static readonly string[] TiffExtensions = { CommandLineSavingFormatTiff, "tiff" };       // File extensions used for TIFF files, first is the default
        public static readonly string[] PsdExtensions = { "psd" };       // File extensions used for PSD files, first is the default
        public static readonly string[] BmpExtensions = { "bmp", "dib" };       // File extensions used for BMP files, first is the default

        public static readonly string[] HdrExtensions = { "hdr" };
        /// <summary>
        /// Reuses the -h option value "exr", so the EXR extension follows CommandLineHdrSavingExr.
        /// </summary>
        public static readonly string[] ExrExtensions = { CommandLineHdrSavingExr };
        /// <summary>
        /// Combined raw list. Index 0, "crw", is what RawDefaultExtension returns. The per-maker
        /// arrays below split most of these entries among brands, while "mos" appears only in this
        /// list.
        /// </summary>
        public static readonly string[] RawExtensions = { "crw", "cr2", "nef", "nrw", "raf", "orf", "pef",
                        "srf", "sr2", "arw", "raw", "rw2", "rwl", "mrw", "dcr", "kdc", "x3f", "dng", "fff", "3fr", "mos" };

        public static readonly string[] RawCanonExtensions = { "crw", "cr2" };
        public static readonly string[] RawNikonExtensions = { "nef", "nrw" };
        public static readonly string[] RawFujiExtensions = { "raf" };
        public static readonly string[] RawOlympusExtensions = { "orf" };
        public static readonly string[] RawSonyExtensions = { "srf", "sr2", "arw" };
        public static readonly string[] RawPentaxExtensions = { "pef" };
        public static readonly string[] RawMinoltaExtensions = { "mrw" };
        public static readonly string[] RawKodakExtensions = { "dcr", "kdc" };
        public static readonly string[] RawSigmaExtensions = { "x3f" };
        public static readonly string[] RawPanasonicExtensions = { "raw", "rw2", "rwl" };
        public static readonly string[] RawDigitalNegativeExtensions = { "dng" };
        public static readonly string[] RawHasselbladExtensions = { "fff", "3fr" };
      
        /// <summary>
        /// Static field initializers run in textual order, so every array referenced here must be
        /// declared above this line; if one were moved below it, that entry would be null when this
        /// table is built. Because the combined raw list and the per-maker lists are both included,
        /// an extension such as "cr2" matches two rows, with the combined one first.
        /// </summary>
        public static readonly string[][] AllImagesExtensionsByType = { 
					JpegExtensions, TiffExtensions, PsdExtensions, BmpExtensions 
					, HdrExtensions, ExrExtensions, RawExtensions 
					, RawCanonExtensions, RawNikonExtensions, RawFujiExtensions, RawOlympusExtensions, RawSonyExtensions, RawPentaxExtensions, RawMinoltaExtensions, RawKodakExtensions, RawSigmaExtensions, RawPanasonicExtensions, RawDigitalNegativeExtensions, RawHasselbladExtensions 
			};

        /// <summary>
        /// Flat list covering JPEG, TIFF, PSD and raw extensions. Unlike the grouped table above,
        /// it has no bmp, hdr or exr entries, and it also leaves out dib and xmp.
        /// </summary>
        public static readonly string[] AllImagesExtensions = { 
					CommandLineSavingFormatJpeg, "jpeg", CommandLineSavingFormatTiff, "tiff", "psd",
					"crw", "cr2", "nef", "raf", "orf", "pef", "srf", "sr2", "arw", "raw", "rw2", "mrw", "dcr", "kdc", "dng",
					"crw", "cr2", "nef", "raf", "orf", "srf", "sr2", "arw", "pef", "mrw", "dcr", "kdc", "x3f", "dng", "fff", "3fr", "nrw", "rwl", "mos"
			};


        public static readonly string[] XmpExtensions = { "xmp" };       // File extensions used for XMP files, first is the default

        /// <summary>
        /// Each default-extension property reads index 0 of its array at call time. readonly fixes
        /// only the array reference, so a write into an element would change what these properties
        /// return. This one yields "jpg".
        /// </summary>
        public static string JpegDefaultExtension
        {
            get { return JpegExtensions[0]; }
        }
        public static string TiffDefaultExtension
        {
            get { return TiffExtensions[0]; }
        }
        public static string BmpDefaultExtension
        {
            get { return BmpExtensions[0]; }
        }
        public static string PsdDefaultExtension
        {
            get { return PsdExtensions[0]; }
        }

        public static string HdrDefaultExtension
        {
            get { return HdrExtensions[0]; }
        }
        public static string ExrDefaultExtension
        {
            get { return ExrExtensions[0]; }
        }
        public static string RawDefaultExtension
        {
            get { return RawExtensions[0]; }
        }

        public static string XmpDefaultExtension
        {
            get { return XmpExtensions[0]; }
        }
        /// <summary>
        /// Builds "*.xmp" from the default XMP extension on every read.
        /// </summary>
        public static string XmpSearchFilter
        {
            get { return "*." + XmpDefaultExtension; }
        }
        #endregion

        
        // Import method base name
        public const string ImportMethodBaseName = "ImportFrom";

        // Form Layout Defaults
        public const int DefaultPreviewSize = 120;                                  //  Initial size of preview windows
        /// <summary>
        /// 120 x 90 keeps the ratio given by Hor2VerRatio: 120 * 0.75 = 90.
        /// </summary>
        public const int DefaultPreviewWidth = 120;
        public const int DefaultPreviewHeight = 90;
        public const int DefaultMainLeft = 15;
        public const int DefaultMainTop = 15;
        public const int DefaultMainWidth = 1000;
        public const int DefaultMainHeight = 720;
        public const int ToolBarIconW = 22;                                         //  Size of Tool bar icons
        public const int ToolBarIconH = 22;
        /// <summary>
        /// As a verbatim string, its backslashes are literal. {0} and {1} are format placeholders;
        /// filled with the two 22 values above, they give a 22x22 folder segment.
        /// </summary>
        public const string ToolBarIconPath = @"D:\Temp\icons\bw\{0}x{1}\actions\";          // Format: Size * Size
        public static readonly string[] ToolBarIconTexts = {
                "Zoom In", "Zoom Out" 
            };
        public static readonly string[] ToolBarIconNames = { "ButtonZoomIn", "ButtonZoomOut", "ButtonZoomFull", "ButtonZoomDefault" };
        public static readonly string[] ToolBarIconFiles = { "viewmag+.png", "viewmag-.png" };

        /// <summary>
        /// Float literals make the division floating point, giving 0.75; written with integer
        /// literals, 3 / 4 would be 0.
        /// </summary>
        public const float Hor2VerRatio = 3.0f / 4.0f;              //  Default H/V ratio of preview window

        public const string ImportTempFolderPrefix = "temp_lrexport2quarevel_";

        // Property / Tab Names
        public const string PropertyAlign = "Align";
        /// <summary>
        /// Prefix length plus ten more characters; the prefix is 23 characters, so this gives 33.
        /// </summary>
        public static readonly int ImportTempFolderLength = ImportTempFolderPrefix.Length + 10;
        public const string PropertyAlignmentType = "AlignmentType";
        public const string PropertyAlignmentCrop = "AlignmentCrop";
        // Tone mapping also has ToneMapperStep1, ToneMapperStep2, ToneMapperStep3 as a chain of operations
        public const string ToneMapperStep1 = "TMDE01";
        public const string ToneMapperStep2 = "TMDE02";
        public const string ToneMapperStep3 = "TMDE03";

        /// <summary>
        /// The string value of each constant below, not its field name, is the key text in use, and
        /// some differ, such as PropertyMicroContrast holding "Microcontrast". Editing a value
        /// means text spelled the old way no longer equals it.
        /// </summary>
        public const string PropertyVersion = "Version";
        public const string PropertyMethod = "Method";
        public const string PropertyDocumentType = "DocumentType";
        public const string PropertyColorSaturation = "ColorSaturation";
        public const string PropertyWhitePoint = "WhitePoint";
        public const string PropertyBlackPoint = "BlackPoint";
        public const string PropertyColorTemperature = "ColorTemperature";
        public const string PropertyLuminosity = "Luminosity";
        public const string PropertyStrength = "Strength";
        public const string PropertyLightSmoothing = "LightSmoothing";
        public const string PropertyMicroContrast = "Microcontrast";
        public const string PropertyMicroSmoothing = "Microsmoothing";
        public const string PropertyGamma = "Gamma";
        public const string PropertySaturationHighlights = "SaturationHighlights";
        public const string PropertySaturationShadows = "SaturationShadows";
        public const string PropertyHighlightsSmoothing = "HighlightsSmoothing";
        public const string PropertyShadowsSmoothing = "ShadowsSmoothing";
        public const string PropertyShadowsClipping = "ShadowsClipping";
        public const string PropertyIsPano360 = "IsPano360";
        public const string PropertySmoothing = "Smoothing";
        public const string PropertyIsSmoothingLight = "IsSmoothingLight";
        public const string PropertyBrightness = "Brightness";
        public const string PropertyCompression = "Compression";
        public const string PropertyContrast = "Contrast";
        public const string PropertyCurveType = "CurveType";
        public const string PropertyGhosting = "Ghosting";
        public const string PropertyGhostingDetection = "GhostingDetection";
        public const string PropertyOutputColorSpace = "OutputColorSpace";
        /// <summary>
        /// Holds the same value as PropertyColorTemperature, so both constants name one key;
        /// changing either one alone would turn them into two keys.
        /// </summary>
        public const string PropertyOutputColorTemperature = "ColorTemperature";

        public const string PropertyWhiteBalance = "WhiteBalance";               // RAW e.g. Daylight / Camera (etc.)

        public const string PropertyPrimaryColors = "PrimaryColors";
        public const string PropertyStripByStrip = "StripByStrip";
        public const string PropertyDefaultEV = "DefaultEV";
        public const string PropertyForceEvSpacing = "ForceEvSpacing";
        public const string PropertyReduceCA = "ReduceCA";
        public const string PropertyReduceNoise = "ReduceNoise";
        public const string PropertyBlendingType = "BlendingType";
        public const string PropertyAdjustAccentuation = "AdjustAccentuation";
        public const string PropertyAdjustBlendingPoint = "AdjustBlendingPoint";
        public const string PropertyAdjustShadows = "AdjustShadows";
        public const string PropertyAdjustSaturation = "AdjustSaturation";
        public const string PropertyAdjustWhite = "AdjustWhite";
        public const string PropertyAdjustBlack = "AdjustBlack";
        public const string PropertyAdjustMidtone = "AdjustMidtone";
        public const string PropertyBlendingImage1 = "BlendingImage1";
        public const string PropertyBlendingImage2 = "BlendingImage2";
        public const string PropertyBlendingIntensiveStrength = "BlendingIntensiveStrength";            // Internal only
        public const string PropertyBlendingIntensiveRadius = "BlendingIntensiveRadius";                // Internal only
        /// <summary>
        /// Its value drops the "Color" that appears in the field name.
        /// </summary>
        public const string PropertyBlendingIntensiveColorSaturation = "BlendingIntensiveSaturation";   // Internal only
        public const string PropertyTwoImagesIndexImage1 = "TwoImagesIndexImage1";                      // Internal only
        public const string PropertyTwoImagesIndexImage2 = "TwoImagesIndexImage2";                      // Internal only

        #region Command line parameters
        // Command line constants
        public const string CommandLineAverage = "-0";
        public const string CommandLineHSAuto = "-1";
        public const string CommandLineHSAdjust = "-2";
        public const string CommandLineIsPano360 = "-p";
        public const string CommandLineIntensive = "-4";
        public const string CommandLineIntensiveEnhanced = "-5";

        /// <summary>
        /// -h is followed by one of the two values below, "remove" or "exr". "exr" is also the EXR
        /// entry in ExrExtensions.
        /// </summary>
        public const string CommandLineHdrBuild = "-3";
        public const string CommandLineHdrSavingOption = "-h";
        public const string CommandLineHdrSavingNone = "remove";
        public const string CommandLineHdrSavingExr = "exr";
        public const string CommandLineEVSpacing = "-e";
        public const string CommandLineReduceCA = "-ca";
        public const string CommandLineReduceNoise = "-no";
        /// <summary>
        /// The moving-object and ripple codes share the values "1" and "2", so a code only means
        /// something next to the switch it follows.
        /// </summary>
        public const string CommandLineHdrGhosting = "-g";
        public const string CommandLineHdrGhostingMovingObjectsNormal = "1";
        public const string CommandLineHdrGhostingMovingObjectsHigh = "2";
        public const string CommandLineHdrGhostingRipplesNormal = "1";
        public const string CommandLineHdrGhostingRipplesHigh = "2";
        public const string CommandLineHdrTonalCurve = "-cu";
        public const string CommandLineHdrTonalCurveIcc = "0";
        public const string CommandLineHdrTonalCurveRecover = "1";
        public const string CommandLineHdrRawTemperature = "-wb";
        /// <summary>
        /// Like the tonal-curve codes above, -co takes a digit code: "0", "1" or "2".
        /// </summary>
        public const string CommandLineHdrOutputColor = "-co";
        public const string CommandLineHdrOutputColorSrgb = "0";
        public const string CommandLineHdrOutputColorAdobeRgb = "1";
        public const string CommandLineHdrOutputColorProPhotoRGB = "2";
        public const string CommandLineHdrStripByStrip = "-mh";
        public const string CommandLineScatchDisk = "-md";
        public const string CommandLineAlign = "-a";
        public const string CommandLineAlignNoCrop = "-an";
        public const string CommandLineAlignSave = "-as";

        public const string CommandLineTMDetailsEnhancer = "-t1";
        public const string CommandLineTMToneCompressor = "-t2";
        public const string CommandLineTMSettingsFileDE = "-x1";
        public const string CommandLineTMSettingsFileTC = "-x2";
        public const string CommandLineTMBitDepth = "-bi";
        /// <summary>
        /// Holds the same text "-p" as CommandLineIsPano360, so both constants name one switch.
        /// </summary>
        public const string CommandLineTM360 = "-p";

        public const string CommandLineDestPath = "-d";
        /// <summary>
        /// The codes below go with -n: "0" to "4", or "9".
        /// </summary>
        public const string CommandLineNaming = "-n";
        public const string CommandLineNamingStart = "0";
        public const string CommandLineNamingSetStartLong = "1";
        public const string CommandLineNamingSetStartShort = "2";
        public const string CommandLineNamingSetEndLong = "3";
        public const string CommandLineNamingSetEndShort = "4";
        public const string CommandLineNamingCustom = "9";
        public const string CommandLineSetNumber = "-q";
        public const string CommandLineNamingResult = "-ns";
        public const string CommandLineSetCustomOutputName = "-o";
        public const string CommandLineSavingFormat = "-s";
        /// <summary>
        /// These two values also serve as index 0 of TiffExtensions and JpegExtensions, so they set
        /// the default file extensions too.
        /// </summary>
        public const string CommandLineSavingFormatTiff = "tif";
        public const string CommandLineSavingFormatJpeg = "jpg";
        public const string CommandLineJpeqQuality = "-j";
        public const string CommandLineTagKeyword = "-k";
        public const string CommandLineTifAsRaw = "-tr";
        public const string CommandLineDemosaicingQuality = "-r";
        #endregion
    }
}
