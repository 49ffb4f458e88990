/*
 * Stores the application's per-user settings as values under a key in HKEY_CURRENT_USER\SOFTWARE,
 * with one subkey per section, and answers a few questions about the OS, the processor count and
 * install paths. Most properties are static getter and setter pairs that pass a section name and a
 * value name to GetQuarevelKey, GetQuarevelIntKey, GetQuarevelBoolKey or SetQuarevelKey. Reads
 * fall back to a default when the key or value is missing, and writes create the section key on
 * demand. Related booleans often share one DWORD: each setter reads the word, changes one bit
 * through SetVariableBit and writes the whole word back. The nested classes group batch,
 * single-file and per-section alignment and ghosting settings in the same way, and MainAssembly
 * must be assigned before any path built from the program folder is read.
 */
namespace Quarevel.Misc
{
    #region USINGS

    using Microsoft.Win32;
    using Quarevel.Utils;
    using System;
    using System.Collections;
    using System.IO;
    using System.Drawing;
    using System.Reflection;
    using SysEnv = System.Environment;

    #endregion

    /// <summary>
    /// The registry accessors are static, so settings are shared by the whole process. Each access
    /// opens and closes its own registry handle and nothing is cached, so a value written by one
    /// property is seen by the next read at once.
    /// </summary>
    public class RegistryAccess
    {
        #region MEMBERS

        /// <summary>
        /// This is the first segment of the settings path; FullQuarevelKey joins it with
        /// QuarevelKey.
        /// </summary>
        private const string BaseKey = "SOFTWARE";
        /// <summary>
        /// This stays null until MainAssembly is assigned. MainApplicationPath dereferences it, and
        /// BuiltinSettingsPath, and XmpSettingsPath when no path is stored, go through
        /// MainApplicationPath, so reading any of them earlier throws NullReferenceException.
        /// </summary>
        private static Assembly mainsAssembly;
        /// <summary>
        /// It can be changed through QuarevelKey. The default holds a backslash, so the settings
        /// root sits two keys below SOFTWARE.
        /// </summary>
        private static string quarevelKey = "BravoMex\\Quarevel";
        /// <summary>
        /// Read through SoftwareName, which AppDataDirectory uses as the innermost folder name
        /// under the per-user application-data directory.
        /// </summary>
        private static string softwareName = "QuarevelPro";

        #region SECTIONS

        /// <summary>
        /// Each section name becomes a direct subkey of the settings root, so
        /// SetQuarevelKey(BatchSection, ...) writes under SOFTWARE\&lt;QuarevelKey&gt;\Batch.
        /// CombinationSettings can append a further subkey to any of these names.
        /// </summary>
        public const string GeneralSection = "General";
        public const string QuickStartSection = "QuickStart";
        public const string RegistrationSection = "Registration";
        public const string BatchSection = "Batch";
        public const string SingleFileConvSection = "SingleFile";
        public const string GenerateHDRSection = "GenerateHDR";
        public const string SavingOptionsSection = "SavingOptions";
        public const string BlendingSection = "Blending";
        public const string ToneMappingSection = "ToneMapping";

        //Variables
        private const string KeyUseOpenDirForSave = "Open4Save";
        /// <summary>
        /// LastOpenDirectory reads this value, and LastUsedDirectory also returns it while
        /// UseLastOpenDirForSave is true.
        /// </summary>
        private const string KeyLastOpenDir = "LastOpenDir";
        private const string KeyLastUsedDir = "LastUsedDir";	// used only when open4save == false
        private const string KeySaveSettingsWithImage = "SaveSettingsWithImage";
        private const string KeyToneMap360 = "ToneMap360";

        /// <summary>
        /// These window-geometry value names are public, unlike most value names here. MainLeft,
        /// MainTop, MainWidth and MainHeight read them with defaults taken from QuarevelConstants.
        /// </summary>
        public const string KeyMainLeft = "MainLeftV3";
        public const string KeyMainTop = "MainTopV3";
        public const string KeyMainWidth = "MainWidthV3";
        public const string KeyMainHeight = "MainHeightV3";
        public const string KeyMainWindowState = "WindowState";

        /// <summary>
        /// The same value name is used in General by DefaultWhiteBalance and
        /// DefaultWhiteBalanceEnum, and in GenerateHDR by HdrGenerationWhiteBalanceEnum, so the two
        /// sections hold independent white-balance settings.
        /// </summary>
        private const string KeyWhiteBalance = "DefaultWhiteBalance";
        private const string KeyColorProfile = "ColorProfile";
        private const string KeyFilterIndex8bitFormat = "Output8bitFormat";
        private const string KeyFilterIndex16bitFormat = "Output16bitFormat";

        private const string KeyShowHdrViewerHelp = "HdrViewerHelp";
        private const string KeyShowHdrViewerAfterGenerate = "HdrViewerOnGenerate";
        private const string KeyShowHdrViewerAfterOpen = "HdrViewerOnOpen";
        private const string KeyShowMainTools = "MainTools";
        private const string KeyShowImagePreview = "ImagePreview";

        /// <summary>
        /// Landscape and portrait preview settings are split across sections: both size values live
        /// in ToneMapping, while both zoom values are read and written in General.
        /// </summary>
        private const string KeyLandscapePreviewSize = "PreviewSize";
        private const string KeyLandscapePreviewZoomPercent = "PreviewZoomPercent";
        private const string KeyPortraitPreviewSize = "PortraitPreviewSize";
        private const string KeyPortraitPreviewZoomPercent = "PortraitPreviewZoomPercent";
        /// <summary>
        /// The value name is resolved against whichever section the accessor passes. SavingOptions,
        /// Batch and SingleFile each keep their own JPEG quality under this name, and each defaults
        /// to 100.
        /// </summary>
        private const string KeyJpegQuality = "JpegQuality";

        private const string KeyRawPseudoHdr = "MessageOpenSingleRAW";
        /// <summary>
        /// Megapixel threshold read by LargeFileTriggerMP, whose default depends on the bitness of
        /// the running process.
        /// </summary>
        private const string KeyLargeFileMP = "LargeFileLimitMP";
        private const string KeyTiffAsRaw = "TifAsRaw";
        private const string KeyDemosaicingQuality = "DemosaicingQuality";

        private const string KeyDragShowDialog = "DragDialog";
        private const string KeyDragOption = "DragOption";

        private const string KeyBlendingType = "Type";

        /// <summary>
        /// HistoX and HistoY are stored per section, so the tone-mapping and blending histogram
        /// positions are kept apart, and each defaults to (150, 100).
        /// </summary>
        private const string KeyHistoX = "HistoX";
        private const string KeyHistoY = "HistoY";
        private const string KeyHistoDoShow = "ShowHisto";
        /// <summary>
        /// When this value is absent, XmpSettingsPath falls back to the Presets folder beside the
        /// executable. When the system path value below is absent, XmpSettingsSystemPath falls back
        /// to the per-user application-data folder instead.
        /// </summary>
        private const string KeyXmpSettingsPath = "XmpPath";
        private const string KeyXmpSystemSettingsPath = "XmpSystemPath";
        /// <summary>
        /// Relative folder names end in a backslash so they can be appended directly to
        /// MainApplicationPath, which already ends in a separator; for C:\App\ this gives
        /// C:\App\Presets\.
        /// </summary>
        private const string SettingsFolderName = @"Presets\";
        private const string SettingsSystemFolderName = @".\";
        private const string SettingsBuiltinFolderName = @"Presets\Builtins\";

        /// <summary>
        /// These are exposed unchanged through XmpSettingsSuffixDefault and
        /// XmpSettingsSuffixSticky.
        /// </summary>
        private const string SettingsSuffixDefault = "Default";
        private const string SettingsSuffixSticky = "Sticky";

        #endregion

        #region SECTION REGISTRATION

        /// <summary>
        /// Both are stored as string values in the Registration section and read back with a direct
        /// string cast, so a value of another registry type under these names makes the getters
        /// throw InvalidCastException.
        /// </summary>
        private const string KeyRegistrationUserID = "UserID";
        private const string KeyRegistrationLicenseKey = "Key";

        #endregion

        #region SECTION BATCH

        /// <summary>
        /// Read by EnableBatchSingleFileConvStickySettings in the Batch section, with a default of
        /// true.
        /// </summary>
        private const string KeyBatchSingleFileConvStickySettings = "StickySettings";

        #endregion

        #region SECTION GENREAL

        /// <summary>
        /// ExportPrograms holds a single string and ExportIndex an int that reads as -1 when
        /// nothing is stored. ExportEnabled is a 0/1 DWORD, and all three live in General.
        /// </summary>
        private const string KeyExportPrograms = "ExportPrograms";
        private const string KeyExportIndex = "ExportIndex";
        private const string KeyExportEnabled = "ExportEnabled";
        /// <summary>
        /// ImportSaveDir falls back to the user's My Pictures folder when nothing is stored.
        /// </summary>
        private const string KeyImportSaveDir = "ImportSaveDir";

        #endregion

        #region

        /// <summary>
        /// One DWORD in GenerateHDR holds all three disclosure flags below; it is read and written
        /// through ToneMappingDisclosureBits.
        /// </summary>
        private const string KeyToneMappingDisclosure = "ToneMapDisclosure";
        /// <summary>
        /// These are single-bit masks, so they combine: a stored 5 (1 + 4) means the tone and
        /// smoothing groups are disclosed and the color group is not.
        /// </summary>
        private const int BitToneMappingToneSettingsDisclosed = 1;
        private const int BitToneMappingColorSettingsDisclosed = 2;
        private const int BitToneMappingSmoothingSettingsDisclosed = 4;

