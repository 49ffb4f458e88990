using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

using AldeFen;
using AldeFen.Processing.Batch;
using AldeFen.Processing.Settings;
using Quarevel.Misc;
using ZaltaNix;

namespace Quarevel.Tests
{
	/// <summary>
	/// xUnit creates a new instance per test, so each test gets its own temporary folder, which is
	/// deleted with its contents afterwards.
	/// </summary>
	public class BatchTests : IDisposable
	{
		private string folder = Path.Combine(Path.GetTempPath(), "batch-" + Guid.NewGuid().ToString("N"));
		private StringBuilder log = new StringBuilder();
		private ManualResetEvent finished = new ManualResetEvent(false);

		public BatchTests()
		{
			RegistryAccess.MainAssembly = typeof(MainForm).Assembly;
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// A small JPEG written by the program's own writer, with the EXIF exposure time 1/speed
		/// at f/8 and the time it was taken; brighter for longer exposures.
		/// </summary>
		private string WriteJpeg(string name, int width, int speed, DateTime taken)
		{
			// 32 by 24 pixels at 3 bytes each, scaled by 400/speed and capped at 255. The first
			// byte is 20 at 1/400, 80 at 1/100 and 255 (capped from 320) at 1/25.
			byte[] rgb = new byte[width * 24 * 3];
			for (int i = 0; i < rgb.Length; i++)
				rgb[i] = (byte)Math.Min(255, (i % 97 + 20) * 400 / speed);
			int[] infos = new int[41];
			infos[0] = width; infos[1] = 24; infos[2] = 3; infos[3] = 8; infos[4] = infos[5] = 300;
			int[] exif = new int[42];
			// The exposure is exif[0]/exif[1] = 1/speed and the aperture is exif[2]/exif[3] = 8/1.
			exif[0] = 1; exif[1] = speed; exif[2] = 8; exif[3] = 1; exif[5] = 100;
			byte[] date = Encoding.ASCII.GetBytes(taken.ToString("yyyy:MM:dd HH:mm:ss"));
			// The 19 ASCII bytes of the time go into the int array starting at int IndexTime,
			// hence the byte offset IndexTime * 4.
			Buffer.BlockCopy(date, 0, exif, ExifInfo.IndexTime * 4, date.Length);
			string fileName = Path.Combine(folder, name);
			// Rows are width * 3 = 96 bytes with no padding; the writer returns 1 on success.
			Assert.Equal(1, InteropWrapper.WriteJpeg(fileName, 95, infos, width * 3, new byte[1], exif, new int[24], 0, new byte[1], rgb));
			return fileName;
		}

		private string[] WriteSet(string prefix, DateTime taken)
		{
			// Three shots one second apart at 1/400, 1/100 and 1/25, each two stops brighter than
			// the last.
			return new string[] { WriteJpeg(prefix + "1.jpg", 32, 400, taken),
				WriteJpeg(prefix + "2.jpg", 32, 100, taken.AddSeconds(1)), WriteJpeg(prefix + "3.jpg", 32, 25, taken.AddSeconds(2)) };
		}

		/// <summary>
		/// Runs the batch to its end and gives the output folder
		/// </summary>
		private string RunBatch(BatchProcessor batch, string[] images, int[] sets)
		{
			batch.InputImages = images;
			batch.NumberOfImagesInSet = sets;
			batch.AlignImages = false;
			batch.OutputPath = Path.Combine(folder, "out");
			Directory.CreateDirectory(batch.OutputPath);
			batch.BatchProgressing += new QuarevelEvents.BatchProgressHandler(Batch_BatchProgressing);
			batch.BatchFinished += new QuarevelEvents.BatchFinishedHandler(Batch_BatchFinished);
			batch.StartBatch();
			// Waits at most two minutes, and the log gathered so far becomes the failure message.
			Assert.True(finished.WaitOne(120000), log.ToString());
			return Path.Combine(folder, "out");
		}

		private void Batch_BatchProgressing(string progressMessage, ELoggingType messageType)
		{
			// Messages arrive while the test thread is blocked in WaitOne, so they come from
			// another thread; hence the lock. Only normal messages are kept.
			if (messageType == ELoggingType.Normal)
				lock (log)
					log.AppendLine(progressMessage);
		}

		private void Batch_BatchFinished(bool cancelled)
		{
			finished.Set();
		}

		[Fact]
		public void SetGivesHdrToneMappedAndFusedImages()
		{
			BatchProcessor batch = new BatchProcessor();
			batch.GenerateHdr = batch.DetailsEnhance = batch.BlendAverage = true;
			batch.HdrGenerationSettings = new HdrSettings();
			batch.DetailsEnhancerSettings = new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer);
			string output = RunBatch(batch, WriteSet("a", new DateTime(2020, 5, 1, 10, 0, 0)), new int[] { 3 });

			// Outputs are named after the set's first file, a1.
			Assert.True(File.Exists(Path.Combine(output, "a1.hdr")), log.ToString());
			Assert.True(File.Exists(Path.Combine(output, "a1_DetailsEnhancer.jpg")), log.ToString());
			Assert.True(File.Exists(Path.Combine(output, "a1_Average.jpg")), log.ToString());
			Assert.Contains(LocalText.TextMsgBatchHdri, log.ToString());
			// The count placeholder is removed, so this check holds only while {0} sits at the
			// start or end of the message.
			Assert.Contains(LocalText.TextMsgBatchEnd.Replace("{0}", string.Empty), log.ToString());
		}

