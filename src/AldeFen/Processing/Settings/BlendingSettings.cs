using System;

using Quarevel.Misc;

namespace AldeFen.Processing.Settings
{
	/// <summary>
	/// Settings of the exposure blending (fusion) types.
	/// </summary>
	public class BlendingSettings : XmpSettings
	{
		public BlendingSettings(EBlendingType blendingType)
		{
			this[QuarevelConstants.PropertyBlendingType] = (int)blendingType;
		}

		/// <summary>
		/// Radius of the Intensive blending in source pixels, 10..70 (default 40).
		/// </summary>
		public int IntensiveRadius
		{
			get { return GetInt(QuarevelConstants.PropertyBlendingIntensiveRadius); }
			set { this[QuarevelConstants.PropertyBlendingIntensiveRadius] = value; }
		}
		/// <summary>
		/// Strength of the Intensive blending, -10..10.
		/// </summary>
		public float IntensiveStrength
		{
			get { return GetFloat(QuarevelConstants.PropertyBlendingIntensiveStrength); }
			set { this[QuarevelConstants.PropertyBlendingIntensiveStrength] = value; }
		}
		/// <summary>
		/// Colour saturation of the Intensive blending, -10..10.
		/// </summary>
		public float IntensiveColorSaturation
		{
			get { return GetFloat(QuarevelConstants.PropertyBlendingIntensiveColorSaturation); }
			set { this[QuarevelConstants.PropertyBlendingIntensiveColorSaturation] = value; }
		}
		/// <summary>
		/// The image is a 360 degree panorama: Adjust joins its left and right edges.
		/// </summary>
		public bool Is360
		{
			get { return GetBool(QuarevelConstants.PropertyIsPano360); }
			set { this[QuarevelConstants.PropertyIsPano360] = value; }
		}
		/// <summary>
		/// Indexes of the two images that Two Images blends (default 0 and 1).
		/// </summary>
		public int TwoImagesIndexImage1
		{
			get { return GetInt(QuarevelConstants.PropertyTwoImagesIndexImage1); }
			set { this[QuarevelConstants.PropertyTwoImagesIndexImage1] = value; }
		}
		public int TwoImagesIndexImage2
		{
			get { return GetInt(QuarevelConstants.PropertyTwoImagesIndexImage2); }
			set { this[QuarevelConstants.PropertyTwoImagesIndexImage2] = value; }
		}

		protected override string MethodKey { get { return QuarevelConstants.PropertyBlendingType; } }

		/// <summary>
		/// The QuarevelConstants.BlendingParamsLength (7) Adjust parameters in the order
		/// GetParams gives them and SetParams takes them: Accentuation, BlendingPoint,
		/// Saturation and Midtone (-10..10), Shadows, White and Black clipping (0..10).
		/// </summary>
		private static readonly string[] AdjustKeys = {
			QuarevelConstants.PropertyAdjustAccentuation, QuarevelConstants.PropertyAdjustBlendingPoint,
			QuarevelConstants.PropertyAdjustShadows, QuarevelConstants.PropertyAdjustSaturation,
			QuarevelConstants.PropertyAdjustWhite, QuarevelConstants.PropertyAdjustBlack,
			QuarevelConstants.PropertyAdjustMidtone };

		protected override string[] ParamKeys { get { return AdjustKeys; } }

		protected override void SetFactoryDefaults()
		{
			foreach (string key in AdjustKeys)
				this[key] = 0f;
			IntensiveRadius = 40;
			IntensiveStrength = IntensiveColorSaturation = 0f;
			Is360 = false;
			TwoImagesIndexImage1 = 0;
			TwoImagesIndexImage2 = 1;
		}
	}
}
