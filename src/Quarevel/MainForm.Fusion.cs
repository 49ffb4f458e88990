using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using AldeFen;
using AldeFen.Processing;
using AldeFen.Processing.Settings;
using Quarevel.Misc;
using ZaltaNix;
using ZaltaNix.Blending;

namespace Quarevel
{
	/// <summary>
	/// The main window's exposure fusion: the panel of the method and its settings, a preview
	/// fused from reduced copies of the exposures, and the fusion at full size.
	/// </summary>
	public partial class MainForm
	{
		#region Private Members
		private static readonly EBlendingType[] FusionTypes = { EBlendingType.Average, EBlendingType.Auto, EBlendingType.Adjust, EBlendingType.Intensive, EBlendingType.TwoImages };
		private EBlendingType fusionType = RegistryAccess.BlendingType;
		private PhotoImage[] fusionSources, fusionPreviews;
		private PresetControl fusionPresets;
		private AdjustSlidersControl fusionAdjust;
		private IntensiveSlidersControl fusionIntensive;
		private TwoImagesControl fusionTwoImages;
		private KButton btnFusionProcess;
		private bool fusionSettingSliders;
		#endregion

		#region Exposure Fusion
		/// <summary>
		/// The sources (see OpenImages) read from files: the exposures that fusion takes.
		/// </summary>
		private PhotoImage[] FusionSourceImages
		{
			get
			{
				ArrayList sources = new ArrayList();
				foreach (PhotoImage photo in sourceImages)
					if (File.Exists(photo.FileName))
						sources.Add(photo);
				return (PhotoImage[])sources.ToArray(typeof(PhotoImage));
			}
		}

		/// <summary>
		/// Takes the exposures, makes their reduced copies for the preview and shows the panel.
		/// </summary>
		private void menuProcessExposureFusion_Click(object sender, EventArgs e)
		{
			fusionSources = FusionSourceImages;
			fusionPreviews = new PhotoImage[fusionSources.Length];
			Size view = imageView.ClientSize;
			float ratio = Math.Min(1.0f, Math.Min((float)(view.Width - 20) / fusionSources[0].Width, (float)(view.Height - 20) / fusionSources[0].Height));
			for (int i = 0; i < fusionSources.Length; i++)
			{
				PhotoImage source = fusionSources[i];
				PhotoImage preview = new PhotoImage(source);
				preview.FileName = source.FileName;
				preview.ImageBuffer = source.ImageBuffer;
				preview.ResizeQuickly(new Size(Math.Max(1, (int)(source.Width * ratio)), Math.Max(1, (int)(source.Height * ratio))));
				fusionPreviews[i] = preview;
			}
			ShowFusionPanel();
		}

		/// <summary>
		/// Shows the method, the presets and settings of the method, and the Process button.
		/// </summary>
		private void ShowFusionPanel()
		{
			Panel panel = new Panel();
			panel.BackColor = Color.Transparent;
			int top = 0;
			foreach (EBlendingType type in FusionTypes)
			{
				KRadioButton radioButton = new KRadioButton();
				radioButton.Text = LocalText.GetMethodName(type);
				radioButton.Tag = type;
				radioButton.Location = new Point(8, top);
				radioButton.Size = new Size(200, 20);
				radioButton.Checked = (type == fusionType);
				radioButton.CheckedChanged += new EventHandler(rbFusionMethod_CheckedChanged);
				panel.Controls.Add(radioButton);
				top += 22;
			}

			fusionPresets = null;
			fusionAdjust = null;
			fusionIntensive = null;
			fusionTwoImages = null;
			Control settingsControl = null;
			if (fusionType == EBlendingType.Adjust || fusionType == EBlendingType.Intensive)
			{
				fusionPresets = new PresetControl(EToneMappingMethod.Unknown);
				fusionPresets.BlendingType = fusionType;
				fusionPresets.Location = new Point(0, top + 4);
				fusionPresets.SettingsChanged += new QuarevelEvents.SettingsChangedHandler(fusionPresets_SettingsChanged);
				panel.Controls.Add(fusionPresets);
				top = fusionPresets.Bottom;
			}
			if (fusionType == EBlendingType.Adjust)
			{
				fusionAdjust = new AdjustSlidersControl();
				fusionAdjust.SettingsChanged += new QuarevelEvents.SettingsChangedHandler(fusionSliders_SettingsChanged);
				settingsControl = fusionAdjust;
			}
			else if (fusionType == EBlendingType.Intensive)
			{
				fusionIntensive = new IntensiveSlidersControl();
				fusionIntensive.SettingsChanged += new QuarevelEvents.SettingsChangedHandler(fusionSliders_SettingsChanged);
				settingsControl = fusionIntensive;
			}
			else if (fusionType == EBlendingType.TwoImages)
			{
				fusionTwoImages = new TwoImagesControl(fusionSources);
				fusionTwoImages.Images = fusionSources;
				fusionTwoImages.SelectionChanged += new EventHandler(fusionTwoImages_SelectionChanged);
				settingsControl = fusionTwoImages;
			}
			if (settingsControl != null)
			{
				settingsControl.Location = new Point(0, top + 4);
				panel.Controls.Add(settingsControl);
				top = settingsControl.Bottom;
			}
			if (fusionPresets != null)
				SetFusionSliders((BlendingSettings)fusionPresets.CurrentSetting);

			btnFusionProcess = new KButton();
			btnFusionProcess.Text = "Process";
			btnFusionProcess.Location = new Point(0, top + 8);
			btnFusionProcess.Size = new Size(80, 24);
			btnFusionProcess.Click += new EventHandler(btnFusionProcess_Click);
			panel.Controls.Add(btnFusionProcess);
			panel.Size = new Size(272, btnFusionProcess.Bottom + 4);
			ShowToolPanel("Exposure Fusion", panel);
			ShowFusionPreview();
		}

