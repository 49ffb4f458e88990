using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

using AldeFen;
using AldeFen.Processing;
using Quarevel.Misc;

namespace Quarevel.Tests
{
	/// <summary>
	/// The main window's opened images: what it shows of them and what the jobs take.
	/// </summary>
	public class MainWindowTests : IDisposable
	{
		static readonly string Folder = Path.Combine(Path.GetTempPath(), "quarevel-main-tests");
		MainForm form;

		public MainWindowTests()
		{
			RegistryAccess.MainAssembly = typeof(MainForm).Assembly;
			Directory.CreateDirectory(Folder);
			form = new MainForm();
			form.Show();
			Application.DoEvents();
		}

		public void Dispose()
		{
			form.Close();
			form.Dispose();
			Directory.Delete(Folder, true);
		}

		static string WriteJpeg(string name, int size, Color color)
		{
			string fileName = Path.Combine(Folder, name);
			using (Bitmap bitmap = new Bitmap(size, size))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
					g.Clear(color);
				bitmap.Save(fileName, ImageFormat.Jpeg);
			}
			return fileName;
		}

		static Control Find(Control parent, Type type)
		{
			foreach (Control control in parent.Controls)
			{
				Control found = type.IsInstanceOfType(control) ? control : Find(control, type);
				if (found != null)
					return found;
			}
			return null;
		}

