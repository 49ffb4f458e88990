// Stand-in for InteropPM.Cms, the colour management calls of the program's native imaging core
// (display device contexts and ICC profile transforms). Windows display device contexts do not
// exist on this platform, so no display profile is found; transforms between matrix and tone
// curve profiles are done here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace AldeFen
{
	public static unsafe partial class InteropPM
	{
		/// <summary>
		/// Display colour profile look-up and ICC colour transforms.
		/// </summary>
		public static class Cms
		{
			public const int ICM_ON = 2;

			[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
			public struct DISPLAY_DEVICE
			{
				public int cb;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
				public string DeviceName;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
				public string DeviceString;
				public int StateFlags;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
				public string DeviceID;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
				public string DeviceKey;
			}

			/// <summary>
			/// A profile: its RGB to XYZ matrix and, per channel, its tone curve sampled at 4096
			/// points from 0 to 1.
			/// </summary>
			private sealed class Profile
			{
				public double[] ToXyz = new double[9];
				public float[][] Curves = new float[3][];
			}

			/// <summary>
			/// A transform: input curves for 8-bit values, the matrix, output codes for 4096
			/// linear steps.
			/// </summary>
			private sealed class Transform
			{
				public float[][] Decode = new float[3][];
				public double[] Matrix;
				public byte[][] Encode = new byte[3][];
			}

			private static readonly List<object> handles = new List<object>();

			private static int AddHandle(object o)
			{
				lock (handles)
				{
					handles.Add(o);
					return handles.Count;
				}
			}

			private static object GetHandle(int handle)
			{
				lock (handles)
					return handle > 0 && handle <= handles.Count ? handles[handle - 1] : null;
			}

			/// <summary>
			/// Lets go of what a known handle holds; its number is not given again.
			/// </summary>
			private static int ReleaseHandle(int handle)
			{
				lock (handles)
					handles[handle - 1] = null;
				return 1;
			}

			/// <summary>
			/// Opens a device context for a display: there is none on this platform, so 0.
			/// </summary>
			public static int CreateDC(string driver, string device, int output, int initData)
			{
				return 0;
			}

			/// <summary>
			/// Turns colour management on for a device context; 0 as no context exists.
			/// </summary>
			public static int SetICMMode(int hdc, int mode)
			{
				return 0;
			}

			/// <summary>
			/// The profile file name of a device context; 0 as no context exists.
			/// </summary>
			public static int GetICMProfile(int hdc, int* nameLength, byte* name)
			{
				return 0;
			}

			/// <summary>
			/// Sets how errors are reported; here every failing call returns a zero handle.
			/// </summary>
			public static int ErrorAction(int action)
			{
				return 0;
			}

			/// <summary>
			/// Opens a matrix and tone curve RGB profile held in memory; returns a handle, or 0.
			/// </summary>
			public static int OpenProfileFromMem(byte* profile, int length)
			{
				byte[] b = new byte[length];
				Marshal.Copy((IntPtr)profile, b, 0, length);
				return OpenProfile(b);
			}

			/// <summary>
			/// Opens a matrix and tone curve RGB profile file for reading; returns a handle, or 0.
			/// </summary>
			public static int OpenProfileFromFile(string fileName, string mode)
			{
				try
				{
					return OpenProfile(File.ReadAllBytes(fileName));
				}
				catch (IOException)
				{
					return 0;
				}
			}

			private static int OpenProfile(byte[] b)
			{
				try
				{
					Profile p = new Profile();
					int n = (int)BigEndianValue(b, 128, 4);
					for (int i = 0; i < n; i++)
					{
						string signature = System.Text.Encoding.ASCII.GetString(b, 132 + i * 12, 4);
						int at = (int)BigEndianValue(b, 136 + i * 12, 4);
						int c = "rgb".IndexOf(signature[0]);
						if (c >= 0 && signature.Substring(1) == "XYZ")
							for (int r = 0; r < 3; r++)
								p.ToXyz[r * 3 + c] = (int)BigEndianValue(b, at + 8 + 4 * r, 4) / 65536.0;
						else if (c >= 0 && signature.Substring(1) == "TRC")
							p.Curves[c] = ReadCurve(b, at);
					}
					if (p.Curves[0] == null || p.Curves[1] == null || p.Curves[2] == null || p.ToXyz[4] == 0)
						return 0;
					return AddHandle(p);
				}
				catch (Exception)
				{
					return 0;
				}
			}

			/// <summary>
			/// Samples a 'curv' (identity, gamma or table) or 'para' tone curve at 4096 points.
			/// </summary>
			private static float[] ReadCurve(byte[] b, int at)
			{
				float[] curve = new float[4096];
				bool parametric = BytesStartWith(b, at, "para");
				int n = parametric ? 0 : (int)BigEndianValue(b, at + 8, 4);
				// para: Y = (aX + b)^g + e for X >= d, else cX + f (types 0 to 4 fill these in)
				double[] k = { 1, 1, 0, 0, 0, 0, 0 };	// g, a, b, c, d, e, f
				if (parametric)
				{
					int type = (int)BigEndianValue(b, at + 8, 2);
					int[] counts = { 1, 3, 4, 5, 7 };
					double[] v = new double[7];
					for (int i = 0; i < counts[type]; i++)
						v[i] = (int)BigEndianValue(b, at + 12 + 4 * i, 4) / 65536.0;
					k[0] = v[0];
					if (type > 0)
					{
						k[1] = v[1];
						k[2] = v[2];
						k[4] = -v[2] / v[1];
					}
					if (type == 2)
						k[5] = k[6] = v[3];
					if (type >= 3)
					{
						k[3] = v[3];
						k[4] = v[4];
					}
					if (type == 4)
					{
						k[5] = v[5];
						k[6] = v[6];
					}
				}
				for (int i = 0; i < curve.Length; i++)
				{
					double x = i / 4095.0;
					if (parametric)
						curve[i] = (float)(x >= k[4] ? Math.Pow(Math.Max(0, k[1] * x + k[2]), k[0]) + k[5] : k[3] * x + k[6]);
					else if (n == 0)
						curve[i] = (float)x;
					else if (n == 1)
						curve[i] = (float)Math.Pow(x, BigEndianValue(b, at + 12, 2) / 256.0);
					else
					{
						double pos = x * (n - 1);
						int j = Math.Min((int)pos, n - 2);
						double y0 = BigEndianValue(b, at + 12 + 2 * j, 2), y1 = BigEndianValue(b, at + 14 + 2 * j, 2);
						curve[i] = (float)((y0 + (y1 - y0) * (pos - j)) / 65535);
					}
				}
				return curve;
			}

			/// <summary>
			/// Closes a profile opened by OpenProfileFromMem or OpenProfileFromFile; returns 1, or 0
			/// for an unknown profile.
			/// </summary>
			public static int CloseProfile(int profile)
			{
				return GetHandle(profile) is Profile ? ReleaseHandle(profile) : 0;
			}

			/// <summary>
			/// Deletes a transform made by CreateTransform; returns 1, or 0 for an unknown transform.
			/// </summary>
			public static int DeleteTransform(int transform)
			{
				return GetHandle(transform) is Transform ? ReleaseHandle(transform) : 0;
			}

			/// <summary>
			/// Makes a transform between two open profiles for 8-bit BGR pixels (the format the
			/// callers pass); returns a handle, or 0.
			/// </summary>
			public static int CreateTransform(int input, int inputFormat, int output, int outputFormat, int intent, int flags)
			{
				Profile from = GetHandle(input) as Profile, to = GetHandle(output) as Profile;
				if (from == null || to == null)
					return 0;
				Transform t = new Transform();
				t.Matrix = MatrixMultiply(MatrixInverse(to.ToXyz), from.ToXyz);
				for (int c = 0; c < 3; c++)
				{
					t.Decode[c] = new float[256];
					for (int i = 0; i < 256; i++)
						t.Decode[c][i] = from.Curves[c][i * 4095 / 255];
					// for each linear step, the output code whose curve value comes nearest
					t.Encode[c] = new byte[4096];
					int code = 0;
					for (int i = 0; i < 4096; i++)
					{
						float v = i / 4095f;
						while (code < 255 && to.Curves[c][(code + 1) * 4095 / 255] <= v)
							code++;
						bool next = code < 255 && to.Curves[c][(code + 1) * 4095 / 255] - v < v - to.Curves[c][code * 4095 / 255];
						t.Encode[c][i] = (byte)(next ? code + 1 : code);
					}
				}
				return AddHandle(t);
			}

			/// <summary>
			/// Transforms count BGR pixels from input to output (which may be the same); returns
			/// count, or 0 for an unknown transform.
			/// </summary>
			public static int DoTransform(int transform, byte* input, byte* output, int count)
			{
				Transform t = GetHandle(transform) as Transform;
				if (t == null)
					return 0;
				double[] rgb = new double[3];
				for (int i = 0; i < count; i++)
				{
					for (int c = 0; c < 3; c++)
						rgb[c] = t.Decode[c][input[i * 3 + 2 - c]];
					double[] v = MatrixApply(t.Matrix, rgb);
					for (int c = 0; c < 3; c++)
						output[i * 3 + 2 - c] = t.Encode[c][(int)(Math.Max(0, Math.Min(1, v[c])) * 4095 + 0.5)];
				}
				return count;
			}
		}
	}
}
