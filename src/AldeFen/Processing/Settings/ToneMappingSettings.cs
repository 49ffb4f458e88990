using System;

using Quarevel.Misc;

namespace AldeFen.Processing.Settings
{
	/// <summary>
	/// Settings of the tone mapping methods. Unless said otherwise a value is a float on the
	/// sliders' scale -10..10, 0 being neutral.
	/// </summary>
	public class ToneMappingSettings : XmpSettings
	{
		#region Ctor
		public ToneMappingSettings() : this(EToneMappingMethod.DetailsEnhancer)
		{
		}
		public ToneMappingSettings(EToneMappingMethod method)
		{
			Method = method;
			DocumentType = EHdrDocumentType.Hdr;
		}
		#endregion Ctor

		#region Both methods
		public EToneMappingMethod Method
		{
			get { return (EToneMappingMethod)GetInt(QuarevelConstants.PropertyMethod); }
			set { this[QuarevelConstants.PropertyMethod] = (int)value; }
		}
		public EHdrDocumentType DocumentType
		{
			get { return (EHdrDocumentType)GetInt(QuarevelConstants.PropertyDocumentType); }
			set { this[QuarevelConstants.PropertyDocumentType] = (int)value; }
		}
		/// <summary>
		/// The image is a 360 degree panorama: its left and right edges join.
		/// </summary>
		public bool IsPano360
		{
			get { return GetBool(QuarevelConstants.PropertyIsPano360); }
			set { this[QuarevelConstants.PropertyIsPano360] = value; }
		}
		/// <summary>
		/// Share of the pixels clipped to white, 0..1 (default 0.0025); 20000 × the share is the
		/// parameter that ParamToSlider shows.
		/// </summary>
		public float WhitePoint
		{
			get { return GetFloat(QuarevelConstants.PropertyWhitePoint); }
			set { this[QuarevelConstants.PropertyWhitePoint] = value; }
		}
		/// <summary>
		/// Share of the pixels clipped to black, 0..1, as WhitePoint.
		/// </summary>
		public float BlackPoint
		{
			get { return GetFloat(QuarevelConstants.PropertyBlackPoint); }
			set { this[QuarevelConstants.PropertyBlackPoint] = value; }
		}
		/// <summary>
		/// Colour temperature: below 0 cooler, above 0 warmer.
		/// </summary>
		public float Temperature
		{
			get { return GetFloat(QuarevelConstants.PropertyColorTemperature); }
			set { this[QuarevelConstants.PropertyColorTemperature] = value; }
		}
		public float ColorSaturation
		{
			get { return GetFloat(QuarevelConstants.PropertyColorSaturation); }
			set { this[QuarevelConstants.PropertyColorSaturation] = value; }
		}

		/// <summary>
		/// The slider position (0..100 on the white and black point sliders) of a parameter
		/// counted in 1/20000 of the pixels: param / scale.
		/// </summary>
		public float ParamToSlider(int param, double scale)
		{
			return (float)(param / scale);
		}
		/// <summary>
		/// The reverse of ParamToSlider: slider × scale.
		/// </summary>
		public double SliderToParam(int slider, double scale)
		{
			return slider * scale;
		}
		#endregion Both methods

		#region Tone Compressor
		public float Brightness
		{
			get { return GetFloat(QuarevelConstants.PropertyBrightness); }
			set { this[QuarevelConstants.PropertyBrightness] = value; }
		}
		/// <summary>
		/// Tonal range compression: higher brings highlights and shadows closer.
		/// </summary>
		public float Compression
		{
			get { return GetFloat(QuarevelConstants.PropertyCompression); }
			set { this[QuarevelConstants.PropertyCompression] = value; }
		}
		/// <summary>
		/// Contrast adaptation: how much the contrast follows the local brightness.
		/// </summary>
		public float Contrast
		{
			get { return GetFloat(QuarevelConstants.PropertyContrast); }
			set { this[QuarevelConstants.PropertyContrast] = value; }
		}
		#endregion Tone Compressor

