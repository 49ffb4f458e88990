// Stand-in for the exposure blending part of InteropPM, the native imaging core of the program,
// which cannot be had here: Average, HSAuto, HSAdjust, HSIntensive and HS2images, written from
// their callers in InteropWrapper and Blender.
//
// Input layout relied on: the shared images buffer that PhotoProcessor.LoadImages fills for
// Blender, which loads non-batch, laid out as the alignment (InteropPM.Hdr.cs) leaves it. Image k
// starts at byte k * w * spp * h * (bpsIn / 8); rows are packed (w * spp samples), pixels in BGR
// order; 16-bit samples are little-endian ushorts. The output rows hold outRowStride samples
// (QuarevelLib.CalcRowStride(w, spp), the stride Blender passes), of which the first w * spp are
// used, at bpsOut bits: BGR when rgb2bgr is 1 (the order of the non-batch PhotoImage buffer
// Blender builds), RGB when it is 0.
using System;

namespace AldeFen
{
	public static unsafe partial class InteropPM
	{
		#region Exposure blending
		/// <summary>
		/// Mean of the exposures, at bps bits in and out.
		/// </summary>
		public static int Average(int nbImages, int w, int h, int outRowStride, int rgb2bgr, int spp, int bps, byte* images, byte* result)
		{
			return Average(nbImages, w, h, outRowStride, rgb2bgr, spp, bps, bps, (IntPtr)images, result);
		}

		/// <summary>
		/// Mean of the exposures.
		/// </summary>
		public static int Average(int nbImages, int w, int h, int outRowStride, int rgb2bgr, int spp, int bpsIn, int bpsOut, IntPtr images, byte* result)
		{
			float[] mean = new float[w * h * spp];
			for (int k = 0; k < nbImages; k++)
			{
				float[] image = ReadExposure(images, k, w, h, spp, bpsIn);
				for (int i = 0; i < mean.Length; i++)
					mean[i] += image[i] / nbImages;
			}
			FloatsToLdr(mean, w, h, outRowStride, spp, bpsOut, rgb2bgr == 0, result);
			return 0;
		}

		/// <summary>
		/// HSAuto on an images buffer given by pointer.
		/// </summary>
		public static int HSAuto(int nbImages, int w, int h, int outRowStride, int rgb2bgr, int bpsIn, int bpsOut, int spp, byte* images, byte* result)
		{
			return HSAuto(nbImages, w, h, outRowStride, rgb2bgr, bpsIn, bpsOut, spp, (IntPtr)images, result);
		}

		/// <summary>
		/// Fuses all exposures with weights by exposure, contrast and saturation.
		/// </summary>
		public static int HSAuto(int nbImages, int w, int h, int outRowStride, int rgb2bgr, int bpsIn, int bpsOut, int spp, IntPtr images, byte* result)
		{
			float[][] exposures = ReadExposures(images, nbImages, w, h, spp, bpsIn);
			float[] fused = FuseExposures(exposures, w, h, spp, 0.5f, 1f, false);
			FloatsToLdr(fused, w, h, outRowStride, spp, bpsOut, rgb2bgr == 0, result);
			return 0;
		}

		/// <summary>
		/// HS2images on an images buffer given by pointer.
		/// </summary>
		public static int HS2images(int nbImages, int indexImage1, int indexImage2, int w, int h, int rowOut, int rgb2bgr, int bpsIn, int bpsOut, int spp, byte* images, byte* result)
		{
			return HS2images(nbImages, indexImage1, indexImage2, w, h, rowOut, rgb2bgr, bpsIn, bpsOut, spp, (IntPtr)images, result);
		}

		/// <summary>
		/// Fuses the two exposures chosen by their indexes (from 0) as HSAuto does.
		/// </summary>
		public static int HS2images(int nbImages, int indexImage1, int indexImage2, int w, int h, int rowOut, int rgb2bgr, int bpsIn, int bpsOut, int spp, IntPtr images, byte* result)
		{
			if (indexImage1 < 0 || indexImage2 < 0 || indexImage1 >= nbImages || indexImage2 >= nbImages)
				return -1;
			float[][] exposures = new float[][] {
				ReadExposure(images, indexImage1, w, h, spp, bpsIn),
				ReadExposure(images, indexImage2, w, h, spp, bpsIn) };
			float[] fused = FuseExposures(exposures, w, h, spp, 0.5f, 1f, false);
			FloatsToLdr(fused, w, h, rowOut, spp, bpsOut, rgb2bgr == 0, result);
			return 0;
		}

