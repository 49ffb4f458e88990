// Stand-in for the XMP part of the native imaging core InteropPM: reads tone mapping or blending
// settings from the pmtm: XMP files that AldeFen.Processing.Settings writes, and gives the
// default settings, as the parameter layout of ToneMappingSettings.GetParams (blending: the
// Adjust parameters of BlendingSettings.GetParams).
using System;

using AldeFen.Processing.Settings;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;

namespace AldeFen
{
	public static unsafe partial class InteropPM
	{
		#region XMP settings
		/// <summary>
		/// Settings of a tone mapping method (codes 1, 2) or else of a blending type.
		/// </summary>
		private static XmpSettings NewXmpSettings(int method)
		{
			if (method == (int)EToneMappingMethod.DetailsEnhancer || method == (int)EToneMappingMethod.ToneCompressor)
				return new ToneMappingSettings((EToneMappingMethod)method);
			return new BlendingSettings((EBlendingType)method);
		}

		private static int CopyXmpParams(XmpSettings settings, float* xmpParams)
		{
			float[] prms = settings.GetParams();
			int count = Math.Min(prms.Length, QuarevelConstants.XmpParamsLength);
			for (int i = 0; i < QuarevelConstants.XmpParamsLength; i++)
				xmpParams[i] = i < count ? prms[i] : 0f;
			return count;
		}

		/// <summary>
		/// Fills the 18 parameters from the file; returns how many it set, or the negative
		/// XmpSettingsException code for a missing or invalid file or a file of another method.
		/// </summary>
		public static int ParseXmp(string xmpFileName, int method, float* xmpParams)
		{
			XmpSettings settings = NewXmpSettings(method);
			try
			{
				settings.LoadXmpParams(xmpFileName);
			}
			catch (XmpSettingsException e)
			{
				return (int)e.ExceptionType;
			}
			return CopyXmpParams(settings, xmpParams);
		}

		/// <summary>
		/// Fills the 18 parameters with the factory settings of the method (the same for every
		/// document type).
		/// </summary>
		public static void SetDefaultXmp(int method, int docType, float* xmpParams)
		{
			CopyXmpParams(NewXmpSettings(method), xmpParams);
		}
		#endregion XMP settings
	}
}
