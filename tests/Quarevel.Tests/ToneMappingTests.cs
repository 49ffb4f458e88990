using System;
using System.Collections;
using System.IO;
using Xunit;

using AldeFen;
using AldeFen.Processing;
using AldeFen.Processing.Settings;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;

namespace Quarevel.Tests
{
	public class ToneMappingTests
	{
		private const int Width = 64, Height = 48;

		/// <summary>
		/// An RGBE image whose luminance rises 16 stops from left to right, warm, with a
		/// checker of small squares half a stop apart.
		/// </summary>
		private static PhotoImage CreateHdrImage()
		{
			byte[] rgbe = new byte[Width * Height * 4];
			for (int y = 0; y < Height; y++)
			{
				for (int x = 0; x < Width; x++)
				{
					double l = Math.Pow(2.0, 16.0 * x / Width - 8 + ((x / 4 + y / 4) % 2) * 0.5);
					int exponent = (int)Math.Floor(Math.Log(l * 1.2, 2.0)) + 1;
					double scale = 256.0 / Math.Pow(2.0, exponent);
					int i = (y * Width + x) * 4;
					rgbe[i] = (byte)(l * 1.2 * scale);
					rgbe[i + 1] = (byte)(l * scale);
					rgbe[i + 2] = (byte)(l * 0.8 * scale);
					rgbe[i + 3] = (byte)(exponent + 128);
				}
			}
			PhotoImage photo = new PhotoImage(Width, Height, 3, 32, EImageFormatType.Hdr, EPhotoImageType.Normal);
			photo.ImageBuffer = rgbe;
			return photo;
		}

		private static ushort[] Samples(PhotoImage photo)
		{
			ushort[] samples = new ushort[photo.ImageBuffer.Length / 2];
			Buffer.BlockCopy(photo.ImageBuffer, 0, samples, 0, photo.ImageBuffer.Length);
			return samples;
		}

		/// <summary>
		/// The Tone Compressor gives a full-size 16-bit image, dark where the HDR image is dark
		/// and bright where it is bright, and the histogram of all its pixels.
		/// </summary>
		[Fact]
		public void ToneCompressorMapsTheHdrImageInto16Bits()
		{
			ToneMapper toneMapper = new ToneMapper(EToneMappingMethod.ToneCompressor);
			toneMapper.InputPhoto = CreateHdrImage();
			toneMapper.ExecuteProcess();

			PhotoImage result = toneMapper.OutputPhoto;
			Assert.Equal(Width, result.Width);
			Assert.Equal(Height, result.Height);
			Assert.Equal(16, result.BitsPerSample);
			ushort[] samples = Samples(result);
			Assert.Equal(result.RowStride * Height, samples.Length);
			int row = Height / 2 * result.RowStride;
			Assert.True(samples[row + 1] < 16384, "left green " + samples[row + 1]);
			Assert.True(samples[row + (Width - 1) * 3 + 1] > 49152, "right green " + samples[row + (Width - 1) * 3 + 1]);
			int counted = 0;
			foreach (int n in toneMapper.Histogram)
				counted += n;
			Assert.Equal(Width * Height, counted);
		}

		/// <summary>
		/// A call that fails on a worker (an image with no pixels) does not fail the threader's
		/// next call.
		/// </summary>
		[Fact]
		public void ThreaderReportsOnlyTheFailuresOfItsLastCall()
		{
			ProcessThreader threader = new ProcessThreader(1);
			byte[] input = CreateHdrImage().ImageBuffer;
			Action<int, int> toneMap = delegate(int w, int h)
			{
				threader.ToneMapSimple(0, w, h, 3, Width * 3, 0.5f, 0f, 0.6f, 0.01f, 0.01f, 0, 0, 8,
					new float[3], AldeFen.Utils.PreCalculated.Instance.ExpLut, input, new int[256], new byte[Width * Height * 3]);
			};
			Assert.Throws<QuarevelException>(delegate { toneMap(0, 0); });
			toneMap(Width, Height);
		}

