using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using AldeFen;
using AldeFen.Processing;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using Quarevel.Utils;
using ZaltaNix;

namespace Quarevel
{
	/// <summary>
	/// The main window: the menu, the view of the current image, the side panel that holds the
	/// opened images and the tool panels, and the status line.
	/// </summary>
	public partial class MainForm : KForm
	{
		#region Private Members
		private MainMenu mainMenu;
		private MenuItem menuFile, menuFileOpen, menuFileSaveAs, menuFileExit;
		private MenuItem menuProcess, menuProcessGenerateHdr, menuProcessToneMapping, menuProcessExposureFusion, menuProcessBatch, menuProcessUnwrap;
		private MenuItem menuHelp, menuHelpTopics, menuHelpTutorial, menuHelpManual, menuHelpOnline, menuHelpFAQ, menuHelpUpdates;

		private ScrollableDisplayableImageControl imageView;
		private Panel sidePanel;
		private Label lblStatus;
		private ProgressBar progressBar;

		private DisclosureControl disclosureImages;
		private ImageListBox imageList;
		private HistogramControl histogram;
		private KButton btnZoomIn, btnZoomOut, btnZoomFit, btnExposureUp, btnExposureDown;
		private DisclosureControl toolPanel;

		private ArrayList openedImages = new ArrayList();
		private ArrayList sourceImages = new ArrayList();
		private bool resultShown;
		private PhotoImage currentImage;
		#endregion

		public MainForm()
		{
			InitializeComponent();

			ProgressNotifier.Instance.NotifyProgress += new ProgressNotifier.SetProgressHandler(Progress_NotifyProgress);
			ProgressNotifier.Instance.NotifyStopProgress += new ProgressNotifier.StartStopHandler(Progress_NotifyStopProgress);
			UpdateMenus();
		}

		#region Layout
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.Text = "Quarevel";
			this.Size = new Size(QuarevelConstants.DefaultMainWidth, QuarevelConstants.DefaultMainHeight);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.BackColor = Color.FromArgb(60, 60, 60);

			// menu
			menuFileOpen = new MenuItem("&Open...", new EventHandler(menuFileOpen_Click), Shortcut.CtrlO);
			menuFileSaveAs = new MenuItem("Save &As...", new EventHandler(menuFileSaveAs_Click));
			menuFileExit = new MenuItem("E&xit", new EventHandler(menuFileExit_Click));
			menuFile = new MenuItem("&File", new MenuItem[] { menuFileOpen, menuFileSaveAs, new MenuItem("-"), menuFileExit });

			menuProcessGenerateHdr = new MenuItem("&Generate HDR", new EventHandler(menuProcessGenerateHdr_Click));
			menuProcessToneMapping = new MenuItem("&Tone Mapping", new EventHandler(menuProcessToneMapping_Click));
			menuProcessExposureFusion = new MenuItem("&Exposure Fusion", new EventHandler(menuProcessExposureFusion_Click));
			menuProcessBatch = new MenuItem("&Batch Processing...", new EventHandler(menuProcessBatch_Click));
			menuProcessUnwrap = new MenuItem("&Unwrap Mirror Ball", new EventHandler(menuProcessUnwrap_Click));
			menuProcess = new MenuItem("&Process", new MenuItem[] { menuProcessGenerateHdr, menuProcessToneMapping, menuProcessExposureFusion, menuProcessBatch, menuProcessUnwrap });

			menuHelpTopics = new MenuItem("Help &Topics", new EventHandler(menuHelpLink_Click));
			menuHelpTutorial = new MenuItem("T&utorial", new EventHandler(menuHelpLink_Click));
			menuHelpManual = new MenuItem("&Manual", new EventHandler(menuHelpLink_Click));
			menuHelpOnline = new MenuItem("Online &Support", new EventHandler(menuHelpLink_Click));
			menuHelpFAQ = new MenuItem("&FAQ", new EventHandler(menuHelpLink_Click));
			menuHelpUpdates = new MenuItem("&Check for Updates", new EventHandler(menuHelpUpdates_Click));
			menuHelp = new MenuItem("&Help", new MenuItem[] { menuHelpTopics, menuHelpTutorial, menuHelpManual, menuHelpOnline, menuHelpFAQ, new MenuItem("-"), menuHelpUpdates });