		#region Details Enhancer
		/// <summary>
		/// Strength of the detail enhancement, 0..100 (default 70).
		/// </summary>
		public float Strength
		{
			get { return GetFloat(QuarevelConstants.PropertyStrength); }
			set { this[QuarevelConstants.PropertyStrength] = value; }
		}
		public float Luminosity
		{
			get { return GetFloat(QuarevelConstants.PropertyLuminosity); }
			set { this[QuarevelConstants.PropertyLuminosity] = value; }
		}
		/// <summary>
		/// Light smoothing chosen by preset (LightSmoothingControl.LightSmoothing): an
		/// ESmoothingType level 0 (VeryLow) .. 4 (VeryHigh), default 2. It counts when
		/// IsSmoothingLight is true and stands for Smoothing = 5 × level - 10.
		/// </summary>
		public int LightSmoothing
		{
			get { return GetInt(QuarevelConstants.PropertyLightSmoothing); }
			set { this[QuarevelConstants.PropertyLightSmoothing] = value; }
		}
		/// <summary>
		/// Light smoothing chosen on the slider; counts when IsSmoothingLight is false.
		/// </summary>
		public float Smoothing
		{
			get { return GetFloat(QuarevelConstants.PropertySmoothing); }
			set { this[QuarevelConstants.PropertySmoothing] = value; }
		}
		/// <summary>
		/// True (default) when the light smoothing is chosen by preset (LightSmoothing), false
		/// when by slider (Smoothing): LightSmoothingControl.IsPreset.
		/// </summary>
		public bool IsSmoothingLight
		{
			get { return GetBool(QuarevelConstants.PropertyIsSmoothingLight); }
			set { this[QuarevelConstants.PropertyIsSmoothingLight] = value; }
		}
		public float MicroContrast
		{
			get { return GetFloat(QuarevelConstants.PropertyMicroContrast); }
			set { this[QuarevelConstants.PropertyMicroContrast] = value; }
		}
		/// <summary>
		/// Smoothing of the fine detail, 0..10.
		/// </summary>
		public float MicroSmoothing
		{
			get { return GetFloat(QuarevelConstants.PropertyMicroSmoothing); }
			set { this[QuarevelConstants.PropertyMicroSmoothing] = value; }
		}
		/// <summary>
		/// Midtone adjustment; 0 is a gamma of 1.
		/// </summary>
		public float Gamma
		{
			get { return GetFloat(QuarevelConstants.PropertyGamma); }
			set { this[QuarevelConstants.PropertyGamma] = value; }
		}
		public float SaturationHighlights
		{
			get { return GetFloat(QuarevelConstants.PropertySaturationHighlights); }
			set { this[QuarevelConstants.PropertySaturationHighlights] = value; }
		}
		public float SaturationShadows
		{
			get { return GetFloat(QuarevelConstants.PropertySaturationShadows); }
			set { this[QuarevelConstants.PropertySaturationShadows] = value; }
		}
		/// <summary>
		/// Smoothing of the highlights, 0..100.
		/// </summary>
		public float HighlightsSmoothing
		{
			get { return GetFloat(QuarevelConstants.PropertyHighlightsSmoothing); }
			set { this[QuarevelConstants.PropertyHighlightsSmoothing] = value; }
		}
		/// <summary>
		/// Smoothing of the shadows, 0..100.
		/// </summary>
		public float ShadowsSmoothing
		{
			get { return GetFloat(QuarevelConstants.PropertyShadowsSmoothing); }
			set { this[QuarevelConstants.PropertyShadowsSmoothing] = value; }
		}
		/// <summary>
		/// Clipping of the darkest shadows, 0..100.
		/// </summary>
		public float ShadowsClipping
		{
			get { return GetFloat(QuarevelConstants.PropertyShadowsClipping); }
			set { this[QuarevelConstants.PropertyShadowsClipping] = value; }
		}
		#endregion Details Enhancer

