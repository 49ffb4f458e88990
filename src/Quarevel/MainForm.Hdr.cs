/*
 * Builds the Generate HDR tool panel and runs the merge. The menu handler fills the panel from a
 * throwaway generator's defaults and keeps its controls in fields. The Generate button later reads
 * those fields into a second generator, which loads the files from GetHdrSourceFiles. Because the
 * fields are set only by the menu handler, the panel must be built before Generate can be clicked.
 * The same file list also decides, in UpdateMenus, whether the command is enabled (two files or
 * more).
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using AldeFen;
using AldeFen.Processing;
using Quarevel.Misc;
using ZaltaNix;

namespace Quarevel
{
	/// <summary>
	/// Process > Generate HDR: the options panel and the merge of the opened images.
	/// </summary>
	public partial class MainForm
	{
		#region Generate HDR
		/// <summary>
		/// These fields are assigned each time the panel is built and read back by
		/// btnHdrGenerate_Click.
		/// </summary>
		private KCheckBox chkHdrAlign, chkHdrCrop, chkHdrReduceNoise, chkHdrReduceCA;
		private KRadioButton rbHdrTranslation, rbHdrRotation;
		private KComboBox cbxHdrGhosting, cbxHdrGhostingDetection, cbxHdrCurve;
		private KButton btnHdrGenerate;

		/// <summary>
		/// The files of the sources (see OpenImages) that can be merged: those read from files, HDR
		/// images excepted.
		/// </summary>
		private string[] GetHdrSourceFiles()
		{
			ArrayList files = new ArrayList();
			// An image is skipped if it is a pure HDR image or if its file no longer exists on
			// disk, so the result may be empty or shorter than sourceImages.
			foreach (PhotoImage photo in sourceImages)
				if (!photo.IsPureHdr && File.Exists(photo.FileName))
					files.Add(photo.FileName);
			return (string[])files.ToArray(typeof(string));
		}

		private void menuProcessGenerateHdr_Click(object sender, EventArgs e)
		{
			// the options start from the generator's defaults
			HdrGenerator defaults = new HdrGenerator();
			Panel panel = new Panel();
			panel.Size = new Size(272, 300);
			// The layout is hand-placed. Check boxes sit at x 4, radio buttons are indented to x
			// 24, and rows step by about 22 pixels.
			chkHdrAlign = AddHdrCheckBox(panel, "Align source images", 0, defaults.AlignImages);
			rbHdrTranslation = AddHdrRadioButton(panel, "By correcting shifts", 22, defaults.AlignmentType == EAlignmentType.Translation);
			rbHdrRotation = AddHdrRadioButton(panel, "By correcting shifts and rotation", 44, defaults.AlignmentType == EAlignmentType.Rotation);
			chkHdrCrop = AddHdrCheckBox(panel, "Crop aligned images", 66, defaults.AlignmentCrop);
			cbxHdrGhosting = AddHdrComboBox(panel, "Ghosting", 96, new string[] { "None", "Moving objects", "Background movement" }, (int)defaults.GhostingType);
			cbxHdrGhostingDetection = AddHdrComboBox(panel, "Detection", 124, new string[] { "Normal", "High" }, (int)defaults.GhostingDetection - 1);
			chkHdrReduceNoise = AddHdrCheckBox(panel, "Reduce noise", 154, defaults.CurrentSettings.ReduceNoise);
			chkHdrReduceCA = AddHdrCheckBox(panel, "Reduce chromatic aberrations", 176, defaults.CurrentSettings.ReduceChromaticAberrations);
			cbxHdrCurve = AddHdrComboBox(panel, "Tone curve", 206, new string[] { "Of the color profile", "Recovered from the images", "Linear" }, (int)defaults.CurveType);
			btnHdrGenerate = new KButton();
			btnHdrGenerate.Text = "Generate";
			btnHdrGenerate.Bounds = new Rectangle(172, 244, 96, 26);
			btnHdrGenerate.Click += new EventHandler(btnHdrGenerate_Click);
			panel.Controls.Add(btnHdrGenerate);
			// The defaults are needed only to set the controls' initial state, so the generator is
			// disposed once they are copied.
			defaults.Dispose();
			ShowToolPanel("Generate HDR", panel);
		}

		private KCheckBox AddHdrCheckBox(Panel panel, string text, int top, bool isChecked)
		{
			KCheckBox box = new KCheckBox();
			box.Text = text;
			box.Bounds = new Rectangle(4, top, 264, 20);
			box.Checked = isChecked;
			panel.Controls.Add(box);
			return box;
		}

		private KRadioButton AddHdrRadioButton(Panel panel, string text, int top, bool isChecked)
		{
			KRadioButton button = new KRadioButton();
			button.Text = text;
			button.Bounds = new Rectangle(24, top, 244, 20);
			button.Checked = isChecked;
			panel.Controls.Add(button);
			return button;
		}

		private KComboBox AddHdrComboBox(Panel panel, string caption, int top, string[] items, int selected)
		{
			Label label = new Label();
			label.Text = caption;
			// The label is drawn 4 pixels below the combo's top so its text lines up with the
			// combo's text.
			label.Bounds = new Rectangle(4, top + 4, 80, 18);
			KComboBox combo = new KComboBox();
			combo.Bounds = new Rectangle(88, top, 180, 22);
			combo.Items.AddRange(items);
			combo.SelectedIndex = selected;
			panel.Controls.Add(label);
			panel.Controls.Add(combo);
			return combo;
		}

		/// <summary>
		/// Merges the opened images, loaded afresh from their files, with the panel's options;
		/// a set whose exposures are missing or the same is not merged.
		/// </summary>
		private void btnHdrGenerate_Click(object sender, EventArgs e)
		{
			HdrGenerator generator = new HdrGenerator();
			generator.LoadInputPhotos(GetHdrSourceFiles());
			EExposureInfo exposures = generator.ExifMissing();
			// Only Standard goes on. None reports missing exposures, and any other value reports
			// identical ones. In both cases the generator is disposed here.
			if (exposures != EExposureInfo.Standard)
			{
				MessageBox.Show(this, exposures == EExposureInfo.None ? LocalText.TextMsgHdrExposuresMissing : LocalText.TextMsgHdrExposuresSame,
					Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				generator.Dispose();
				return;
			}
			generator.AlignImages = chkHdrAlign.Checked;
			// If neither radio button is checked, Translation is used.
			generator.AlignmentType = rbHdrRotation.Checked ? EAlignmentType.Rotation : EAlignmentType.Translation;
			generator.AlignmentCrop = chkHdrCrop.Checked;
			generator.GhostingType = (EGhostingType)cbxHdrGhosting.SelectedIndex;
			generator.GhostingDetection = (EGhostingDetection)(cbxHdrGhostingDetection.SelectedIndex + 1);
			generator.CurrentSettings.ReduceNoise = chkHdrReduceNoise.Checked;
			generator.CurrentSettings.ReduceChromaticAberrations = chkHdrReduceCA.Checked;
			generator.CurveType = (ECurveType)cbxHdrCurve.SelectedIndex;
			// Processor_ProcessingDone shows the result or the error and then disposes the
			// generator.
			StartProcessor(generator);
		}
		#endregion
	}
}
