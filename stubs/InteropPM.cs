// Stand-in for InteropPM, the native imaging core of the program (file readers and writers with
// their metadata, HDR merge, alignment, tone mapping, exposure blending, resampling, colour
// management and the registration check), which cannot be had here. Each member does its work
// plainly on the buffers its callers in src/AldeFen pass and returns the codes they test for.
// The members are grouped by job in the files InteropPM.*.cs beside this one.
using System;

namespace AldeFen
{
	public static unsafe partial class InteropPM
	{
		#region RGBE pixels
		/// <summary>
		/// Decodes one RGBE pixel (Radiance shared exponent) into linear floats.
		/// </summary>
		internal static void RgbeToFloat(byte* p, out float r, out float g, out float b)
		{
			if (p[3] == 0)
			{
				r = g = b = 0f;
				return;
			}
			float f = (float)Math.Pow(2.0, p[3] - (128 + 8));
			r = (p[0] + 0.5f) * f;
			g = (p[1] + 0.5f) * f;
			b = (p[2] + 0.5f) * f;
		}

		/// <summary>
		/// Encodes linear floats into one RGBE pixel.
		/// </summary>
		internal static void FloatToRgbe(float r, float g, float b, byte* p)
		{
			float v = Math.Max(r, Math.Max(g, b));
			if (v < 1e-32f)
			{
				p[0] = p[1] = p[2] = p[3] = 0;
				return;
			}
			int e = (int)Math.Ceiling(Math.Log(v, 2.0) + 1e-9);
			float scale = (float)Math.Pow(2.0, -e) * 256f;
			if (v * scale >= 256f)
			{
				e++;
				scale *= 0.5f;
			}
			p[0] = (byte)Math.Min(255, (int)(r * scale));
			p[1] = (byte)Math.Min(255, (int)(g * scale));
			p[2] = (byte)Math.Min(255, (int)(b * scale));
			p[3] = (byte)(e + 128);
		}
		#endregion

		#region LDR samples
		/// <summary>
		/// Reads sample number index of an 8- or 16-bit buffer (16-bit samples are little-endian).
		/// </summary>
		internal static int GetSample(byte* p, long index, int bps)
		{
			return bps == 16 ? ((ushort*)p)[index] : p[index];
		}

		/// <summary>
		/// Writes sample number index of an 8- or 16-bit buffer, clamped to the sample range.
		/// </summary>
		internal static void SetSample(byte* p, long index, int bps, int value)
		{
			int max = bps == 16 ? 65535 : 255;
			value = value < 0 ? 0 : (value > max ? max : value);
			if (bps == 16)
				((ushort*)p)[index] = (ushort)value;
			else
				p[index] = (byte)value;
		}
		#endregion
	}
}