		#region Defaults and parameters
		protected override string MethodKey { get { return QuarevelConstants.PropertyMethod; } }

		protected override void SetFactoryDefaults()
		{
			IsPano360 = false;
			WhitePoint = 0.0025f;
			BlackPoint = Temperature = ColorSaturation = 0f;
			Brightness = Compression = Contrast = 0f;
			Strength = 70f;
			LightSmoothing = (int)ESmoothingType.Normal;
			IsSmoothingLight = true;
			Luminosity = Smoothing = MicroContrast = MicroSmoothing = Gamma = 0f;
			SaturationHighlights = SaturationShadows = 0f;
			HighlightsSmoothing = ShadowsSmoothing = ShadowsClipping = 0f;
		}

		private static readonly string[] DetailsEnhancerKeys = {
			QuarevelConstants.PropertyIsPano360, QuarevelConstants.PropertyWhitePoint,
			QuarevelConstants.PropertyBlackPoint, QuarevelConstants.PropertyColorTemperature,
			QuarevelConstants.PropertyColorSaturation, QuarevelConstants.PropertyStrength,
			QuarevelConstants.PropertyLuminosity, QuarevelConstants.PropertyLightSmoothing,
			QuarevelConstants.PropertySmoothing, QuarevelConstants.PropertyIsSmoothingLight,
			QuarevelConstants.PropertyMicroContrast, QuarevelConstants.PropertyMicroSmoothing,
			QuarevelConstants.PropertyGamma, QuarevelConstants.PropertySaturationHighlights,
			QuarevelConstants.PropertySaturationShadows, QuarevelConstants.PropertyHighlightsSmoothing,
			QuarevelConstants.PropertyShadowsSmoothing, QuarevelConstants.PropertyShadowsClipping };
		private static readonly string[] ToneCompressorKeys = {
			QuarevelConstants.PropertyIsPano360, QuarevelConstants.PropertyWhitePoint,
			QuarevelConstants.PropertyBlackPoint, QuarevelConstants.PropertyColorTemperature,
			QuarevelConstants.PropertyColorSaturation, QuarevelConstants.PropertyBrightness,
			QuarevelConstants.PropertyCompression, QuarevelConstants.PropertyContrast,
			null, null, null, null, null, null, null, null, null, null };

		protected override string[] ParamKeys
		{
			get { return Method == EToneMappingMethod.ToneCompressor ? ToneCompressorKeys : DetailsEnhancerKeys; }
		}

		/// <summary>
		/// The QuarevelConstants.XmpParamsLength (18) parameters that InteropWrapper.GetXmpParams
		/// reads from a file of the method, then the method itself at index 18 (read by
		/// PhotoImage.SaveAsTiff). Booleans are 0 or 1.
		/// Both methods: 0 IsPano360, 1 WhitePoint, 2 BlackPoint, 3 Temperature, 4 ColorSaturation.
		/// Details Enhancer: 5 Strength, 6 Luminosity, 7 LightSmoothing, 8 Smoothing,
		/// 9 IsSmoothingLight, 10 MicroContrast, 11 MicroSmoothing, 12 Gamma,
		/// 13 SaturationHighlights, 14 SaturationShadows, 15 HighlightsSmoothing,
		/// 16 ShadowsSmoothing, 17 ShadowsClipping.
		/// Tone Compressor: 5 Brightness, 6 Compression, 7 Contrast, 8..17 unused (0).
		/// SetParams takes the first 18 in the same order.
		/// </summary>
		public override float[] GetParams()
		{
			float[] prms = new float[QuarevelConstants.XmpParamsLength + 1];
			base.GetParams().CopyTo(prms, 0);
			prms[QuarevelConstants.XmpParamsLength] = (int)Method;
			return prms;
		}
		#endregion Defaults and parameters
	}
}
