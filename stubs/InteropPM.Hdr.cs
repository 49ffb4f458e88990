// Stand-in for the HDR merge part of InteropPM, the native imaging core of the program: exposure
// values, camera response curves, the merge of a bracketed set into RGBE, alignment, noise and
// chromatic aberration reduction. Written from the callers in src/AldeFen.
//
// Layouts relied on:
// - Shared images buffer (merge, curve, alignment): one slot an image, laid end to end, slot i at
//   i * width * height * spp * bytes a sample; rows packed (width * spp samples, no padding);
//   16-bit samples are little-endian ushorts. Channels are RGB when isBatch is 1 (images read in
//   batch) and BGR when it is 0 (non-batch buffers copied in by LoadImagesBuffer/Flat).
// - Non-batch image buffers (LoadImagesBuffer source, ImageMedian): BGR rows padded to rowStride
//   samples (QuarevelLib.CalcRowStride).
// - HDR buffers: RGBE, 4 bytes a pixel, packed rows.
// - Exposure arrays: QuarevelConstants.ExpositionLength (7) values an image, the first ones of the
//   EXIF layout that ExifInfo reads: ExposureTime numerator and denominator, FNumber numerator
//   and denominator, unused, ISO, unused. GetEV and GuessEV leave the relative exposure (deltaT)
//   of image i at index i.
using System;
using System.Collections.Generic;

namespace AldeFen
{
	public static unsafe partial class InteropPM
	{
		#region Exposure values
		/// <summary>
		/// Replaces the first nbImages values of exif (7 an image) by each image's exposure
		/// (time x ISO / aperture squared) relative to the others. A missing field counts the same
		/// for all images.
		/// </summary>
		public static void GetEV(int nbImages, float* exif)
		{
			double[] exposure = new double[nbImages];
			for (int i = 0; i < nbImages; i++)
			{
				float* e = exif + i * 7;
				double time = e[0] > 0 && e[1] > 0 ? e[0] / e[1] : 1;
				double fNumber = e[2] > 0 && e[3] > 0 ? e[2] / e[3] : 1;
				double iso = e[5] > 0 ? e[5] : 100;
				exposure[i] = time * iso / (fNumber * fNumber);
			}
			SetRelativeExposures(exposure, exif);
		}

		/// <summary>
		/// Guesses the relative exposures where the EXIF says nothing: images ranked by their
		/// average level (brighter means longer), evSpacing EV apart.
		/// </summary>
		public static void GuessEV(int isThumbnail, int nbImages, float evSpacing, int* averageBuffer, float* exifArray)
		{
			double[] exposure = new double[nbImages];
			for (int i = 0; i < nbImages; i++)
			{
				int rank = 0;
				for (int j = 0; j < nbImages; j++)
					if (averageBuffer[j] < averageBuffer[i] || (averageBuffer[j] == averageBuffer[i] && j < i))
						rank++;
				exposure[i] = Math.Pow(2.0, rank * evSpacing);
			}
			SetRelativeExposures(exposure, exifArray);
		}

		/// <summary>
		/// Writes the exposures divided by their geometric mean, so that one image gives 1.
		/// </summary>
		static void SetRelativeExposures(double[] exposure, float* result)
		{
			double logSum = 0;
			foreach (double e in exposure)
				logSum += Math.Log(e);
			double mean = Math.Exp(logSum / exposure.Length);
			for (int i = 0; i < exposure.Length; i++)
				result[i] = (float)(exposure[i] / mean);
		}

		/// <summary>
		/// Indices of the images sorted from the shortest to the longest relative exposure.
		/// </summary>
		static int[] SortByExposure(int nbImages, float* deltaT)
		{
			int[] order = new int[nbImages];
			float[] keys = new float[nbImages];
			for (int i = 0; i < nbImages; i++)
			{
				order[i] = i;
				keys[i] = deltaT[i];
			}
			Array.Sort(keys, order);
			return order;
		}
		#endregion

