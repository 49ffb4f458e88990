using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using AldeFen;
using AldeFen.Processing;
using AldeFen.Processing.Settings;
using Quarevel.Misc;
using ZaltaNix;
using ZaltaNix.ToneMapping;

namespace Quarevel
{
	/// <summary>
	/// The main window's tone mapping: the panel of the method, its presets and settings, a
	/// preview tone mapped from a reduced copy of the HDR image, and the full-size process.
	/// </summary>
	public partial class MainForm
	{
		#region Private Members
		/// <summary>
		/// Longest side of the reduced copy that previews are tone mapped from.
		/// </summary>
		private const int ToneMappingPreviewSide = 800;

		private EToneMappingMethod toneMappingMethod = EToneMappingMethod.DetailsEnhancer;
		private PhotoImage toneMappingImage, toneMappingPreviewInput;
		private ToneMappingSettings toneMappingSettings;
		private ToneMapper toneMappingProcessor;
		private bool toneMappingControlsUpdating;

		private KRadioButton rbDetailsEnhancer, rbToneCompressor;
		private PresetControl toneMappingPresets;
		private KButton btnToneMappingUndo, btnToneMappingRedo, btnToneMappingProcess;
		private ToneCompressorControl toneCompressorControl;
		private LightSmoothingControl lightSmoothingControl;
		private KSlider sldStrength, sldSaturation, sldLuminosity, sldMicroContrast, sldMicroSmoothing, sldGamma, sldWhitePoint, sldBlackPoint;
		#endregion

		#region Panel
		/// <summary>
		/// Opens the tone mapping panel on the current HDR image, with a reduced copy of it for
		/// the previews.
		/// </summary>
		private void menuProcessToneMapping_Click(object sender, EventArgs e)
		{
			toneMappingImage = currentImage;
			toneMappingPreviewInput = new PhotoImage(currentImage);
			toneMappingPreviewInput.ImageBuffer = currentImage.ImageBuffer;
			if (currentImage.LongestSide > ToneMappingPreviewSide)
				toneMappingPreviewInput.Rescale(new Size(ToneMappingPreviewSide, ToneMappingPreviewSide));
			ShowToneMappingPanel();
		}