        #endregion

        /// <summary>
        /// This one is public, unlike its neighbours. NumberOfProcessorsToUse stores the chosen
        /// count under it in General.
        /// </summary>
        public const string KeyNumberOfProcessors = "NumberOfProcessors";
        private const string KeyUseMemoryManager = "MemoryManager";
        private const string KeyUsePreviousSettings = "PreviousSettings";
        private const string KeyTagKeyword = "TagKeyword";

        /// <summary>
        /// Both values are bit sets indexed by EDialogTypeFlags. UsedDialogs defaults to 0, with no
        /// flag set, and ShowDialogs to -1, with every bit set.
        /// </summary>
        private const string KeyUsedDialogs = "UsedDialogs";
        private const string KeyShowDialogs = "ShowDialogs";

        /// <summary>
        /// Each member is a distinct single bit, so several can share one int. DialogUsed and
        /// ShowDialog test them with a bitwise AND.
        /// </summary>
        public enum EDialogTypeFlags
        {
            SourceChooserFormForGenerateHdr        = 0b0000_0001,
            SourceChooserFormForExposureBlending   = 0b0000_0010,
            GenerateHdrDialog                      = 0b0000_0100,
        };

        /// <summary>
        /// Static accessors for batch-processing options in the Batch section. Groups of checkboxes
        /// are packed into the HDR_TM, Combination and OutputFormat words, while Align holds a
        /// small code rather than bits. Several properties return fixed values and discard whatever
        /// is assigned to them.
        /// </summary>
        public class BatchSettings
        {
            #region HDR AUTOMATE BUTTONS EVENTS

            /// <summary>
            /// HDR_TM and Combination are also the value names that
            /// CombinationSettings.GetSelectionHdrTM and GetSelectionBlending read. Called with
            /// BatchSection, those methods return the same words that HdrBits and BlendingBits use
            /// here.
            /// </summary>
            private const string KeyCheckedHdr = "HDR_TM";
            private const string KeyCheckedBlending = "Combination";
            private const string KeyCheckedAlign = "Align";
            private const string KeyFrameCount = "FrameCount";
            private const string KeyProcessSubfolders = "ProcessSubfolders";
            private const string KeyShowPreview = "ShowPreview";
            private const string KeyOutputFormat = "OutputFormat";
            private const string KeyRemoveHdr = "RemoveHDR";
            private const string KeyShortName = "ShortName";
            private const string KeyRadius = "Radius";
            private const string KeySourceDir = "LastSourceDir";
            private const string KeyDestDir = "LastDestDir";
            private const string KeySeparateOutputFolders = "SeparateOutputFolders";
            private const string KeyReduceCA = "ReduceCA";
            private const string KeyAdvancedSelChoice = "AdvancedSelChoice";
            private const string KeyAutoBracketMin = "AutoBracketMin";
            private const string KeyAutoBracketMax = "AutoBracketMax";
            private const string KeyAutoBracketAllowEven = "AutoBracketAllowEven";
            /// <summary>
            /// Stored as an int of hundredths; AutoBracketMaxTimeDiff converts it to and from a
            /// float.
            /// </summary>
            private const string KeyAutoBracketMaxTimeDiff = "AutoBracketMaxTimeDiff";
            private const string KeyPartialSelFrameSize = "PartialSelFrameSize";
            private const string KeyPartialSelChoice = "PartialSelChoice";

            /// <summary>
            /// Bit masks within the HDR_TM word. For example, a stored 5 means generate HDR and
            /// tone compressor are on and details enhancer is off.
            /// </summary>
            private const int BitGenerateHdr = 0b001;
            private const int BitDetailsEnhancer = 0b010;
            private const int BitToneCompressor = 0b100;

            /// <summary>
            /// Bit masks within the Combination word. The five blend options are independent bits
            /// that can be on together; for example, 0b00011 enables average and auto.
            /// </summary>
            private const int BitBlendAverage = 0b00001;
            private const int BitBlendAuto = 0b00010;
            private const int BitBlendAdjust = 0b00100;
            private const int BitBlendLight = 0b01000;
            private const int BitBlendEnhanced = 0b10000;

            /// <summary>
            /// Bit masks within the OutputFormat word: bit 0 chooses the LDR format for SaveAs and
            /// bit 1 the HDR format for SaveHdrImageAs.
            /// </summary>
            private const int BitSaveLdrFormat = 0b01;
            private const int BitSaveHdrFormat = 0b10;

            /// <summary>
            /// This goes through SetQuarevelBoolKey, while its neighbours write 0 or 1 through
            /// SetQuarevelKey; both store the same DWORD encoding.
            /// </summary>
            public static bool ReduceCA
            {
                get { return RegistryAccess.GetQuarevelBoolKey(BatchSection, KeyReduceCA); }
                set { RegistryAccess.SetQuarevelBoolKey(BatchSection, KeyReduceCA, value); }
            }