		#region Response curves
		/// <summary>
		/// Default camera curve of n entries: entry i is the linear value (0..1) that level
		/// i / (n - 1) stands for, linear or sRGB-like.
		/// </summary>
		public static void CamCurve(int isLinear, int n, float* curve)
		{
			for (int i = 0; i < n; i++)
			{
				double x = i / (n - 1.0);
				curve[i] = (float)(isLinear != 0 ? x : x <= 0.04045 ? x / 12.92 : Math.Pow((x + 0.055) / 1.055, 2.4));
			}
		}

		/// <summary>
		/// Recovers a power-law response (level^gamma) from pairs of consecutive exposures where
		/// both samples are well exposed. Fills curve (1 &lt;&lt; bps entries) and returns gamma x 1000,
		/// or 0 when no pair gives a measure.
		/// </summary>
		public static int CalculateCurve(int nbImages, int width, int height, int bps, int spp, float* deltaT, byte* imagesBuffer, float* curve)
		{
			int bytes = bps / 8, maxLevel = (1 << bps) - 1;
			long pixels = (long)width * height, slot = pixels * spp * bytes, step = Math.Max(1, pixels / 20000);
			int[] order = SortByExposure(nbImages, deltaT);
			List<double> gammas = new List<double>();
			for (int k = 1; k < nbImages; k++)
			{
				int shorter = order[k - 1], longer = order[k];
				double ratio = Math.Log(deltaT[longer] / deltaT[shorter]);
				if (ratio == 0)
					continue;
				for (long p = 0; p < pixels; p += step)
					for (int c = 0; c < 3; c++)
					{
						double low = Sample(imagesBuffer + shorter * slot + (p * spp + c) * bytes, bytes) / (double)maxLevel;
						double high = Sample(imagesBuffer + longer * slot + (p * spp + c) * bytes, bytes) / (double)maxLevel;
						if (low > 0.05 && high < 0.95 && high > low)
							gammas.Add(ratio / Math.Log(high / low));
					}
			}
			if (gammas.Count == 0)
				return 0;
			gammas.Sort();
			double gamma = gammas[gammas.Count / 2];
			for (int i = 0; i <= maxLevel; i++)
				curve[i] = (float)Math.Pow((double)i / maxLevel, gamma);
			return (int)Math.Round(gamma * 1000);
		}

		public static int CalculateCurve(int nbImages, int width, int height, int bps, int spp, float* deltaT, IntPtr imagesBuffer, float* curve)
		{
			return CalculateCurve(nbImages, width, height, bps, spp, deltaT, (byte*)imagesBuffer, curve);
		}