		/// <summary>
		/// Builds the panel of the chosen method: the method, the presets with undo and redo, the
		/// method's settings and the Process button; then shows the first preview.
		/// </summary>
		private void ShowToneMappingPanel()
		{
			bool details = (toneMappingMethod == EToneMappingMethod.DetailsEnhancer);
			Panel panel = new Panel();
			panel.BackColor = Color.Transparent;
			rbDetailsEnhancer = CreateMethodRadioButton(EToneMappingMethod.DetailsEnhancer, 0);
			rbToneCompressor = CreateMethodRadioButton(EToneMappingMethod.ToneCompressor, 136);
			panel.Controls.AddRange(new Control[] { rbDetailsEnhancer, rbToneCompressor });

			toneMappingPresets = new PresetControl(toneMappingMethod);
			toneMappingPresets.Location = new Point(0, 24);
			toneMappingPresets.SettingsChanged += new QuarevelEvents.SettingsChangedHandler(toneMappingPresets_SettingsChanged);
			toneMappingSettings = (ToneMappingSettings)toneMappingPresets.CurrentSetting.GetCopy();
			btnToneMappingUndo = CreateToneMappingButton("Undo", 0, toneMappingPresets.Bottom + 4, new EventHandler(btnToneMappingUndo_Click));
			btnToneMappingRedo = CreateToneMappingButton("Redo", 66, toneMappingPresets.Bottom + 4, new EventHandler(btnToneMappingRedo_Click));
			panel.Controls.AddRange(new Control[] { toneMappingPresets, btnToneMappingUndo, btnToneMappingRedo });

			int top = btnToneMappingUndo.Bottom + 6;
			if (details)
			{
				lightSmoothingControl = new LightSmoothingControl();
				lightSmoothingControl.Location = new Point(0, top);
				lightSmoothingControl.LightSmoothingChanged += new EventHandler(lightSmoothingControl_LightSmoothingChanged);
				lightSmoothingControl.SliderValueChanged += new KSlider.SliderValueHandler(toneMappingSlider_SliderValueChanged);
				panel.Controls.Add(lightSmoothingControl);
				top = lightSmoothingControl.Bottom + 4;
				sldStrength = CreateToneMappingSlider(panel, "Strength", 0f, 100f, ref top);
				sldSaturation = CreateToneMappingSlider(panel, "Color saturation", -10f, 10f, ref top);
				sldLuminosity = CreateToneMappingSlider(panel, "Luminosity", -10f, 10f, ref top);
				sldMicroContrast = CreateToneMappingSlider(panel, "Microcontrast", -10f, 10f, ref top);
				sldMicroSmoothing = CreateToneMappingSlider(panel, "Micro smoothing", 0f, 10f, ref top);
				sldGamma = CreateToneMappingSlider(panel, "Gamma", -10f, 10f, ref top);
				sldWhitePoint = CreateToneMappingSlider(panel, "White point", 0f, 100f, ref top);
				sldBlackPoint = CreateToneMappingSlider(panel, "Black point", 0f, 100f, ref top);
			}
			else
			{
				toneCompressorControl = new ToneCompressorControl(false);
				toneCompressorControl.Location = new Point(0, top);
				toneCompressorControl.ShowHistogram = true;
				toneCompressorControl.SettingsChanged += new QuarevelEvents.SettingsChangedHandler(toneCompressorControl_SettingsChanged);
				panel.Controls.Add(toneCompressorControl);
				top = toneCompressorControl.Bottom + 4;
			}
			btnToneMappingProcess = CreateToneMappingButton("Process", 0, top + 4, new EventHandler(btnToneMappingProcess_Click));
			panel.Controls.Add(btnToneMappingProcess);
			panel.Size = new Size(272, btnToneMappingProcess.Bottom + 4);
			ShowToolPanel("Tone Mapping", panel);
			SetToneMappingControls();
			RefreshToneMappingPreview();
		}

		private KRadioButton CreateMethodRadioButton(EToneMappingMethod method, int left)
		{
			KRadioButton radioButton = new KRadioButton();
			radioButton.Text = LocalText.GetMethodName(method);
			radioButton.Location = new Point(left, 0);
			radioButton.Size = new Size(130, 20);
			radioButton.Checked = (method == toneMappingMethod);
			radioButton.CheckedChanged += new EventHandler(rbToneMappingMethod_CheckedChanged);
			return radioButton;
		}

		private KButton CreateToneMappingButton(string text, int left, int top, EventHandler click)
		{
			KButton button = new KButton();
			button.Text = text;
			button.Location = new Point(left, top);
			button.Size = new Size(text.Length > 4 ? 80 : 60, 22);
			button.Click += click;
			return button;
		}

		/// <summary>
		/// A Details Enhancer slider with its name, placed at top, which then moves below it.
		/// </summary>
		private KSlider CreateToneMappingSlider(Panel panel, string text, float min, float max, ref int top)
		{
			KSlider slider = new KSlider();
			slider.Text = text;
			slider.ShowText = true;
			slider.MinValue = min;
			slider.MaxValue = max;
			slider.SmallValue = (max - min) / 200f;
			slider.BigValue = (max - min) / 20f;
			slider.LabelFunction = new KSlider.SliderLabelFunction(ToneMappingControl.GetFloatValue);
			slider.BackColor = Color.Transparent;
			slider.Location = new Point(0, top);
			slider.Size = new Size(260, 38);
			slider.SliderValueChanged += new KSlider.SliderValueHandler(toneMappingSlider_SliderValueChanged);
			panel.Controls.Add(slider);
			top = slider.Bottom + 2;
			return slider;
		}
		#endregion

