/*
 * Lazily builds and caches lookup tables on a shared instance: a byte product table, powers of
 * two, and a table filled by native code. The Get methods return copies, so callers can modify
 * them without altering the cached arrays.
 */
using System;

namespace AldeFen.Utils
{
	/// <summary>
	/// This class contains pre-calculated values or look-up tables
	/// </summary>
	public class PreCalculated
	{
		private byte[ , ] ratios = null;
		private float[] exps2 = null;
		private float[] expLut = null;

		private static PreCalculated instance = null;
		public static PreCalculated Instance
		{
			get
			{
				if (instance == null) instance = new PreCalculated();
				return instance;
			}
		}

		public byte[ , ] ScalingRatios
		{
			get
			{
				if (ratios == null)
				{
					ratios = new byte[ 256, 256 ];
					for (int i = 0; i < 256; i++)
					{
						// Entry is i*j/256 truncated; e.g. 128*200=25600, shifted right by 8 gives
						// 100.
						for (int j = 0; j < 256; j++) ratios[i, j] = (byte)((i * j) >> 8);
					}
				}
				return ratios;
			}
		}

		public float[] ExponentsOfTwo
		{
			get
			{
				if (exps2 == null)
				{
					exps2 = new float[256];
					// Index i holds 2^(i-128): index 128 gives 1, index 130 gives 4.
					for (int i = 0; i < 256; i++) exps2[i] = (float)Math.Pow(2, i - 128);
				}
				return exps2;
			}
		}


		public unsafe float[] ExpLut
		{
			get
			{
				if (expLut == null)
				{
					expLut = new float[256];
					// Pins the array so the native routine receives a stable pointer to its first
					// element.
					fixed (float* p = &expLut[0])
					{
						InteropPM.GetExpLut(p);
					}
				}
				return expLut;
			}
		}


		public float[] GetExponentsOfTwo()
		{
			return (float[]) ExponentsOfTwo.Clone();
		}

		public float[] GetExpLut()
		{
			return (float[]) ExpLut.Clone();
		}
	}
}