		/// <summary>
		/// Reads the green (or grey) tone reproduction curve of an ICC profile ('curv' or 'para')
		/// and gives its gamma, averaged over the mid tones. Returns 1 when found, 0 otherwise.
		/// </summary>
		public static int trc_from_profile(byte* pProfBuf, int lenProfile, float* pGamma)
		{
			int tagCount = lenProfile >= 132 ? BigEndian(pProfBuf + 128, 4) : 0;
			for (int t = 0; t < tagCount && 144 + t * 12 <= lenProfile; t++)
			{
				byte* entry = pProfBuf + 132 + t * 12;
				int signature = BigEndian(entry, 4), offset = BigEndian(entry + 4, 4), size = BigEndian(entry + 8, 4);
				if ((signature != 0x67545243 && signature != 0x6B545243) || size < 12 || offset + size > lenProfile)
					continue;	// not gTRC / kTRC
				byte* tag = pProfBuf + offset;
				double logSum = 0;
				for (int k = 1; k <= 9; k++)
					logSum += Math.Log(ToneCurve(tag, k / 10.0)) / Math.Log(k / 10.0);
				*pGamma = (float)(logSum / 9);
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Value of an ICC 'curv' or 'para' tag at x (0..1).
		/// </summary>
		static double ToneCurve(byte* tag, double x)
		{
			if (BigEndian(tag, 4) == 0x63757276)	// curv
			{
				int n = BigEndian(tag + 8, 4);
				if (n <= 1)
					return n == 0 ? x : Math.Pow(x, BigEndian(tag + 12, 2) / 256.0);
				double position = x * (n - 1);
				int i = Math.Min((int)position, n - 2);
				double a = BigEndian(tag + 12 + 2 * i, 2), b = BigEndian(tag + 14 + 2 * i, 2);
				return (a + (b - a) * (position - i)) / 65535.0;
			}
			double[] p = new double[7];	// para: g, a, b, c, d, e, f
			int type = BigEndian(tag + 8, 2), count = new int[] { 1, 3, 4, 5, 7 }[Math.Min(type, 4)];
			for (int k = 0; k < count; k++)
				p[k] = BigEndian(tag + 12 + 4 * k, 4) / 65536.0;
			if (type == 0)
				return Math.Pow(x, p[0]);
			double threshold = type >= 3 ? p[4] : -p[2] / p[1];
			if (x < threshold)
				return type >= 3 ? p[3] * x + p[6] : p[3];
			return Math.Pow(p[1] * x + p[2], p[0]) + (type == 2 ? p[3] : type == 4 ? p[5] : 0);
		}

		static int BigEndian(byte* p, int bytes)
		{
			int value = 0;
			for (int i = 0; i < bytes; i++)
				value = value << 8 | p[i];
			return bytes == 2 ? (ushort)value : value;
		}
		#endregion

		#region HDR merge
		/// <summary>
		/// Weighted merge of the exposures into RGBE: each sample is linearised by the curve and
		/// divided by its relative exposure time; weights favour mid-level samples. pixDim gets the
		/// luminance min, max and average. The Ripples option marks its detection level (1 normal,
		/// 2 high) in the first output byte: where set, disagreeing exposures are handled as by
		/// GenerateHdrGhosted, whose levels run the other way.
		/// </summary>
		public static int GenerateHdr(int isBatch, int nbImages, int width, int height, int spp, int bps, int curveType, float* curve, float expFactor, float* deltaT, byte* imagesBuffer, float* pixDim, byte* pHdr)
		{
			int level = pHdr[0];
			return Merge(isBatch, level > 0 ? 3 - level : -1, nbImages, width, height, spp, bps, curveType, curve, expFactor, deltaT, imagesBuffer, pixDim, pHdr);
		}

		public static int GenerateHdr(int isBatch, int nbImages, int width, int height, int spp, int bps, int curveType, float* curve, float expFactor, float* deltaT, IntPtr imagesBuffer, float* pixDim, byte* pHdr)
		{
			return GenerateHdr(isBatch, nbImages, width, height, spp, bps, curveType, curve, expFactor, deltaT, (byte*)imagesBuffer, pixDim, pHdr);
		}

		/// <summary>
		/// As GenerateHdr, but where an exposure disagrees with the reference exposure (the median
		/// one) by more than 0.25 x (selectionType + 1) EV, the pixel comes from the reference alone.
		/// </summary>
		public static int GenerateHdrGhosted(int isBatch, int selectionType, int nbImages, int width, int height, int spp, int bps, int curveType, float* curve, float expFactor, float* deltaT, byte* imagesBuffer, float* pixDim, byte* pHdr)
		{
			return Merge(isBatch, selectionType, nbImages, width, height, spp, bps, curveType, curve, expFactor, deltaT, imagesBuffer, pixDim, pHdr);
		}

		public static int GenerateHdrGhosted(int isBatch, int selectionType, int nbImages, int width, int height, int spp, int bps, int curveType, float* curve, float expFactor, float* deltaT, IntPtr imagesBuffer, float* pixDim, byte* pHdr)
		{
			return Merge(isBatch, selectionType, nbImages, width, height, spp, bps, curveType, curve, expFactor, deltaT, (byte*)imagesBuffer, pixDim, pHdr);
		}

		/// <summary>
		/// The merge; a negative selectionType means no ghost check. Curve types: 2 linear, 1 a
		/// power law of exponent curve[0], otherwise the sRGB-like default.
		/// </summary>
		static int Merge(int isBatch, int selectionType, int nbImages, int width, int height, int spp, int bps, int curveType, float* curve, float expFactor, float* deltaT, byte* images, float* pixDim, byte* hdr)
		{
			int levels = 1 << bps, bytes = bps / 8, red = isBatch != 0 ? 0 : 2 * bytes, blue = 2 * bytes - red;
			float[] linear = new float[levels];
			fixed (float* p = linear)
				CamCurve(curveType == 2 ? 1 : 0, levels, p);
			if (curveType == 1)
				for (int i = 0; i < levels; i++)
					linear[i] = (float)Math.Pow(i / (levels - 1.0), curve[0]);
			long pixels = (long)width * height, slot = pixels * spp * bytes;
			int[] order = SortByExposure(nbImages, deltaT);
			int reference = order[nbImages / 2];
			double tolerance = 0.25 * (selectionType + 1);
			float[] radiance = new float[3 * nbImages], weight = new float[nbImages], top = new float[nbImages];
			float min = float.MaxValue, max = 0;
			double total = 0;
			for (long p = 0; p < pixels; p++)
			{
				float weightSum = 0;
				for (int i = 0; i < nbImages; i++)
				{
					byte* s = images + i * slot + p * spp * bytes;
					int r = Sample(s + red, bytes), g = Sample(s + bytes, bytes), b = Sample(s + blue, bytes);
					top[i] = Math.Max(r, Math.Max(g, b)) / (levels - 1f);
					weight[i] = 1 - Math.Abs(2 * top[i] - 1);
					weightSum += weight[i];
					radiance[3 * i] = linear[r] / deltaT[i];
					radiance[3 * i + 1] = linear[g] / deltaT[i];
					radiance[3 * i + 2] = linear[b] / deltaT[i];
				}
				// Clipped or black in every exposure: the shortest one if it is clipped, else the longest.
				int only = weightSum > 0 ? -1 : top[order[0]] >= 1 ? order[0] : order[nbImages - 1];
				if (selectionType >= 0 && weight[reference] > 0.1f)
				{
					double referenceSum = radiance[3 * reference] + radiance[3 * reference + 1] + radiance[3 * reference + 2] + 1e-9;
					for (int i = 0; i < nbImages; i++)
						if (weight[i] > 0.1f && Math.Abs(Math.Log((radiance[3 * i] + radiance[3 * i + 1] + radiance[3 * i + 2] + 1e-9) / referenceSum, 2)) > tolerance)
							only = reference;
				}
				float rr = 0, gg = 0, bb = 0, sum = 0;
				for (int i = 0; i < nbImages; i++)
				{
					float w = only < 0 ? weight[i] : i == only ? 1 : 0;
					rr += w * radiance[3 * i];
					gg += w * radiance[3 * i + 1];
					bb += w * radiance[3 * i + 2];
					sum += w;
				}
				float scale = expFactor / sum, luminance = (0.2126f * rr + 0.7152f * gg + 0.0722f * bb) * scale;
				FloatToRgbe(rr * scale, gg * scale, bb * scale, hdr + p * 4);
				min = Math.Min(min, luminance);
				max = Math.Max(max, luminance);
				total += luminance;
			}
			pixDim[0] = min;
			pixDim[1] = max;
			pixDim[2] = (float)(total / pixels);
			return 1;
		}

		static int Sample(byte* p, int bytes)
		{
			return bytes == 2 ? p[0] | p[1] << 8 : p[0];
		}
		#endregion

		#region Images buffer
		/// <summary>
		/// Copies imagesSize bytes into slot imageIndex of the shared buffer.
		/// </summary>
		public static int LoadImagesBufferFlat(int imageIndex, int imagesSize, byte* sourceImage, byte* imagesBuffer)
		{
			Buffer.MemoryCopy(sourceImage, imagesBuffer + (long)imageIndex * imagesSize, imagesSize, imagesSize);
			return 1;
		}

		public static int LoadImagesBufferFlat(int imageIndex, int imagesSize, byte* sourceImage, IntPtr imagesBuffer)
		{
			return LoadImagesBufferFlat(imageIndex, imagesSize, sourceImage, (byte*)imagesBuffer);
		}

		/// <summary>
		/// Copies an image whose rows are padded to rowStride samples into slot imageIndex of the
		/// shared buffer, rows packed.
		/// </summary>
		public static int LoadImagesBuffer(int imageIndex, int width, int height, int rowStride, int spp, int bps, byte* sourceImage, byte* imagesBuffer)
		{
			int bytes = bps / 8, row = width * spp * bytes;
			byte* slot = imagesBuffer + (long)imageIndex * row * height;
			for (int y = 0; y < height; y++)
				Buffer.MemoryCopy(sourceImage + (long)y * rowStride * bytes, slot + (long)y * row, row, row);
			return 1;
		}

		public static int LoadImagesBuffer(int imageIndex, int width, int height, int rowStride, int spp, int bps, byte* sourceImage, IntPtr imagesBuffer)
		{
			return LoadImagesBuffer(imageIndex, width, height, rowStride, spp, bps, sourceImage, (byte*)imagesBuffer);
		}

		public static int CopyMem(IntPtr source, int length, byte* destination)
		{
			Buffer.MemoryCopy((byte*)source, destination, length, length);
			return 1;
		}

		/// <summary>
		/// Median level of the pixels (mean of their samples) of each image, rows padded to
		/// rowStride samples.
		/// </summary>
		public static void ImageMedian(int nbImages, int width, int height, int rowStride, int spp, int bps, byte* imgBuf, int* medSaver)
		{
			int bytes = bps / 8;
			for (int i = 0; i < nbImages; i++)
			{
				int[] histogram = new int[1 << bps];
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++)
					{
						byte* p = imgBuf + (((long)i * height + y) * rowStride + x * spp) * bytes;
						int sum = 0;
						for (int c = 0; c < spp; c++)
							sum += Sample(p + c * bytes, bytes);
						histogram[sum / spp]++;
					}
				medSaver[i] = Median(histogram, (long)width * height);
			}
		}

		static int Median(int[] histogram, long count)
		{
			long seen = 0;
			for (int i = 0; i < histogram.Length; i++)
				if ((seen += histogram[i]) * 2 >= count)
					return i;
			return histogram.Length - 1;
		}
		#endregion

		#region Alignment
		/// <summary>
		/// Aligns the images of the shared buffer on the middle one by translation, within a tenth
		/// of each side (see Align).
		/// </summary>
		public static void AlignImages(int nbImages, int width, int height, int spp, int bps, int* shifts, byte* imagesBuffer)
		{
			Align(false, width / 10, height / 10, nbImages, width, height, spp, bps, shifts, imagesBuffer);
		}

		public static void AlignImages(int nbImages, int width, int height, int spp, int bps, int* shifts, IntPtr imagesBuffer)
		{
			Align(false, width / 10, height / 10, nbImages, width, height, spp, bps, shifts, (byte*)imagesBuffer);
		}

		/// <summary>
		/// Aligns the images of the shared buffer on the middle one by translation (at most
		/// shiftMaxX, shiftMaxY) and rotation (see Align).
		/// </summary>
		public static void rt_align(int shiftMaxX, int shiftMaxY, int nbImages, int width, int height, int spp, int bps, int* shifts, byte* imagesBuffer)
		{
			Align(true, shiftMaxX, shiftMaxY, nbImages, width, height, spp, bps, shifts, imagesBuffer);
		}

		public static void rt_align(int shiftMaxX, int shiftMaxY, int nbImages, int width, int height, int spp, int bps, int* shifts, IntPtr imagesBuffer)
		{
			Align(true, shiftMaxX, shiftMaxY, nbImages, width, height, spp, bps, shifts, (byte*)imagesBuffer);
		}

		/// <summary>
		/// Finds for each image the translation (at most shiftMaxX, shiftMaxY) and, with rotate, the
		/// turn about the centre that best match it to the middle image, comparing median-threshold
		/// bitmaps over a pyramid, and resamples the images in the buffer. shifts[0] in is the noCrop
		/// flag: 0 crops to the part all images cover and repacks the slots at that size, else edges
		/// are repeated. shifts out are the width and height that remain.
		/// </summary>
		static void Align(bool rotate, int shiftMaxX, int shiftMaxY, int nbImages, int width, int height, int spp, int bps, int* shifts, byte* imagesBuffer)
		{
			int bytes = bps / 8, pixelBytes = spp * bytes, reference = nbImages / 2, depth = 0;
			long slot = (long)width * height * pixelBytes;
			while ((2 << depth) - 1 < Math.Max(shiftMaxX, shiftMaxY) && Math.Min(width, height) >> (depth + 1) >= 16)
				depth++;
			byte[][][] bitmaps = new byte[nbImages][][];
			for (int i = 0; i < nbImages; i++)
			{
				byte[] grey = new byte[width * height];
				for (long p = 0; p < grey.Length; p++)
				{
					byte* s = imagesBuffer + i * slot + p * pixelBytes;
					grey[p] = (byte)((Sample(s, bytes) + Sample(s + bytes, bytes) + Sample(s + 2 * bytes, bytes)) / 3 >> (bps - 8));
				}
				bitmaps[i] = ThresholdPyramid(grey, width, height, depth);
			}
			int[] dx = new int[nbImages], dy = new int[nbImages];
			double[] angle = new double[nbImages];
			for (int i = 0; i < nbImages; i++)
				for (int level = depth; level >= 0 && i != reference; level--)
				{
					int w = width >> level, h = height >> level, bestX = 2 * dx[i], bestY = 2 * dy[i], turns = rotate ? 2 : 0;
					// a turn of one step moves the far edges by about one pixel at this level
					double step = 2.0 / Math.Max(w, h), bestAngle = angle[i];
					double best = Mismatch(bitmaps[reference][level], bitmaps[i][level], w, h, bestX, bestY, bestAngle);
					for (int turn = -turns; turn <= turns; turn++)
						for (int sy = -1; sy <= 1; sy++)
							for (int sx = -1; sx <= 1; sx++)
							{
								double error = Mismatch(bitmaps[reference][level], bitmaps[i][level], w, h, 2 * dx[i] + sx, 2 * dy[i] + sy, angle[i] + turn * step);
								if (error < best)
								{
									best = error;
									bestX = 2 * dx[i] + sx;
									bestY = 2 * dy[i] + sy;
									bestAngle = angle[i] + turn * step;
								}
							}
					dx[i] = Math.Max(-shiftMaxX, Math.Min(shiftMaxX, bestX));
					dy[i] = Math.Max(-shiftMaxY, Math.Min(shiftMaxY, bestY));
					angle[i] = bestAngle;
				}
			double centreX = (width - 1) / 2.0, centreY = (height - 1) / 2.0;
			int left = 0, right = 0, top = 0, bottom = 0;
			for (int i = 0; i < nbImages && shifts[0] == 0; i++)
			{
				// the turn about the centre leaves up to marginX, marginY uncovered on each side
				double cos = Math.Cos(angle[i]), sin = Math.Abs(Math.Sin(angle[i]));
				double marginX = centreX * (1 - cos) + centreY * sin, marginY = centreY * (1 - cos) + centreX * sin;
				left = Math.Max(left, (int)Math.Ceiling(marginX - dx[i]));
				right = Math.Max(right, (int)Math.Ceiling(marginX + dx[i]));
				top = Math.Max(top, (int)Math.Ceiling(marginY - dy[i]));
				bottom = Math.Max(bottom, (int)Math.Ceiling(marginY + dy[i]));
			}
			int newWidth = width - left - right, newHeight = height - top - bottom;
			long newSlot = (long)newWidth * newHeight * pixelBytes;
			byte[] copy = new byte[slot];
			for (int i = 0; i < nbImages; i++)
				fixed (byte* source = copy)
				{
					Buffer.MemoryCopy(imagesBuffer + i * slot, source, slot, slot);
					double cos = Math.Cos(angle[i]), sin = Math.Sin(angle[i]);
					for (int y = 0; y < newHeight; y++)
						for (int x = 0; x < newWidth; x++)
						{
							double u = x + left - centreX, v = y + top - centreY;
							Interpolate(source, width, height, spp, bytes, centreX + u * cos - v * sin + dx[i], centreY + u * sin + v * cos + dy[i],
								imagesBuffer + i * newSlot + ((long)y * newWidth + x) * pixelBytes);
						}
				}
			shifts[0] = newWidth;
			shifts[1] = newHeight;
		}

		/// <summary>
		/// Writes to target the pixel at (x, y) of an image of packed rows, bilinear; edges are
		/// repeated.
		/// </summary>
		static void Interpolate(byte* image, int width, int height, int spp, int bytes, double x, double y, byte* target)
		{
			x = Math.Max(0, Math.Min(width - 1, x));
			y = Math.Max(0, Math.Min(height - 1, y));
			int x0 = Math.Min((int)x, width - 2), y0 = Math.Min((int)y, height - 2), pixelBytes = spp * bytes;
			double fx = x - x0, fy = y - y0;
			byte* p = image + ((long)y0 * width + x0) * pixelBytes, below = p + (long)width * pixelBytes;
			if (fx == 0 && fy == 0)
				Buffer.MemoryCopy(p, target, pixelBytes, pixelBytes);	// on a pixel (no turn)
			else
				for (int c = 0; c < pixelBytes; c += bytes)
				{
					double upper = Sample(p + c, bytes) + (Sample(p + pixelBytes + c, bytes) - Sample(p + c, bytes)) * fx;
					double lower = Sample(below + c, bytes) + (Sample(below + pixelBytes + c, bytes) - Sample(below + c, bytes)) * fx;
					int value = (int)(upper + (lower - upper) * fy + 0.5);
					target[c] = (byte)value;
					if (bytes == 2)
						target[c + 1] = (byte)(value >> 8);
				}
		}

		/// <summary>
		/// Halves the grey image depth times; at each level bit 1 tells above the median, bit 2
		/// tells far enough from it (more than 4 levels) to count.
		/// </summary>
		static byte[][] ThresholdPyramid(byte[] grey, int width, int height, int depth)
		{
			byte[][] pyramid = new byte[depth + 1][];
			for (int level = 0; level <= depth; level++)
			{
				int w = width >> level, h = height >> level;
				if (level > 0)
				{
					int up = width >> (level - 1);
					byte[] half = new byte[w * h];
					for (int y = 0; y < h; y++)
						for (int x = 0; x < w; x++)
							half[y * w + x] = (byte)((grey[2 * y * up + 2 * x] + grey[2 * y * up + 2 * x + 1]
								+ grey[(2 * y + 1) * up + 2 * x] + grey[(2 * y + 1) * up + 2 * x + 1]) / 4);
					grey = half;
				}
				int[] histogram = new int[256];
				for (int p = 0; p < w * h; p++)
					histogram[grey[p]]++;
				int median = Median(histogram, w * h);
				pyramid[level] = new byte[w * h];
				for (int p = 0; p < w * h; p++)
					pyramid[level][p] = (byte)((grey[p] > median ? 1 : 0) | (Math.Abs(grey[p] - median) > 4 ? 2 : 0));
			}
			return pyramid;
		}

		/// <summary>
		/// Share of the compared pixels whose bits differ when pixel (x, y) of the reference, turned
		/// by angle about the centre and moved by (dx, dy), is set against the image.
		/// </summary>
		static double Mismatch(byte[] reference, byte[] image, int w, int h, int dx, int dy, double angle)
		{
			double cos = Math.Cos(angle), sin = Math.Sin(angle), centreX = (w - 1) / 2.0, centreY = (h - 1) / 2.0;
			long differ = 0, compared = 0;
			for (int y = 0; y < h; y++)
			{
				// where pixel 0 of the row falls in the image, plus a half so that truncating rounds
				// (adding w or h keeps it above 0)
				double rowX = centreX - centreX * cos - (y - centreY) * sin + dx + 0.5, rowY = centreY - centreX * sin + (y - centreY) * cos + dy + 0.5;
				for (int x = 0; x < w; x++)
				{
					int imageX = (int)(rowX + x * cos + w) - w, imageY = (int)(rowY + x * sin + h) - h;
					if (imageX < 0 || imageX >= w || imageY < 0 || imageY >= h)
						continue;
					int a = reference[y * w + x], b = image[imageY * w + imageX];
					if ((a & b & 2) != 0)
					{
						compared++;
						differ += (a ^ b) & 1;
					}
				}
			}
			return compared > 0 ? (double)differ / compared : 1;
		}
		#endregion

		#region Noise and chromatic aberrations
		/// <summary>
		/// Smooths an RGBE image into pTemp: each sample becomes the mean of its 3x3 neighbours
		/// within 10% (20% for type 1) of it, so edges stay.
		/// </summary>
		public static int denoise(int denoisingType, int w, int h, int rowStride, int spp, int bps, byte* pImage, IntPtr pTemp)
		{
			float[] rgb = DecodeRgbe(pImage, w * h);
			float tolerance = 0.1f * (denoisingType + 1);
			float[] result = new float[3];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					for (int c = 0; c < 3; c++)
					{
						float centre = rgb[(y * w + x) * 3 + c], sum = 0;
						int count = 0;
						for (int ny = Math.Max(0, y - 1); ny <= Math.Min(h - 1, y + 1); ny++)
							for (int nx = Math.Max(0, x - 1); nx <= Math.Min(w - 1, x + 1); nx++)
							{
								float v = rgb[(ny * w + nx) * 3 + c];
								if (Math.Abs(v - centre) <= tolerance * centre)
								{
									sum += v;
									count++;
								}
							}
						result[c] = sum / count;
					}
					FloatToRgbe(result[0], result[1], result[2], (byte*)pTemp + ((long)y * w + x) * 4);
				}
			return 1;
		}