		/// <summary>
		/// HSAdjust on an images buffer given by pointer.
		/// </summary>
		public static int HSAdjust(float* adjustParam, int nbImages, int w, int h, int outRowStride, int rgb2bgr, int spp, int bpsIn, int bpsOut, int is360, byte* images, byte* result)
		{
			return HSAdjust(adjustParam, nbImages, w, h, outRowStride, rgb2bgr, spp, bpsIn, bpsOut, is360, (IntPtr)images, result);
		}

		/// <summary>
		/// The HSAuto fusion shaped by the seven Adjust sliders, in this order: Accentuation
		/// (-10..10, gain of the pyramid's detail levels), Blending point (-10..10, the sample
		/// value counted best exposed), Shadows (0..10, lift of the dark tones), Saturation
		/// (-10..10), White and Black clipping (0..10, percent of samples clipped at each end),
		/// Midtone (-10..10, brighter upwards). All at 0 is the plain fusion. is360 wraps the left
		/// and right edges.
		/// </summary>
		public static int HSAdjust(float* adjustParam, int nbImages, int w, int h, int outRowStride, int rgb2bgr, int spp, int bpsIn, int bpsOut, int is360, IntPtr images, byte* result)
		{
			float[][] exposures = ReadExposures(images, nbImages, w, h, spp, bpsIn);
			float[] f = FuseExposures(exposures, w, h, spp, 0.5f + 0.025f * adjustParam[1], 1f + 0.05f * adjustParam[0], is360 != 0);

			// clipping points from a histogram of all samples
			int[] histogram = new int[4096];
			for (int i = 0; i < f.Length; i++)
				histogram[Math.Max(0, Math.Min(4095, (int)(f[i] * 4095f)))]++;
			float black = Percentile(histogram, f.Length * adjustParam[5] / 100f);
			float white = adjustParam[4] > 0 ? Percentile(histogram, f.Length * (1f - adjustParam[4] / 100f)) : 1f;
			if (white <= black)
				white = black + 1f / 4095f;
			float shadows = 0.3f * adjustParam[2];
			double midtoneExponent = Math.Pow(2.0, -adjustParam[6] / 10.0);
			for (int i = 0; i < f.Length; i++)
			{
				float v = Math.Max(0f, Math.Min(1f, (f[i] - black) / (white - black)));
				v = (float)Math.Pow(v, midtoneExponent);
				f[i] = v + shadows * v * (1f - v) * (1f - v) * (1f - v);
			}
			Saturate(f, w * h, spp, 1f + adjustParam[3] / 10f);
			FloatsToLdr(f, w, h, outRowStride, spp, bpsOut, rgb2bgr == 0, result);
			return 0;
		}

		/// <summary>
		/// HSIntensive on an images buffer given by pointer.
		/// </summary>
		public static int HSIntensive(int pas, int rMax, float sldCompression, float sldSat, int nbImages, int w, int h, int outRowStride, int rgb2bgr, int spp, int bpsIn, int bpsOut, byte* images, byte* result)
		{
			return HSIntensive(pas, rMax, sldCompression, sldSat, nbImages, w, h, outRowStride, rgb2bgr, spp, bpsIn, bpsOut, (IntPtr)images, result);
		}

