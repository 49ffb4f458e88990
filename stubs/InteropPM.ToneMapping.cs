// Stand-in for the tone mapping part of InteropPM, the native imaging core of the program: the
// exponent table of RGBE decoding, the dimensions structure of the Details Enhancer steps
// (tm_dim), the Tone Compressor (a global operator) and the last step of the Details Enhancer (a
// local operator). Written from the callers: InteropWrapper.TM1init, ProcessThreader and
// PreCalculated. Both operators write only the rows of their own share (idxProc of nbProc) and
// take their white and black anchors from a fixed grid of the whole image, so the result does not
// depend on how many workers share the image.
using System;
using System.Threading;
using Quarevel.Misc;

namespace AldeFen
{
	public static unsafe partial class InteropPM
	{
		#region Tables and dimensions
		/// <summary>
		/// Fills the 256-entry exponent table of RGBE decoding: entry e is 2^(e-136), the value of
		/// one mantissa step for exponent byte e, so a sample is (mantissa + 0.5) * lut[e]; entry 0
		/// is 0 (a black pixel).
		/// </summary>
		public static void GetExpLut(float* lut)
		{
			lut[0] = 0f;
			for (int i = 1; i < 256; i++)
				lut[i] = (float)Math.Pow(2.0, i - 136);
		}

		/// <summary>
		/// Fills the 20-int structure (tmParam) of the Details Enhancer steps, with radii in
		/// pixels for an image of width x height: radInteger is the light smoothing radius (the
		/// smoothed log luminance that the detail is taken from), radTM the micro smoothing radius
		/// (the fine detail that microcontrast scales; 0 for none). Layout: [0] width, [1] height,
		/// [2] light smoothing radius, [3] micro smoothing radius, [4] map flag: 0 when
		/// ToneMapStep3Threaded smooths by itself, set to 1 by the caller when it hands a smoothed
		/// map; [5..19] 0. ToneMapStep3Threaded scales both radii by its width / [0], so a
		/// structure made for the full-size image also serves a reduced preview.
		/// </summary>
		public static void tm_dim(int width, int height, int radInteger, int radTM, int* dims)
		{
			for (int i = 0; i < 20; i++)
				dims[i] = 0;
			int maxRadius = Math.Max(1, Math.Max(width, height) / 2);
			dims[0] = width;
			dims[1] = height;
			dims[2] = Math.Min(maxRadius, Math.Max(1, radInteger));
			dims[3] = Math.Min(maxRadius, Math.Max(0, radTM));
		}

		/// <summary>
		/// Same structure, with the radii from the settings: tmParams[0] is the light smoothing on
		/// its slider scale -10..10 (radius 1% of the longer side at -10, 4% at 0, 16% at 10; the
		/// five preset levels VeryLow..VeryHigh stand for -10, -5, 0, 5, 10), tmParams[1] the micro
		/// smoothing 0..10 (radius 1 pixel plus up to 0.5% of the longer side).
		/// </summary>
		public static void tm_dim(int width, int height, float* tmParams, int* dims)
		{
			int size = Math.Max(width, height);
			tm_dim(width, height, (int)Math.Round(size * 0.04 * Math.Pow(2.0, tmParams[0] / 5.0)),
				1 + (int)Math.Round(tmParams[1] * size / 2000.0), dims);
		}
		#endregion

