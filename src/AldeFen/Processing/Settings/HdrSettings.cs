using System;

using Quarevel.Misc;

namespace AldeFen.Processing.Settings
{
	/// <summary>
	/// Settings of the HDR generation.
	/// </summary>
	public class HdrSettings : XmpSettings
	{
		public bool ReduceNoise
		{
			get { return GetBool(QuarevelConstants.PropertyReduceNoise); }
			set { this[QuarevelConstants.PropertyReduceNoise] = value; }
		}
		public bool ReduceChromaticAberrations
		{
			get { return GetBool(QuarevelConstants.PropertyReduceCA); }
			set { this[QuarevelConstants.PropertyReduceCA] = value; }
		}
		/// <summary>
		/// 0: exposures from the images; 1: DefaultEV spacing where the images give none;
		/// 2: DefaultEV spacing always.
		/// </summary>
		public int ForceEvSpacing
		{
			get { return GetInt(QuarevelConstants.PropertyForceEvSpacing); }
			set { this[QuarevelConstants.PropertyForceEvSpacing] = value; }
		}
		/// <summary>
		/// EV spacing between the images (default 1).
		/// </summary>
		public float DefaultEV
		{
			get { return GetFloat(QuarevelConstants.PropertyDefaultEV); }
			set { this[QuarevelConstants.PropertyDefaultEV] = value; }
		}
		public EGhostingType GhostingType
		{
			get { return (EGhostingType)GetInt(QuarevelConstants.PropertyGhosting); }
			set { this[QuarevelConstants.PropertyGhosting] = (int)value; }
		}
		public EGhostingDetection GhostingDetection
		{
			get { return (EGhostingDetection)GetInt(QuarevelConstants.PropertyGhostingDetection); }
			set { this[QuarevelConstants.PropertyGhostingDetection] = (int)value; }
		}
		public ECurveType CurveType
		{
			get { return (ECurveType)GetInt(QuarevelConstants.PropertyCurveType); }
			set { this[QuarevelConstants.PropertyCurveType] = (int)value; }
		}
		public bool StripByStrip
		{
			get { return GetBool(QuarevelConstants.PropertyStripByStrip); }
			set { this[QuarevelConstants.PropertyStripByStrip] = value; }
		}
		/// <summary>
		/// White balance of raw files in Kelvin, or an EWhiteBalance value (0 as shot, -1 auto).
		/// </summary>
		public int ColorTemperature
		{
			get { return GetInt(QuarevelConstants.PropertyOutputColorTemperature); }
			set { this[QuarevelConstants.PropertyOutputColorTemperature] = value; }
		}
		/// <summary>
		/// An EColorProfile value (default 1, Adobe RGB).
		/// </summary>
		public int OutputColorSpace
		{
			get { return GetInt(QuarevelConstants.PropertyOutputColorSpace); }
			set { this[QuarevelConstants.PropertyOutputColorSpace] = value; }
		}

		protected override void SetFactoryDefaults()
		{
			ReduceNoise = ReduceChromaticAberrations = StripByStrip = false;
			ForceEvSpacing = 0;
			DefaultEV = 1f;
			GhostingType = EGhostingType.None;
			GhostingDetection = EGhostingDetection.Normal;
			CurveType = ECurveType.FromColorProfile;
			ColorTemperature = (int)EWhiteBalance.AsShot;
			OutputColorSpace = (int)EColorProfile.AdobeRgb;
		}
	}
}