		/// <summary>
		/// Local fusion: each exposure is weighted by how well exposed its mean over a
		/// neighbourhood of radius rMax is, the weights smoothed over radius pas; the result's
		/// local mean is then drawn towards mid grey by the strength sldCompression (-10..10) and
		/// its colours saturated by sldSat (-10..10).
		/// </summary>
		public static int HSIntensive(int pas, int rMax, float sldCompression, float sldSat, int nbImages, int w, int h, int outRowStride, int rgb2bgr, int spp, int bpsIn, int bpsOut, IntPtr images, byte* result)
		{
			int n = w * h;
			float[][] exposures = ReadExposures(images, nbImages, w, h, spp, bpsIn);
			float[][] weights = new float[nbImages][];
			for (int k = 0; k < nbImages; k++)
			{
				float[] mean = BoxBlur(Luminance(exposures[k], n, spp), w, h, rMax);
				for (int i = 0; i < n; i++)
					mean[i] = (float)Math.Exp(-(mean[i] - 0.5f) * (mean[i] - 0.5f) * 12.5f) + 1e-6f;
				weights[k] = BoxBlur(mean, w, h, pas);
			}
			float[] f = new float[n * spp];
			for (int i = 0; i < n; i++)
			{
				float sum = 0f;
				for (int k = 0; k < nbImages; k++)
					sum += weights[k][i];
				for (int k = 0; k < nbImages; k++)
					for (int c = 0; c < spp; c++)
						f[i * spp + c] += exposures[k][i * spp + c] * weights[k][i] / sum;
			}
			float[] localMean = BoxBlur(Luminance(f, n, spp), w, h, rMax);
			float compression = 0.3f + 0.03f * sldCompression;
			for (int i = 0; i < n; i++)
				for (int c = 0; c < spp; c++)
					f[i * spp + c] += compression * (0.5f - localMean[i]);
			Saturate(f, n, spp, 1f + sldSat / 10f);
			FloatsToLdr(f, w, h, outRowStride, spp, bpsOut, rgb2bgr == 0, result);
			return 0;
		}
		#endregion

		#region Blending helpers
		private static float[] ReadExposure(IntPtr images, int k, int w, int h, int spp, int bps)
		{
			return LdrToFloats((byte*)images + (long)k * w * spp * h * (bps / 8), w, h, w * spp, spp, bps);
		}

		private static float[][] ReadExposures(IntPtr images, int nbImages, int w, int h, int spp, int bps)
		{
			float[][] exposures = new float[nbImages][];
			for (int k = 0; k < nbImages; k++)
				exposures[k] = ReadExposure(images, k, w, h, spp, bps);
			return exposures;
		}

		/// <summary>
		/// Reads rows of rowStride samples (8 bits, or 16-bit little-endian) into packed floats in 0..1.
		/// </summary>
		internal static float[] LdrToFloats(byte* p, int w, int h, int rowStride, int spp, int bps)
		{
			float[] f = new float[w * h * spp];
			for (int y = 0; y < h; y++)
				for (int j = 0; j < w * spp; j++)
				{
					long i = (long)y * rowStride + j;
					f[y * w * spp + j] = bps == 16 ? (p[2 * i] | p[2 * i + 1] << 8) / 65535f : p[i] / 255f;
				}
			return f;
		}

		/// <summary>
		/// Writes packed floats in 0..1 into rows of rowStride samples at bps bits, the first and
		/// third samples of each pixel swapped when swapRedBlue is set.
		/// </summary>
		internal static void FloatsToLdr(float[] f, int w, int h, int rowStride, int spp, int bps, bool swapRedBlue, byte* p)
		{
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					for (int c = 0; c < spp; c++)
					{
						int source = swapRedBlue && spp >= 3 && c < 3 ? 2 - c : c;
						float v = Math.Max(0f, Math.Min(1f, f[(y * w + x) * spp + source]));
						long i = (long)y * rowStride + x * spp + c;
						if (bps == 16)
						{
							int u = (int)(v * 65535f + 0.5f);
							p[2 * i] = (byte)u;
							p[2 * i + 1] = (byte)(u >> 8);
						}
						else
							p[i] = (byte)(v * 255f + 0.5f);
					}
		}

		/// <summary>
		/// Luminance of packed BGR pixels (the sample itself for grey).
		/// </summary>
		private static float[] Luminance(float[] f, int n, int spp)
		{
			float[] l = new float[n];
			for (int i = 0; i < n; i++)
				l[i] = spp >= 3 ? 0.114f * f[i * spp] + 0.587f * f[i * spp + 1] + 0.299f * f[i * spp + 2] : f[i * spp];
			return l;
		}