		#region Tone Compressor
		/// <summary>
		/// Tone Compressor, a global operator, on the RGBE image inHdrImage (width x height, 4 bytes
		/// a pixel). The luminance L is taken relative to the image's median luminance (the key)
		/// and to the brightness: x = L / key * 2^exponent (exponent in stops, 0 keeps the median at
		/// mid level), compressed by the power y = x^factor (factor 0..1 is the share of the tonal
		/// range kept: 1 none, 0.3 strong), then rolled off by y / (y + s), where the half-response
		/// level s = yWhite^adapt moves with the contrast adaptation adapt (0..1) from mid level
		/// (0) to the white anchor (1). whiteValue and blackValue are the fractions of pixels
		/// (0..1) let clip at white and at black, and set the anchors. colorTemp (-100..100,
		/// positive warmer) and colorSaturation (-100..100, -100 grey, 0 unchanged, 100 double) act
		/// on the colour. Writes display-encoded pixels (gamma 2.2) of bpsOut (8 or 16) bits:
		/// packed RGB rows (width * spp samples) when isBatch is not 0, otherwise BGR rows of
		/// rowStrideOut samples; a fourth sample is set opaque. Adds the 256-bin histogram of the
		/// output luminance of its rows to histogram (the caller zeroes it). pixDim (min, max and
		/// average of the image) is not read: the anchors come from the image itself. The caller
		/// maps the settings (sliders -10..10) as it sees fit, e.g. exponent = Brightness * 0.3,
		/// factor = 0.6 - Compression * 0.04, adapt = (Contrast + 10) / 20, whiteValue =
		/// WhitePoint, blackValue = BlackPoint, colorTemp = Temperature * 10, colorSaturation =
		/// ColorSaturation * 10.
		/// </summary>
		public static void ToneMapSimpleThreaded(int isBatch, int width, int height,
			int spp, int rowStrideOut,
			float adapt, float exponent, float factor,
			float whiteValue, float blackValue,
			int colorTemp, int colorSaturation,
			int bpsOut,
			float* pixDim, float* expLut, byte* inHdrImage, int* histogram, byte* outLdrImage,
			int idxProc, int nbProc)
		{
			float[] sorted = SampleLogLuminance((int)EHdrDocumentType.Hdr, inHdrImage, width, height, 4, expLut, null);
			double scale = Math.Pow(2.0, exponent - Percentile(sorted, 0.5));
			double power = Math.Min(1.0, Math.Max(0.05, factor));
			double yWhite = Math.Pow(Math.Pow(2.0, Percentile(sorted, 1.0 - whiteValue)) * scale, power);
			double yBlack = Math.Pow(Math.Pow(2.0, Percentile(sorted, blackValue)) * scale, power);
			double level = Math.Pow(yWhite, Math.Min(1f, Math.Max(0f, adapt)));
			double vWhite = yWhite / (yWhite + level), vBlack = yBlack / (yBlack + level);
			double range = Math.Max(1e-6, vWhite - vBlack);
			int stride = isBatch != 0 ? width * spp : rowStrideOut;
			int[] histo = new int[256];
			int y1 = (int)((long)height * (idxProc + 1) / nbProc);
			float r, g, b;
			for (int y = (int)((long)height * idxProc / nbProc); y < y1; y++)
			{
				for (int x = 0; x < width; x++)
				{
					ReadLinear((int)EHdrDocumentType.Hdr, inHdrImage, width, 4, x, y, expLut, null, out r, out g, out b);
					double yValue = Math.Pow(Luminance(r, g, b) * scale, power);
					float v = (float)((yValue / (yValue + level) - vBlack) / range);
					PutPixel(outLdrImage, (long)y * stride + x * spp, spp, bpsOut, isBatch != 0, r, g, b, v,
						1f + colorSaturation / 100f, colorTemp / 100f, 1f / 2.2f, histo);
				}
			}
			AddHistogram(histo, histogram);
		}
		#endregion