            /// <summary>
            /// Raw word behind DoGenerateHdr, DoDetailsEnhancer and DoToneCompressor. Each of those
            /// setters reads this word, flips one bit with SetVariableBit and writes the whole word
            /// back, so the other two bits are kept; a missing value reads as 0, all off.
            /// </summary>
            private static int HdrBits
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(BatchSection, KeyCheckedHdr);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyCheckedHdr, value);
                }
            }
            /// <summary>
            /// Raw word behind the five DoBlend flags, updated by the same read, modify and write
            /// pattern, so setting one blend option never changes the others.
            /// </summary>
            private static int BlendingBits
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(BatchSection, KeyCheckedBlending);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyCheckedBlending, value);
                }
            }

            /// <summary>
            /// Tests a single bit: a stored 6 gives false here, while DoDetailsEnhancer and
            /// DoToneCompressor give true.
            /// </summary>
            public static bool DoGenerateHdr
            {
                get
                {
                    return (HdrBits & BitGenerateHdr) > 0;
                }
                set
                {
                    HdrBits = RegistryAccess.SetVariableBit(HdrBits, BitGenerateHdr, value);
                }
            }

            public static bool DoDetailsEnhancer
            {
                get
                {
                    return (HdrBits & BitDetailsEnhancer) > 0;
                }
                set
                {
                    HdrBits = RegistryAccess.SetVariableBit(HdrBits, BitDetailsEnhancer, value);
                }
            }

            public static bool DoToneCompressor
            {
                get
                {
                    return (HdrBits & BitToneCompressor) > 0;
                }
                set
                {
                    HdrBits = RegistryAccess.SetVariableBit(HdrBits, BitToneCompressor, value);
                }
            }

            public static bool DoBlendAverage
            {
                get
                {
                    return (BlendingBits & BitBlendAverage) > 0;
                }
                set
                {
                    BlendingBits = RegistryAccess.SetVariableBit(BlendingBits, BitBlendAverage, value);
                }
            }

            public static bool DoBlendAuto
            {
                get
                {
                    return (BlendingBits & BitBlendAuto) > 0;
                }
                set
                {
                    BlendingBits = RegistryAccess.SetVariableBit(BlendingBits, BitBlendAuto, value);
                }
            }

            public static bool DoBlendAdjust
            {
                get
                {
                    return (BlendingBits & BitBlendAdjust) > 0;
                }
                set
                {
                    BlendingBits = RegistryAccess.SetVariableBit(BlendingBits, BitBlendAdjust, value);
                }
            }

            public static bool DoBlendLight
            {
                get
                {
                    return (BlendingBits & BitBlendLight) > 0;
                }
                set
                {
                    BlendingBits = RegistryAccess.SetVariableBit(BlendingBits, BitBlendLight, value);
                }
            }

            public static bool DoBlendEnhanced
            {
                get
                {
                    return (BlendingBits & BitBlendEnhanced) > 0;
                }
                set
                {
                    BlendingBits = RegistryAccess.SetVariableBit(BlendingBits, BitBlendEnhanced, value);
                }
            }


            /// <summary>
            /// Holds a code rather than a bit set: 1 is read as align, 2 as uncrop, and anything
            /// else as neither. DoAlign and DoUncrop both overwrite the whole value, so only one of
            /// the two codes can be stored at a time.
            /// </summary>
            private static int AlignBits
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(BatchSection, KeyCheckedAlign);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyCheckedAlign, value);
                }
            }

            public static bool DoAlign
            {
                get
                {
                    // A stored 2 reads true here as well as in DoUncrop. Setting false writes 0,
                    // which also clears an uncrop choice, and setting true writes 1, which
                    // replaces a stored 2.
                    return AlignBits == 1 || DoUncrop;
                }
                set
                {
                    AlignBits = value ? 1 : 0;
                }
            }

            /// <summary>
            /// This property and the others down to ExposureTakenFrom return constants and have
            /// empty setters, so nothing assigned to them is stored or read back.
            /// </summary>
            public static bool DoSaveAlignOutPut
            {
                get
                {
                    return true; // Override saved value and use default value of checkbox
                }
                set
                {

                }
            }

            public static bool DoCreateUnderSourceControl
            {
                get
                {
                    return true; // Override saved value and use default value of checkbox
                }
                set
                {

                }
            }

            public static bool DoCustomizeLocation
            {
                get
                {
                    return true; // Override saved value and use default value of checkbox
                }
                set
                {

                }
            }

            public static bool StartWithSetNumber
            {
                get
                {
                    return true; // Override saved value and use default value of checkbox
                }
                set
                {

                }
            }

            public static bool UseShortenedVersion
            {
                get
                {
                    return true; // Override saved value and use default value of checkbox
                }
                set
                {

                }
            }

            public static bool StartWithFileNameOfFirstImageInSet
            {
                get
                {
                    return true; // Override saved value and use default value of checkbox
                }
                set
                {

                }
            }

            public static string Append
            {
                get
                {
                    return string.Empty;   // Override saved value and use default value of checkbox
                }
                set
                {

                }
            }

            public static string SelectBy
            {
                get
                {
                    return "Folder";   // Override saved value and use default value of checkbox
                }
                set
                {

                }
            }

            public static EImageFormatType FilterBy
            {
                get
                {
                   return EImageFormatType.Unknown;  // Override saved value and use default value of checkbox
                }
                set
                {

                }
            }

            public static string ExposureTakenFrom
            {
                get
                {
                    return string.Empty;  // Override saved value and use default value of checkbox
                }
                set
                {

                }
            }

            public static string DestinationPath
            {
                get
                {
                    // Falls back to the user's Documents folder when nothing is stored. The direct
                    // string cast throws InvalidCastException if a non-string value is stored
                    // under this name.
                    return (string)RegistryAccess.GetQuarevelKey(BatchSection, KeyDestDir, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyDestDir, value);
                }
            }

            public static string SourcePath
            {
                get
                {
                    return (string)RegistryAccess.GetQuarevelKey(BatchSection, KeySourceDir, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeySourceDir, value);
                }
            }

            /// <summary>
            /// Shares the OutputFormat value with the public OutputFormat property, which exposes
            /// the raw int; SaveAs and SaveHdrImageAs each read and rewrite one bit of it.
            /// </summary>
            private static int OutputFormatBits
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(BatchSection, KeyOutputFormat);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyOutputFormat, value);
                }
            }

            public static EImageFormatType SaveAs
            {
                get
                {
                    // Bit 0 set gives Tiff and clear gives Jpeg; for example, a stored 3 reads as
                    // Tiff here and as Exr in SaveHdrImageAs.
                    if ((OutputFormatBits & BitSaveLdrFormat) > 0)
                    {
                        return EImageFormatType.Tiff;
                    }
                    else
                        return EImageFormatType.Jpeg;
                }
                set
                {
                    // Sets bit 0 only when value is Tiff. Assigning any other format clears it, so
                    // the property then reads back as Jpeg.
                    OutputFormatBits = RegistryAccess.SetVariableBit(OutputFormatBits, BitSaveLdrFormat, (EImageFormatType.Tiff == value));
                }
            }

            /// <summary>
            /// Reads and writes the same value as OutputFormatBits, so assigning here replaces both
            /// the LDR and the HDR format bits at once.
            /// </summary>
            public static int OutputFormat
            {
                get
                {
                    return  RegistryAccess.GetQuarevelIntKey(BatchSection, KeyOutputFormat);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyOutputFormat, value);
                }
            }

            public static int JpegQuality
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(BatchSection, KeyJpegQuality, 100);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyJpegQuality, value);
                }
            }

            public static EImageFormatType SaveHdrImageAs
            {
                get
                {
                    if  ((OutputFormatBits & BitSaveHdrFormat) > 0)
                    {
                        return EImageFormatType.Exr;
                    }
                    else
                        return EImageFormatType.Hdr;
                }
                set
                {
                    // Sets bit 1 only for Exr. Any other format clears it, and the property then
                    // reads back as Hdr.
                    OutputFormatBits = RegistryAccess.SetVariableBit(OutputFormatBits, BitSaveHdrFormat, (EImageFormatType.Exr == value));
                }
            }

            /// <summary>
            /// True only for code 2. Setting false writes 0, which also turns DoAlign off.
            /// </summary>
            public static bool DoUncrop
            {
                get
                {
                    return AlignBits == 2;
                }
                set
                {
                    AlignBits = value ? 2 : 0;
                }
            }

            public static int FrameCount
            {
                get
                {
                    // Reads as 3 when nothing is stored.
                    return RegistryAccess.GetQuarevelIntKey(BatchSection, KeyFrameCount, 3);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyFrameCount, value);
                }
            }

            /// <summary>
            /// Kept as a raw int rather than a bool; a missing value reads as 0.
            /// </summary>
            public static int ProcessSubfolders
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(BatchSection, KeyProcessSubfolders);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyProcessSubfolders, value);
                }
            }

            public static bool DoShowPreview
            {
                // Written as a DWORD 0 or 1, the same encoding SetQuarevelBoolKey uses.
                get
                {
                    return RegistryAccess.GetQuarevelBoolKey(BatchSection, KeyShowPreview);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyShowPreview, (value ? 1 : 0));
                }
            }

            public static bool DoRemoveHdr
            {
                get
                {
                    return RegistryAccess.GetQuarevelBoolKey(BatchSection, KeyRemoveHdr);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyRemoveHdr, (value ? 1 : 0));
                }
            }

            public static bool SeparateOutputFolders
            {
                get
                {
                    return RegistryAccess.GetQuarevelBoolKey(BatchSection, KeySeparateOutputFolders);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeySeparateOutputFolders, (value ? 1 : 0));
                }
            }

            /// <summary>
            /// Reads as 1 when nothing is stored.
            /// </summary>
            public static int AdvancedSelChoice
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(BatchSection, KeyAdvancedSelChoice, 1);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyAdvancedSelChoice, value);
                }
            }

            /// <summary>
            /// Both bounds default to 3 and are stored independently of each other.
            /// </summary>
            public static int AutoBracketMin
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(BatchSection, KeyAutoBracketMin, 3);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyAutoBracketMin, value);
                }
            }

            public static int AutoBracketMax
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(BatchSection, KeyAutoBracketMax, 3);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyAutoBracketMax, value);
                }
            }

            public static bool AutoBracketAllowEven
            {
                get
                {
                    return RegistryAccess.GetQuarevelBoolKey(BatchSection, KeyAutoBracketAllowEven);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyAutoBracketAllowEven, (value ? 1 : 0));
                }
            }

            public static float AutoBracketMaxTimeDiff
            {
                get
                {
                    // A missing value reads as 200 and is returned as 2.0. The setter multiplies
                    // by 100 and truncates toward zero, so 1.25 is stored as 125, while 0.999 is
                    // stored as 99 and reads back as 0.99.
                    return RegistryAccess.GetQuarevelIntKey(BatchSection, KeyAutoBracketMaxTimeDiff, 200) / 100.0f;
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyAutoBracketMaxTimeDiff, (int)(value * 100));
                }
            }

            /// <summary>
            /// Reads as 5 when nothing is stored.
            /// </summary>
            public static int PartialSelFrameSize
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(BatchSection, KeyPartialSelFrameSize, 5);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyPartialSelFrameSize, value);
                }
            }

            public static string PartialSelChoice
            {
                get
                {
                    // Defaults to an empty string; a non-string stored value makes the cast throw
                    // InvalidCastException.
                    return (string)RegistryAccess.GetQuarevelKey(BatchSection, KeyPartialSelChoice, "");
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BatchSection, KeyPartialSelChoice, value);
                }
            }

            #endregion
        }

        /// <summary>
        /// Same layout as BatchSettings, but stored in the SingleFile section, so the two keep
        /// separate values even where the value names match, such as HDR_TM, LastSourceDir and
        /// LastDestDir.
        /// </summary>
        public class SingleFileConvSettings
        {
            #region SINGLE FILE CONV AUTOMATE BUTTONS EVENTS

            private const string KeyCheckedHdr = "HDR_TM";
            private const string KeyCheckedConvertRAW = "ConvertRAW";
            private const string KeyCheckedRemoveWatermark = "RemoveWatermark";
            private const string KeyToneMapOutputFormat = "ToneMapFormat";
            private const string KeyConvertRAWOutputFormat = "ConvertRAWFormat";
            private const string KeySourceDir = "LastSourceDir";
            private const string KeyDestDir = "LastDestDir";

            private const int BitGenerateHdr = 0b001;
            private const int BitDetailsEnhancer = 0b010;
            private const int BitToneCompressor = 0b100;

            /// <summary>
            /// Masks within the ConvertRAW word. They reuse the bit positions of the HDR masks
            /// above but live in a different value, so the two sets never overlap.
            /// </summary>
            private const int BitConvertRAW = 0b001;
            private const int BitSaveRAWAs = 0b010;
            private const int BitToneMapRAW = 0b100;


            /// <summary>
            /// HDR word for the SingleFile section, updated bit by bit through SetVariableBit like
            /// its Batch counterpart.
            /// </summary>
            private static int HdrBits
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(SingleFileConvSection, KeyCheckedHdr);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(SingleFileConvSection, KeyCheckedHdr, value);
                }
            }

            /// <summary>
            /// Raw word behind DoConvertRAW, DoSaveRAWAs and DoToneMapRAW; a stored 3 means convert
            /// and save-as are on and tone-map is off.
            /// </summary>
            private static int RAWConversionBits
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(SingleFileConvSection, KeyCheckedConvertRAW);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(SingleFileConvSection, KeyCheckedConvertRAW, value);
                }
            }

            public static bool DoGenerateHdr
            {
                get
                {
                    return (HdrBits & BitGenerateHdr) > 0;
                }
                set
                {
                    HdrBits = RegistryAccess.SetVariableBit(HdrBits, BitGenerateHdr, value);
                }
            }

            public static bool DoDetailsEnhancer
            {
                get
                {
                    return (HdrBits & BitDetailsEnhancer) > 0;
                }
                set
                {
                    HdrBits = RegistryAccess.SetVariableBit(HdrBits, BitDetailsEnhancer, value);
                }
            }

            public static bool DoToneCompressor
            {
                get
                {
                    return (HdrBits & BitToneCompressor) > 0;
                }
                set
                {
                    HdrBits = RegistryAccess.SetVariableBit(HdrBits, BitToneCompressor, value);
                }
            }

            public static bool DoConvertRAW
            {
                get
                {
                    return (RAWConversionBits & BitConvertRAW) > 0;
                }
                set
                {
                    RAWConversionBits = RegistryAccess.SetVariableBit(RAWConversionBits, BitConvertRAW, value);
                }
            }

            public static bool DoSaveRAWAs
            {
                get
                {
                    return (RAWConversionBits & BitSaveRAWAs) > 0;
                }
                set
                {
                    RAWConversionBits = RegistryAccess.SetVariableBit(RAWConversionBits, BitSaveRAWAs, value);
                }
            }

            public static bool DoToneMapRAW
            {
                get
                {
                    return (RAWConversionBits & BitToneMapRAW) > 0;
                }
                set
                {
                    RAWConversionBits = RegistryAccess.SetVariableBit(RAWConversionBits, BitToneMapRAW, value);
                }
            }

            /// <summary>
            /// Stored as a 0/1 DWORD through SetQuarevelBoolKey; a missing value reads as false.
            /// </summary>
            public static bool DoRemoveWatemark
            {
                get
                {
                    return RegistryAccess.GetQuarevelBoolKey(SingleFileConvSection, KeyCheckedRemoveWatermark);
                }
                set
                {
                    RegistryAccess.SetQuarevelBoolKey(SingleFileConvSection, KeyCheckedRemoveWatermark, value);
                }
            }

            /// <summary>
            /// Raw ints that this class stores without interpreting; a missing value reads as 0.
            /// </summary>
            public static int ToneMapOutputFormat
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(SingleFileConvSection, KeyToneMapOutputFormat);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(SingleFileConvSection, KeyToneMapOutputFormat, value);
                }
            }

            public static int ConvertRAWOutputFormat
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(SingleFileConvSection, KeyConvertRAWOutputFormat);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(SingleFileConvSection, KeyConvertRAWOutputFormat, value);
                }
            }

            public static int JpegQuality
            {
                get
                {
                    return RegistryAccess.GetQuarevelIntKey(SingleFileConvSection, KeyJpegQuality, 100);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(SingleFileConvSection, KeyJpegQuality, value);
                }
            }

            public static string DestinationPath
            {
                get
                {
                    return (string)RegistryAccess.GetQuarevelKey(SingleFileConvSection, KeyDestDir, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(SingleFileConvSection, KeyDestDir, value);
                }
            }

            public static string SourcePath
            {
                get
                {
                    return (string)RegistryAccess.GetQuarevelKey(SingleFileConvSection, KeySourceDir, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(SingleFileConvSection, KeySourceDir, value);
                }
            }

            #endregion
        }

        /// <summary>
        /// Accessors that take the section name as a parameter, so one set of value names can be
        /// kept per section. Alignment and ghosting values go into a subkey made by appending a
        /// fixed suffix to the section, so section Blending gives Blending\AlignmentSettings under
        /// the settings root. The remaining values are stored directly in the section.
        /// </summary>
        public class CombinationSettings
        {
            /// <summary>
            /// The suffixes start with a backslash, so plain concatenation with the section name
            /// yields a nested key path.
            /// </summary>
            private const string subSectionAlign = @"\AlignmentSettings";
            private const string subSectionGhost = @"\GhostingSettings";

            // Sub section - Align
            private const string KeyNeedAlignment = "NeedAlignment";
            private const string KeyAlignmentType = "AlignmentType";
            private const string KeyNoCrop = "NoCrop";
            public static int GetNeedAlignment(string section)
            {
                return RegistryAccess.GetQuarevelIntKey(section + subSectionAlign, KeyNeedAlignment);
            }
            /// <summary>
            /// The setters take object and pass it to RegistryKey.SetValue, which picks the
            /// registry type from the runtime type. An int becomes a DWORD that the int getters
            /// read back, while a string is stored as a string and the int getters then return
            /// their default.
            /// </summary>
            public static void SetNeedAlignment(string section, object val)
            {
                RegistryAccess.SetQuarevelKey(section + subSectionAlign, KeyNeedAlignment, val);
            }
            public static int GetAlignmentType(string section)
            {
                return RegistryAccess.GetQuarevelIntKey(section + subSectionAlign, KeyAlignmentType);
            }
            public static void SetAlignmentType(string section, object val)
            {
                RegistryAccess.SetQuarevelKey(section + subSectionAlign, KeyAlignmentType, val);
            }
            public static int GetNoCrop(string section)
            {
                return RegistryAccess.GetQuarevelIntKey(section + subSectionAlign, KeyNoCrop);
            }
            public static void SetNoCrop(string section, object val)
            {
                RegistryAccess.SetQuarevelKey(section + subSectionAlign, KeyNoCrop, val);
            }

            // Sub section - Ghosting
            private const string KeyNeedGhostingReduction = "NeedGhostingReduction";
            private const string KeyGhostingType = "GhostingType";
            private const string KeyGhostingDetection = "GhostingDetection";
            public static int GetNeedGhostingReduction(string section)
            {
                return RegistryAccess.GetQuarevelIntKey(section + subSectionGhost, KeyNeedGhostingReduction);
            }
            public static void SetNeedGhostingReduction(string section, object val)
            {
                RegistryAccess.SetQuarevelKey(section + subSectionGhost, KeyNeedGhostingReduction, val);
            }
            public static int GetGhostingType(string section)
            {
                // The only getter in this group whose default is 1 rather than 0.
                return RegistryAccess.GetQuarevelIntKey(section + subSectionGhost, KeyGhostingType, 1);
            }
            public static void SetGhostingType(string section, object val)
            {
                RegistryAccess.SetQuarevelKey(section + subSectionGhost, KeyGhostingType, val);
            }
            public static int GetGhostingDetection(string section)
            {
                return RegistryAccess.GetQuarevelIntKey(section + subSectionGhost, KeyGhostingDetection);
            }
            public static void SetGhostingDetection(string section, object val)
            {
                RegistryAccess.SetQuarevelKey(section + subSectionGhost, KeyGhostingDetection, val);
            }

            // Sub section - Combination
            private const string KeyCheckedBlending = "Combination";
            public static int GetSelectionBlending(string section)
            {
                return RegistryAccess.GetQuarevelIntKey(section, KeyCheckedBlending);
            }
            public static void SetSelectionBlending(string section, object val)
            {
                RegistryAccess.SetQuarevelKey(section, KeyCheckedBlending, val);
            }

            // Sub section - HDR_TM
            private const string KeyHdrTM = "HDR_TM";
            public static int GetSelectionHdrTM(string section)
            {
                return RegistryAccess.GetQuarevelIntKey(section, KeyHdrTM);
            }
            public static void SetSelectionHdrTM(string section, object val)
            {
                RegistryAccess.SetQuarevelKey(section, KeyHdrTM, val);
            }

            // Sub section - CurveType
            private const string KeyCurveType = "CurveType";
            public static int GetCurveType(string section)
            {
                return RegistryAccess.GetQuarevelIntKey(section, KeyCurveType);
            }
            public static void SetCurveType(string section, object val)
            {
                RegistryAccess.SetQuarevelKey(section, KeyCurveType, val);
            }

            // Sub section - NamingOption
            private const string KeyNamingOption = "NamingOption";
            public static int GetNamingOption(string section)
            {
                return RegistryAccess.GetQuarevelIntKey(section, KeyNamingOption);
            }
            public static void SetNamingOption(string section, object val)
            {
                RegistryAccess.SetQuarevelKey(section, KeyNamingOption, val);
            }

            // Sub section - CorrectCA
            private const string KeyCorrectCA = "CorrectCA";
            public static bool GetCorrectCA(string section)
            {
                // The default depends on the section: true for General and false for any other.
                // RawCorrectCA therefore starts enabled, while the same value in, for example,
                // Batch starts disabled until it is written.
                return RegistryAccess.GetQuarevelBoolKey(section, KeyCorrectCA, section==RegistryAccess.GeneralSection);
            }

            public static void SetCorrectCA(string section, bool val)
            {
                RegistryAccess.SetQuarevelBoolKey(section, KeyCorrectCA, val);
            }

            // Sub section - ReduceNoise
            private const string KeyReduceNoise = "ReduceNoise";
            public static bool GetReduceNoise(string section)
            {
                // Same section-dependent default as GetCorrectCA: true only for General.
                return RegistryAccess.GetQuarevelBoolKey(section, KeyReduceNoise, section == RegistryAccess.GeneralSection);
            }
            public static void SetReduceNoise(string section, bool val)
            {
                RegistryAccess.SetQuarevelBoolKey(section, KeyReduceNoise, val);
            }

            #region HDR AUTOMATE BUTTONS EVENTS

            /// <summary>
            /// Fixed to the Blending section's AlignmentSettings subkey and the AlignmentType
            /// value, so it reads and writes the same value as GetAlignmentType(BlendingSection),
            /// but with a default of 1 instead of 0.
            /// </summary>
            public static EAlignmentType BlendingAlignment
            {
                get
                {
                    return (EAlignmentType)RegistryAccess.GetQuarevelIntKey(BlendingSection + subSectionAlign, KeyAlignmentType, 1);
                }
                set
                {
                    RegistryAccess.SetQuarevelKey(BlendingSection + subSectionAlign, KeyAlignmentType, (int)value);
                }
            }

            #endregion
        }

        #endregion PROPERTIES

        #region CONSTRUCTORS

        /// <summary>
        /// Every member is static, so an instance carries no state.
        /// </summary>
        public RegistryAccess()
        {
        }

        #endregion

        #region MISC
        /// <summary>
        /// Must be set before MainApplicationPath or BuiltinSettingsPath is read, and before
        /// XmpSettingsPath is read while no path is stored.
        /// </summary>
        public static Assembly MainAssembly
        {
            get { return mainsAssembly; }
            set { mainsAssembly = value; }
        }

        public static string QuarevelKey
        {
            get { return quarevelKey; }
            set { quarevelKey = value; }
        }
        /// <summary>
        /// Relative to HKCU. Changing QuarevelKey or SoftwareName at runtime redirects all later
        /// reads and writes.
        /// </summary>
        private static string FullQuarevelKey { get { return BaseKey + "\\" + QuarevelKey; } }

        /// <summary>
        /// Takes the directory, including its trailing directory separator, from the Location of
        /// MainAssembly. MainAssembly must be set before this is read; otherwise it throws.
        /// </summary>
        public static string MainApplicationPath
        {
            get 
            { 
                string fullPath = mainsAssembly.Location;
                // Adding one to LastIndexOf keeps the separator, so C:\App\Q.exe gives C:\App\. A
                // Location with no separator gives -1 + 1 = 0 and an empty string.
                return fullPath.Substring(0, fullPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            }
        }

        public static string SoftwareName
        {
            get { return softwareName; }
            set { softwareName = value; }
        }

        /// <summary>
        /// AppDataDirectory uses this as the first folder level under the application-data
        /// directory.
        /// </summary>
        public const string CompanyName = "RallaNo";

        public static string AppDataDirectory
        {
            get
            {
                // Builds <ApplicationData>\<CompanyName>\ and then <that>\<SoftwareName>\, both
                // with trailing backslashes. Every read creates whichever folder is missing, so
                // the returned folder exists when the getter returns.
                string directory = string.Format("{0}\\{1}\\", SysEnv.GetFolderPath(SysEnv.SpecialFolder.ApplicationData), CompanyName);
                string subDirectory = string.Format("{0}{1}\\", directory, SoftwareName);

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                if (!Directory.Exists(subDirectory))
                {
                    Directory.CreateDirectory(subDirectory);
                }
                return subDirectory;
            }
        }

        public static bool IsVista
        {
            get
            {
                // Compares only the major OS version number reported by the runtime, so any
                // version with major number 6 reads true.
                return (SysEnv.OSVersion.Version.Major == 6);
            }
        }

        public static bool IsWindows98Like
        {
            get
            {
                // True when the platform is not the NT family, or is NT with a major version below
                // 5.
                return SysEnv.OSVersion.Platform != PlatformID.Win32NT || SysEnv.OSVersion.Version.Major < 5;
            }
        }

        public static bool IsMachine64Bits
        {
            get
            {
                try
                {
                    // Reads the identifier string of the first processor entry under
                    // HKEY_LOCAL_MACHINE and looks for the substring 64 anywhere in it. A missing
                    // key makes OpenSubKey return null, so the call throws; the empty catch turns
                    // that, and any other failure, into false.
                    string sCpuType = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0").GetValue("Identifier") as string;
                    if (sCpuType != null && sCpuType.IndexOf("64") >= 0)
                        return true;
                }
                catch (System.Exception)
                {
                }
                return false;
            }
        }

        public static bool IsPlatform64Bits
        {
            get
            {
                // Reports the bitness of the running process, not of the machine. Pointers are 8
                // bytes in a 64-bit process and 4 in a 32-bit one, so RunningPlatformBits gives 64
                // or 32.
                return IntPtr.Size > 4;
            }
        }

        public static int RunningPlatformBits
        {
            get
            {
                return IntPtr.Size * 8;
            }
        }

        public static string ProgramFilesPathFor64Bits
        {
            get
            {
                try
                {
                    // On 64-bit Windows, ProgramW6432 names the 64-bit Program Files folder even
                    // inside a 32-bit process, where SpecialFolder.ProgramFiles names the 32-bit
                    // folder. The code falls back to ProgramFiles only when MiscUtils.StringIsSet
                    // rejects this variable, and then to an empty string.
                    string progFiles = Environment.GetEnvironmentVariable("ProgramW6432");
                    if (MiscUtils.StringIsSet(progFiles))
                    {
                        return progFiles;
                    }
                }
                catch (System.Exception)
                {
                }
                try
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }
                catch (System.Exception)
                {
                }
                return string.Empty;
            }
        }

        public static int NumberOfProcessors
        {
            get
            {
                int numberOfProcessors = 1;
                try
                {
                    // NUMBER_OF_PROCESSORS is read from the environment on every call. If it is
                    // missing or not an integer, int.Parse throws and the count stays 1.
                    numberOfProcessors = int.Parse(SysEnv.GetEnvironmentVariable("NUMBER_OF_PROCESSORS"));
                }
                catch (System.Exception)
                {
                }
                return numberOfProcessors;
            }
        }

        public static int NumberOfProcessorsToUse
        {
            get
            {
                // The default is the detected count. A stored count above the detected one is
                // capped only when it is also above 4: with 8 detected, a stored 16 becomes 8;
                // with 2 detected, a stored 4 is kept and a stored 6 becomes 2. Counts at or below
                // the detected one, including 0 or negatives, are returned unchanged.
                int nProcessors = GetQuarevelIntKey(GeneralSection, RegistryAccess.KeyNumberOfProcessors, RegistryAccess.NumberOfProcessors);
                if (nProcessors > NumberOfProcessors && nProcessors > 4)
                    nProcessors = NumberOfProcessors;
                return nProcessors;
            }
            set
            {
                // Stores the value without clamping; the cap is applied only when the value is
                // read.
                SetQuarevelKey(GeneralSection, RegistryAccess.KeyNumberOfProcessors, value);
            }
        }

        /// <summary>
        /// Enumerates the subkeys of the Windows uninstall list under HKEY_LOCAL_MACHINE and
        /// returns one ApplicationItem per subkey, built from its InstallLocation and DisplayName
        /// values; either is null when absent or not a string. There is no try/catch, so a missing
        /// root key or an unreadable subkey reaches the caller as an exception. In a 32-bit process
        /// on 64-bit Windows, the registry redirects this path to its 32-bit view.
        /// </summary>
        public static ApplicationItem[] GetInstalledApplications()
        {
            ArrayList hashTables = new ArrayList();
            ArrayList appItems = new ArrayList();

            string regUninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey rkApp = Registry.LocalMachine.OpenSubKey(regUninstallPath))
            {
                foreach (string sk in rkApp.GetSubKeyNames())
                {
                    RegistryKey rk = rkApp.OpenSubKey(sk);

                    using (rk)
                    {
                        ApplicationItem item = new ApplicationItem(rk.GetValue("InstallLocation") as string, rk.GetValue("DisplayName") as string);
                        Hashtable hashTable = new Hashtable();
                        foreach (string valueName in rk.GetValueNames())
                        {
                            hashTable.Add(valueName, rk.GetValue(valueName));
                        }
                        hashTables.Add(hashTable);
                        appItems.Add(item);
                    }
                }
            }

            // ArrayList.ToArray(Type) creates a typed array, so the as cast succeeds, and an
            // uninstall key with no subkeys yields an empty array.
            return appItems.ToArray(typeof(ApplicationItem)) as ApplicationItem[];
        }

        #endregion MISC

        #region USER SETTINGS

        public static bool UseLastOpenDirForSave
        {
            // Defaults to true, which makes LastUsedDirectory return LastOpenDirectory.
            get { return GetQuarevelBoolKey(GeneralSection, KeyUseOpenDirForSave, true); }
            set { SetQuarevelBoolKey(GeneralSection, KeyUseOpenDirForSave, value); }
        }

        public static bool UseMemoryManager
        {
            get { return GetQuarevelBoolKey(GeneralSection, KeyUseMemoryManager, false); }
            set { SetQuarevelBoolKey(GeneralSection, KeyUseMemoryManager, value); }
        }

        public static bool UsePreviousSettings
        {
            get { return GetQuarevelBoolKey(GeneralSection, KeyUsePreviousSettings, true); }
            set { SetQuarevelBoolKey(GeneralSection, KeyUsePreviousSettings, value); }
        }

        public static string LastOpenDirectory
        {
            // Falls back to the Personal (Documents) folder when nothing is stored.
            get { return (string)GetQuarevelKey(GeneralSection, KeyLastOpenDir, Environment.GetFolderPath(Environment.SpecialFolder.Personal)); }
            set { SetQuarevelKey(GeneralSection, KeyLastOpenDir, value); }
        }

        public static string LastUsedDirectory
        {
            get { 
                    // While UseLastOpenDirForSave is true, this returns the last open directory,
                    // and values the setter writes to LastUsedDir take effect only once the flag
                    // is off. With the flag off, the stored LastUsedDir is returned, or the
                    // Documents folder if none is stored.
                    if (!UseLastOpenDirForSave)
                    {
                        return (string)GetQuarevelKey(GeneralSection, KeyLastUsedDir, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                    }
                    else
                    {
                        return LastOpenDirectory;
                    }
            }
            set { SetQuarevelKey(GeneralSection, KeyLastUsedDir, value); }
        }

        public static bool SaveSettingsWithImage
        {
            get { return  GetQuarevelBoolKey(GeneralSection, KeySaveSettingsWithImage, false); }
            set { SetQuarevelBoolKey(GeneralSection, KeySaveSettingsWithImage, value); }
        }

        public static string TagKeyword
        {
            // Reads as an empty string when nothing is stored.
            get { return (string)GetQuarevelKey(GeneralSection, KeyTagKeyword, string.Empty); }
            set { SetQuarevelKey(GeneralSection, KeyTagKeyword, value); }
        }

        public static bool ToneMap360
        {
            get { return GetQuarevelBoolKey(GeneralSection, KeyToneMap360, false); }
            set { SetQuarevelBoolKey(GeneralSection, KeyToneMap360, value); }
        }

        public static int MainTop
        {
            // Each coordinate falls back to its own QuarevelConstants default independently, so a
            // partly written set mixes stored and default values.
            get { return GetQuarevelIntKey(GeneralSection, KeyMainTop, QuarevelConstants.DefaultMainTop); }
            set { SetQuarevelKey(GeneralSection, KeyMainTop, value); }
        }

        public static int MainLeft
        {
            get { return GetQuarevelIntKey(GeneralSection, KeyMainLeft, QuarevelConstants.DefaultMainLeft); }
            set { SetQuarevelKey(GeneralSection, KeyMainLeft, value); }
        }

        public static int MainWidth
        {
            get { return GetQuarevelIntKey(GeneralSection, KeyMainWidth, QuarevelConstants.DefaultMainWidth); }
            set { SetQuarevelKey(GeneralSection, KeyMainWidth, value); }
        }

        public static int MainHeight
        {
            get { return GetQuarevelIntKey(GeneralSection, KeyMainHeight, QuarevelConstants.DefaultMainHeight); }
            set { SetQuarevelKey(GeneralSection, KeyMainHeight, value); }
        }
        public static int MainWindowState
        {
            // Stored as a raw int; the default of 10 is not interpreted in this class.
            get { return GetQuarevelIntKey(GeneralSection, KeyMainWindowState, 10); }
            set { SetQuarevelKey(GeneralSection, KeyMainWindowState, value); }
        }

        public static int DefaultWhiteBalance
        {
            // Unlike GetQuarevelIntKey, this direct unbox has no fallback, so a non-int value
            // stored under this name throws InvalidCastException to the caller. It shares the
            // value with DefaultWhiteBalanceEnum.
            get { return (int)GetQuarevelKey(GeneralSection, KeyWhiteBalance, 0); }
            set { SetQuarevelKey(GeneralSection, KeyWhiteBalance, value); }
        }

        public static EWhiteBalance DefaultWhiteBalanceEnum
        {
            get
            {
                EWhiteBalance theDefault = EWhiteBalance.Custom;
                try
                {
                    // A missing value reads as 0, not as Custom. Casting an int to an enum does
                    // not check membership, so a stored number with no EWhiteBalance member is
                    // returned as is; Custom is kept only if the read throws a SystemException.
                    theDefault = (EWhiteBalance)GetQuarevelIntKey(GeneralSection, KeyWhiteBalance, 0);
                }
                catch (System.SystemException)
                {
                }
                return theDefault;
            }
            set
            {
                RegistryAccess.SetQuarevelKey(GeneralSection, KeyWhiteBalance, (int)value);
            }
        }

        public static EWhiteBalance HdrGenerationWhiteBalanceEnum
        {
            get
            {
                EWhiteBalance theDefault = EWhiteBalance.Custom;
                try
                {
                    // Same rules as DefaultWhiteBalanceEnum, but kept in the GenerateHDR section,
                    // so the two white-balance choices are independent.
                    theDefault = (EWhiteBalance)GetQuarevelIntKey(GenerateHDRSection, KeyWhiteBalance, 0);
                }
                catch (System.SystemException)
                {
                }
                return theDefault;
            }
            set
            {
                SetQuarevelKey(GenerateHDRSection, KeyWhiteBalance, (int)value);
            }
        }


        public static EColorProfile DefaultColorProfile
        {
            get
            {
                EColorProfile theDefault= EColorProfile.AdobeRgb;
                try
                {
                    // The fallback passed to the read is AdobeRgb's own number, so a missing value
                    // returns AdobeRgb. As with the white-balance getters, an unknown stored
                    // number is cast through without a check.
                    theDefault = (EColorProfile)GetQuarevelIntKey(GeneralSection, KeyColorProfile, (int)theDefault);
                }
                catch (System.SystemException)
                {
                }
                return theDefault;
            }
            set
            {
                SetQuarevelKey(GeneralSection, KeyColorProfile, (int)value);
            }
        }

        public static EColorProfile HdrGenerationDefaultColorProfile
        {
            get
            {
                EColorProfile theDefault = EColorProfile.AdobeRgb;
                try
                {
                    // GenerateHDR counterpart of DefaultColorProfile, with the same AdobeRgb
                    // fallback.
                    theDefault = (EColorProfile)GetQuarevelIntKey(GenerateHDRSection, KeyColorProfile, (int)theDefault);
                }
                catch (System.SystemException)
                {
                }
                return theDefault;
            }
            set
            {
                SetQuarevelKey(GenerateHDRSection, KeyColorProfile, (int)value);
            }
        }

        public static EToneMappingPreviewSizeType ToneMappingPortraitPreviewSizeType
        {
            get
            {
                int portraitPreviewSize = GetQuarevelIntKey(ToneMappingSection, KeyPortraitPreviewSize, -1); // -1 is the default value for portrait mode
                // Until a portrait size is written, this getter follows whatever landscape size is
                // stored; once a portrait size is written, the two are independent.
                if (portraitPreviewSize == -1)
                {
                    return ToneMappingLandscapePreviewSizeType;
                }
                else
                {
                    return (EToneMappingPreviewSizeType)portraitPreviewSize;
                }
            }
            set
            {
                SetQuarevelKey(ToneMappingSection, KeyPortraitPreviewSize, (int)value);
            }
        }

        public static int ToneMappingPortraitPreviewZoomPercent
        {
            get
            {
                // Read from General rather than ToneMapping, with the same -1 fallback to the
                // landscape zoom. The direct int cast throws InvalidCastException for a non-int
                // stored value.
                int portraitPreviewZoomPercent = (int)GetQuarevelKey(GeneralSection, KeyPortraitPreviewZoomPercent, -1); // -1 is the default value for portrait mode
                if (portraitPreviewZoomPercent == -1)
                {
                    return ToneMappingLandscapePreviewZoomPercent;
                }
                else
                {
                    return portraitPreviewZoomPercent;
                }
            }
            set
            {
                SetQuarevelKey(GeneralSection, KeyPortraitPreviewZoomPercent, value);
            }
        }

        public static EToneMappingPreviewSizeType ToneMappingLandscapePreviewSizeType
        {
            get
            {
                // A missing value reads as the EToneMappingPreviewSizeType whose number is 0.
                return (EToneMappingPreviewSizeType)GetQuarevelIntKey(ToneMappingSection, KeyLandscapePreviewSize, 0);
            }
            set
            {
                SetQuarevelKey(ToneMappingSection, KeyLandscapePreviewSize, (int)value);
            }

        }

        public static int ToneMappingLandscapePreviewZoomPercent
        {
            get
            {
                // Reads as 100 when nothing is stored in General; the direct int cast has no
                // fallback for a non-int value.
                return (int)GetQuarevelKey(GeneralSection, KeyLandscapePreviewZoomPercent, 100);
            }
            set
            {
                SetQuarevelKey(GeneralSection, KeyLandscapePreviewZoomPercent, value);
            }
        }

        public static int LargeFileTriggerMP
        {
            get
            {
                // The default threshold is 150 in a 64-bit process and 30 in a 32-bit one.
                // IsPlatform64Bits checks the process, not the OS.
                int defaultValueMp = IsPlatform64Bits ? 150 : 30; // 64 bit
                return (int)GetQuarevelKey(GeneralSection, KeyLargeFileMP, defaultValueMp);
            }
            set
            {
                SetQuarevelKey(GeneralSection, KeyLargeFileMP, value);
            }

        }
        public static int FilterIndex8bitFormat
        {
            // Default filter indexes are 1 for the 8-bit format and 2 for the 16-bit one; this
            // class stores them without interpreting them.
            get { return GetQuarevelIntKey(GeneralSection, KeyFilterIndex8bitFormat, 1); }
            set { SetQuarevelKey(GeneralSection, KeyFilterIndex8bitFormat, value); }
        }

        public static int FilterIndex16bitFormat
        {
            get { return GetQuarevelIntKey(GeneralSection, KeyFilterIndex16bitFormat, 2); }
            set { SetQuarevelKey(GeneralSection, KeyFilterIndex16bitFormat, value); }
        }

        public static int JpegQuality
        {
            // This is the SavingOptions value. BatchSettings.JpegQuality and
            // SingleFileConvSettings.JpegQuality use the same value name in their own sections.
            get { return GetQuarevelIntKey(RegistryAccess.SavingOptionsSection, RegistryAccess.KeyJpegQuality, 100); }
            set { SetQuarevelKey(RegistryAccess.SavingOptionsSection, RegistryAccess.KeyJpegQuality, value); }
        }

        public static string XmpSettingsPath
        {
            get 
            {
                // GetQuarevelKey without a default returns null when the key or value is missing.
                // That selects the Presets folder beside the executable, which needs MainAssembly
                // to be set.
                object val = GetQuarevelKey(GeneralSection, KeyXmpSettingsPath);
                if (val == null)
                    return MainApplicationPath + SettingsFolderName;
                else
                    return (string)val;
            }
            set { SetQuarevelKey(GeneralSection, KeyXmpSettingsPath, value); }
        }

        public static string BuiltinSettingsPath
        {
            // Always derived from the program folder, with no stored override.
            get { return MainApplicationPath + SettingsBuiltinFolderName; }
        }

        public static string XmpSettingsSystemPath
        {
            get 
            {
                // A missing value falls back to AppDataDirectory, which creates the per-user
                // folders as a side effect of this read.
                object val = GetQuarevelKey(GeneralSection, KeyXmpSystemSettingsPath);
                if (val == null)
                    return AppDataDirectory;
                else
                    return (string)val;
            }
            set { SetQuarevelKey(GeneralSection, KeyXmpSystemSettingsPath, value); }
        }

        public static string XmpSettingsSuffixDefault
        {
            get
            {
                return SettingsSuffixDefault;
            }
        }

        public static string XmpSettingsSuffixSticky
        {
            get
            {
                return SettingsSuffixSticky;
            }
        }

        #endregion USER SETTINGS

        #region CHECKBOXES

        /// <summary>
        /// To know if the help dialog should be displayed when dialog box opens
        /// </summary>
        public static bool ShowHdrViewerHelp
        {
            get { return GetQuarevelBoolKey(GeneralSection, KeyShowHdrViewerHelp, true); }
            set { SetQuarevelBoolKey(GeneralSection, KeyShowHdrViewerHelp, value); }
        }

        public static bool ShowHdrViewerOnGenerateHdr
        {
            // Both HDR viewer flags default to true when nothing is stored in General.
            get { return  GetQuarevelBoolKey(GeneralSection, KeyShowHdrViewerAfterGenerate, true); }
            set { SetQuarevelBoolKey(GeneralSection, KeyShowHdrViewerAfterGenerate, value); }
        }

        public static bool ShowHdrViewerOnOpenHdr
        {
            get { return GetQuarevelBoolKey(GeneralSection, KeyShowHdrViewerAfterOpen, true); }
            set { SetQuarevelBoolKey(GeneralSection, KeyShowHdrViewerAfterOpen, value); }
        }

        public static bool ShowMainTools
        {
            // Kept in QuickStart rather than General, with a default of true.
            get { return GetQuarevelBoolKey(QuickStartSection, KeyShowMainTools, true); }
            set { SetQuarevelBoolKey(QuickStartSection, KeyShowMainTools, value); }
        }

        #endregion CHECKBOXES

        #region QUICKSTART

        public static bool DragShowDialog
        {
            // QuickStart flag with a default of true.
            get { return GetQuarevelBoolKey(QuickStartSection, KeyDragShowDialog, true); }
            set { SetQuarevelBoolKey(QuickStartSection, KeyDragShowDialog, value); }
        }

        public static EDragOption DragOption
        {
            get
            {
                 EDragOption theDefault = EDragOption.Generate;
                 try
                 {
                     // Falls back to Generate's own number when nothing is stored; an unknown
                     // stored number is cast through without a check.
                     theDefault = (EDragOption)GetQuarevelIntKey(QuickStartSection, KeyDragOption, (int)theDefault);
                 }
                 catch (System.SystemException)
                 {
                 }
                 return theDefault;
            }
            set { SetQuarevelKey(QuickStartSection, KeyDragOption, (int)value); }
        }
         #endregion QUICKSTART

        #region BLENDING

        /// <summary>
        /// The getter returns Adjust whatever has been stored, while the setter still writes the
        /// chosen type to the Blending section.
        /// </summary>
        public static EBlendingType BlendingType
        {
            get
            {
                return EBlendingType.Adjust;
            }
            set { SetQuarevelKey(BlendingSection, KeyBlendingType, (int)value); }
        }

        #endregion

        #region HISTOGRAM

       /// <summary>
        /// Get / Set the histogram 'LOCATION'
        /// </summary>
        public static Point HistogramToneMappingLocation
        {
            get
            {
                // Each coordinate is read separately, with defaults of 150 and 100, so a missing X
                // with a stored Y yields a point that mixes both.
                int locx = GetQuarevelIntKey(ToneMappingSection, KeyHistoX, 150);
                int locy = GetQuarevelIntKey(ToneMappingSection, KeyHistoY, 100);
                return new Point(locx, locy);
            }
            set
            {
                // X and Y are written as two separate values, and each call opens and closes the
                // section key on its own.
                SetQuarevelKey(ToneMappingSection, KeyHistoX, value.X);
                SetQuarevelKey(ToneMappingSection, KeyHistoY, value.Y);
            }
        }

        public static Point HistogramBlendingLocation
        {
            get
            {
                int locx = GetQuarevelIntKey(BlendingSection, KeyHistoX, 150);
                int locy = GetQuarevelIntKey(BlendingSection, KeyHistoY, 100);
                return new Point(locx, locy);
            }
            set
            {
                SetQuarevelKey(BlendingSection, KeyHistoX, value.X);
                SetQuarevelKey(BlendingSection, KeyHistoY, value.Y);
            }
        }

        /// <summary>
        /// Get / Set the histogram display status
        /// </summary>
        public static bool ShowBlendingHistogram
        {
            get
            {
                // Depends only on ShowImagePreview, which always returns true, so this getter
                // returns true. The setter writes ShowHisto in Blending, but that value is not
                // read here.
                if (!ShowImagePreview)
                {
                    return false;
                }
                else
                    return true;
            }
            set { SetQuarevelBoolKey(BlendingSection, KeyHistoDoShow, value); }
        }

        #endregion LOCATION

        #region RAW / HDR ALERT DIALOG

        public static bool ShowPseudoHdrInfo
        {
            // Read and written in General, with a default of true.
            get { return GetQuarevelBoolKey(GeneralSection, KeyRawPseudoHdr, true); }
            set { SetQuarevelBoolKey(RegistryAccess.GeneralSection, KeyRawPseudoHdr, value); }
        }
        #endregion PSEUDO ALERT DIALOG

        #region READ RAW SECTION

        public static bool ConsiderTiffAsRaw
        {
            // Returns true whatever is stored, and assignments are discarded.
            get { return true; }
            set {}
        }

        public static EDemosaicingQuality DemosaicingQuality
        {
            get
            {
                EDemosaicingQuality theDefault = EDemosaicingQuality.Medium;
                EDemosaicingQuality value = theDefault;

                try
                {
                    // Enum.IsDefined below turns any stored number with no EDemosaicingQuality
                    // member into Medium. The other enum getters in this class pass unknown
                    // numbers through instead.
                    value = (EDemosaicingQuality)GetQuarevelIntKey(GeneralSection, KeyDemosaicingQuality, (int)value);
                }
                catch (System.SystemException err)
                {
                    err.ToString(); // For compiler warnings
                }

                if (Enum.IsDefined(typeof(EDemosaicingQuality), value))
                    return value;
                else
                    return theDefault;
            }
            set { SetQuarevelKey(GeneralSection, KeyDemosaicingQuality, (int)value); }
        }

        #endregion READ RAW SECTION

        #region SHOW PREVIEW

        public static bool ShowImagePreview
        {
            get
            {
                // Always true. The setter still stores a 0/1 DWORD in General that this getter
                // does not read, and ShowBlendingHistogram depends on this getter.
                return true;
            }
            set { SetQuarevelKey(GeneralSection, KeyShowImagePreview, value?1:0); }
        }
        #endregion

        #region REGISTRATION SECTION

        public static string RegistrationUserID
        {
            // The direct string cast throws InvalidCastException if a non-string value is stored;
            // a missing value reads as an empty string.
            get { return (string)GetQuarevelKey(RegistrationSection, KeyRegistrationUserID, string.Empty); }
            set { SetQuarevelKey(RegistrationSection, KeyRegistrationUserID, value); }
        }

        public static string RegistrationKey
        {
            get { return (string)GetQuarevelKey(RegistrationSection, KeyRegistrationLicenseKey, string.Empty); }
            set { SetQuarevelKey(RegistrationSection, KeyRegistrationLicenseKey, value); }
        }

        #endregion REGISTRATION

        #region EXPORT PROGRAM

        public static string ExportProgramsListString
        {
            get
            {
                // The as cast yields null instead of throwing when the stored value is not a
                // string; a missing value gives an empty string.
                return GetQuarevelKey(GeneralSection, KeyExportPrograms, string.Empty) as string;
            }
            set
            {
                SetQuarevelKey(GeneralSection, KeyExportPrograms, value);
            }
        }

        public static int ExportProgramsIndex
        {
            get
            {
                // Reads as -1 when no index is stored.
                return GetQuarevelIntKey(GeneralSection, KeyExportIndex, -1);
            }
            set
            {
                SetQuarevelKey(GeneralSection, KeyExportIndex, value);
            }
        }

        public static bool ExportEnabled
        {
            get
            {
                return GetQuarevelBoolKey(GeneralSection, KeyExportEnabled);
            }
            set
            {
                SetQuarevelBoolKey(GeneralSection, KeyExportEnabled, value);
            }
        }

        public static string ImportSaveDir
        {
            get
            {
                // Defaults to the My Pictures folder. As with the export list, a non-string value
                // gives null rather than an exception.
                return GetQuarevelKey(GeneralSection, KeyImportSaveDir, Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)) as string;
            }
            set
            {
                SetQuarevelKey(GeneralSection, KeyImportSaveDir, value);
            }
        }

        #endregion EXPORT PROGRAM

        public static bool RawCorrectCA
        {
            // Routes to CombinationSettings with the General section, where the correct-CA and
            // noise-reduction defaults are true.
            get { return CombinationSettings.GetCorrectCA(GeneralSection); }
            set { CombinationSettings.SetCorrectCA(GeneralSection, value); }
        }

        public static bool RawReduceNoise
        {
            get { return CombinationSettings.GetReduceNoise(GeneralSection); }
            set { CombinationSettings.SetReduceNoise(GeneralSection, value); }
        }

        /// <summary>
        /// Returns var with the bits of mask bit turned on when val is true and off when it is
        /// false, keeping every other bit. SetVariableBit(0b101, 0b010, true) gives 0b111 and
        /// SetVariableBit(0b101, 0b100, false) gives 0b001. It only computes; callers write the
        /// result back, so each flag setter reads, changes and rewrites the whole word.
        /// </summary>
        private static int SetVariableBit(int var, int bit, bool val)
        {
            if (val)
            {
                var |= bit;
            }
            else
            {
                var &= ~bit;
            }
            return var;
        }


        #region ToneMapping disclosure bits

        public static int ToneMappingDisclosureBits
        {
            // A missing value reads as 0, so every group reads as not disclosed.
            get { return GetQuarevelIntKey(GenerateHDRSection, RegistryAccess.KeyToneMappingDisclosure, 0); }
            set { SetQuarevelKey(GenerateHDRSection, RegistryAccess.KeyToneMappingDisclosure, value); }
        }

        public static bool ToneMappingToneSettingsDisclosed
        {
            // Each flag setter rereads the word, changes its own bit and writes it back, so
            // turning the tone flag on over a stored 4 gives 5 and keeps the smoothing flag.
            get => (ToneMappingDisclosureBits & RegistryAccess.BitToneMappingToneSettingsDisclosed) > 0;
            set => ToneMappingDisclosureBits = SetVariableBit(ToneMappingDisclosureBits, RegistryAccess.BitToneMappingToneSettingsDisclosed, value);
        }

        public static bool ToneMappingColorSettingsDisclosed
        {
            get => (ToneMappingDisclosureBits & RegistryAccess.BitToneMappingColorSettingsDisclosed) > 0;
            set => ToneMappingDisclosureBits = SetVariableBit(ToneMappingDisclosureBits, RegistryAccess.BitToneMappingColorSettingsDisclosed, value);
        }

        public static bool ToneMappingSmoothingSettingsDisclosed
        {
            get => (ToneMappingDisclosureBits & RegistryAccess.BitToneMappingSmoothingSettingsDisclosed) > 0;
            set => ToneMappingDisclosureBits = SetVariableBit(ToneMappingDisclosureBits, RegistryAccess.BitToneMappingSmoothingSettingsDisclosed, value);
        }
        #endregion

        public static int UsedDialogBits
        {
            get { return GetQuarevelIntKey(GeneralSection, KeyUsedDialogs, 0); }
            set { SetQuarevelKey(GeneralSection, KeyUsedDialogs, value); }
        }

        public static int ShowDialogBits
        {
            // Defaults to -1, which in two's complement has every bit set, so ShowDialog is true
            // for every flag until SetShowDialog clears one; clearing 0b001 stores -1 & ~1 = -2.
            get { return GetQuarevelIntKey(GeneralSection, KeyShowDialogs, -1); }
            set { SetQuarevelKey(GeneralSection, KeyShowDialogs, value); }
        }

        public static bool DialogUsed(EDialogTypeFlags dType)
        {
            // A dialog counts as used when its bit is set in UsedDialogs; with nothing stored the
            // word is 0, so every flag reads as unused.
            return (UsedDialogBits & (int)dType) > 0;
        }
        public static void SetDialogUsed(EDialogTypeFlags dType, bool val)
        {
            // Reads the current word, changes only the given flag and stores the whole word again.
            UsedDialogBits = RegistryAccess.SetVariableBit(UsedDialogBits, (int)dType, val);
        }

        public static bool ShowDialog(EDialogTypeFlags dType)
        {
            return (ShowDialogBits & (int)dType) > 0;
        }
        public static void SetShowDialog(EDialogTypeFlags dType, bool val)
        {
            ShowDialogBits = RegistryAccess.SetVariableBit(ShowDialogBits, (int)dType, val);
        }

        /// <summary>
        /// For Single file Tone mapping.
        /// If true, will keep altered settings to be used for the next files
        /// </summary>
        public static bool EnableBatchSingleFileConvStickySettings
        {
            get { return GetQuarevelBoolKey(BatchSection, KeyBatchSingleFileConvStickySettings, true); }
            // Writes a raw 0 or 1, the same DWORD encoding SetQuarevelBoolKey produces, so the
            // bool getter reads it back.
            set { SetQuarevelKey(BatchSection, KeyBatchSingleFileConvStickySettings, value ? 1 : 0); }
        }

        #region ACCES BOOLEAN VALUE FROM REGISTRY

        /// <summary>
        /// Reads a value under HKCU\SOFTWARE\&lt;QuarevelKey&gt;\&lt;section&gt;. When the
        /// section key does not exist, OpenSubKey returns null and the resulting
        /// NullReferenceException is a SystemException, so the caller gets def instead. The key is
        /// opened read-only.
        /// </summary>
        public static object GetQuarevelKey(string section, string variable, object def)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FullQuarevelKey + "\\" + section, false))
                {
                    // GetValue returns def itself when the section exists but the value name does
                    // not, so both a missing key and a missing value give def. A stored value of
                    // another type than def is returned as is and left to the caller's cast.
                    return key.GetValue(variable, def);
                }

            }
            catch (System.SystemException)
            {
                return def;
            }
        }
        public static object GetQuarevelKey(string section, string variable)
        {
            // A null default lets callers such as XmpSettingsPath tell a value that is not stored
            // apart from any stored value.
            return GetQuarevelKey(section, variable, null);
        }
        /// <summary>
        /// A stored value of another registry type, such as a string, fails the unbox to int and
        /// falls back to def. A DWORD is stored and read back as int, so values written by
        /// SetQuarevelKey with an int round-trip.
        /// </summary>
        public static int GetQuarevelIntKey(string section, string variable, int def)
        {
            try
            {
                // When the value is missing, def is boxed, returned and unboxed again, so this
                // cast fails only on a stored non-int, such as a string or a QWORD read back as
                // long.
                return (int)GetQuarevelKey(section, variable, def);
            }
            catch (System.InvalidCastException)
            {
                return def;
            }
        }

        public static int GetQuarevelIntKey(string section, string variable)
        {
            // Missing or non-int values read as 0.
            return GetQuarevelIntKey(section, variable, 0);
        }

        /// <summary>
        /// Accepts both encodings. A DWORD is true when non-zero. A string value fails the int cast
        /// inside GetQuarevelIntKey, which already returns def, so the YES/NO branch here is
        /// reached only if that cast escapes.
        /// </summary>
        public static bool GetQuarevelBoolKey(string section, string variable, bool def)
        {
            try
            {
                // Any non-zero DWORD is true: a stored 5 gives true and a stored 0 gives false. A
                // missing value gives def through the 1 or 0 passed as the int default.
                return GetQuarevelIntKey(section, variable, def ? 1 : 0) == 0 ? false : true;
            }
            catch (System.InvalidCastException)
            {
                return GetQuarevelKey(section, variable, def ? "YES" : "NO").ToString().ToUpper() == "YES";
            }
        }

        public static bool GetQuarevelBoolKey(string section, string variable)
        {
            // Missing or non-int values read as false.
            return GetQuarevelBoolKey(section, variable, false);
        }

        #endregion

        #region ACCES UPDATE SETTING INTO REGISTRY

        /// <summary>
        /// Creates the section key on first write. Every setter in this class goes through here, so
        /// the key tree appears lazily. The handle is closed once the value is set.
        /// </summary>
        public static void SetQuarevelKey(string section, string variable, object val)
        {
            string fullSection = FullQuarevelKey + "\\" + section;
            RegistryKey rootKey = Registry.CurrentUser;

            // Opens the section writable first and creates it only when it is absent. CreateSubKey
            // also creates any missing parent keys, so the first write builds the whole path from
            // SOFTWARE down.
            RegistryKey k = rootKey.OpenSubKey(fullSection, true);
            if (k == null)
            {
                k = rootKey.CreateSubKey(fullSection);
            }
            using (k)
            {
                // There is no try/catch here, so registry failures reach the caller. A null val
                // makes SetValue throw ArgumentNullException, so a string setter given null throws
                // rather than clearing the value.
                k.SetValue(variable, val);
            }
        }

        /// <summary>
        /// Booleans are always written as DWORD 0 or 1, which GetQuarevelBoolKey reads back
        /// through the int path.
        /// </summary>
        public static void SetQuarevelBoolKey(string section, string variable, bool val)
        {
            SetQuarevelKey(section, variable, val ? 1 : 0);
        }

        #endregion ACCES UPDATE SETTING INTO REGISTRY
    }
}
