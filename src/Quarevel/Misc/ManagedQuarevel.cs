using System;

namespace Quarevel.Misc
{
	/// <summary>
	/// Represents return codes from a native Quarevel.
	/// Based on enum EQuarevelRc
	/// </summary>
	public enum EReturnCode
	{
		Unknown= -2147483648,
		OutOfMemory= -4,
	}

	public enum EProcessDoneState
	{
		Success= 0,						// 0
		Cancel,							// 1
		Error,							// 2
		Abort							// 3
	}

	/// <summary>
	/// Represents status of bitmap loading
	/// </summary>
	public enum EConvertReturnCode
	{
		Unknown= -2147483648,
		BadBitDepth= -2,
		InconsistentValues= -3
	}

	/// <summary>
	/// Represents what kind of HDR should be loaded
	/// </summary>
	
	public enum EPhotoImageType
	{
		Normal,
		Average,
		AverageManaged,
		AverageManaged2,
		HighlightShadowsAuto
	};

	/// <summary>
	/// Enum representing external action done on Quarevel
	/// </summary>
	public enum ExternalInputType: int {
		None = 1,
		DragDrop = 2,
		Automation = 3
	};
	/// <summary>
	/// Represents ghosting detection modes...
	/// </summary>
	public enum EGhostingDetection
	{
		Normal= 1,
		High= 2
	};
	/// <summary>
	/// Represents what alignment type should be executed
	/// </summary>
	public enum EAlignmentType
	{
		None= -1,
		Translation,
		Rotation
	};
	/// <summary>
	/// Represent available blending types
	/// </summary>
	public enum EBlendingType
	{
		/// <summary>
		/// this is the actual flag that pass to Quarevel core
		/// </summary>
		Auto= 0,

		Average= 1,
		TwoImages= 2,

		// these to spectify adjust LDR adjustment and intensive run (sorry, for confusion they are also flags to Quarevel core...)
		Adjust= 10,
		Intensive,
		BlendAverageTm,
		BlendAverageTmEnhanced
	};

	/// <summary>
	/// Represent ghosting types...
	/// </summary>
	public enum EGhostingType 
	{
		None= 0,
		Moving,
		Ripples
	};

	/// <summary>
	/// Represent smooting level (used in tone compressor).
	/// </summary>
	public enum ESmoothingType 
	{
		VeryLow,
		Low,
		Normal,
		High,
		VeryHigh
	};

	/// <summary>
	/// Represent convert type - HDR -> LDR or LDR->HDR
	/// </summary>
	public enum EConvertType 
	{
		HdrToLdr,
		LdrToHdr,
		Watermark,
		Unset
	};

	/// <summary>
	/// Represent Tone Mapping method defined in LDRViewCtrl.h
	/// </summary>
	public enum EToneMappingMethod 
	{
		Unknown,
		DetailsEnhancer,
		ToneCompressor,
		ContrastOptimizer
	};

	/// <summary>
	/// Represent interpolation method type used by PMTMRawLoadOptions
	/// </summary>
	public enum EInterpolationMethod
	{
		NearestNeighbor,
		Bilinear,
		Bicubic
	};
	
	/// <summary>
	/// Represent demosaicing quality property from HDRPhotoSource.h of Quarevel core.
	/// </summary>
	public enum EDemosaicingQuality
	{
		VeryLow= 2,			// half convert, low
		HalfConvertLow= 4,
		Low= 10,			// full convert, low
		Medium = 11,
		High= 12,
		Blending= 20
	};

	/// <summary>
	/// Represents color profile to what the current image should be converted
	/// </summary>
	public enum EColorProfile 
	{
		sRgb,
		AdobeRgb,
		ProPhotoRgb
	}

	/// <summary>
	/// Represents tone curve applied to output.
	/// </summary>
	public enum ECurveType 
	{
		FromColorProfile,
		Recovered,				// curve is recovered from image itself
		Linear
	}
	
	/// <summary>
	/// Represent white balance mode of HDRPhoto object
	/// </summary>
	public enum EWhiteBalance 
	{
		AsShot= 0,
		Auto= -1,
		Daylight= 5500,
		Cloudy= 6500,
		Shade= 7500,
		Tungsten= 2850,
		Fluorescent= 3800,
		Custom= -2
	};

	public enum ELoggingType 
	{
		Normal= 0,
		Debug,
		Info,
		Warning,
		Error,
		Link
	};

	/// <summary>
	/// Represent User updates check state
	/// </summary>
	public enum EUpdateState 
	{
		UpdateAvailable= 0,
		UpToDate,
		NoUpdateNecessary
	}

	/// <summary>
	/// Represent drag option, i.e. what action should be performed on drag&drop of at least two files...
	/// </summary>
	public enum EDragOption 
	{
		Generate,
		Blend,
		Open,
		Cancel
	}

    public enum ECustomControlType
    {
        Normal= 0,
        Workflow,
        Tutorial,
        TabLike,
        Title,
        UndoButton,
        RedoButton,
        CloseButton,
        MinimizeButton,
        MaximizeButton
    };

    public enum EExposureInfo
    {
        Standard,
        Same,
        None
    }

    /// <summary>
    /// Represent image format type defined in HDRPhotoSource.h
    /// </summary>
    public enum EImageFormatType
    {
        Unknown,
        Jpeg,
        Tiff,
        Tif32,
        Psd,
        Psd32,
        Exr,
        Hdr,
        Bmp,
        Raw,
        Png
    };
    
	/// <summary>
	/// Represent border location
	/// </summary>
	public enum EBorderLocation
	{
		Top, Bottom, Left, Right,
		TopLeft, TopRight, BottomLeft, BottomRight,
		Center,
		None
	
	};
    /// <summary>
    /// Represents resolution mode of HDR tone mapping preview
    /// This could be small/large/full size.
    /// *current size - 512/1024/0/so called "join button"
    /// </summary>
    public enum EPreviewSize
    {
        Small= 512,
        Medium = 768,
        Large= 1024,
        Fit= 0
    }

    public enum EHelpLink
    {
        Topics,
        Tutorial,
        Manual,
        Online,
        FAQ
    }
    public enum EHdrDocumentType
    {
        Hdr,
        Tiff,
        Ldr,
        HDR64bits,
        HDR32bitsExr
    }
    public enum EToneMappingPreviewSizeType
    {
        Small,
        Large,
        ExtraLarge
    }
}
