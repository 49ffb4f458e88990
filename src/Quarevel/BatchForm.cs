/*
 * This window splits a source folder's image files into sets, previews each set, and runs the sets
 * through a BatchProcessor with the options chosen. The constructor builds the controls, fills
 * them from RegistryAccess.BatchSettings, then calls ListFiles, which reads the folder and calls
 * FindSets to rebuild `sets` and the grid. Start saves the options, turns `sets` into one list of
 * paths plus one count per set, creates the output folder and starts the processor. The
 * processor's events are passed to the window's thread with BeginInvoke, and two pairs of progress
 * counters drive the bar and the log.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using AldeFen;
using AldeFen.Processing.Batch;
using AldeFen.Processing.Settings;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using Quarevel.Utils;
using ZaltaNix;

namespace Quarevel
{
	/// <summary>
	/// The batch window: the photos of a source folder grouped into sets (bracketed sets found
	/// from their EXIF, or a fixed number of images a set), what to make of each set, how to name
	/// and where to write the results, and the log of the run. The choices are kept in
	/// RegistryAccess.BatchSettings.
	/// </summary>
	public class BatchForm : KForm
	{
		#region Private Members
		private TextBox txtSource, txtSubfolder, txtDestination, txtSuffix, txtLog;
		private KButton btnSource, btnDestination, btnFindSets, btnStart, btnStop;
		private KListBox lstFiles;
		private ImagePreviewUserControl preview;
		private KRadioButton rbFindSets, rbFixedSets, rbSubfolder, rbDestination, rbJpeg, rbTiff;
		private KRadioButton[] rbNaming;
		private NumberBox numImagesPerSet, numJpegQuality;
		private DataGrid gridSets;
		private KCheckBox chkHdr, chkDetailsEnhancer, chkToneCompressor, chkXmpFromFolder, chkAverage, chkAuto, chkAdjust, chkIntensive;
		private ProgressBar progressBar;

		/// <summary>
		/// Full paths of the source folder's image files, sorted, in the same order as the items of
		/// lstFiles, so a list index picks the matching path. Empty when the folder does not exist.
		/// </summary>
		private string[] files = new string[0];
		/// <summary>
		/// One array of full paths for each set. FindSets rebuilds it and StartBatch reads it.
		/// </summary>
		private string[][] sets = new string[0][];
		/// <summary>
		/// The processor of the last run. It is null until the first Start, and Stop is enabled
		/// only after it is assigned.
		/// </summary>
		private BatchProcessor batch;
		/// <summary>
		/// Sets done and total sets, then progress inside the current set. ShowProgress also guards
		/// against maxima of zero.
		/// </summary>
		private int globalValue, globalMax = 1, localValue, localMax = 1;
		#endregion

		public BatchForm()
		{
			InitializeComponent();
			// Settings are loaded before ListFiles because ListFiles and FindSets read the source
			// folder, the set mode and the images-per-set count from these controls.
			LoadSettings();
			ListFiles();
		}

		#region Layout
		/// <summary>
		/// WinForms groups radio buttons by container, so the JPEG and TIFF buttons sit in their
		/// own panel to stay apart from the subfolder and folder buttons. The style's mapping names
		/// must match the DataTable and column names that FindSets creates. The order of rbNaming
		/// is cast to BatchProcessor.ENamingType in StartBatch. The bar's maximum of 1000 is the
		/// scale ShowProgress uses.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.Text = "Batch Processing";
			this.Size = new Size(966, 690);
			this.StartPosition = FormStartPosition.CenterParent;

			GroupBox grpSource = AddGroup(this, "Source folder", 8, 8, 300, 420);
			txtSource = AddTextBox(grpSource, 8, 20, 250);
			btnSource = AddButton(grpSource, "...", 262, 19, 30, new EventHandler(btnSource_Click));
			lstFiles = new KListBox();
			lstFiles.Location = new Point(8, 48);
			lstFiles.Size = new Size(284, 210);
			lstFiles.SelectedIndexChanged += new EventHandler(lstFiles_SelectedIndexChanged);
			preview = new ImagePreviewUserControl(true);
			preview.Location = new Point(8, 264);
			grpSource.Controls.AddRange(new Control[] { lstFiles, preview });

			GroupBox grpSets = AddGroup(this, "Sets", 316, 8, 330, 420);
			rbFindSets = AddRadioButton(grpSets, "Bracketed sets found from the photos", 8, 20, 300);
			rbFixedSets = AddRadioButton(grpSets, "Images per set:", 8, 44, 130);
			numImagesPerSet = AddNumberBox(grpSets, 140, 44);
			btnFindSets = AddButton(grpSets, "Find sets", 8, 70, 90, new EventHandler(btnFindSets_Click));
			gridSets = new DataGrid();
			gridSets.Location = new Point(8, 100);
			gridSets.Size = new Size(314, 312);
			gridSets.ReadOnly = true;
			gridSets.CaptionVisible = false;
			DataGridTableStyle style = new DataGridTableStyle();
			style.MappingName = "Sets";
			style.PreferredRowHeight = 100;
			style.RowHeadersVisible = false;
			DataGridPreviewImageColumn previewColumn = new DataGridPreviewImageColumn();
			previewColumn.MappingName = "Preview";
			previewColumn.HeaderText = "Preview";
			previewColumn.Width = 100;
			DataGridTextBoxColumn setColumn = new DataGridTextBoxColumn();
			setColumn.MappingName = setColumn.HeaderText = "Set";
			setColumn.Width = 30;
			DataGridTextBoxColumn imagesColumn = new DataGridTextBoxColumn();
			imagesColumn.MappingName = imagesColumn.HeaderText = "Images";
			imagesColumn.Width = 180;
			style.GridColumnStyles.AddRange(new DataGridColumnStyle[] { previewColumn, setColumn, imagesColumn });
			gridSets.TableStyles.Add(style);
			grpSets.Controls.Add(gridSets);

			GroupBox grpProcessing = AddGroup(this, "Processing", 654, 8, 296, 176);
			chkHdr = AddCheckBox(grpProcessing, "Generate HDR image", 8, 20, 280);
			chkHdr.CheckedChanged += new EventHandler(chkHdr_CheckedChanged);
			chkDetailsEnhancer = AddCheckBox(grpProcessing, "Tone map: Details Enhancer", 24, 44, 264);
			chkToneCompressor = AddCheckBox(grpProcessing, "Tone map: Tone Compressor", 24, 68, 264);
			chkXmpFromFolder = AddCheckBox(grpProcessing, "Settings from an XMP file in the folder", 24, 92, 268);
			chkAverage = AddCheckBox(grpProcessing, "Fusion: Average", 8, 120, 140);
			chkAuto = AddCheckBox(grpProcessing, "Fusion: Auto", 150, 120, 140);
			chkAdjust = AddCheckBox(grpProcessing, "Fusion: Adjust", 8, 144, 140);
			chkIntensive = AddCheckBox(grpProcessing, "Fusion: Intensive", 150, 144, 140);

			GroupBox grpNaming = AddGroup(this, "Naming", 654, 188, 296, 240);
			string[] namings = { "Name of the first image", "Set number, then first image", "Number, then first image",
				"First image, then set number", "First image, then number", "Name of the folder" };
			rbNaming = new KRadioButton[namings.Length];
			for (int i = 0; i < namings.Length; i++)
				rbNaming[i] = AddRadioButton(grpNaming, namings[i], 8, 20 + 24 * i, 280);
			AddLabel(grpNaming, "Suffix:", 8, 176, 60);
			txtSuffix = AddTextBox(grpNaming, 70, 174, 150);

			GroupBox grpOutput = AddGroup(this, "Output", 8, 432, 638, 100);
			rbSubfolder = AddRadioButton(grpOutput, "Subfolder of the source folder:", 8, 20, 220);
			txtSubfolder = AddTextBox(grpOutput, 230, 19, 150);
			rbDestination = AddRadioButton(grpOutput, "Folder:", 8, 46, 220);
			txtDestination = AddTextBox(grpOutput, 230, 45, 360);
			btnDestination = AddButton(grpOutput, "...", 596, 44, 30, new EventHandler(btnDestination_Click));
			Panel pnlFormat = new Panel();
			pnlFormat.Location = new Point(8, 70);
			pnlFormat.Size = new Size(400, 26);
			grpOutput.Controls.Add(pnlFormat);
			rbJpeg = AddRadioButton(pnlFormat, "JPEG, quality:", 0, 2, 110);
			numJpegQuality = AddNumberBox(pnlFormat, 112, 2);
			numJpegQuality.MinValue = 1;
			numJpegQuality.MaxValue = 100;
			rbTiff = AddRadioButton(pnlFormat, "TIFF", 180, 2, 80);

			btnStart = AddButton(this, "Start", 654, 440, 90, new EventHandler(btnStart_Click));
			btnStop = AddButton(this, "Stop", 750, 440, 90, new EventHandler(btnStop_Click));
			btnStop.Enabled = false;
			progressBar = new ProgressBar();
			progressBar.Location = new Point(654, 476);
			progressBar.Size = new Size(296, 20);
			progressBar.Maximum = 1000;
			txtLog = new TextBox();
			txtLog.Multiline = true;
			txtLog.ReadOnly = true;
			txtLog.ScrollBars = ScrollBars.Vertical;
			txtLog.Location = new Point(8, 538);
			txtLog.Size = new Size(942, 106);
			this.Controls.AddRange(new Control[] { progressBar, txtLog });
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Each Add helper creates a control at the given position, adds it to the parent and
		/// returns it, so the layout code can place and keep it in one call.
		/// </summary>
		private GroupBox AddGroup(Control parent, string text, int x, int y, int w, int h)
		{
			GroupBox group = new GroupBox();
			group.Text = text;
			group.Location = new Point(x, y);
			group.Size = new Size(w, h);
			parent.Controls.Add(group);
			return group;
		}

		private TextBox AddTextBox(Control parent, int x, int y, int w)
		{
			TextBox textBox = new TextBox();
			textBox.Location = new Point(x, y);
			textBox.Width = w;
			parent.Controls.Add(textBox);
			return textBox;
		}

		private void AddLabel(Control parent, string text, int x, int y, int w)
		{
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(x, y + 3);
			label.Width = w;
			parent.Controls.Add(label);
		}

		private KButton AddButton(Control parent, string text, int x, int y, int w, EventHandler click)
		{
			KButton button = new KButton();
			button.Text = text;
			button.Location = new Point(x, y);
			button.Size = new Size(w, 24);
			button.Click += click;
			parent.Controls.Add(button);
			return button;
		}

		private KCheckBox AddCheckBox(Control parent, string text, int x, int y, int w)
		{
			KCheckBox checkBox = new KCheckBox();
			checkBox.Text = text;
			checkBox.Location = new Point(x, y);
			checkBox.Width = w;
			parent.Controls.Add(checkBox);
			return checkBox;
		}

		private KRadioButton AddRadioButton(Control parent, string text, int x, int y, int w)
		{
			KRadioButton radioButton = new KRadioButton();
			radioButton.Text = text;
			radioButton.Location = new Point(x, y);
			radioButton.Width = w;
			parent.Controls.Add(radioButton);
			return radioButton;
		}

		private NumberBox AddNumberBox(Control parent, int x, int y)
		{
			NumberBox numberBox = new NumberBox();
			numberBox.Location = new Point(x, y);
			numberBox.Width = 40;
			parent.Controls.Add(numberBox);
			return numberBox;
		}
		#endregion

		#region Settings
		private void LoadSettings()
		{
			txtSource.Text = RegistryAccess.BatchSettings.SourcePath;
			rbFindSets.Checked = RegistryAccess.BatchSettings.AdvancedSelChoice == 1;
			rbFixedSets.Checked = !rbFindSets.Checked;
			numImagesPerSet.Value = RegistryAccess.BatchSettings.FrameCount;
			chkHdr.Checked = RegistryAccess.BatchSettings.DoGenerateHdr;
			chkDetailsEnhancer.Checked = RegistryAccess.BatchSettings.DoDetailsEnhancer;
			chkToneCompressor.Checked = RegistryAccess.BatchSettings.DoToneCompressor;
			chkAverage.Checked = RegistryAccess.BatchSettings.DoBlendAverage;
			chkAuto.Checked = RegistryAccess.BatchSettings.DoBlendAuto;
			chkAdjust.Checked = RegistryAccess.BatchSettings.DoBlendAdjust;
			chkIntensive.Checked = RegistryAccess.BatchSettings.DoBlendEnhanced;
			// Only two of the six naming choices are stored. True selects the first choice and
			// false selects the second, so choices three to six reopen as the second.
			rbNaming[RegistryAccess.BatchSettings.StartWithFileNameOfFirstImageInSet ? 0 : 1].Checked = true;
			txtSuffix.Text = RegistryAccess.BatchSettings.Append;
			rbSubfolder.Checked = RegistryAccess.BatchSettings.DoCreateUnderSourceControl;
			rbDestination.Checked = !rbSubfolder.Checked;
			// The subfolder name is not stored, so every opening shows "Results".
			txtSubfolder.Text = "Results";
			txtDestination.Text = RegistryAccess.BatchSettings.DestinationPath;
			rbTiff.Checked = RegistryAccess.BatchSettings.SaveAs == EImageFormatType.Tiff;
			rbJpeg.Checked = !rbTiff.Checked;
			numJpegQuality.Value = RegistryAccess.BatchSettings.JpegQuality;
			// Called directly because setting Checked to the value it already has raises no event.
			// This makes sure the tone-map boxes are disabled and cleared when HDR was loaded as
			// off.
			chkHdr_CheckedChanged(chkHdr, EventArgs.Empty);
		}

		/// <summary>
		/// The only caller is StartBatch, so choices are stored only when Start is pressed, not
		/// when the window closes.
		/// </summary>
		private void SaveSettings()
		{
			RegistryAccess.BatchSettings.SourcePath = txtSource.Text;
			RegistryAccess.BatchSettings.AdvancedSelChoice = rbFindSets.Checked ? 1 : 0;
			RegistryAccess.BatchSettings.FrameCount = numImagesPerSet.Value;
			RegistryAccess.BatchSettings.DoGenerateHdr = chkHdr.Checked;
			RegistryAccess.BatchSettings.DoDetailsEnhancer = chkDetailsEnhancer.Checked;
			RegistryAccess.BatchSettings.DoToneCompressor = chkToneCompressor.Checked;
			RegistryAccess.BatchSettings.DoBlendAverage = chkAverage.Checked;
			RegistryAccess.BatchSettings.DoBlendAuto = chkAuto.Checked;
			RegistryAccess.BatchSettings.DoBlendAdjust = chkAdjust.Checked;
			RegistryAccess.BatchSettings.DoBlendEnhanced = chkIntensive.Checked;
			RegistryAccess.BatchSettings.StartWithFileNameOfFirstImageInSet = rbNaming[0].Checked;
			RegistryAccess.BatchSettings.Append = txtSuffix.Text;
			RegistryAccess.BatchSettings.DoCreateUnderSourceControl = rbSubfolder.Checked;
			RegistryAccess.BatchSettings.DestinationPath = txtDestination.Text;
			RegistryAccess.BatchSettings.SaveAs = rbTiff.Checked ? EImageFormatType.Tiff : EImageFormatType.Jpeg;
			RegistryAccess.BatchSettings.JpegQuality = numJpegQuality.Value;
		}
		#endregion

		#region Sets
		/// <summary>
		/// Lists the image files of the source folder, in name order, and groups them into sets
		/// </summary>
		private void ListFiles()
		{
			lstFiles.Items.Clear();
			files = new string[0];
			// A missing or empty path leaves `files` empty. FindSets then builds zero sets.
			if (Directory.Exists(txtSource.Text))
				files = Array.FindAll(Directory.GetFiles(txtSource.Text), new Predicate<string>(FileUtils.IsImageFile));
			// All paths share one folder, so sorting them sorts by file name. In fixed mode the
			// sets are consecutive runs of this order.
			Array.Sort(files);
			foreach (string file in files)
				lstFiles.Items.Add(Path.GetFileName(file));
			FindSets();
		}

		/// <summary>
		/// Bracketed sets as BracketedSetFinder finds them with the batch settings, or runs of the
		/// fixed number of images; shown with a preview of each set's middle image
		/// </summary>
		private void FindSets()
		{
			Cursor = Cursors.WaitCursor;
			// With no files, control falls to the fixed branch, which yields zero sets.
			if (rbFindSets.Checked && files.Length > 0)
			{
				BracketedSetFinder finder = new BracketedSetFinder(RegistryAccess.BatchSettings.AutoBracketMaxTimeDiff,
					RegistryAccess.BatchSettings.AutoBracketMin, RegistryAccess.BatchSettings.AutoBracketMax,
					RegistryAccess.BatchSettings.AutoBracketAllowEven);
				PhotoImage[][] found = new PhotoImage[0][];
				try
				{
					// The finder gets the folder path, not the `files` array. If it throws a
					// QuarevelException, the message is shown and `found` stays empty, giving zero
					// sets.
					found = finder.GetSets(txtSource.Text);
				}
				catch (QuarevelException ex)
				{
					MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				sets = new string[found.Length][];
				for (int i = 0; i < found.Length; i++)
				{
					sets[i] = new string[found[i].Length];
					for (int k = 0; k < found[i].Length; k++)
						sets[i][k] = found[i][k].FileName;
				}
			}
			else
			{
				// The size is at least 1, so the division cannot be by zero. Integer division
				// drops leftover images: 10 files at 3 per set give 3 sets, and the tenth file is
				// in none.
				int size = Math.Max(1, numImagesPerSet.Value);
				sets = new string[files.Length / size][];
				for (int i = 0; i < sets.Length; i++)
				{
					sets[i] = new string[size];
					Array.Copy(files, i * size, sets[i], 0, size);
				}
			}

			DataTable table = new DataTable("Sets");
			table.Columns.Add("Preview", typeof(Bitmap));
			table.Columns.Add("Set", typeof(int));
			table.Columns.Add("Images", typeof(string));
			for (int i = 0; i < sets.Length; i++)
			{
				string[] names = new string[sets[i].Length];
				for (int k = 0; k < names.Length; k++)
					names[k] = Path.GetFileName(sets[i][k]);
				Bitmap setPreview;
				// The preview uses the middle image: index 1 of 3, or index 2 of 4. A
				// QuarevelException gives a blank 1×1 bitmap so the row is still added.
				try { setPreview = new PhotoImage(sets[i][sets[i].Length / 2], false).GetPreview(96, 96); }
				catch (QuarevelException) { setPreview = new Bitmap(1, 1); }
				// Set numbers shown are 1-based.
				table.Rows.Add(new object[] { setPreview, i + 1, string.Join(", ", names) });
			}
			gridSets.DataSource = table;
			Cursor = Cursors.Default;
		}
		#endregion

		#region Batch
		/// <summary>
		/// Runs the sets through the command-line processor with the choices of the window; the
		/// tone mapping and HDR settings are the current ones
		/// </summary>
		private void StartBatch()
		{
			// Settings are saved first, so they are stored even if a later step throws;
			// btnStart_Click shows that error.
			SaveSettings();
			int count = 0;
			foreach (string[] set in sets)
				count += set.Length;
			// The sets are flattened for the processor. Sets of 3 and 5 images give 8 paths and
			// counts {3, 5}, which the processor uses to split them again.
			string[] inputImages = new string[count];
			int[] numberOfImagesInSet = new int[sets.Length];
			count = 0;
			for (int i = 0; i < sets.Length; i++)
			{
				sets[i].CopyTo(inputImages, count);
				count += numberOfImagesInSet[i] = sets[i].Length;
			}
			// In subfolder mode OutputPath is only the subfolder name, with OutputRelativeToSource
			// set, and the folder is created under the source folder. In folder mode the given
			// path is created as it is. An existing folder is left as it is.
			string outputPath = rbSubfolder.Checked ? txtSubfolder.Text : txtDestination.Text;
			Directory.CreateDirectory(rbSubfolder.Checked ? Path.Combine(txtSource.Text, outputPath) : outputPath);

			batch = new BatchProcessor();
			batch.InputImages = inputImages;
			batch.NumberOfImagesInSet = numberOfImagesInSet;
			batch.OutputRelativeToSource = rbSubfolder.Checked;
			batch.OutputPath = outputPath;
			batch.GenerateHdr = chkHdr.Checked;
			// Sticky values are applied only when HdrSettings reports one.
			batch.HdrGenerationSettings = new HdrSettings();
			if (batch.HdrGenerationSettings.HasSticky)
				batch.HdrGenerationSettings.SetSticky();
			batch.DetailsEnhance = chkDetailsEnhancer.Checked;
			batch.DetailsEnhancerSettings = (ToneMappingSettings)XmpSettings.GetXmpSettings((int)EToneMappingMethod.DetailsEnhancer);
			batch.ToneCompress = chkToneCompressor.Checked;
			batch.ToneCompressorSettings = (ToneMappingSettings)XmpSettings.GetXmpSettings((int)EToneMappingMethod.ToneCompressor);
			// The checkbox turns on reading XMP settings from the folder for both tone-mapping
			// methods together.
			batch.FindDetailsEnhancerSettingsFromFile = batch.FindToneCompressorSettingsFromFile = chkXmpFromFolder.Checked;
			batch.BlendAverage = chkAverage.Checked;
			batch.BlendHSAuto = chkAuto.Checked;
			batch.BlendHSAdjust = chkAdjust.Checked;
			batch.BlendHSIntensive = chkIntensive.Checked;
			// The index of the checked naming button becomes the enum value directly.
			for (int i = 0; i < rbNaming.Length; i++)
				if (rbNaming[i].Checked)
					batch.NamingType = (BatchProcessor.ENamingType)i;
			batch.NamingSuffix = txtSuffix.Text;
			batch.LdrSaveType = rbTiff.Checked ? EImageFormatType.Tiff : EImageFormatType.Jpeg;
			batch.JpegQuality = numJpegQuality.Value;
			// Handlers are attached to each new processor. OnClosed detaches them from the last
			// one only.
			batch.BatchProgressing += new QuarevelEvents.BatchProgressHandler(batch_BatchProgressing);
			batch.BatchProgressedGlobally += new QuarevelEvents.BatchProgressNumberHandler(batch_BatchProgressedGlobally);
			batch.BatchProgressedLocally += new QuarevelEvents.BatchProgressNumberHandler(batch_BatchProgressedLocally);
			batch.BatchFinished += new QuarevelEvents.BatchFinishedHandler(batch_BatchFinished);

			// The buttons are swapped before the run starts. batch_BatchFinished swaps them back.
			txtLog.Clear();
			btnStart.Enabled = false;
			btnStop.Enabled = true;
			batch.StartBatch();
		}

		/// <summary>
		/// The bar shows the sets done and the part of the current set
		/// </summary>
		private void ShowProgress()
		{
			// Whole sets done plus the finished fraction of the current set, capped at 1. Done 2
			// of 5 sets with 30 of 60 local steps gives 2.5, which scales to 1000 × 2.5 / 5 = 500.
			double done = globalValue + Math.Min(1.0, (double)localValue / Math.Max(1, localMax));
			progressBar.Value = Math.Max(0, Math.Min(1000, (int)(1000 * done / Math.Max(1, globalMax))));
		}
		#endregion

		#region Event handlers
		private void btnSource_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.SelectedPath = txtSource.Text;
			if (dialog.ShowDialog(this) != DialogResult.OK)
				return;
			txtSource.Text = dialog.SelectedPath;
			// A newly chosen folder is listed and split into sets at once.
			ListFiles();
		}

		private void btnDestination_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.SelectedPath = txtDestination.Text;
			if (dialog.ShowDialog(this) != DialogResult.OK)
				return;
			txtDestination.Text = dialog.SelectedPath;
			// Browsing for a folder also switches the output to that folder.
			rbDestination.Checked = true;
		}

		private void btnFindSets_Click(object sender, EventArgs e)
		{
			// Rereads the folder, so files added since are included and the current set mode and
			// count are applied.
			ListFiles();
		}

		/// <summary>
		/// Both tone mapping stages work on the HDR result: they are offered with Generate HDR only
		/// </summary>
		private void chkHdr_CheckedChanged(object sender, EventArgs e)
		{
			chkDetailsEnhancer.Enabled = chkToneCompressor.Enabled = chkHdr.Checked;
			if (!chkHdr.Checked)
				chkDetailsEnhancer.Checked = chkToneCompressor.Checked = false;
		}

		private void lstFiles_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Clearing the list in ListFiles sets the index to -1, which loads nothing.
			if (lstFiles.SelectedIndex >= 0)
				preview.LoadImage(files[lstFiles.SelectedIndex]);
		}

		private void btnStart_Click(object sender, EventArgs e)
		{
			try
			{
				StartBatch();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void btnStop_Click(object sender, EventArgs e)
		{
			// Only a stop is requested here. Start is enabled again when the processor raises
			// BatchFinished.
			batch.StopBatch();
		}

		/// <summary>
		/// The batch runs on its own thread: its events are shown on the window's thread
		/// </summary>
		private void batch_BatchProgressing(string progressMessage, ELoggingType messageType)
		{
			if (InvokeRequired)
			{
				// The same handler is queued with its arguments and runs again on the window's
				// thread, where InvokeRequired is false. BeginInvoke does not wait.
				BeginInvoke(new QuarevelEvents.BatchProgressHandler(batch_BatchProgressing), new object[] { progressMessage, messageType });
				return;
			}
			// Only Normal messages reach the log. The "\n" breaks become Environment.NewLine
			// because a multiline TextBox breaks lines only on that sequence.
			if (messageType == ELoggingType.Normal)
				txtLog.AppendText(progressMessage.Replace("\n", Environment.NewLine) + Environment.NewLine);
		}

		private void batch_BatchProgressedGlobally(int curVal, int maxVal)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new QuarevelEvents.BatchProgressNumberHandler(batch_BatchProgressedGlobally), new object[] { curVal, maxVal });
				return;
			}
			globalValue = curVal;
			globalMax = maxVal;
			// A new global step resets the local part, so the previous set's fraction is not
			// counted twice.
			localValue = 0;
			ShowProgress();
		}

		private void batch_BatchProgressedLocally(int curVal, int maxVal)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new QuarevelEvents.BatchProgressNumberHandler(batch_BatchProgressedLocally), new object[] { curVal, maxVal });
				return;
			}
			localValue = curVal;
			localMax = maxVal;
			ShowProgress();
		}

		private void batch_BatchFinished(bool cancelled)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new QuarevelEvents.BatchFinishedHandler(batch_BatchFinished), new object[] { cancelled });
				return;
			}
			// The cancelled flag is not read. A finished run and a stopped run restore the buttons
			// the same way.
			btnStart.Enabled = true;
			btnStop.Enabled = false;
		}

		/// <summary>
		/// Closing the window stops a running batch, which reports to it no more
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			// `batch` is null if Start was never pressed. The new delegates equal the attached
			// ones because they share target and method, so the -= calls remove those handlers.
			if (batch != null)
			{
				batch.BatchProgressing -= new QuarevelEvents.BatchProgressHandler(batch_BatchProgressing);
				batch.BatchProgressedGlobally -= new QuarevelEvents.BatchProgressNumberHandler(batch_BatchProgressedGlobally);
				batch.BatchProgressedLocally -= new QuarevelEvents.BatchProgressNumberHandler(batch_BatchProgressedLocally);
				batch.BatchFinished -= new QuarevelEvents.BatchFinishedHandler(batch_BatchFinished);
				batch.StopBatch();
			}
			base.OnClosed(e);
		}
		#endregion
	}
}
