/*
 * Round-trips small synthetic images through each save format and checks what reopens, then drives
 * the save dialog and the main window's Save As from a WinForms timer. Ldr and Hdr build the
 * images, SaveAndReopen writes and reloads them, and AssertSamePixels or AssertSameRgbe compare
 * the result. ClickInSaveWindow must be called before the modal call that opens the dialog. It
 * stores the wanted button id and filter in fields that TimerTick reads once the "Save As" window
 * appears.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

using AldeFen;
using Quarevel.Misc;
using ZaltaNix.Win32.Dialogs;

namespace Quarevel.Tests
{
	public class SaveTests
	{
		static readonly string Folder = Path.Combine(Path.GetTempPath(), "quarevel-save-tests");
		/// <summary>
		/// Rows hold Width * 3 = 39 samples. The comparisons read only these, never any bytes past
		/// them up to RowStride.
		/// </summary>
		const int Width = 13, Height = 7;

		/// <summary>
		/// State shared between ClickInSaveWindow and TimerTick; each call resets it for the next
		/// dialog.
		/// </summary>
		Timer timer;
		int clickId, filterIndex;
		bool panelShown;

		public SaveTests()
		{
			RegistryAccess.MainAssembly = typeof(MainForm).Assembly;
			Directory.CreateDirectory(Folder);
		}

		/// <summary>
		/// An image as a processor gives it: BGR rows padded to the row stride, empty metadata.
		/// The high byte of a 16-bit sample is the 8-bit image's sample.
		/// </summary>
		static PhotoImage Ldr(int bps)
		{
			PhotoImage photo = new PhotoImage(Width, Height, 3, bps);
			// RowStride counts samples, so a 16-bit buffer needs twice as many bytes, hence the
			// bps / 8 factor.
			photo.ImageBuffer = new byte[photo.RowStride * Height * bps / 8];
			for (int y = 0; y < Height; y++)
				for (int i = 0; i < Width * 3; i++)
				{
					// Stays within a byte: the largest value, at pixel 12, row 6, channel 2, is 30
					// + 108 + 72 + 40 = 250.
					int value = 30 + 9 * (i / 3) + 12 * y + 20 * (i % 3);
					int at = y * photo.RowStride + i;
					if (bps == 8)
						photo.ImageBuffer[at] = (byte)value;
					else
					{
						// The low byte is filler, so 16-bit samples differ from value * 256 and a
						// round trip that drops it fails.
						photo.ImageBuffer[2 * at] = (byte)(i * 37 + y * 11);
						photo.ImageBuffer[2 * at + 1] = (byte)value;
					}
				}
			photo.IccProfile = photo.IptcBuffer = new byte[1];
			photo.ExifBuffer = new int[42];
			photo.GpsBuffer = new int[24];
			return photo;
		}

		/// <summary>
		/// Normalized RGBE pixels over 9 exponents.
		/// </summary>
		static PhotoImage Hdr()
		{
			PhotoImage photo = new PhotoImage(Width, Height, 3, 32, EImageFormatType.Hdr, EPhotoImageType.Normal);
			photo.ImageBuffer = new byte[Width * Height * 4];
			for (int p = 0; p < Width * Height; p++)
			{
				// Adding 128 sets the top bit of the first mantissa, keeping each pixel
				// normalized. The exponent byte runs from 124 to 132.
				photo.ImageBuffer[4 * p] = (byte)(128 + p * 11 % 128);
				photo.ImageBuffer[4 * p + 1] = (byte)(p * 29);
				photo.ImageBuffer[4 * p + 2] = (byte)(p * 53);
				photo.ImageBuffer[4 * p + 3] = (byte)(124 + p % 9);
			}
			return photo;
		}

		static PhotoImage SaveAndReopen(PhotoImage photo, EImageFormatType format, string name)
		{
			photo.FileName = Path.Combine(Folder, name);
			Assert.True(photo.Save(format));
			return new PhotoImage(photo.FileName);
		}

		static int Sample(PhotoImage photo, int y, int i)
		{
			int at = y * photo.RowStride + i;
			// Reads 16-bit samples little-endian, so the high byte at 2 * at + 1 is the 8-bit
			// value.
			return photo.BitsPerSample == 16 ? BitConverter.ToUInt16(photo.ImageBuffer, 2 * at) : photo.ImageBuffer[at];
		}

		static void AssertSamePixels(PhotoImage expected, PhotoImage actual, int tolerance)
		{
			Assert.Equal(expected.Size, actual.Size);
			Assert.Equal(expected.BitsPerSample, actual.BitsPerSample);
			for (int y = 0; y < Height; y++)
				for (int i = 0; i < Width * 3; i++)
					Assert.InRange(Sample(actual, y, i) - Sample(expected, y, i), -tolerance, tolerance);
		}

		static void AssertSameRgbe(PhotoImage expected, PhotoImage actual)
		{
			Assert.True(actual.IsHdr);
			Assert.Equal(expected.Size, actual.Size);
			Assert.Equal(expected.ImageBuffer, actual.ImageBuffer);
		}

		[Fact]
		public void JpegReopensWithinItsLoss()
		{
			// JPEG stays lossy even at quality 100, so samples may differ by up to 8.
			RegistryAccess.JpegQuality = 100;
			AssertSamePixels(Ldr(8), SaveAndReopen(Ldr(8), EImageFormatType.Jpeg, "ldr.jpg"), 8);
		}

		[Fact]
		public void TiffKeeps8And16BitPixelsAndWrites16BitsAt8()
		{
			AssertSamePixels(Ldr(8), SaveAndReopen(Ldr(8), EImageFormatType.Tiff, "ldr8.tif"), 0);
			AssertSamePixels(Ldr(16), SaveAndReopen(Ldr(16), EImageFormatType.Tiff, "ldr16.tif"), 0);
			PhotoImage narrowed = Ldr(16);
			// Matching Ldr(8) exactly after this proves that narrowing keeps each sample's high
			// byte.
			narrowed.From16To8();
			AssertSamePixels(Ldr(8), SaveAndReopen(narrowed, EImageFormatType.Tiff, "ldr16to8.tif"), 0);
		}

		[Fact]
		public void BmpKeepsPixels()
		{
			AssertSamePixels(Ldr(8), SaveAndReopen(Ldr(8), EImageFormatType.Bmp, "ldr.bmp"), 0);
		}

		[Fact]
		public void RadianceKeepsRgbe()
		{
			AssertSameRgbe(Hdr(), SaveAndReopen(Hdr(), EImageFormatType.Hdr, "hdr.hdr"));
		}

		[Fact]
		public void OpenExrKeepsRgbeWithZipAndPiz()
		{
			PhotoImage zip = Hdr();
			zip.FileName = Path.Combine(Folder, "zip.exr");
			// SaveAsExr(false) writes zip.exr, and Save with the Exr format writes piz.exr; both
			// must give back identical RGBE bytes.
			Assert.True(zip.SaveAsExr(false));
			AssertSameRgbe(Hdr(), new PhotoImage(zip.FileName));
			AssertSameRgbe(Hdr(), SaveAndReopen(Hdr(), EImageFormatType.Exr, "piz.exr"));
		}

		[Fact]
		public void FloatingPointTiffKeepsRgbe()
		{
			AssertSameRgbe(Hdr(), SaveAndReopen(Hdr(), EImageFormatType.Tif32, "hdr32.tif"));
		}

		/// <summary>
		/// Once the save window shows, picks the filter (1-based, 0 keeps it), notes whether the
		/// project's panel is in it and clicks the button of the id.
		/// </summary>
		void ClickInSaveWindow(int id, int filter)
		{
			clickId = id;
			filterIndex = filter;
			panelShown = false;
			// A modal dialog blocks its caller but pumps messages, so this WinForms timer still
			// ticks while it is open.
			timer = new Timer();
			timer.Interval = 200;
			timer.Tick += new EventHandler(TimerTick);
			timer.Start();
		}

		void TimerTick(object sender, EventArgs e)
		{
			foreach (Form window in Application.OpenForms)
			{
				if (!window.Text.StartsWith("Save As"))
					continue;
				// Stopped first, so later ticks never click a second dialog.
				timer.Stop();
				foreach (Control item in window.Controls)
				{
					panelShown |= item is SavePanelControl;
					// The filter goes in before the click, so the choice is made under the new
					// filter. The control tagged 0x470 is treated as the filter ComboBox.
					if (filterIndex > 0 && 0x470.Equals(item.Tag))
						((ComboBox)item).SelectedIndex = filterIndex - 1;
				}
				// In these tests id 1 confirms the dialog and id 2 cancels it.
				foreach (Control item in window.Controls)
					if (clickId.Equals(item.Tag))
						((Button)item).PerformClick();
				return;
			}
		}

		[Fact]
		public void StandInDialogReturnsThePathAndFilterChosen()
		{
			// The filter is turned into a Win32 filter string: '|' becomes NUL, with a double NUL
			// at the end.
			SavePhotoDialog dialog = new SavePhotoDialog("jpg", Path.Combine(Folder, "photo.jpg"),
				QuarevelConstants.FileFilterSave8bit.Replace('|', '\0') + "\0\0", true);
			ClickInSaveWindow(1, 3);
			Assert.True(dialog.Show());
			Assert.True(panelShown);
			// With the third filter chosen, the offered name keeps its folder and stem and takes
			// the .bmp extension.
			Assert.Equal(Path.Combine(Folder, "photo.bmp"), dialog.SelectedPath);
			Assert.Equal(3, dialog.FilterIndex);
			dialog.Dispose();
		}

		/// <summary>
		/// A path set before the dialog shows is the name it offers; the path read back is the
		/// one chosen in it.
		/// </summary>
		[Fact]
		public void PathSetBeforeShowIsOfferedAndTheChoiceReadBack()
		{
			SavePhotoDialog dialog = new SavePhotoDialog("jpg", Path.Combine(Folder, "photo.jpg"),
				QuarevelConstants.FileFilterSave8bit.Replace('|', '\0') + "\0\0", true);
			dialog.SelectedPath = Path.Combine(Folder, "other.jpg");
			ClickInSaveWindow(1, 3);
			Assert.True(dialog.Show());
			Assert.Equal(Path.Combine(Folder, "other.bmp"), dialog.SelectedPath);
			dialog.Dispose();
		}

		[Fact]
		public void SaveAsWritesTheChosenFormatAndCancelWritesNothing()
		{
			// The file name "result" has no folder, and the test expects the file in the folder
			// set here.
			RegistryAccess.LastOpenDirectory = Folder;
			RegistryAccess.ExportEnabled = false;
			File.Delete(Path.Combine(Folder, "result.jpg"));
			File.Delete(Path.Combine(Folder, "result.tif"));
			PhotoImage photo = Ldr(8);
			photo.FileName = "result";
			using (MainForm form = new MainForm())
			{
				form.Show();
				form.ShowImage(photo, true);
				MenuItem saveAs = form.Menu.MenuItems[0].MenuItems[1];
				// Cancelling first must leave no result.* file.
				ClickInSaveWindow(2, 0);
				saveAs.PerformClick();
				Assert.Empty(Directory.GetFiles(Folder, "result.*"));
				// The second filter has to write result.tif, with pixels identical to the image
				// shown.
				ClickInSaveWindow(1, 2);
				saveAs.PerformClick();
				Assert.True(panelShown);
				AssertSamePixels(Ldr(8), new PhotoImage(Path.Combine(Folder, "result.tif")), 0);
				form.Close();
			}
		}
	}
}