		#region Details Enhancer
		/// <summary>
		/// Details Enhancer, last step (a local operator), on pImage: RGBE, 4 bytes a pixel, for
		/// docType Hdr (and any type but Tiff and Ldr); BGR rows padded to
		/// QuarevelLib.CalcRowStride(width, spp) of 16-bit (Tiff) or 8-bit (Ldr) samples, made
		/// linear through camCurve (256 entries from InteropWrapper.GetCamCurve, code value to
		/// linear), for the others. With l the log2 luminance, K its median, B the light-smoothed l
		/// (box blur, radius tmParam[2]) and F the micro-smoothed l (radius tmParam[3]; F = l when
		/// 0), the output log2 luminance relative to mid level (0.18) is
		/// c * (B - K) + (1 + strength) * (F - B) + (1 + microcontrast) * (l - F), with the base
		/// compression c = (1 - 0.8 * strength) * (1 - 0.5 * luminosity); the highlights are then
		/// rolled off so that the white anchor is white, and stretched so that the black anchor is
		/// black.
		/// tmParam: the structure from tm_dim (InteropWrapper.TM1init), radii scaled by width /
		/// tmParam[0]. map: when tmParam[4] is 1, the light-smoothed log2 luminance B of this
		/// image (width * height floats, rows without padding), used instead of smoothing here;
		/// otherwise not read (a one-element array will do).
		/// lumParam (QuarevelConstants.LumParamMax = 7 floats): [0] strength 0..1, [1] colour
		/// saturation (1 unchanged, 0 grey, 2 double), [2] luminosity -1..1 (positive lifts the
		/// shadows), [3] microcontrast -1..1, [4] gamma (1 standard display gamma 2.2, larger
		/// lighter midtones), [5] white point and [6] black point: the fractions of pixels (0..1)
		/// that set the white and black anchors.
		/// Writes BGR rows of rowStrideOut samples of ldrBits (8 or 16) bits (a fourth sample
		/// opaque) for its own rows, and adds the 256-bin histogram of their output luminance to
		/// histo (the caller zeroes it). expLut is PreCalculated's table (GetExpLut).
		/// </summary>
		public static void ToneMapStep3Threaded(int docType, int width, int height,
			int spp, int rowStrideOut,
			int* tmParam,
			int ldrBits,
			float* lumParam,
			float* expLut, float* camCurve,
			byte* pImage, float* map,
			int* histo,
			byte* resLdrImage,
			int idxProc, int nbProc)
		{
			int y0 = (int)((long)height * idxProc / nbProc), y1 = (int)((long)height * (idxProc + 1) / nbProc);
			float sizeRatio = tmParam[0] > 0 ? (float)width / tmParam[0] : 1f;
			int light = Math.Max(1, (int)Math.Round(tmParam[2] * sizeRatio));
			int micro = (int)Math.Round(tmParam[3] * sizeRatio);
			bool hasMap = tmParam[4] == 1;
			// Three box passes reach 3 radii away: the band is read with that margin.
			int margin = 3 * Math.Max(hasMap ? 0 : light, micro);
			int top = Math.Max(0, y0 - margin), rows = Math.Min(height, y1 + margin) - top;
			int[] logLuminance = new int[width * rows];
			float r, g, b;
			for (int y = 0; y < rows; y++)
			{
				for (int x = 0; x < width; x++)
				{
					ReadLinear(docType, pImage, width, spp, x, top + y, expLut, camCurve, out r, out g, out b);
					logLuminance[y * width + x] = (int)Math.Round(LogLuminance(r, g, b) * FixedPoint);
				}
			}
			int[] fine = Smooth(logLuminance, width, rows, micro);
			int[] basis = hasMap ? null : Smooth(logLuminance, width, rows, light);

			float[] sorted = SampleLogLuminance(docType, pImage, width, height, spp, expLut, camCurve);
			float key = Percentile(sorted, 0.5), strength = lumParam[0];
			float compression = (1f - 0.8f * strength) * (1f - 0.5f * lumParam[2]);
			float white = 0.18f * (float)Math.Pow(2.0, compression * (Percentile(sorted, 1.0 - lumParam[5]) - key));
			float black = RollOff(0.18f * (float)Math.Pow(2.0, compression * (Percentile(sorted, lumParam[6]) - key)), white);
			float range = Math.Max(1e-6f, 1f - black);
			float encode = 1f / (2.2f * (lumParam[4] > 0f ? lumParam[4] : 1f));
			int[] histogram = new int[256];
			for (int y = y0; y < y1; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int i = (y - top) * width + x;
					float l = logLuminance[i] / FixedPoint, f = fine[i] / FixedPoint;
					float smooth = hasMap ? map[(long)y * width + x] : basis[i] / FixedPoint;
					float o = compression * (smooth - key) + (1f + strength) * (f - smooth) + (1f + lumParam[3]) * (l - f);
					float v = (RollOff(0.18f * (float)Math.Pow(2.0, o), white) - black) / range;
					ReadLinear(docType, pImage, width, spp, x, y, expLut, camCurve, out r, out g, out b);
					PutPixel(resLdrImage, (long)y * rowStrideOut + x * spp, spp, ldrBits, false, r, g, b, v,
						lumParam[1], 0f, encode, histogram);
				}
			}
			AddHistogram(histogram, histo);
		}