		#region Settings
		/// <summary>
		/// Moves the controls to the working settings.
		/// </summary>
		private void SetToneMappingControls()
		{
			toneMappingControlsUpdating = true;
			ToneMappingSettings s = toneMappingSettings;
			if (toneCompressorControl != null)
				toneCompressorControl.CurrentSettings = s;
			if (toneMappingMethod == EToneMappingMethod.DetailsEnhancer)
			{
				lightSmoothingControl.IsPreset = s.IsSmoothingLight;
				lightSmoothingControl.LightSmoothing = s.LightSmoothing;
				lightSmoothingControl.SmoothingSlider.CurrentValue = s.Smoothing;
				sldStrength.CurrentValue = s.Strength;
				sldSaturation.CurrentValue = s.ColorSaturation;
				sldLuminosity.CurrentValue = s.Luminosity;
				sldMicroContrast.CurrentValue = s.MicroContrast;
				sldMicroSmoothing.CurrentValue = s.MicroSmoothing;
				sldGamma.CurrentValue = s.Gamma;
				sldWhitePoint.CurrentValue = s.WhitePoint * 20000f;
				sldBlackPoint.CurrentValue = s.BlackPoint * 20000f;
			}
			toneMappingControlsUpdating = false;
			btnToneMappingUndo.Enabled = toneMappingPresets.CanUndo;
			btnToneMappingRedo.Enabled = toneMappingPresets.CanRedo;
		}

		/// <summary>
		/// A setting changed by hand: the Details Enhancer controls are read into the working
		/// settings (the Tone Compressor panel writes them itself), which become a new step of
		/// the presets' undo list, and the preview is made again.
		/// </summary>
		private void ToneMappingSettingsChangedByHand()
		{
			if (toneMappingControlsUpdating)
				return;
			ToneMappingSettings s = toneMappingSettings;
			if (toneMappingMethod == EToneMappingMethod.DetailsEnhancer)
			{
				s.IsSmoothingLight = lightSmoothingControl.IsPreset;
				s.LightSmoothing = lightSmoothingControl.LightSmoothing;
				s.Smoothing = lightSmoothingControl.SmoothingSlider.CurrentValue;
				s.Strength = sldStrength.CurrentValue;
				s.ColorSaturation = sldSaturation.CurrentValue;
				s.Luminosity = sldLuminosity.CurrentValue;
				s.MicroContrast = sldMicroContrast.CurrentValue;
				s.MicroSmoothing = sldMicroSmoothing.CurrentValue;
				s.Gamma = sldGamma.CurrentValue;
				s.WhitePoint = sldWhitePoint.CurrentValue / 20000f;
				s.BlackPoint = sldBlackPoint.CurrentValue / 20000f;
			}
			toneMappingPresets.AddSettingsToList(s);
			btnToneMappingUndo.Enabled = toneMappingPresets.CanUndo;
			btnToneMappingRedo.Enabled = toneMappingPresets.CanRedo;
			RefreshToneMappingPreview();
		}

		/// <summary>
		/// A preset, the default or previous settings, undo or redo: the controls take a copy of
		/// the presets' current settings.
		/// </summary>
		private void toneMappingPresets_SettingsChanged(bool manual)
		{
			toneMappingSettings = (ToneMappingSettings)toneMappingPresets.CurrentSetting.GetCopy();
			SetToneMappingControls();
			RefreshToneMappingPreview();
		}

		private void toneCompressorControl_SettingsChanged(bool manual)
		{
			ToneMappingSettingsChangedByHand();
		}

		private void toneMappingSlider_SliderValueChanged(object sender, SliderArgs args)
		{
			ToneMappingSettingsChangedByHand();
		}

		private void lightSmoothingControl_LightSmoothingChanged(object sender, EventArgs e)
		{
			ToneMappingSettingsChangedByHand();
		}

		private void btnToneMappingUndo_Click(object sender, EventArgs e)
		{
			toneMappingPresets.Undo();
		}

