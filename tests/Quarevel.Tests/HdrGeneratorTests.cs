using System;
using System.IO;
using Xunit;

using AldeFen;
using AldeFen.Processing;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;

namespace Quarevel.Tests
{
	public class HdrGeneratorTests
	{
		static readonly string Folder = Path.Combine(Path.GetTempPath(), "quarevel-hdr-tests");

		public HdrGeneratorTests()
		{
			RegistryAccess.MainAssembly = typeof(MainForm).Assembly;
		}

		/// <summary>
		/// Scene radiance: 16-pixel blocks of 1, 4, 16 or 64, in that order along each row, the rows
		/// starting at different places so that no shift under 64 pixels repeats the pattern.
		/// </summary>
		static double Scene(double x, double y)
		{
			int blockX = (int)Math.Floor(x / 16), blockY = (int)Math.Floor(y / 16);
			return Math.Pow(4, (blockX + blockY * (blockY + 1) / 2) & 3);
		}

		/// <summary>
		/// Writes the scene, turned by angle (radians) about the centre and moved by (shiftX, shiftY),
		/// as a grey sRGB JPEG exposed 1/denominator s at f/8 and ISO 100 (1/100 s shows radiance 16
		/// at mid level).
		/// </summary>
		static string WriteExposure(string name, int width, int height, int denominator, int shiftX, int shiftY, double angle = 0)
		{
			byte[] rgb = new byte[width * height * 3];
			double cos = Math.Cos(angle), sin = Math.Sin(angle);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					// the scene at the pixel's centre
					double rx = x + 0.5 - width / 2.0, ry = y + 0.5 - height / 2.0;
					double v = Math.Min(1, Scene(width / 2.0 + rx * cos - ry * sin + shiftX, height / 2.0 + rx * sin + ry * cos + shiftY) * 3.125 / denominator);
					v = v <= 0.0031308 ? v * 12.92 : 1.055 * Math.Pow(v, 1 / 2.4) - 0.055;
					rgb[(y * width + x) * 3] = rgb[(y * width + x) * 3 + 1] = rgb[(y * width + x) * 3 + 2] = (byte)Math.Round(v * 255);
				}
			int[] infos = new int[41];
			infos[0] = width;
			infos[1] = height;
			infos[2] = 3;
			infos[3] = 8;
			infos[4] = infos[5] = 300;
			int[] exif = new int[42];
			exif[0] = 1;
			exif[1] = denominator;
			exif[2] = 8;
			exif[3] = 1;
			exif[5] = 100;
			Directory.CreateDirectory(Folder);
			string fileName = Path.Combine(Folder, name + ".jpg");
			Assert.Equal(1, InteropWrapper.WriteJpeg(fileName, 98, infos, width * 3, new byte[1], exif, new int[24], 0, new byte[1], rgb));
			return fileName;
		}

		static PhotoImage Merge(bool align, EAlignmentType alignment, params string[] fileNames)
		{
			HdrGenerator generator = new HdrGenerator();
			generator.AlignImages = align;
			generator.AlignmentType = alignment;
			generator.AlignmentCrop = true;
			generator.LoadInputPhotos(fileNames);
			Assert.Equal(EExposureInfo.Standard, generator.ExifMissing());
			generator.ExecuteProcess();
			PhotoImage hdr = generator.OutputPhoto;
			generator.Dispose();
			return hdr;
		}

		/// <summary>
		/// Green radiance of an RGBE pixel.
		/// </summary>
		static double Radiance(PhotoImage hdr, int x, int y)
		{
			int i = (y * hdr.Width + x) * 4;
			return hdr.ImageBuffer[i + 3] == 0 ? 0 : (hdr.ImageBuffer[i + 1] + 0.5) * Math.Pow(2, hdr.ImageBuffer[i + 3] - 136);
		}