		static Control FindText(Control parent, string text)
		{
			foreach (Control control in parent.Controls)
			{
				Control found = control.Text == text ? control : FindText(control, text);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// The unwrap doubles the width of the image the view shows, in place: the view repaints
		/// the panorama (it read past the ball's display buffer before), under a name of its own.
		/// </summary>
		[Fact]
		public void UnwrappedBallIsShownUnderItsOwnName()
		{
			form.OpenImages(new string[] { WriteJpeg("ball.jpg", 1000, Color.Teal) });
			MirrorBallUnwrapper unwrapper = new MirrorBallUnwrapper(EInterpolationMethod.NearestNeighbor);
			unwrapper.InputPhoto = form.CurrentImage;
			unwrapper.ExecuteProcess();
			form.ShowImage(unwrapper.OutputPhoto, true);
			Application.DoEvents();

			Assert.Equal(new Size(2000, 1000), form.CurrentImage.Size);
			Assert.Equal("ball_unwrapped.jpg", form.CurrentImage.ShortFileName);
		}

		/// <summary>
		/// Generate HDR and Exposure Fusion take the opened photos: two or more opened together
		/// after a job's result start anew, one opened alone joins them, and a result saved to a
		/// file is none of them.
		/// </summary>
		[Fact]
		public void JobsTakeThePhotosOpenedSinceAResult()
		{
			string[] setA = { WriteJpeg("a1.jpg", 32, Color.Gray), WriteJpeg("a2.jpg", 32, Color.White) };
			form.OpenImages(setA);
			form.ShowImage(new PhotoImage(setA[0]), true);
			string[] setB = { WriteJpeg("b1.jpg", 48, Color.Gray), WriteJpeg("b2.jpg", 48, Color.White), WriteJpeg("b3.jpg", 48, Color.Black) };
			form.OpenImages(new string[] { setB[0], setB[1] });
			PhotoImage saved = new PhotoImage(setB[0]);
			saved.FileName = WriteJpeg("b_fused.jpg", 48, Color.Silver);
			form.ShowImage(saved, true);
			form.OpenImages(new string[] { setB[2] });

			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			Assert.Equal(setB, (string[])typeof(MainForm).GetMethod("GetHdrSourceFiles", flags).Invoke(form, null));
			PhotoImage[] fusionSources = (PhotoImage[])typeof(MainForm).GetProperty("FusionSourceImages", flags).GetValue(form, null);
			Assert.Equal(setB, Array.ConvertAll(fusionSources, delegate(PhotoImage photo) { return photo.FileName; }));
		}

		/// <summary>
		/// Process on the Tone Mapping panel of an image too large for previews takes the
		/// large-file route (it asks where to write) whatever image has become the current one.
		/// </summary>
		[Fact]
		public void ProcessOfALargeImageAsksForItsFileWhateverImageIsCurrent()
		{
			int limit = RegistryAccess.LargeFileTriggerMP;
			RegistryAccess.LargeFileTriggerMP = 0;
			try
			{
				PhotoImage hdr = new PhotoImage(40, 30, 3, 32, EImageFormatType.Hdr, EPhotoImageType.Normal);
				hdr.ImageBuffer = new byte[40 * 30 * 4];
				for (int i = 0; i < hdr.ImageBuffer.Length; i++)
					hdr.ImageBuffer[i] = (byte)(i % 4 == 3 ? 130 : i * 7);
				hdr.FileName = Path.Combine(Folder, "large.hdr");
				Assert.True(hdr.Save(EImageFormatType.Hdr));
				form.OpenImages(new string[] { hdr.FileName });
				form.Menu.MenuItems[1].MenuItems[1].PerformClick();
				form.OpenImages(new string[] { WriteJpeg("result.jpg", 32, Color.Gray) });

				bool asked = false;
				Timer timer = new Timer();
				timer.Interval = 300;
				timer.Tick += delegate
				{
					foreach (Form window in Application.OpenForms)
						if (window != form && window.Visible)
						{
							timer.Stop();
							asked = true;
							window.Close();
							return;
						}
				};
				timer.Start();
				((Button)FindText(form, "Process")).PerformClick();
				timer.Stop();
				Assert.True(asked);
			}
			finally
			{
				RegistryAccess.LargeFileTriggerMP = limit;
			}
		}

		/// <summary>
		/// The title bar (drag, close) stays usable when the focus goes from the window to one of
		/// its controls.
		/// </summary>
		[Fact]
		public void TitleBarStaysEnabledWhenAControlTakesTheFocus()
		{
			form.Focus();
			Find(form, typeof(ListBox)).Focus();
			Application.DoEvents();
			Assert.True(Find(form, typeof(ZaltaNix.TitleBar)).Enabled);
		}

		/// <summary>
		/// The Images list renders its preview reduced to the box: no bitmap of the whole photo
		/// (under Mono one of a large image stops all drawing), and an HDR image as the view does.
		/// </summary>
		[Fact]
		public void ImagesListPreviewIsRenderedInItsBox()
		{
			form.OpenImages(new string[] { WriteJpeg("photo.jpg", 640, Color.Gray) });
			Application.DoEvents();
			PictureBox preview = (PictureBox)Find(Find(form, typeof(ZaltaNix.ImageListBox)), typeof(PictureBox));
			Assert.Equal(new Size(56, 56), preview.Image.Size);

			PhotoImage hdr = new PhotoImage(40, 30, 3, 32, EImageFormatType.Hdr, EPhotoImageType.Normal);
			hdr.ImageBuffer = new byte[40 * 30 * 4];
			for (int i = 0; i < hdr.ImageBuffer.Length; i += 4)
			{
				hdr.ImageBuffer[i] = hdr.ImageBuffer[i + 1] = hdr.ImageBuffer[i + 2] = 160;
				hdr.ImageBuffer[i + 3] = 130;
			}
			hdr.FileName = Path.Combine(Folder, "grey.hdr");
			Assert.True(hdr.Save(EImageFormatType.Hdr));
			form.OpenImages(new string[] { hdr.FileName });
			Application.DoEvents();
			Color centre = ((Bitmap)preview.Image).GetPixel(preview.Image.Width / 2, preview.Image.Height / 2);
			Assert.True(centre.R == centre.G && centre.G == centre.B && centre.R > 60 && centre.R < 250, centre.ToString());
		}

		/// <summary>
		/// The view zooms to the factor asked for (it took the current zoom over it), and a redraw
		/// forced where the image stands tells the position's listeners (it was dropped).
		/// </summary>
		[Fact]
		public void ViewZoomsToTheFactorAskedAndRedrawsWhereItStands()
		{
			form.OpenImages(new string[] { WriteJpeg("view.jpg", 64, Color.Gray) });
			ZaltaNix.ScrollableDisplayableImageControl view = (ZaltaNix.ScrollableDisplayableImageControl)Find(form, typeof(ZaltaNix.ScrollableDisplayableImageControl));
			view.ZoomFactor = 1;
			view.ZoomTo(2);
			Assert.Equal(2f, view.ZoomFactor);

			int told = 0;
			view.ImagePositionChanged += delegate { told++; };
			view.DisplayImage.SetNewImagePosition();
			Assert.Equal(1, told);
		}

		/// <summary>
		/// The histogram paints its bars when its limit is raised over values already set (it
		/// read past their end).
		/// </summary>
		[Fact]
		public void HistogramPaintsWhenItsLimitIsRaisedOverItsValues()
		{
			using (ZaltaNix.HistogramControl histogram = new ZaltaNix.HistogramControl())
			using (Bitmap bitmap = new Bitmap(256, 60))
			{
				histogram.Size = bitmap.Size;
				int[] values = new int[256];
				values[0] = 10;
				histogram.Values = values;
				histogram.ValuesLimit = 513;
				histogram.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
				Assert.Equal(histogram.ForeColor.ToArgb(), bitmap.GetPixel(0, 59).ToArgb());
			}
		}
	}
}