		private void btnToneMappingRedo_Click(object sender, EventArgs e)
		{
			toneMappingPresets.Redo();
		}

		/// <summary>
		/// The panel is built anew for the other method, once the radio button's event is over.
		/// </summary>
		private void rbToneMappingMethod_CheckedChanged(object sender, EventArgs e)
		{
			EToneMappingMethod method = rbToneCompressor.Checked ? EToneMappingMethod.ToneCompressor : EToneMappingMethod.DetailsEnhancer;
			if (method == toneMappingMethod)
				return;
			toneMappingMethod = method;
			toneCompressorControl = null;
			BeginInvoke(new MethodInvoker(ShowToneMappingPanel));
		}
		#endregion

		#region Tone mapping
		/// <summary>
		/// A tone mapper of the HDR image with the working settings.
		/// </summary>
		private ToneMapper CreateToneMapper()
		{
			ToneMapper toneMapper = new ToneMapper(toneMappingMethod);
			foreach (DictionaryEntry entry in toneMappingSettings)
				toneMapper[(string)entry.Key] = entry.Value;
			toneMapper.InputPhoto = toneMappingImage;
			toneMapper.DisposeInput = false;
			toneMapper.ThreadOptimize = true;
			return toneMapper;
		}

		/// <summary>
		/// Tone maps the reduced copy and shows it in the view (the current image stays the
		/// HDR image); the Tone Compressor panel shows the histogram of the preview.
		/// </summary>
		private void RefreshToneMappingPreview()
		{
			ToneMapper toneMapper = CreateToneMapper();
			toneMapper.IsPreview = true;
			toneMapper.BasePreviewInputBuffer = toneMappingPreviewInput.ImageBuffer;
			toneMapper.BasePreviewWidth = toneMappingPreviewInput.Width;
			toneMapper.BasePreviewHeight = toneMappingPreviewInput.Height;
			Cursor = Cursors.WaitCursor;
			try
			{
				toneMapper.ExecuteProcess();
				PhotoImage preview = toneMapper.OutputPhoto;
				Size view = imageView.ClientSize;
				imageView.SetPhotoImage(preview, Math.Min(1.0f, Math.Min((float)(view.Width - 20) / preview.Width, (float)(view.Height - 20) / preview.Height)));
				if (toneCompressorControl != null)
					toneCompressorControl.Histogram.Values = toneMapper.Histogram;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Tone maps the full-size image (16-bit) on a worker thread; the settings are kept as
		/// the previous ones of the method.
		/// </summary>
		private void btnToneMappingProcess_Click(object sender, EventArgs e)
		{
			toneMappingSettings.SaveSticky();
			if (toneMappingImage.IsLargeFile)
			{
				ToneMapLargeFile(toneMappingImage, toneMappingSettings);
				return;
			}
			toneMappingProcessor = CreateToneMapper();
			toneMappingProcessor.ProgressMeter = ProgressNotifier.Instance;
			btnToneMappingProcess.Enabled = false;
			new Thread(new ThreadStart(RunToneMapping)).Start();
		}

		/// <summary>
		/// Runs on the worker thread: InvokeExecuteProcess returns once PostProcess (and with it
		/// the unregistered mark of the Details Enhancer) is done.
		/// </summary>
		private void RunToneMapping()
		{
			toneMappingProcessor.InvokeExecuteProcess();
			BeginInvoke(new MethodInvoker(ToneMappingDone));
		}

		/// <summary>
		/// The result becomes the current image, or the error is shown.
		/// </summary>
		private void ToneMappingDone()
		{
			ProgressNotifier.Instance.StopProgress();
			if (!btnToneMappingProcess.IsDisposed)
				btnToneMappingProcess.Enabled = true;
			if (toneMappingProcessor.LastException != null)
				MessageBox.Show(this, toneMappingProcessor.LastException.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			else
				ShowImage(toneMappingProcessor.OutputPhoto, true);
		}
		#endregion
	}
}