			mainMenu = new MainMenu(new MenuItem[] { menuFile, menuProcess, menuHelp });
			this.Menu = mainMenu;

			// status line
			lblStatus = new Label();
			lblStatus.Dock = DockStyle.Fill;
			lblStatus.ForeColor = Color.FromArgb(230, 230, 230);
			lblStatus.TextAlign = ContentAlignment.MiddleLeft;
			progressBar = new ProgressBar();
			progressBar.Dock = DockStyle.Right;
			progressBar.Width = 200;
			Panel statusPanel = new Panel();
			statusPanel.Dock = DockStyle.Bottom;
			statusPanel.Height = 22;
			statusPanel.Controls.Add(lblStatus);
			statusPanel.Controls.Add(progressBar);

			// side panel: the opened images, then the tool panel of the current job
			imageList = new ImageListBox();
			imageList.Text = "Images";
			imageList.Location = new Point(4, 30);
			imageList.Size = new Size(272, 150);
			imageList.SelectionChanged += new EventHandler(imageList_SelectionChanged);
			histogram = new HistogramControl();
			histogram.Location = new Point(4, 186);
			histogram.Size = new Size(272, 90);
			btnZoomIn = CreateViewButton("+", 4, new EventHandler(btnZoomIn_Click));
			btnZoomOut = CreateViewButton("-", 58, new EventHandler(btnZoomOut_Click));
			btnZoomFit = CreateViewButton("Fit", 112, new EventHandler(btnZoomFit_Click));
			btnExposureUp = CreateViewButton("EV+", 166, new EventHandler(btnExposureUp_Click));
			btnExposureDown = CreateViewButton("EV-", 220, new EventHandler(btnExposureDown_Click));

			disclosureImages = new DisclosureControl();
			disclosureImages.ButtonText = "Images";
			disclosureImages.Dock = DockStyle.Top;
			disclosureImages.Controls.AddRange(new Control[] { imageList, histogram, btnZoomIn, btnZoomOut, btnZoomFit, btnExposureUp, btnExposureDown });
			disclosureImages.SizeOriginal = disclosureImages.Size = new Size(280, 312);

			sidePanel = new Panel();
			sidePanel.Dock = DockStyle.Right;
			sidePanel.Width = 300;
			sidePanel.AutoScroll = true;
			sidePanel.BackColor = Color.FromArgb(190, 190, 190);
			sidePanel.Controls.Add(disclosureImages);

			imageView = new ScrollableDisplayableImageControl();
			imageView.Dock = DockStyle.Fill;

			this.Controls.Add(imageView);
			this.Controls.Add(sidePanel);
			this.Controls.Add(statusPanel);
			this.ResumeLayout(false);
		}

		private KButton CreateViewButton(string text, int left, EventHandler click)
		{
			KButton button = new KButton();
			button.Text = text;
			button.Location = new Point(left, 282);
			button.Size = new Size(50, 22);
			button.Click += click;
			return button;
		}

		/// <summary>
		/// Shows a job's tool panel under the opened images, in place of the previous one.
		/// </summary>
		protected void ShowToolPanel(string title, Control content)
		{
			if (toolPanel != null)
			{
				sidePanel.Controls.Remove(toolPanel);
				toolPanel.Dispose();
			}
			toolPanel = new DisclosureControl();
			toolPanel.ButtonText = title;
			toolPanel.Dock = DockStyle.Top;
			content.Location = new Point(4, 30);
			toolPanel.Controls.Add(content);
			toolPanel.SizeOriginal = toolPanel.Size = new Size(280, content.Bottom + 6);
			sidePanel.Controls.Add(toolPanel);
			toolPanel.BringToFront();
		}