		/// <summary>
		/// The settings the panel shows, for the method chosen.
		/// </summary>
		private BlendingSettings GetFusionSettings()
		{
			BlendingSettings settings = new BlendingSettings(fusionType);
			if (fusionAdjust != null)
			{
				settings.SetParams(new object[] { fusionAdjust.Accentuation, fusionAdjust.BlendingPoint, fusionAdjust.Shadows,
					fusionAdjust.ColorSaturation, fusionAdjust.WhiteClip, fusionAdjust.BlackClip, fusionAdjust.Midtone });
				settings.Is360 = fusionAdjust.Is360;
			}
			else if (fusionIntensive != null)
			{
				settings.IntensiveStrength = fusionIntensive.Strength;
				settings.IntensiveColorSaturation = fusionIntensive.ColorSaturation;
				settings.IntensiveRadius = fusionIntensive.Radius;
			}
			else if (fusionTwoImages != null)
			{
				settings.TwoImagesIndexImage1 = fusionTwoImages.GetIndexImage1();
				settings.TwoImagesIndexImage2 = fusionTwoImages.GetIndexImage2();
			}
			return settings;
		}

		/// <summary>
		/// Shows the settings of a preset on the sliders.
		/// </summary>
		private void SetFusionSliders(BlendingSettings settings)
		{
			fusionSettingSliders = true;
			if (fusionAdjust != null)
			{
				float[] prms = settings.GetParams();
				fusionAdjust.Accentuation = prms[0];
				fusionAdjust.BlendingPoint = prms[1];
				fusionAdjust.Shadows = prms[2];
				fusionAdjust.ColorSaturation = prms[3];
				fusionAdjust.WhiteClip = prms[4];
				fusionAdjust.BlackClip = prms[5];
				fusionAdjust.Midtone = prms[6];
				fusionAdjust.Is360 = settings.Is360;
			}
			else
			{
				fusionIntensive.Strength = settings.IntensiveStrength;
				fusionIntensive.ColorSaturation = settings.IntensiveColorSaturation;
				fusionIntensive.Radius = settings.IntensiveRadius;
			}
			fusionSettingSliders = false;
		}

		/// <summary>
		/// A blender of the panel's method and settings on the given exposures.
		/// </summary>
		private Blender CreateBlender(PhotoImage[] inputs)
		{
			Blender blender = new Blender(fusionType);
			foreach (DictionaryEntry entry in GetFusionSettings())
				blender[(string)entry.Key] = entry.Value;
			blender.InputPhotos = inputs;
			return blender;
		}

		/// <summary>
		/// Fuses the reduced copies and shows the result in the image view, without making it an
		/// opened image.
		/// </summary>
		private void ShowFusionPreview()
		{
			Blender blender = CreateBlender(fusionPreviews);
			blender.IsPreview = true;
			blender.PreviewToSourceRatio = (float)fusionPreviews[0].Width / fusionSources[0].Width;
			blender.DisposeInput = false;
			Cursor = Cursors.WaitCursor;
			try
			{
				blender.ExecuteProcess();
				imageView.SetPhotoImage(blender.OutputPhoto, 1.0f);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				blender.Dispose();
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Fuses the exposures at full size on a thread; each is given fresh, so the blender loads it.
		/// </summary>
		private void btnFusionProcess_Click(object sender, EventArgs e)
		{
			PhotoImage[] inputs = new PhotoImage[fusionSources.Length];
			for (int i = 0; i < inputs.Length; i++)
				inputs[i] = new PhotoImage(fusionSources[i].FileName, false);
			Blender blender = CreateBlender(inputs);
			StartProcessor(blender);
		}

		private void rbFusionMethod_CheckedChanged(object sender, EventArgs e)
		{
			KRadioButton radioButton = (KRadioButton)sender;
			if (!radioButton.Checked || (EBlendingType)radioButton.Tag == fusionType)
				return;
			fusionType = (EBlendingType)radioButton.Tag;
			// The panel holding the button is replaced once its event is over.
			BeginInvoke(new MethodInvoker(ShowFusionPanel));
		}

		private void fusionPresets_SettingsChanged(bool manual)
		{
			SetFusionSliders((BlendingSettings)fusionPresets.CurrentSetting);
			ShowFusionPreview();
		}

		/// <summary>
		/// A slider moved by hand: the settings become the preset control's custom ones.
		/// </summary>
		private void fusionSliders_SettingsChanged(bool manual)
		{
			if (fusionSettingSliders)
				return;
			fusionPresets.AddSettingsToList(GetFusionSettings());
			ShowFusionPreview();
		}

		private void fusionTwoImages_SelectionChanged(object sender, EventArgs e)
		{
			ShowFusionPreview();
		}
		#endregion
	}
}