		/// <summary>
		/// Lateral chromatic aberration of an RGBE image (the only depth its callers pass): red and
		/// blue are each scaled about the centre by the factor (within 0.5%) that best matches
		/// green, written to pTemp. Returns -1 for other depths.
		/// </summary>
		public static int ca_correct(int w, int h, int bpr, int bps, byte* pImage, int debugMode, IntPtr pTemp)
		{
			if (bps != 32)
				return -1;
			float[] rgb = DecodeRgbe(pImage, w * h), result = (float[])rgb.Clone();
			double centreX = (w - 1) / 2.0, centreY = (h - 1) / 2.0;
			int step = Math.Max(1, (int)Math.Sqrt((double)w * h / 250000));
			for (int c = 0; c < 3; c += 2)
			{
				double bestScale = 1, bestError = double.MaxValue;
				for (int k = -10; k <= 10; k++)
				{
					// variance of log(channel / green): least when the channel lies on green
					double scale = 1 + k * 0.0005, sum = 0, squares = 0;
					long n = 0;
					for (int y = 1; y < h - 1; y += step)
						for (int x = 1 + y / step % step; x < w - 1; x += step, n++)
						{
							double d = Math.Log(Bilinear(rgb, w, h, c, centreX + (x - centreX) * scale, centreY + (y - centreY) * scale) + 1e-4)
								- Math.Log(rgb[(y * w + x) * 3 + 1] + 1e-4);
							sum += d;
							squares += d * d;
						}
					double error = squares / n - (sum / n) * (sum / n);
					if (error < bestError)
					{
						bestError = error;
						bestScale = scale;
					}
				}
				for (int y = 0; y < h; y++)
					for (int x = 0; x < w; x++)
						result[(y * w + x) * 3 + c] = Bilinear(rgb, w, h, c, centreX + (x - centreX) * bestScale, centreY + (y - centreY) * bestScale);
			}
			for (long p = 0; p < (long)w * h; p++)
				FloatToRgbe(result[p * 3], result[p * 3 + 1], result[p * 3 + 2], (byte*)pTemp + p * 4);
			return 1;
		}

		static float Bilinear(float[] rgb, int w, int h, int c, double x, double y)
		{
			x = Math.Max(0, Math.Min(w - 1.001, x));
			y = Math.Max(0, Math.Min(h - 1.001, y));
			int x0 = (int)x, y0 = (int)y;
			float fx = (float)(x - x0), fy = (float)(y - y0);
			float a = rgb[(y0 * w + x0) * 3 + c], b = rgb[(y0 * w + x0 + 1) * 3 + c];
			float d = rgb[((y0 + 1) * w + x0) * 3 + c], e = rgb[((y0 + 1) * w + x0 + 1) * 3 + c];
			return (a + (b - a) * fx) * (1 - fy) + (d + (e - d) * fx) * fy;
		}

		static float[] DecodeRgbe(byte* image, long pixels)
		{
			float[] rgb = new float[pixels * 3];
			for (long p = 0; p < pixels; p++)
				RgbeToFloat(image + p * 4, out rgb[p * 3], out rgb[p * 3 + 1], out rgb[p * 3 + 2]);
			return rgb;
		}
		#endregion
	}
}