		/// <summary>
		/// Rolls the highlights off so that white gives 1: y (1 + y / white^2) / (1 + y).
		/// </summary>
		private static float RollOff(float y, float white)
		{
			return y * (1f + y / (white * white)) / (1f + y);
		}

		/// <summary>
		/// Scale of the fixed-point log luminance: integer sums make the smoothing give the same
		/// values whatever rows a worker's band starts at.
		/// </summary>
		private const float FixedPoint = 1024f;

		/// <summary>
		/// Box-blurs a band of width x rows values three times in each direction with the given
		/// radius, edges held. Returns the source itself for radius 0.
		/// </summary>
		private static int[] Smooth(int[] source, int width, int rows, int radius)
		{
			if (radius <= 0)
				return source;
			int[] a = (int[])source.Clone();
			int[] line = new int[Math.Max(width, rows)];
			for (int pass = 0; pass < 3; pass++)
			{
				for (int y = 0; y < rows; y++)
					BoxLine(a, line, y * width, width, 1, radius);
				for (int x = 0; x < width; x++)
					BoxLine(a, line, x, rows, width, radius);
			}
			return a;
		}

		/// <summary>
		/// One running-sum box pass over count values of a, step apart from start.
		/// </summary>
		private static void BoxLine(int[] a, int[] line, int start, int count, int step, int radius)
		{
			long sum = 0;
			for (int k = -radius; k <= radius; k++)
				sum += a[start + Math.Min(count - 1, Math.Max(0, k)) * step];
			for (int i = 0; i < count; i++)
			{
				line[i] = (int)(sum / (2 * radius + 1));
				sum += a[start + Math.Min(count - 1, i + radius + 1) * step] - a[start + Math.Max(0, i - radius) * step];
			}
			for (int i = 0; i < count; i++)
				a[start + i * step] = line[i];
		}
		#endregion

		#region Pixels
		/// <summary>
		/// Reads one pixel as linear RGB: RGBE through expLut, or (docType Tiff, Ldr) 16- or 8-bit
		/// BGR samples in rows padded to a multiple of 4 samples, through camCurve.
		/// </summary>
		private static void ReadLinear(int docType, byte* image, int width, int spp, int x, int y,
			float* expLut, float* camCurve, out float r, out float g, out float b)
		{
			if (docType == (int)EHdrDocumentType.Tiff || docType == (int)EHdrDocumentType.Ldr)
			{
				long i = (long)y * ((width * spp + 3) / 4 * 4) + x * spp;
				if (docType == (int)EHdrDocumentType.Ldr)
				{
					b = camCurve[image[i]];
					g = camCurve[image[i + 1]];
					r = camCurve[image[i + 2]];
					return;
				}
				ushort* q = (ushort*)image + i;
				b = Curve16(camCurve, q[0]);
				g = Curve16(camCurve, q[1]);
				r = Curve16(camCurve, q[2]);
				return;
			}
			byte* p = image + ((long)y * width + x) * 4;
			float f = expLut[p[3]];
			r = (p[0] + 0.5f) * f;
			g = (p[1] + 0.5f) * f;
			b = (p[2] + 0.5f) * f;
		}