		/// <summary>
		/// Scales each colour pixel's distance from its luminance by factor.
		/// </summary>
		private static void Saturate(float[] f, int n, int spp, float factor)
		{
			if (spp < 3)
				return;
			float[] l = Luminance(f, n, spp);
			for (int i = 0; i < n; i++)
				for (int c = 0; c < 3; c++)
					f[i * spp + c] = l[i] + (f[i * spp + c] - l[i]) * factor;
		}

		/// <summary>
		/// The sample value below which count samples of the histogram lie.
		/// </summary>
		private static float Percentile(int[] histogram, float count)
		{
			int bin = 0;
			long seen = histogram[0];
			while (bin < histogram.Length - 1 && seen < count)
				seen += histogram[++bin];
			return bin / (float)(histogram.Length - 1);
		}

		/// <summary>
		/// Exposure fusion by a Laplacian pyramid blend: each exposure's pixels are weighted by how
		/// near their samples are to the value mid, times local contrast and colour saturation; the
		/// normalised weights' Gaussian pyramids blend the exposures' Laplacian pyramids, whose
		/// detail levels are scaled by detailGain. wrap joins the left and right edges.
		/// </summary>
		private static float[] FuseExposures(float[][] exposures, int w, int h, int spp, float mid, float detailGain, bool wrap)
		{
			int n = w * h, count = exposures.Length, levels = 1;
			for (int size = Math.Min(w, h); size > 8 && levels < 12; size = (size + 1) / 2)
				levels++;
			int[] ws = new int[levels], hs = new int[levels];
			ws[0] = w;
			hs[0] = h;
			for (int l = 1; l < levels; l++)
			{
				ws[l] = (ws[l - 1] + 1) / 2;
				hs[l] = (hs[l - 1] + 1) / 2;
			}

			float[][] weights = new float[count][];
			float[] total = new float[n];
			for (int k = 0; k < count; k++)
			{
				float[] e = exposures[k], grey = Luminance(e, n, spp);
				weights[k] = new float[n];
				for (int y = 0; y < h; y++)
					for (int x = 0; x < w; x++)
					{
						int i = y * w + x;
						float contrast = Math.Abs(4f * grey[i] - grey[y * w + Edge(x - 1, w, wrap)] - grey[y * w + Edge(x + 1, w, wrap)]
							- grey[Edge(y - 1, h, false) * w + x] - grey[Edge(y + 1, h, false) * w + x]);
						float mean = 0f, variance = 0f, exposedness = 1f;
						for (int c = 0; c < spp; c++)
							mean += e[i * spp + c] / spp;
						for (int c = 0; c < spp; c++)
						{
							float v = e[i * spp + c];
							variance += (v - mean) * (v - mean) / spp;
							exposedness *= (float)Math.Exp(-(v - mid) * (v - mid) * 12.5f);
						}
						weights[k][i] = exposedness * (contrast + 0.02f) * ((float)Math.Sqrt(variance) + 0.1f) + 1e-12f;
						total[i] += weights[k][i];
					}
			}

			float[][][] blend = new float[spp][][];
			for (int c = 0; c < spp; c++)
			{
				blend[c] = new float[levels][];
				for (int l = 0; l < levels; l++)
					blend[c][l] = new float[ws[l] * hs[l]];
			}
			for (int k = 0; k < count; k++)
			{
				float[] g = weights[k];
				for (int i = 0; i < n; i++)
					g[i] /= total[i];
				float[][] weightPyramid = new float[levels][];
				weightPyramid[0] = g;
				for (int l = 1; l < levels; l++)
					weightPyramid[l] = Reduce(weightPyramid[l - 1], ws[l - 1], hs[l - 1], wrap);
				for (int c = 0; c < spp; c++)
				{
					float[] plane = new float[n];
					for (int i = 0; i < n; i++)
						plane[i] = exposures[k][i * spp + c];
					for (int l = 0; l < levels; l++)
					{
						float[] next = l < levels - 1 ? Reduce(plane, ws[l], hs[l], wrap) : null;
						float[] up = next != null ? Expand(next, ws[l + 1], hs[l + 1], ws[l], hs[l], wrap) : null;
						for (int i = 0; i < plane.Length; i++)
							blend[c][l][i] += weightPyramid[l][i] * (up != null ? (plane[i] - up[i]) * detailGain : plane[i]);
						plane = next;
					}
				}
				weights[k] = null;
			}

			float[] fused = new float[n * spp];
			for (int c = 0; c < spp; c++)
			{
				float[] r = blend[c][levels - 1];
				for (int l = levels - 2; l >= 0; l--)
				{
					float[] up = Expand(r, ws[l + 1], hs[l + 1], ws[l], hs[l], wrap);
					for (int i = 0; i < up.Length; i++)
						up[i] += blend[c][l][i];
					r = up;
				}
				for (int i = 0; i < n; i++)
					fused[i * spp + c] = r[i];
			}
			return fused;
		}