		[Fact]
		public void FinderGroupsBracketedSetsAndLeavesOtherPhotos()
		{
			DateTime taken = new DateTime(2020, 5, 1, 10, 0, 0);
			string[] first = WriteSet("a", taken);
			WriteJpeg("b.jpg", 32, 100, taken.AddMinutes(1));
			string[] second = WriteSet("c", taken.AddMinutes(2));

			// The lone b.jpg between the two sets must be left out, and each set keeps its files
			// in shooting order.
			PhotoImage[][] sets = new BracketedSetFinder(2, 3, 3, false).GetSets(folder);

			Assert.Equal(2, sets.Length);
			for (int i = 0; i < 3; i++)
			{
				Assert.Equal(first[i], sets[0][i].FileName);
				Assert.Equal(second[i], sets[1][i].FileName);
			}
		}

		/// <summary>
		/// EXIF times are Gregorian whatever the culture's calendar (Saudi Arabia's: Um al-Qura).
		/// </summary>
		[Fact]
		public void PhotoTimeIsReadUnderACultureWithAnotherCalendar()
		{
			DateTime taken = new DateTime(2020, 5, 1, 10, 0, 0);
			string fileName = WriteJpeg("a.jpg", 32, 100, taken);
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("ar-SA");
			try
			{
				Assert.Equal(taken, new PhotoImage(fileName, false).Info.ExifInfo.Timestamp);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		/// <summary>
		/// Stands for a user who stops the batch while the arguments of a set are built, before
		/// its process starts.
		/// </summary>
		private class StoppedWhileStarting : BatchProcessor
		{
			/// <summary>
			/// The stop is requested before the base class builds the arguments, so it lands before
			/// the set's process starts.
			/// </summary>
			protected override string BuildArguments()
			{
				StopBatch();
				return base.BuildArguments();
			}
		}

		[Fact]
		public void StopBeforeTheSetsProcessStartsStopsTheBatch()
		{
			BatchProcessor batch = new StoppedWhileStarting();
			batch.BlendAverage = true;
			DateTime taken = new DateTime(2020, 5, 1, 10, 0, 0);
			RunBatch(batch, new string[] { WriteJpeg("a1.jpg", 32, 400, taken), WriteJpeg("a2.jpg", 32, 100, taken) }, new int[] { 2 });

			Assert.Contains(LocalText.TextMsgBatchStop, log.ToString());
		}

		[Fact]
		public void SetOfImagesOfDifferentSizesLogsItsError()
		{
			BatchProcessor batch = new BatchProcessor();
			batch.GenerateHdr = true;
			batch.HdrGenerationSettings = new HdrSettings();
			DateTime taken = new DateTime(2020, 5, 1, 10, 0, 0);
			// Widths 32 and 40 differ, which the batch reports as code -201 together with the size
			// message.
			RunBatch(batch, new string[] { WriteJpeg("a1.jpg", 32, 400, taken), WriteJpeg("a2.jpg", 40, 100, taken) }, new int[] { 2 });

			Assert.Contains(LocalText.TextMsgBatchErrCode + " -201", log.ToString());
			Assert.Contains(LocalText.TextMsgBatchErrsize, log.ToString());
		}

		/// <summary>
		/// Both tone mapping stages work on the HDR result: the batch window offers them with
		/// Generate HDR only.
		/// </summary>
		[Fact]
		public void BatchWindowTonemapsOnlyWithGenerateHdr()
		{
			using (BatchForm form = new BatchForm())
			{
				BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
				CheckBox hdr = (CheckBox)typeof(BatchForm).GetField("chkHdr", flags).GetValue(form);
				CheckBox details = (CheckBox)typeof(BatchForm).GetField("chkDetailsEnhancer", flags).GetValue(form);
				hdr.Checked = details.Checked = true;
				// Clearing Generate HDR must both disable and uncheck the details option that was
				// checked.
				hdr.Checked = false;
				Assert.False(details.Enabled || details.Checked);
			}
		}

		/// <summary>
		/// The sets grid draws a row that holds no preview, such as a new one, as an empty cell.
		/// </summary>
		[Fact]
		public void SetsGridDrawsARowWithoutPreview()
		{
			DataTable table = new DataTable("Sets");
			table.Columns.Add("Preview", typeof(Bitmap));
			// DBNull stands for a row that has no preview.
			table.Rows.Add(new object[] { DBNull.Value });
			CurrencyManager source = (CurrencyManager)new BindingContext()[table];
			DataGridPreviewImageColumn column = new DataGridPreviewImageColumn();
			column.PropertyDescriptor = source.GetItemProperties()["Preview"];
			using (Bitmap cell = new Bitmap(100, 100))
			using (Graphics g = Graphics.FromImage(cell))
			{
				// Paint is non-public, and the exact parameter types select the overload. The
				// centre pixel must stay white.
				typeof(DataGridPreviewImageColumn).GetMethod("Paint", BindingFlags.NonPublic | BindingFlags.Instance, null,
					new Type[] { typeof(Graphics), typeof(Rectangle), typeof(CurrencyManager), typeof(int) }, null)
					.Invoke(column, new object[] { g, new Rectangle(0, 0, 100, 100), source, 0 });
				Assert.Equal(Color.White.ToArgb(), cell.GetPixel(50, 50).ToArgb());
			}
		}

		/// <summary>
		/// Escape closes the batch window, a dialog in the program's own frame.
		/// </summary>
		[Fact]
		public void EscapeClosesTheBatchWindow()
		{
			using (BatchForm form = new BatchForm())
			{
				bool stillOpen = false;
				int ticks = 0;
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = 300;
				// This WinForms timer ticks inside ShowDialog's message loop. The first tick sends
				// Escape; the second, 300 ms later, records whether the form is still visible and
				// closes it, so ShowDialog returns either way.
				timer.Tick += delegate
				{
					if (++ticks == 1)
						typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { Keys.Escape });
					else
					{
						timer.Stop();
						stillOpen = form.Visible;
						form.Close();
					}
				};
				timer.Start();
				form.ShowDialog();
				timer.Stop();
				Assert.False(stillOpen);
			}
		}

		/// <summary>
		/// Numbers typed a character at a time: one that passes the minimum only with its second
		/// digit, and a negative one, sign first.
		/// </summary>
		[Fact]
		public void NumberBoxTakesNumbersTypedACharacterAtATime()
		{
			NumberBox quality = new NumberBox(90);
			quality.MinValue = 10;
			quality.MaxValue = 100;
			// "1" alone is below the minimum of 10 and must not be rejected before "5" makes 15.
			// Likewise "-" alone is not yet a number.
			quality.Text = "1";
			quality.Text += "5";
			Assert.Equal(15, quality.Value);

			NumberBox offset = new NumberBox(0);
			offset.AllowNegative = true;
			offset.Text = "-";
			offset.Text += "5";
			Assert.Equal(-5, offset.Value);
		}
	}
}
