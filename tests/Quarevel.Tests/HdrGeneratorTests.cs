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
		/// Scene radiance: 16-pixel blocks of 1, 4, 16 or 64.
		/// </summary>
		static double Scene(int x, int y)
		{
			return Math.Pow(4, ((x >> 4) + (y >> 4)) & 3);
		}

		/// <summary>
		/// Writes the scene, moved by (shiftX, shiftY), as a grey sRGB JPEG exposed 1/denominator s
		/// at f/8 and ISO 100 (1/100 s shows radiance 16 at mid level).
		/// </summary>
		static string WriteExposure(string name, int width, int height, int denominator, int shiftX, int shiftY)
		{
			byte[] rgb = new byte[width * height * 3];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					double v = Math.Min(1, Scene(x + shiftX, y + shiftY) * 3.125 / denominator);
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

		static PhotoImage Merge(bool align, params string[] fileNames)
		{
			HdrGenerator generator = new HdrGenerator();
			generator.AlignImages = align;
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
			PhotoImage hdr = Merge(false, WriteExposure("a400", 64, 64, 400, 0, 0),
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
			PhotoImage still = Merge(false, WriteExposure("b400", 64, 64, 400, 0, 0),
				WriteExposure("b100", 64, 64, 100, 0, 0), WriteExposure("b25", 64, 64, 25, 0, 0));
			PhotoImage aligned = Merge(true, WriteExposure("c400", 64, 64, 400, 3, 2),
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