		/// <summary>
		/// A 16-bit sample through the 256-entry curve, interpolated.
		/// </summary>
		private static float Curve16(float* curve, ushort value)
		{
			float v = value / 257f;
			int i = Math.Min(254, (int)v);
			return curve[i] + (v - i) * (curve[i + 1] - curve[i]);
		}

		private static float Luminance(float r, float g, float b)
		{
			return 0.2126f * r + 0.7152f * g + 0.0722f * b;
		}

		private static float LogLuminance(float r, float g, float b)
		{
			return (float)(Math.Log(Math.Max(1e-12f, Luminance(r, g, b))) * 1.4426950408889634);
		}

		/// <summary>
		/// Sorted log2 luminances of a fixed grid of about 65536 pixels of the whole image: every
		/// worker gets the same anchors.
		/// </summary>
		private static float[] SampleLogLuminance(int docType, byte* image, int width, int height, int spp,
			float* expLut, float* camCurve)
		{
			int step = Math.Max(1, (int)Math.Sqrt((double)width * height / 65536.0));
			float[] samples = new float[((width + step - 1) / step) * ((height + step - 1) / step)];
			int n = 0;
			float r, g, b;
			for (int y = 0; y < height; y += step)
			{
				for (int x = 0; x < width; x += step)
				{
					ReadLinear(docType, image, width, spp, x, y, expLut, camCurve, out r, out g, out b);
					samples[n++] = LogLuminance(r, g, b);
				}
			}
			Array.Sort(samples);
			return samples;
		}

		private static float Percentile(float[] sorted, double fraction)
		{
			return sorted[(int)(Math.Min(1.0, Math.Max(0.0, fraction)) * (sorted.Length - 1))];
		}

		/// <summary>
		/// Gives a pixel the tone mapped linear luminance v (clipped to 0..1), keeping its colour
		/// ratios raised to saturation, warms (temperature above 0) or cools it, encodes it with the
		/// power encode and writes it at offset (in samples) as BGR, or RGB, of bps bits; a fourth
		/// sample is opaque. Counts its output luminance in histogram.
		/// </summary>
		private static void PutPixel(byte* output, long offset, int spp, int bps, bool rgb,
			float r, float g, float b, float v, float saturation, float temperature, float encode, int[] histogram)
		{
			v = Math.Min(1f, Math.Max(0f, v));
			float lum = Luminance(r, g, b);
			if (lum > 0f)
			{
				r = v * (float)Math.Pow(r / lum, saturation) * (1f + 0.15f * temperature);
				g = v * (float)Math.Pow(g / lum, saturation);
				b = v * (float)Math.Pow(b / lum, saturation) * (1f - 0.15f * temperature);
			}
			else
				r = g = b = v;
			r = (float)Math.Pow(Math.Min(1f, Math.Max(0f, r)), encode);
			g = (float)Math.Pow(Math.Min(1f, Math.Max(0f, g)), encode);
			b = (float)Math.Pow(Math.Min(1f, Math.Max(0f, b)), encode);
			float first = rgb ? r : b, last = rgb ? b : r;
			if (bps == 16)
			{
				ushort* q = (ushort*)output + offset;
				q[0] = (ushort)(first * 65535f + 0.5f);
				q[1] = (ushort)(g * 65535f + 0.5f);
				q[2] = (ushort)(last * 65535f + 0.5f);
				if (spp > 3)
					q[3] = 65535;
			}
			else
			{
				byte* p = output + offset;
				p[0] = (byte)(first * 255f + 0.5f);
				p[1] = (byte)(g * 255f + 0.5f);
				p[2] = (byte)(last * 255f + 0.5f);
				if (spp > 3)
					p[3] = 255;
			}
			histogram[(int)(Math.Min(1f, Luminance(r, g, b)) * 255f + 0.5f)]++;
		}

		/// <summary>
		/// Adds a worker's histogram to the shared one; the workers run at once.
		/// </summary>
		private static void AddHistogram(int[] own, int* shared)
		{
			for (int i = 0; i < own.Length; i++)
				Interlocked.Add(ref shared[i], own[i]);
		}
		#endregion
	}
}
