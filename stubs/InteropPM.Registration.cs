// Stand-in for the registration check and the unregistered mark of InteropPM, the native imaging
// core of the program (called by PhotoImage.Qwertyuiop). The check stays in force: it refuses
// whatever it is given, the art of the mark (pm.dat) is not part of the stand-in, and the image is
// marked with a plain pattern instead.
using System;

namespace AldeFen
{
	public static unsafe partial class InteropPM
	{
		#region Registration
		/// <summary>
		/// The registration check: always refuses (0, below the 3 that passes).
		/// </summary>
		public static int Asdfghjkl(string userId, string key)
		{
			return 0;
		}

		/// <summary>
		/// Would draw the mark's art from the file markFile: the art is missing and stays
		/// missing, so this always answers -1 (file not found) and leaves the image as it is.
		/// </summary>
		public static int pmgj(int width, int height, int rowStride, int spp, int bps, string markFile, byte* image)
		{
			return -1;
		}

		/// <summary>
		/// Marks the image visibly: inverts the pixels on a cross-hatch of diagonal bands whose
		/// spacing (an eighth of the longer side) and width follow the image size. rowStride is in
		/// samples; bps is 8 or 16.
		/// </summary>
		public static void procf(int width, int height, int rowStride, int spp, int bps, byte* image)
		{
			int period = Math.Max(8, Math.Max(width, height) / 8);
			int thickness = Math.Max(2, period / 12);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					if ((x + y) % period >= thickness && ((x - y) % period + period) % period >= thickness)
						continue;
					long i = (long)y * rowStride + x * spp;
					for (int c = 0; c < Math.Min(3, spp); c++)
					{
						if (bps == 16)
							((ushort*)image)[i + c] = (ushort)(65535 - ((ushort*)image)[i + c]);
						else
							image[i + c] = (byte)(255 - image[i + c]);
					}
				}
			}
		}
		#endregion
	}
}
