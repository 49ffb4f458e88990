// Stand-in for the mirror-ball unwrap part of InteropPM, the native imaging core of the program,
// which cannot be had here: remap_ldr and remap_hdr, written from InteropWrapper.getUnwrappedImage.
//
// The input is a photo of a mirror ball filling the frame (width x height, the ball's rim touching
// the frame's edges), seen from a camera on the +z axis. The output is a latitude-longitude
// panorama 2 * width x height: longitude -180..180 degrees from left to right with the direction
// the camera faces (-z, behind the ball) in the middle and the camera itself at both edges,
// latitude 90..-90 degrees from top to bottom.
using System;

namespace AldeFen
{
	public static unsafe partial class InteropPM
	{
		#region Mirror ball unwrap
		/// <summary>
		/// Unwraps an 8- or 16-bit image (rows of rowStrideIn samples) into rows of rowStrideOut
		/// samples, interpolating by interpMethod (0 nearest, 1 bilinear, 2 bicubic).
		/// </summary>
		public static int remap_ldr(int interpMethod, int bps, int width, int height, int rowStrideIn, int rowStrideOut, int spp, byte* src, byte* dst)
		{
			float[] source = LdrToFloats(src, width, height, rowStrideIn, spp, bps);
			FloatsToLdr(Unwrap(interpMethod, source, width, height, spp), 2 * width, height, rowStrideOut, spp, bps, false, dst);
			return 0;
		}

		/// <summary>
		/// Unwraps a packed RGBE image into a packed RGBE panorama.
		/// </summary>
		public static int remap_hdr(int interpMethod, int width, int height, byte* src, byte* dst)
		{
			float[] source = new float[width * height * 3];
			for (int i = 0; i < width * height; i++)
				RgbeToFloat(src + 4 * i, out source[3 * i], out source[3 * i + 1], out source[3 * i + 2]);
			float[] result = Unwrap(interpMethod, source, width, height, 3);
			for (int i = 0; i < result.Length / 3; i++)
				FloatToRgbe(Math.Max(0f, result[3 * i]), Math.Max(0f, result[3 * i + 1]), Math.Max(0f, result[3 * i + 2]), dst + 4 * i);
			return 0;
		}

		/// <summary>
		/// For each panorama pixel, the ball's normal lies halfway between the direction seen there
		/// and the direction back to the camera; the ball photo is sampled where that normal faces
		/// the camera.
		/// </summary>
		private static float[] Unwrap(int interpMethod, float[] source, int width, int height, int spp)
		{
			int outWidth = 2 * width;
			float[] result = new float[outWidth * height * spp];
			for (int y = 0; y < height; y++)
			{
				double latitude = (0.5 - (y + 0.5) / height) * Math.PI;
				for (int x = 0; x < outWidth; x++)
				{
					double longitude = ((x + 0.5) / outWidth * 2.0 - 1.0) * Math.PI;
					double dx = Math.Sin(longitude) * Math.Cos(latitude), dy = Math.Sin(latitude);
					double dz = 1.0 - Math.Cos(longitude) * Math.Cos(latitude);
					double length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
					float sx = (float)(width * 0.5 * (1.0 + dx / length) - 0.5);
					float sy = (float)(height * 0.5 * (1.0 - dy / length) - 0.5);
					Interpolate(interpMethod, source, width, height, spp, sx, sy, result, (y * outWidth + x) * spp);
				}
			}
			return result;
		}

		/// <summary>
		/// Adds into result at offset the pixel at (sx, sy) (pixel centres at whole numbers), edges
		/// clamped: the nearest pixel, bilinear over 2 x 2 or bicubic (Catmull-Rom) over 4 x 4.
		/// </summary>
		private static void Interpolate(int interpMethod, float[] source, int width, int height, int spp, float sx, float sy, float[] result, int offset)
		{
			int taps = interpMethod == 1 ? 2 : (interpMethod == 2 ? 4 : 1), first = interpMethod == 2 ? -1 : 0;
			if (taps == 1)
			{
				sx += 0.5f;
				sy += 0.5f;
			}
			int x0 = (int)Math.Floor(sx), y0 = (int)Math.Floor(sy);
			for (int j = 0; j < taps; j++)
			{
				float wy = InterpolationWeight(taps, sy - (y0 + first + j));
				int row = Edge(y0 + first + j, height, false) * width;
				for (int i = 0; i < taps; i++)
				{
					float weight = wy * InterpolationWeight(taps, sx - (x0 + first + i));
					int pixel = (row + Edge(x0 + first + i, width, false)) * spp;
					for (int c = 0; c < spp; c++)
						result[offset + c] += weight * source[pixel + c];
				}
			}
		}

		private static float InterpolationWeight(int taps, float d)
		{
			d = Math.Abs(d);
			if (taps == 1)
				return 1f;
			if (taps == 2)
				return 1f - d;
			return d < 1f ? (1.5f * d - 2.5f) * d * d + 1f : (d < 2f ? ((-0.5f * d + 2.5f) * d - 4f) * d + 2f : 0f);
		}
		#endregion
	}
}