		/// <summary>
		/// Index i kept inside 0..n-1: wrapped round, or clamped to the edge.
		/// </summary>
		private static int Edge(int i, int n, bool wrap)
		{
			if (wrap)
				return (i % n + n) % n;
			return i < 0 ? 0 : (i >= n ? n - 1 : i);
		}

		/// <summary>
		/// Filters a plane with the 1-4-6-4-1 kernel and keeps every second pixel both ways.
		/// </summary>
		private static float[] Reduce(float[] a, int w, int h, bool wrap)
		{
			float[] kernel = { 1f / 16, 4f / 16, 6f / 16, 4f / 16, 1f / 16 };
			int w2 = (w + 1) / 2, h2 = (h + 1) / 2;
			float[] rows = new float[w2 * h], result = new float[w2 * h2];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w2; x++)
					for (int t = 0; t < 5; t++)
						rows[y * w2 + x] += kernel[t] * a[y * w + Edge(2 * x + t - 2, w, wrap)];
			for (int y = 0; y < h2; y++)
				for (int x = 0; x < w2; x++)
					for (int t = 0; t < 5; t++)
						result[y * w2 + x] += kernel[t] * rows[Edge(2 * y + t - 2, h, false) * w2 + x];
			return result;
		}

		/// <summary>
		/// Bilinear enlargement of a w2 x h2 plane made by Reduce back to w x h.
		/// </summary>
		private static float[] Expand(float[] a, int w2, int h2, int w, int h, bool wrap)
		{
			float[] result = new float[w * h];
			for (int y = 0; y < h; y++)
			{
				int y0 = y / 2, y1 = Edge(y0 + 1, h2, false);
				float ty = (y & 1) * 0.5f;
				for (int x = 0; x < w; x++)
				{
					int x0 = x / 2, x1 = Edge(x0 + 1, w2, wrap);
					float tx = (x & 1) * 0.5f;
					result[y * w + x] = (1 - ty) * ((1 - tx) * a[y0 * w2 + x0] + tx * a[y0 * w2 + x1])
						+ ty * ((1 - tx) * a[y1 * w2 + x0] + tx * a[y1 * w2 + x1]);
				}
			}
			return result;
		}

		/// <summary>
		/// Mean over a (2r+1) square around each pixel, edges clamped.
		/// </summary>
		private static float[] BoxBlur(float[] a, int w, int h, int r)
		{
			float[] rows = new float[a.Length], result = new float[a.Length];
			BoxPass(a, rows, w, h, 1, w, Math.Max(0, r));
			BoxPass(rows, result, h, w, w, 1, Math.Max(0, r));
			return result;
		}

		private static void BoxPass(float[] source, float[] target, int length, int lines, int step, int lineStep, int r)
		{
			for (int line = 0; line < lines; line++)
			{
				int b = line * lineStep;
				float sum = 0f;
				for (int i = -r; i <= r; i++)
					sum += source[b + Edge(i, length, false) * step];
				for (int i = 0; i < length; i++)
				{
					target[b + i * step] = sum / (2 * r + 1);
					sum += source[b + Edge(i + r + 1, length, false) * step] - source[b + Edge(i - r, length, false) * step];
				}
			}
		}
		#endregion
	}
}
