using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;

using AldeFen;
using AldeFen.Processing;
using Quarevel.Misc;

namespace Quarevel.Tests
{
	/// <summary>
	/// Exposure fusion through Blender.ExecuteProcess on three bracketed JPEGs (dark, normal,
	/// bright) that the tests write; each input is given fresh, so the blender loads it.
	/// </summary>
	public class BlenderTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "blender" + Guid.NewGuid().ToString("N"));
		private readonly string[] files;

		public BlenderTests()
		{
			RegistryAccess.MainAssembly = typeof(MainForm).Assembly;
			Directory.CreateDirectory(folder);
			files = new string[] { WriteExposure("a1", 0.35, 0), WriteExposure("a2", 1, 0), WriteExposure("a3", 2.8, 0) };
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// A scene of a colour gradient on 4-pixel checks with a bright patch, at the given
		/// exposure, moved right by move pixels.
		/// </summary>
		private string WriteExposure(string name, double exposure, int move)
		{
			string fileName = Path.Combine(folder, name + ".jpg");
			using (Bitmap bitmap = new Bitmap(48, 32))
			{
				for (int y = 0; y < 32; y++)
					for (int x = 0; x < 48; x++)
					{
						double light = (x - move > 30 && y < 12 ? 200 : 20 + 2 * (x - move) + y + ((x - move) / 4 + y / 4) % 2 * 40) * exposure;
						bitmap.SetPixel(x, y, Color.FromArgb(Math.Min(255, (int)light), Math.Min(255, (int)(light * 0.8)), Math.Min(255, (int)(light * 0.5))));
					}
				bitmap.Save(fileName, ImageFormat.Jpeg);
			}
			return fileName;
		}

		private PhotoImage Fuse(Blender blender, string[] inputFiles)
		{
			blender.InputPhotos = new PhotoImage[inputFiles.Length];
			for (int i = 0; i < inputFiles.Length; i++)
				blender.InputPhotos[i] = new PhotoImage(inputFiles[i], false);
			blender.ExecuteProcess();
			PhotoImage result = blender.OutputPhoto;
			Assert.Equal(16, result.BitsPerSample);
			Assert.Equal(48, result.Width);
			return result;
		}

		/// <summary>
		/// Sample c of pixel (x, y) in 0..255, from an 8-bit or a 16-bit buffer.
		/// </summary>
		private static float Sample(PhotoImage photo, int x, int y, int c)
		{
			int i = y * photo.RowStride + x * 3 + c;
			return photo.BitsPerSample == 16 ? (photo.ImageBuffer[2 * i] | photo.ImageBuffer[2 * i + 1] << 8) / 257f : photo.ImageBuffer[i];
		}

		/// <summary>
		/// The mean absolute difference of two images' samples, in 0..255.
		/// </summary>
		private static float Difference(PhotoImage a, PhotoImage b)
		{
			float sum = 0;
			for (int y = 0; y < 32; y++)
				for (int x = 0; x < 48 * 3; x++)
					sum += Math.Abs(Sample(a, x / 3, y, x % 3) - Sample(b, x / 3, y, x % 3));
			return sum / (48 * 32 * 3);
		}

		private void AssertDiffersFromEachInput(PhotoImage result)
		{
			foreach (string file in files)
				Assert.True(Difference(result, new PhotoImage(file)) > 5, file);
		}

		[Fact]
		public void AverageIsTheMeanAndAutoFusesOtherwise()
		{
			PhotoImage average = Fuse(new Blender(EBlendingType.Average), files);
			PhotoImage auto = Fuse(new Blender(EBlendingType.Auto), files);
			AssertDiffersFromEachInput(average);
			AssertDiffersFromEachInput(auto);
			Assert.True(Difference(average, auto) > 2);
			PhotoImage[] inputs = { new PhotoImage(files[0]), new PhotoImage(files[1]), new PhotoImage(files[2]) };
			for (int c = 0; c < 3; c++)
				Assert.InRange(Sample(average, 10, 20, c) - (Sample(inputs[0], 10, 20, c) + Sample(inputs[1], 10, 20, c) + Sample(inputs[2], 10, 20, c)) / 3, -1, 1);
		}

		[Fact]
		public void AdjustMidtoneBrightensTheResult()
		{
			PhotoImage plain = Fuse(new Blender(EBlendingType.Adjust), files);
			Blender brighter = new Blender(EBlendingType.Adjust);
			brighter[QuarevelConstants.PropertyAdjustMidtone] = 10f;
			PhotoImage bright = Fuse(brighter, files);
			AssertDiffersFromEachInput(plain);
			Assert.True(Sample(bright, 5, 20, 1) > Sample(plain, 5, 20, 1) + 10);
		}

		[Fact]
		public void IntensiveStrengthChangesTheResult()
		{
			Blender weak = new Blender(EBlendingType.Intensive);
			weak.CurrentSettings.IntensiveStrength = -10f;
			Blender strong = new Blender(EBlendingType.Intensive);
			strong.CurrentSettings.IntensiveStrength = 10f;
			PhotoImage weakResult = Fuse(weak, files);
			AssertDiffersFromEachInput(weakResult);
			Assert.True(Difference(weakResult, Fuse(strong, files)) > 5);
		}

		/// <summary>
		/// Images 0 and 2 fused from a set whose middle image is replaced give the same result.
		/// </summary>
		[Fact]
		public void TwoImagesUsesExactlyTheChosenImages()
		{
			Blender outer = new Blender(EBlendingType.TwoImages);
			outer.CurrentSettings.TwoImagesIndexImage2 = 2;
			PhotoImage result = Fuse(outer, files);
			AssertDiffersFromEachInput(result);
			Blender otherMiddle = new Blender(EBlendingType.TwoImages);
			otherMiddle.CurrentSettings.TwoImagesIndexImage2 = 2;
			Assert.Equal(result.ImageBuffer, Fuse(otherMiddle, new string[] { files[0], WriteExposure("b2", 1.6, 0), files[2] }).ImageBuffer);
			Assert.True(Difference(result, Fuse(new Blender(EBlendingType.TwoImages), files)) > 2);
		}

		/// <summary>
		/// The Two Images lists start on images 0 and 1; a list cleared with null takes images
		/// again and reports the image the user picks.
		/// </summary>
		[Fact]
		public void TwoImagesListsStartOnTwoImagesAndFollowThePick()
		{
			PhotoImage[] photos = { new PhotoImage(files[0]), new PhotoImage(files[1]), new PhotoImage(files[2]) };
			ZaltaNix.Blending.TwoImagesControl twoImages = new ZaltaNix.Blending.TwoImagesControl(photos);
			Assert.Equal(0, twoImages.GetIndexImage1());
			Assert.Equal(1, twoImages.GetIndexImage2());

			ZaltaNix.ImageListBox list = new ZaltaNix.ImageListBox();
			int changes = 0;
			list.SelectionChanged += delegate { changes++; };
			list.Images = null;
			list.Images = photos;
			foreach (Control control in list.Controls)
				if (control is ListBox)
					((ListBox)control).SelectedIndex = 2;
			Assert.Equal(2, list.SelectedImageIndex);
			Assert.Equal(1, changes);
		}

		/// <summary>
		/// The scene moved by 2, 0 and -1 pixels: alignment trims the set to 45 pixels (rows no
		/// longer in whole fours), and the Average is then the middle image's part that all cover.
		/// </summary>
		[Fact]
		public void AverageOfASetTrimmedByAlignmentIsTheScene()
		{
			Blender blender = new Blender(EBlendingType.Average);
			blender.AlignImages = true;
			blender.AlignmentCrop = true;
			blender.InputPhotos = new PhotoImage[] { new PhotoImage(WriteExposure("m1", 1, 2), false),
				new PhotoImage(WriteExposure("m2", 1, 0), false), new PhotoImage(WriteExposure("m3", 1, -1), false) };
			blender.ExecuteProcess();
			PhotoImage result = blender.OutputPhoto, middle = new PhotoImage(Path.Combine(folder, "m2.jpg"));
			Assert.Equal(45, result.Width);
			float sum = 0;
			for (int y = 0; y < 32; y++)
				for (int x = 0; x < 45 * 3; x++)
					sum += Math.Abs(Sample(result, x / 3, y, x % 3) - Sample(middle, x / 3 + 1, y, x % 3));
			Assert.True(sum / (45 * 32 * 3) < 3, "mean difference " + sum / (45 * 32 * 3));
		}
	}
}