		/// <summary>
		/// Enables each command for the images it can work on.
		/// </summary>
		private void UpdateMenus()
		{
			bool hasImage = (currentImage != null);
			menuFileSaveAs.Enabled = hasImage;
			menuProcessGenerateHdr.Enabled = GetHdrSourceFiles().Length >= 2;
			menuProcessToneMapping.Enabled = hasImage && currentImage.IsHdr;
			menuProcessExposureFusion.Enabled = FusionSourceImages.Length >= 2;
			menuProcessBatch.Enabled = true;
			menuProcessUnwrap.Enabled = hasImage;
			btnZoomIn.Enabled = btnZoomOut.Enabled = btnZoomFit.Enabled = hasImage;
			btnExposureUp.Enabled = btnExposureDown.Enabled = hasImage && currentImage.IsHdr;
		}
		#endregion

		#region Images
		/// <summary>
		/// The opened images, in the order they were opened.
		/// </summary>
		public PhotoImage[] OpenedImages
		{
			get { return (PhotoImage[])openedImages.ToArray(typeof(PhotoImage)); }
		}

		/// <summary>
		/// The image shown, which the commands work on.
		/// </summary>
		public PhotoImage CurrentImage
		{
			get { return currentImage; }
		}

		/// <summary>
		/// Opens each file as a PhotoImage and adds it to the opened images; a file that cannot be
		/// read shows its message and the others go on. The images are added to the sources that
		/// Generate HDR and Exposure Fusion take; two or more opened together after a job's result
		/// start new sources.
		/// </summary>
		public void OpenImages(string[] fileNames)
		{
			PhotoImage last = null;
			ArrayList opened = new ArrayList();
			foreach (string fileName in fileNames)
			{
				try
				{
					last = new PhotoImage(fileName);
					openedImages.Add(last);
					opened.Add(last);
				}
				catch (QuarevelException ex)
				{
					MessageBox.Show(this, ex.GetFullErrorMessage(fileName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, string.Format(LocalText.TextMsgErrOpen, fileName) + "\n\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			if (resultShown && opened.Count >= 2)
			{
				sourceImages = new ArrayList();
				resultShown = false;
			}
			sourceImages.AddRange(opened);
			if (last != null)
				ShowImage(last, true);
		}

		/// <summary>
		/// Makes the image the current one: lists it with the opened images, shows it fitted to
		/// the view and shows its histogram. A result of a job is added to the opened images.
		/// </summary>
		public void ShowImage(PhotoImage photo, bool select)
		{
			if (!openedImages.Contains(photo))
			{
				openedImages.Add(photo);
				resultShown = true;
			}
			currentImage = photo;
			if (select)
			{
				imageList.Images = OpenedImages;
				imageList.SelectedImage = photo;
			}
			// the view takes the photo before it repaints at the new exposure: a job may have
			// changed the size of the photo it shows (the mirror ball unwrap works in place)
			imageView.SetPhotoImage(photo, GetFitFactor());
			imageView.DisplayImage.ExposureLevel = 1.0f;
			ShowHistogram(photo);
			UpdateMenus();
		}

		private float GetFitFactor()
		{
			if (currentImage == null)
				return 1.0f;
			Size view = imageView.ClientSize;
			return Math.Min(1.0f, Math.Min((float)(view.Width - 20) / currentImage.Width, (float)(view.Height - 20) / currentImage.Height));
		}

		/// <summary>
		/// HDR images carry their own histogram; for the others the luminance of the buffer is
		/// counted.
		/// </summary>
		private void ShowHistogram(PhotoImage photo)
		{
			if (photo.IsHdr && photo.Histogram != null)
			{
				histogram.ValuesLimit = photo.Histogram.Length;
				histogram.Values = photo.Histogram;
				return;
			}
			int[] values = new int[256];
			byte[] buffer = photo.ImageBuffer;
			int bytes = photo.BitsPerSample / 8;
			int spp = photo.SamplesPerPixel;
			int rowLength = photo.RowStride * bytes;
			for (int y = 0; y < photo.Height; y++)
			{
				for (int x = 0; x < photo.Width; x++)
				{
					// the high byte of each sample: BGR, little-endian at 16 bits
					int i = y * rowLength + x * spp * bytes + bytes - 1;
					int lum = (spp < 3) ? buffer[i] : (buffer[i] * 114 + buffer[i + bytes] * 587 + buffer[i + 2 * bytes] * 299) / 1000;
					values[lum]++;
				}
			}
			histogram.ValuesLimit = 256;
			histogram.Values = values;
		}

		/// <summary>
		/// Runs a job's processor on its own thread, its tool panel disabled meanwhile; the
		/// result becomes the current image.
		/// </summary>
		protected void StartProcessor(PhotoProcessor processor)
		{
			processor.ProgressMeter = ProgressNotifier.Instance;
			toolPanel.Enabled = false;
			processor.StartProcess(new ProcessingDoneHandler(Processor_ProcessingDone));
		}

		/// <summary>
		/// Comes on the process thread: shows the result, or the error, on the window's thread.
		/// </summary>
		private void Processor_ProcessingDone(IProcess process, EProcessDoneState state)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new ProcessingDoneHandler(Processor_ProcessingDone), new object[] { process, state });
				return;
			}
			PhotoProcessor processor = (PhotoProcessor)process;
			ProgressNotifier.Instance.StopProgress();
			toolPanel.Enabled = true;
			if (state == EProcessDoneState.Success)
				ShowImage(processor.OutputPhoto, true);
			else if (state == EProcessDoneState.Error)
				MessageBox.Show(this, processor.LastException.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			processor.Dispose();
		}
		#endregion

		#region Event handlers
		private void menuFileOpen_Click(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Multiselect = true;
			dialog.Filter = MiscUtils.GetImagesFiterString().Replace('\0', '|').TrimEnd('|');
			dialog.InitialDirectory = RegistryAccess.LastOpenDirectory;
			if (dialog.ShowDialog(this) != DialogResult.OK)
				return;
			RegistryAccess.LastOpenDirectory = System.IO.Path.GetDirectoryName(dialog.FileNames[0]);
			OpenImages(dialog.FileNames);
		}

		private void menuFileExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void imageList_SelectionChanged(object sender, EventArgs e)
		{
			ShowImage(imageList.SelectedImage, false);
		}

		private void btnZoomIn_Click(object sender, EventArgs e)
		{
			imageView.ZoomFactor = imageView.ZoomFactor * 2;
		}

		private void btnZoomOut_Click(object sender, EventArgs e)
		{
			imageView.ZoomFactor = imageView.ZoomFactor / 2;
		}

		private void btnZoomFit_Click(object sender, EventArgs e)
		{
			imageView.ZoomFactor = GetFitFactor();
		}

		private void btnExposureUp_Click(object sender, EventArgs e)
		{
			imageView.DisplayImage.ExposureUp();
		}

		private void btnExposureDown_Click(object sender, EventArgs e)
		{
			imageView.DisplayImage.ExposureDown();
		}

		/// <summary>
		/// Progress may come from a worker thread: it is shown on the window's own thread.
		/// </summary>
		private void Progress_NotifyProgress(string text, int progress, int total)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new ProgressNotifier.SetProgressHandler(Progress_NotifyProgress), new object[] { text, progress, total });
				return;
			}
			lblStatus.Text = text;
			progressBar.Maximum = Math.Max(1, total);
			progressBar.Value = Math.Max(0, Math.Min(progress, progressBar.Maximum));
		}

		private void Progress_NotifyStopProgress()
		{
			Progress_NotifyProgress(string.Empty, 0, 1);
		}
		#endregion
	}
}