		[Fact]
		public void MergedRadianceFollowsTheScene()
		{
			PhotoImage hdr = Merge(false, EAlignmentType.Translation, WriteExposure("a400", 64, 64, 400, 0, 0),
				WriteExposure("a100", 64, 64, 100, 0, 0), WriteExposure("a25", 64, 64, 25, 0, 0));
			Assert.True(hdr.IsHdr);
			Assert.Equal(64, hdr.Width);
			// each block is 4 times brighter than the one before, also where the longer exposures clip
			for (int block = 1; block < 4; block++)
			{
				double ratio = Radiance(hdr, block * 16 + 8, 8) / Radiance(hdr, block * 16 - 8, 8);
				Assert.InRange(ratio, 3.5, 4.5);
			}
		}

		[Fact]
		public void ShiftedExposureIsAlignedOnTheOthers()
		{
			PhotoImage still = Merge(false, EAlignmentType.Translation, WriteExposure("b400", 64, 64, 400, 0, 0),
				WriteExposure("b100", 64, 64, 100, 0, 0), WriteExposure("b25", 64, 64, 25, 0, 0));
			PhotoImage aligned = Merge(true, EAlignmentType.Translation, WriteExposure("c400", 64, 64, 400, 3, 2),
				WriteExposure("c100", 64, 64, 100, 0, 0), WriteExposure("c25", 64, 64, 25, 0, 0));
			// cropped to the part all images cover, which matches the unshifted merge
			Assert.Equal(61, aligned.Width);
			Assert.Equal(62, aligned.Height);
			double error = 0;
			for (int y = 0; y < 62; y++)
				for (int x = 0; x < 61; x++)
					error += Math.Abs(Math.Log(Radiance(aligned, x, y) / Radiance(still, x + 3, y + 2)));
			Assert.True(error / (61 * 62) < 0.05, "mean log difference " + error / (61 * 62));
		}

		/// <summary>
		/// Share of the pixels whose radiance lies between the scene's levels (powers of 4 from the
		/// darkest), as along doubled edges.
		/// </summary>
		static double Blended(PhotoImage hdr)
		{
			double darkest = double.MaxValue;
			int blended = 0;
			for (int y = 0; y < hdr.Height; y++)
				for (int x = 0; x < hdr.Width; x++)
					darkest = Math.Min(darkest, Radiance(hdr, x, y));
			for (int y = 0; y < hdr.Height; y++)
				for (int x = 0; x < hdr.Width; x++)
				{
					double level = Math.Log(Radiance(hdr, x, y) / darkest, 4);
					if (Math.Abs(level - Math.Round(level)) > 0.25)
						blended++;
				}
			return (double)blended / (hdr.Width * hdr.Height);
		}

		[Fact]
		public void TurnedExposuresAreAlignedWhenRotationIsChosen()
		{
			string[] fileNames = { WriteExposure("turned400", 512, 512, 400, 3, 2, 0.026),
				WriteExposure("turned100", 512, 512, 100, 0, 0), WriteExposure("turned25", 512, 512, 25, -2, 3, -0.026) };
			// turned by about 1.5 degrees either way: shifts alone leave edges doubled up to 6 pixels apart
			double rotated = Blended(Merge(true, EAlignmentType.Rotation, fileNames));
			double shifted = Blended(Merge(true, EAlignmentType.Translation, fileNames));
			Assert.True(rotated < 0.5 * shifted, "blended share " + rotated + " with rotation, " + shifted + " with shifts only");
		}

		[Fact]
		public void ImagesOfDifferentSizesAreRefused()
		{
			HdrGenerator generator = new HdrGenerator();
			generator.LoadInputPhotos(new string[] { WriteExposure("d400", 64, 64, 400, 0, 0), WriteExposure("d100", 48, 64, 100, 0, 0) });
			QuarevelException error = Assert.Throws<QuarevelException>(() => generator.ExecuteProcess());
			Assert.Equal(LocalText.TextMsgErrDim, error.Message);
			generator.Dispose();
		}
	}
}
