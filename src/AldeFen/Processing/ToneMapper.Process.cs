using System;

using Quarevel.Misc;
using AldeFen.Utils;
using AldeFen.Processing.Settings;

namespace AldeFen.Processing
{
	/// <summary>
	/// ToneMapper: the two methods, each giving the output buffer (BGR rows padded to
	/// QuarevelLib.CalcRowStride, bpsOut bits) of the size tone mapped.
	/// </summary>
	public partial class ToneMapper
	{
		#region Private Members
		private float[] camCurve = null;
		#endregion Private Members

		#region Input
		/// <summary>
		/// The pixels to tone map: for a preview with a reduced copy (BasePreviewInputBuffer of
		/// BasePreviewWidth x BasePreviewHeight) that copy, otherwise the input photo's own,
		/// loaded when it has none. w and h become the size tone mapped, which the result takes.
		/// The first time, the values that depend on the image alone are taken.
		/// </summary>
		private byte[] GetInputBuffer()
		{
			if (!isIntegre)
				CheckIntegrity();
			if (firstTime)
			{
				pixDim = InputPhoto.PixelDimensions;
				camCurve = InteropWrapper.GetCamCurve(false, DocumentType);
				firstTime = false;
			}
			// Previews are 8 bit; a caller that did not run ProcessPhoto gets 8 bit too.
			if (bpsOut != 16)
				bpsOut = 8;
			bool reduced = isPreview && basePreviewInputBuffer != null;
			w = reduced ? basePreviewWidth : InputPhoto.Width;
			h = reduced ? basePreviewHeight : InputPhoto.Height;
			ProgressMeter.SetProgress(ToneMappingMessage, NbImages + 1, NumSteps);
			if (reduced)
				return basePreviewInputBuffer;
			if (!InputPhoto.HasBuffer)
				InputPhoto.LoadBuffer();
			return InputPhoto.ImageBuffer;
		}

		/// <summary>
		/// All processors when ThreadOptimize is set, otherwise one.
		/// </summary>
		private ProcessThreader CreateThreader()
		{
			return threadOptimize ? new ProcessThreader() : new ProcessThreader(1);
		}
		#endregion Input

		#region Methods
		/// <summary>
		/// Details Enhancer: a local operator. Step 1 gives the smoothing radii from the light
		/// smoothing (the preset level VeryLow..VeryHigh stands for -10..10 on the slider scale)
		/// and the micro smoothing, for the full-size image so that a reduced preview looks the
		/// same; step 2 turns the settings into the native call's ranges; step 3 tone maps. Then the
		/// output level under which all but the white point share of the pixels fall is kept as
		/// PercentileWhitePoint.
		/// </summary>
		private byte[] DetailsEnhancer()
		{
			byte[] input = GetInputBuffer();
			ToneMappingSettings s = CurrentSettings;

			stt = DateTime.Now;
			float smoothing = s.IsSmoothingLight ? 5f * s.LightSmoothing - 10f : s.Smoothing;
			dimensions = InteropWrapper.TM1init(InputPhoto.Width, InputPhoto.Height, new float[] { smoothing, s.MicroSmoothing });
			elapsedTM1 = DateTime.Now - stt;

			stt = DateTime.Now;
			float[] lumParam = new float[QuarevelConstants.LumParamMax];
			lumParam[0] = s.Strength / 100f;
			lumParam[1] = 1f + s.ColorSaturation / 10f;
			lumParam[2] = s.Luminosity / 10f;
			lumParam[3] = s.MicroContrast / 10f;
			lumParam[4] = (float)Math.Pow(2.0, s.Gamma / 10.0);
			lumParam[5] = s.WhitePoint;
			lumParam[6] = s.BlackPoint;
			int rowStrideOut = QuarevelLib.CalcRowStride(w, spp);
			byte[] output = InteropWrapper.AllocateImageBuffer(false, w, h, rowStrideOut, spp, bpsOut / 8);
			histo = new int[256];
			elapsedTM2 = DateTime.Now - stt;

			stt = DateTime.Now;
			using (ProcessThreader threader = CreateThreader())
				threader.ToneMapStep3((int)DocumentType, w, h, spp, rowStrideOut, dimensions, bpsOut, lumParam,
					PreCalculated.Instance.ExpLut, camCurve, input, new float[1], histo, output);
			elapsedTM3 = DateTime.Now - stt;

			long count = 0, kept = (long)((1.0 - s.WhitePoint) * w * h);
			int level = 0;
			while (level < 255 && (count += histo[level]) < kept)
				level++;
			percentileWhitePoint = level / 255f;
			percentileWhitePointCalculated = true;
			return output;
		}

		/// <summary>
		/// Tone Compressor: a global operator on the RGBE image. The sliders (-10..10) become
		/// the native call's arguments: a brightness exponent of 0.3 stop a step, a power of
		/// 0.6 - 0.04 a compression step, a contrast adaptation of 0..1, colour temperature and
		/// saturation of -100..100; white and black points are shares of the pixels already.
		/// </summary>
		private byte[] ToneCompressor()
		{
			byte[] input = GetInputBuffer();
			ToneMappingSettings s = CurrentSettings;

			stt = DateTime.Now;
			int rowStrideOut = QuarevelLib.CalcRowStride(w, spp);
			byte[] output = InteropWrapper.AllocateImageBuffer(false, w, h, rowStrideOut, spp, bpsOut / 8);
			histo = new int[256];
			using (ProcessThreader threader = CreateThreader())
				threader.ToneMapSimple(0, w, h, spp, rowStrideOut,
					(s.Contrast + 10f) / 20f, s.Brightness * 0.3f, 0.6f - s.Compression * 0.04f,
					s.WhitePoint, s.BlackPoint, (int)(s.Temperature * 10f), (int)(s.ColorSaturation * 10f),
					bpsOut, pixDim, PreCalculated.Instance.ExpLut, input, histo, output);
			elapsedTMS = DateTime.Now - stt;
			return output;
		}
		#endregion Methods
	}
} // Namespace AldeFen.Processing