		/// <summary>
		/// The final Details Enhancer result (through PostProcess) is the same tone mapping
		/// with part of its pixels inverted: the unregistered mark.
		/// </summary>
		[Fact]
		public void DetailsEnhancerResultCarriesTheUnregisteredMark()
		{
			RegistryAccess.MainAssembly = typeof(MainForm).Assembly;
			ToneMapper plain = new ToneMapper(EToneMappingMethod.DetailsEnhancer);
			plain.InputPhoto = CreateHdrImage();
			plain.ExecuteProcess();
			ToneMapper marked = new ToneMapper(EToneMappingMethod.DetailsEnhancer);
			marked.InputPhoto = CreateHdrImage();
			marked.InvokeExecuteProcess();
			Assert.Null(marked.LastException);

			ushort[] expected = Samples(plain.OutputPhoto), actual = Samples(marked.OutputPhoto);
			int inverted = 0;
			for (int i = 0; i < expected.Length; i++)
			{
				if (actual[i] != expected[i])
				{
					Assert.Equal(65535, actual[i] + expected[i]);
					inverted++;
				}
			}
			Assert.InRange(inverted, expected.Length / 20, expected.Length / 2);
		}

		/// <summary>
		/// Settings saved to a file load back with the same values, as a step that can be
		/// undone.
		/// </summary>
		[Fact]
		public void PresetSavedToFileLoadsBackTheSameValues()
		{
			RegistryAccess.MainAssembly = typeof(MainForm).Assembly;
			string fileName = Path.Combine(Path.GetTempPath(), "QuarevelPresetRoundTrip.xmp");
			ToneMappingSettings saved = new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer);
			saved.Strength = 35f;
			saved.Luminosity = -4.5f;
			saved.IsSmoothingLight = false;
			saved.Smoothing = 3.7f;
			saved.WhitePoint = 0.0012f;
			saved.SaveXmpParams(fileName);

			XmpSettingsList list = new XmpSettingsList(new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer));
			list.LoadSettings(fileName);
			File.Delete(fileName);
			Assert.Equal(saved.GetParams(), ((ToneMappingSettings)list.CurrentSetting).GetParams());
			Assert.True(list.CanUndo);
		}

		/// <summary>
		/// A copy of a preset's parser gives the same properties as the parser it was made from.
		/// </summary>
		[Fact]
		public void CopiedPresetParserGivesTheSameProperties()
		{
			RegistryAccess.MainAssembly = typeof(MainForm).Assembly;
			string fileName = Path.Combine(Path.GetTempPath(), "QuarevelPresetCopy.xmp");
			new ToneMappingSettings(EToneMappingMethod.ToneCompressor).SaveXmpParams(fileName);
			XmpParser parser;
			using (StreamReader reader = new StreamReader(fileName))
				parser = new XmpParser(reader);
			File.Delete(fileName);

			Hashtable properties = parser.GetObjectProperties(), copied = new XmpParser(parser).GetObjectProperties();
			Assert.NotEmpty(properties);
			Assert.Equal(properties.Count, copied.Count);
			foreach (DictionaryEntry property in properties)
				Assert.Equal(property.Value, copied[property.Key]);
		}

		/// <summary>
		/// A Tone Compressor preset is refused by the Details Enhancer's settings, with the
		/// message that tells so, and nothing is added.
		/// </summary>
		[Fact]
		public void PresetOfTheOtherMethodIsRefused()
		{
			RegistryAccess.MainAssembly = typeof(MainForm).Assembly;
			string fileName = Path.Combine(Path.GetTempPath(), "QuarevelToneCompressorPreset.xmp");
			new ToneMappingSettings(EToneMappingMethod.ToneCompressor).SaveXmpParams(fileName);

			XmpSettingsList list = new XmpSettingsList(new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer));
			XmpSettingsException ex = Assert.Throws<XmpSettingsException>(delegate { list.LoadSettings(fileName); });
			File.Delete(fileName);
			Assert.Equal(XmpSettingsException.EXmpSettingsException.WrongMethod, ex.ExceptionType);
			Assert.Equal(string.Format(LocalText.TextXmpLoadError, string.Format(LocalText.TextXmpWrongMethodError, fileName, "Details Enhancer")), ex.Message);
			Assert.False(list.CanUndo);
		}
	}
}
