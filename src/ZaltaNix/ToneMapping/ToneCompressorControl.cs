/*
 * Tone-compressor panel that keeps one ToneMappingSettings object and seven sliders in step. The
 * constructor builds the layout, fills the settings with sticky or default values, copies them
 * into the sliders, then hooks every slider to the shared SlidersValueChanged handler and sets the
 * label formatters. SetSliderValues copies settings into sliders and SetSettingsValue copies them
 * back. Brightness, compression, contrast, temperature and saturation pass through unchanged,
 * while white and black points go through a scaled integer mapping. Tooltip text is applied on
 * load rather than at construction.
 */
#region Using Directives

using System;
using Quarevel.Misc;
using AldeFen;
using AldeFen.Processing.Settings;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

#endregion

namespace ZaltaNix.ToneMapping
{
	/// <summary>
	/// The seven settings this control edits are those read and written in SetSliderValues and
	/// SetSettingsValue, so a new slider needs a line in both.
	/// </summary>
	public class ToneCompressorControl : ToneMappingControl
	{
		#region Private data

		/// <summary>
		/// Rounded panel that holds histogramControlTC; its Visible flag is what ShowHistogram
		/// reports.
		/// </summary>
		private RoundedPanel panelHistogramTC;
		private HistogramControl histogramControlTC;
		/// <summary>
		/// Holds the saturation, temperature, black point and white point sliders.
		/// </summary>
		private System.Windows.Forms.Panel panelTabTC;
		/// <summary>
		/// White and black point sliders run from 0 to 100 in steps of 1, unlike the -10 to 10
		/// range of the others.
		/// </summary>
		private KSlider sldWhitePointTC;
		private KSlider sldBlackPointTC;
		private KSlider sldTemperatureTC;
		private KSlider sldSaturationTC;
		/// <summary>
		/// Holds the brightness, tonal range and contrast sliders.
		/// </summary>
		private System.Windows.Forms.Panel panelMainTC;
		private KSlider sldContrastTC;
		private KSlider sldBrightnessTC;
		private KSlider sldTonalRangeTC;
		#endregion

		#region Public Properties

		/// <summary>
		/// Hidden keeps the designer from writing this property into InitializeComponent, which
		/// already creates histogramControlTC itself.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override HistogramControl Histogram
		{
			get { return this.histogramControlTC; }
			set { this.histogramControlTC = value; }
		}

		public override bool ShowHistogram
		{
			get{return this.panelHistogramTC.Visible;}
			// The setter goes through the base class, while the getter reads the panel directly.
			set{base.ShowHistogram = value;}
		}

		/// <summary>
		/// This is fixed to ToneCompressor to match the settings object built in the constructor.
		/// </summary>
		public override EToneMappingMethod Method
		{
			// There is no setter, so this control cannot report any other method.
			get{return EToneMappingMethod.ToneCompressor;}
		}

		#endregion

        /// <summary>
        /// The designer and plain callers get factory default settings through this path.
        /// </summary>
        public ToneCompressorControl() : this(false)
        {
        }

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ToneCompressorControl(bool hasStickySettings)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            // If construction fails, the exception is swallowed only inside the designer, so the
            // form can still be drawn there. At run time it is rethrown.
            try
            {
                // The base class works with panelHistogram, so it is pointed at this control's own
                // histogram panel. ShowHistogram reads the visibility of this same panel.
                panelHistogram = panelHistogramTC;

                // The style has to be set first, because Windows Forms rejects a transparent
                // BackColor on a control that lacks SupportsTransparentBackColor.
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                this.BackColor = Color.Transparent;
                settings = new ToneMappingSettings(EToneMappingMethod.ToneCompressor);
                // Sticky settings start from the remembered values, while the default path starts
                // from factory values. Either way the settings are filled before SetSliderValues
                // reads them.
                if (hasStickySettings)
                {
                    settings.SetSticky();
                }
                else
                {
                    settings.SetDefault();
                }

                // The sliders are loaded before any handler is attached, so filling them here
                // never raises SlidersValueChanged for the initial values.
                SetSliderValues();
                // All seven sliders share one handler, so moving any of them takes the same path.
                this.sldBrightnessTC.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
                this.sldTonalRangeTC.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
                this.sldContrastTC.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
                this.sldWhitePointTC.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
                this.sldBlackPointTC.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
                this.sldTemperatureTC.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);
                this.sldSaturationTC.SliderValueChanged += new KSlider.SliderValueHandler(SlidersValueChanged);

                // Put formatting text functions here, so that it is more efficient
                this.sldWhitePointTC.LabelFunction = ToneMappingControl.GetClippedValue;
                // White and black points are shown through the clipped-value formatter, while the
                // other five sliders use the plain float formatter.
                this.sldBlackPointTC.LabelFunction = ToneMappingControl.GetClippedValue;
                // One delegate instance is built once and shared by the five plain sliders.
                KSlider.SliderLabelFunction normalFScaleFunc = ToneMappingControl.GetFloatValue;
                this.sldBrightnessTC.LabelFunction = normalFScaleFunc;
                this.sldContrastTC.LabelFunction = normalFScaleFunc;
                this.sldSaturationTC.LabelFunction = normalFScaleFunc;
                this.sldTemperatureTC.LabelFunction = normalFScaleFunc;
                this.sldTonalRangeTC.LabelFunction = normalFScaleFunc;

            }
            catch (Exception e)
            {
                if (!InDesignMode)
                    throw e;
            }
		}

        private void SetToolTips()
        {
            // The ToolTip comes from the base class and is shared, and SetToolTip replaces any
            // earlier text for a control, so repeated loads do not stack tips.
            ToolTip tt = ToneMappingControl.ToolTipInstance;
            tt.SetToolTip(this.sldTemperatureTC, LocalText.TooltipSldColorTemp);
            tt.SetToolTip(this.sldSaturationTC, LocalText.TextHlpTmSat);
            tt.SetToolTip(this.sldWhitePointTC, LocalText.TooltipWhitePoint);
            tt.SetToolTip(this.sldBlackPointTC, LocalText.TooltipBlackPoint);
            tt.SetToolTip(this.sldBrightnessTC, LocalText.TextTooltipToneCompressorSldBrightness);
            tt.SetToolTip(this.sldTonalRangeTC, LocalText.TextTooltipToneCompressorSldTonalRange);
            tt.SetToolTip(this.sldContrastTC, LocalText.TextTooltipToneCompressorSldContrastAdaptation);
        }

        protected override void OnLoad(EventArgs e)
        {
            // The base load logic runs before the tooltip text is applied.
            base.OnLoad(e);

            // Have to set the tool tips in OnLoad, to make sure that all them languages are updated
            // (Which might have been done anywhere between instantiation and the OnLoad call)
            SetToolTips();
        }

		/// <summary>
		/// This copies the settings into all seven sliders. Brightness, compression, contrast,
		/// temperature and saturation are passed through unchanged on the -10 to 10 slider scale.
		/// </summary>
		public override void SetSliderValues()
		{
			// These three are plain float copies, so a stored value shows up unchanged on the -10
			// to 10 scale.
			sldBrightnessTC.CurrentValue = settings.Brightness;
			sldTonalRangeTC.CurrentValue = settings.Compression;
			sldContrastTC.CurrentValue = settings.Contrast;
            // White and black points are stored as floats but the slider mapping works on
            // integers, so the value is scaled by 20000 and truncated before ParamToSlider.
            // Example: a white point of 0.0005 becomes the integer 10. Any fraction below 1/20000
            // is lost in the cast.
            sldWhitePointTC.CurrentValue = CurrentSettings.ParamToSlider((int)(CurrentSettings.WhitePoint * 20000.0f), 1d);
            sldBlackPointTC.CurrentValue = CurrentSettings.ParamToSlider((int)(CurrentSettings.BlackPoint * 20000.0f), 1d);
			// Temperature and saturation are copied the same way as brightness.
			sldTemperatureTC.CurrentValue = settings.Temperature;
			sldSaturationTC.CurrentValue = settings.ColorSaturation;
		}

        /// <summary>
        /// This writes the slider positions back into the settings. It is the reverse of
        /// SetSliderValues.
        /// </summary>
        protected override void SetSettingsValue()
        {
            // Brightness, compression and contrast take the slider floats as they are.
            settings.Brightness = sldBrightnessTC.CurrentValue;
            settings.Compression = sldTonalRangeTC.CurrentValue;
            settings.Contrast = sldContrastTC.CurrentValue;
            // This reverses the scaling in SetSliderValues: the slider value is mapped back to an
            // integer parameter and divided by 20000. Both methods must use the same factor,
            // otherwise each round trip through the sliders would shift the stored point.
            settings.WhitePoint = (float)settings.SliderToParam((int)sldWhitePointTC.CurrentValue, 1d) / 20000.0f;
            // The cast drops any fraction of the slider position before SliderToParam runs, so a
            // slider value of 37.6 is mapped as 37.
            settings.BlackPoint = (float)settings.SliderToParam((int)sldBlackPointTC.CurrentValue, 1d) / 20000.0f;
            // Temperature and saturation come back as plain floats, mirroring SetSliderValues.
            settings.Temperature = sldTemperatureTC.CurrentValue;
            settings.ColorSaturation = sldSaturationTC.CurrentValue;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // InitializeComponent never assigns components, so it stays null and this check
                // skips the call.
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            // The base dispose runs in both cases, whatever the value of disposing.
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ToneCompressorControl));
            this.panelHistogramTC = new ZaltaNix.RoundedPanel();
            this.histogramControlTC = new ZaltaNix.HistogramControl();
            this.panelTabTC = new System.Windows.Forms.Panel();
            this.sldSaturationTC = new ZaltaNix.KSlider();
            this.sldTemperatureTC = new ZaltaNix.KSlider();
            this.sldBlackPointTC = new ZaltaNix.KSlider();
            this.sldWhitePointTC = new ZaltaNix.KSlider();
            this.panelMainTC = new System.Windows.Forms.Panel();
            this.sldBrightnessTC = new ZaltaNix.KSlider();
            this.sldTonalRangeTC = new ZaltaNix.KSlider();
            this.sldContrastTC = new ZaltaNix.KSlider();
            this.panelHistogramTC.SuspendLayout();
            this.panelTabTC.SuspendLayout();
            this.panelMainTC.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelHistogramTC
            // 
            this.panelHistogramTC.AccessibleDescription = resources.GetString("panelHistogramTC.AccessibleDescription");
            this.panelHistogramTC.AccessibleName = resources.GetString("panelHistogramTC.AccessibleName");
            this.panelHistogramTC.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelHistogramTC.Anchor")));
            this.panelHistogramTC.AutoScroll = ((bool)(resources.GetObject("panelHistogramTC.AutoScroll")));
            this.panelHistogramTC.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelHistogramTC.AutoScrollMargin")));
            this.panelHistogramTC.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelHistogramTC.AutoScrollMinSize")));
            this.panelHistogramTC.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(190)), ((System.Byte)(190)), ((System.Byte)(190)));
            this.panelHistogramTC.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelHistogramTC.BackgroundImage")));
            this.panelHistogramTC.Controls.Add(this.histogramControlTC);
            this.panelHistogramTC.ControlType = Quarevel.Misc.ECustomControlType.Normal;
            this.panelHistogramTC.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelHistogramTC.Dock")));
            this.panelHistogramTC.Enabled = ((bool)(resources.GetObject("panelHistogramTC.Enabled")));
            this.panelHistogramTC.Font = ((System.Drawing.Font)(resources.GetObject("panelHistogramTC.Font")));
            this.panelHistogramTC.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelHistogramTC.ImeMode")));
            this.panelHistogramTC.Location = ((System.Drawing.Point)(resources.GetObject("panelHistogramTC.Location")));
            this.panelHistogramTC.Name = "panelHistogramTC";
            this.panelHistogramTC.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelHistogramTC.RightToLeft")));
            this.panelHistogramTC.Size = ((System.Drawing.Size)(resources.GetObject("panelHistogramTC.Size")));
            this.panelHistogramTC.TabIndex = ((int)(resources.GetObject("panelHistogramTC.TabIndex")));
            this.panelHistogramTC.Text = resources.GetString("panelHistogramTC.Text");
            this.panelHistogramTC.Visible = ((bool)(resources.GetObject("panelHistogramTC.Visible")));
            // 
            // histogramControlTC
            // 
            this.histogramControlTC.AccessibleDescription = resources.GetString("histogramControlTC.AccessibleDescription");
            this.histogramControlTC.AccessibleName = resources.GetString("histogramControlTC.AccessibleName");
            this.histogramControlTC.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("histogramControlTC.Anchor")));
            this.histogramControlTC.BackColor = System.Drawing.Color.Transparent;
            this.histogramControlTC.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("histogramControlTC.BackgroundImage")));
            this.histogramControlTC.Border = 0;
            this.histogramControlTC.BorderColor = System.Drawing.Color.Yellow;
            this.histogramControlTC.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("histogramControlTC.Dock")));
            this.histogramControlTC.Enabled = ((bool)(resources.GetObject("histogramControlTC.Enabled")));
            this.histogramControlTC.Font = ((System.Drawing.Font)(resources.GetObject("histogramControlTC.Font")));
            this.histogramControlTC.ImageSize = new System.Drawing.Size(0, 0);
            this.histogramControlTC.ImageValues = null;
            this.histogramControlTC.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("histogramControlTC.ImeMode")));
            this.histogramControlTC.Location = ((System.Drawing.Point)(resources.GetObject("histogramControlTC.Location")));
            this.histogramControlTC.Name = "histogramControlTC";
            this.histogramControlTC.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("histogramControlTC.RightToLeft")));
            this.histogramControlTC.Size = ((System.Drawing.Size)(resources.GetObject("histogramControlTC.Size")));
            this.histogramControlTC.TabIndex = ((int)(resources.GetObject("histogramControlTC.TabIndex")));
            this.histogramControlTC.Text = resources.GetString("histogramControlTC.Text");
            this.histogramControlTC.Values = null;
            this.histogramControlTC.ValuesLimit = 256;
            this.histogramControlTC.Visible = ((bool)(resources.GetObject("histogramControlTC.Visible")));
            // 
            // panelTabTC
            // 
            this.panelTabTC.AccessibleDescription = resources.GetString("panelTabTC.AccessibleDescription");
            this.panelTabTC.AccessibleName = resources.GetString("panelTabTC.AccessibleName");
            this.panelTabTC.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelTabTC.Anchor")));
            this.panelTabTC.AutoScroll = ((bool)(resources.GetObject("panelTabTC.AutoScroll")));
            this.panelTabTC.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelTabTC.AutoScrollMargin")));
            this.panelTabTC.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelTabTC.AutoScrollMinSize")));
            this.panelTabTC.BackColor = System.Drawing.Color.Transparent;
            this.panelTabTC.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelTabTC.BackgroundImage")));
            this.panelTabTC.Controls.Add(this.sldSaturationTC);
            this.panelTabTC.Controls.Add(this.sldTemperatureTC);
            this.panelTabTC.Controls.Add(this.sldBlackPointTC);
            this.panelTabTC.Controls.Add(this.sldWhitePointTC);
            this.panelTabTC.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelTabTC.Dock")));
            this.panelTabTC.Enabled = ((bool)(resources.GetObject("panelTabTC.Enabled")));
            this.panelTabTC.Font = ((System.Drawing.Font)(resources.GetObject("panelTabTC.Font")));
            this.panelTabTC.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelTabTC.ImeMode")));
            this.panelTabTC.Location = ((System.Drawing.Point)(resources.GetObject("panelTabTC.Location")));
            this.panelTabTC.Name = "panelTabTC";
            this.panelTabTC.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelTabTC.RightToLeft")));
            this.panelTabTC.Size = ((System.Drawing.Size)(resources.GetObject("panelTabTC.Size")));
            this.panelTabTC.TabIndex = ((int)(resources.GetObject("panelTabTC.TabIndex")));
            this.panelTabTC.Text = resources.GetString("panelTabTC.Text");
            this.panelTabTC.Visible = ((bool)(resources.GetObject("panelTabTC.Visible")));
            // 
            // sldSaturationTC
            // 
            this.sldSaturationTC.AccessibleDescription = resources.GetString("sldSaturationTC.AccessibleDescription");
            this.sldSaturationTC.AccessibleName = resources.GetString("sldSaturationTC.AccessibleName");
            this.sldSaturationTC.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldSaturationTC.Anchor")));
            this.sldSaturationTC.BackColor = System.Drawing.Color.Transparent;
            this.sldSaturationTC.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldSaturationTC.BackgroundImage")));
            this.sldSaturationTC.BigValue = 5F;
            this.sldSaturationTC.CurrentValue = 0F;
            this.sldSaturationTC.DisableForSmoothing = true;
            this.sldSaturationTC.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldSaturationTC.Dock")));
            this.sldSaturationTC.Enabled = ((bool)(resources.GetObject("sldSaturationTC.Enabled")));
            this.sldSaturationTC.Font = ((System.Drawing.Font)(resources.GetObject("sldSaturationTC.Font")));
            this.sldSaturationTC.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldSaturationTC.ImeMode")));
            this.sldSaturationTC.Location = ((System.Drawing.Point)(resources.GetObject("sldSaturationTC.Location")));
            this.sldSaturationTC.MaxValue = 10F;
            this.sldSaturationTC.MinValue = -10F;
            this.sldSaturationTC.Name = "sldSaturationTC";
            this.sldSaturationTC.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldSaturationTC.RightToLeft")));
            this.sldSaturationTC.ShowScale = false;
            this.sldSaturationTC.ShowText = true;
            this.sldSaturationTC.Size = ((System.Drawing.Size)(resources.GetObject("sldSaturationTC.Size")));
            this.sldSaturationTC.SmallValue = 0.1F;
            this.sldSaturationTC.TabIndex = ((int)(resources.GetObject("sldSaturationTC.TabIndex")));
            this.sldSaturationTC.Text = resources.GetString("sldSaturationTC.Text");
            this.sldSaturationTC.TextHeight = 12;
            this.sldSaturationTC.Visible = ((bool)(resources.GetObject("sldSaturationTC.Visible")));
            // 
            // sldTemperatureTC
            // 
            this.sldTemperatureTC.AccessibleDescription = resources.GetString("sldTemperatureTC.AccessibleDescription");
            this.sldTemperatureTC.AccessibleName = resources.GetString("sldTemperatureTC.AccessibleName");
            this.sldTemperatureTC.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldTemperatureTC.Anchor")));
            this.sldTemperatureTC.BackColor = System.Drawing.Color.Transparent;
            this.sldTemperatureTC.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldTemperatureTC.BackgroundImage")));
            this.sldTemperatureTC.BigValue = 5F;
            this.sldTemperatureTC.CurrentValue = 0F;
            this.sldTemperatureTC.DisableForSmoothing = true;
            this.sldTemperatureTC.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldTemperatureTC.Dock")));
            this.sldTemperatureTC.Enabled = ((bool)(resources.GetObject("sldTemperatureTC.Enabled")));
            this.sldTemperatureTC.Font = ((System.Drawing.Font)(resources.GetObject("sldTemperatureTC.Font")));
            this.sldTemperatureTC.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldTemperatureTC.ImeMode")));
            this.sldTemperatureTC.Location = ((System.Drawing.Point)(resources.GetObject("sldTemperatureTC.Location")));
            this.sldTemperatureTC.MaxValue = 10F;
            this.sldTemperatureTC.MinValue = -10F;
            this.sldTemperatureTC.Name = "sldTemperatureTC";
            this.sldTemperatureTC.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldTemperatureTC.RightToLeft")));
            this.sldTemperatureTC.ShowScale = false;
            this.sldTemperatureTC.ShowText = true;
            this.sldTemperatureTC.Size = ((System.Drawing.Size)(resources.GetObject("sldTemperatureTC.Size")));
            this.sldTemperatureTC.SmallValue = 0.1F;
            this.sldTemperatureTC.TabIndex = ((int)(resources.GetObject("sldTemperatureTC.TabIndex")));
            this.sldTemperatureTC.Text = resources.GetString("sldTemperatureTC.Text");
            this.sldTemperatureTC.TextHeight = 12;
            this.sldTemperatureTC.Visible = ((bool)(resources.GetObject("sldTemperatureTC.Visible")));
            // 
            // sldBlackPointTC
            // 
            this.sldBlackPointTC.AccessibleDescription = resources.GetString("sldBlackPointTC.AccessibleDescription");
            this.sldBlackPointTC.AccessibleName = resources.GetString("sldBlackPointTC.AccessibleName");
            this.sldBlackPointTC.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldBlackPointTC.Anchor")));
            this.sldBlackPointTC.BackColor = System.Drawing.Color.Transparent;
            this.sldBlackPointTC.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldBlackPointTC.BackgroundImage")));
            this.sldBlackPointTC.BigValue = 10F;
            this.sldBlackPointTC.CurrentValue = 0F;
            this.sldBlackPointTC.DisableForSmoothing = true;
            this.sldBlackPointTC.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldBlackPointTC.Dock")));
            this.sldBlackPointTC.Enabled = ((bool)(resources.GetObject("sldBlackPointTC.Enabled")));
            this.sldBlackPointTC.Font = ((System.Drawing.Font)(resources.GetObject("sldBlackPointTC.Font")));
            this.sldBlackPointTC.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldBlackPointTC.ImeMode")));
            this.sldBlackPointTC.Location = ((System.Drawing.Point)(resources.GetObject("sldBlackPointTC.Location")));
            this.sldBlackPointTC.MaxValue = 100F;
            this.sldBlackPointTC.MinValue = 0F;
            this.sldBlackPointTC.Name = "sldBlackPointTC";
            this.sldBlackPointTC.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldBlackPointTC.RightToLeft")));
            this.sldBlackPointTC.ShowScale = false;
            this.sldBlackPointTC.ShowText = true;
            this.sldBlackPointTC.Size = ((System.Drawing.Size)(resources.GetObject("sldBlackPointTC.Size")));
            this.sldBlackPointTC.SmallValue = 1F;
            this.sldBlackPointTC.TabIndex = ((int)(resources.GetObject("sldBlackPointTC.TabIndex")));
            this.sldBlackPointTC.Text = resources.GetString("sldBlackPointTC.Text");
            this.sldBlackPointTC.TextHeight = 12;
            this.sldBlackPointTC.Visible = ((bool)(resources.GetObject("sldBlackPointTC.Visible")));
            // 
            // sldWhitePointTC
            // 
            this.sldWhitePointTC.AccessibleDescription = resources.GetString("sldWhitePointTC.AccessibleDescription");
            this.sldWhitePointTC.AccessibleName = resources.GetString("sldWhitePointTC.AccessibleName");
            this.sldWhitePointTC.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldWhitePointTC.Anchor")));
            this.sldWhitePointTC.BackColor = System.Drawing.Color.Transparent;
            this.sldWhitePointTC.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldWhitePointTC.BackgroundImage")));
            this.sldWhitePointTC.BigValue = 10F;
            this.sldWhitePointTC.CurrentValue = 0F;
            this.sldWhitePointTC.DisableForSmoothing = true;
            this.sldWhitePointTC.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldWhitePointTC.Dock")));
            this.sldWhitePointTC.Enabled = ((bool)(resources.GetObject("sldWhitePointTC.Enabled")));
            this.sldWhitePointTC.Font = ((System.Drawing.Font)(resources.GetObject("sldWhitePointTC.Font")));
            this.sldWhitePointTC.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldWhitePointTC.ImeMode")));
            this.sldWhitePointTC.Location = ((System.Drawing.Point)(resources.GetObject("sldWhitePointTC.Location")));
            this.sldWhitePointTC.MaxValue = 100F;
            this.sldWhitePointTC.MinValue = 0F;
            this.sldWhitePointTC.Name = "sldWhitePointTC";
            this.sldWhitePointTC.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldWhitePointTC.RightToLeft")));
            this.sldWhitePointTC.ShowScale = false;
            this.sldWhitePointTC.ShowText = true;
            this.sldWhitePointTC.Size = ((System.Drawing.Size)(resources.GetObject("sldWhitePointTC.Size")));
            this.sldWhitePointTC.SmallValue = 1F;
            this.sldWhitePointTC.TabIndex = ((int)(resources.GetObject("sldWhitePointTC.TabIndex")));
            this.sldWhitePointTC.Text = resources.GetString("sldWhitePointTC.Text");
            this.sldWhitePointTC.TextHeight = 12;
            this.sldWhitePointTC.Visible = ((bool)(resources.GetObject("sldWhitePointTC.Visible")));
            // 
            // panelMainTC
            // 
            this.panelMainTC.AccessibleDescription = resources.GetString("panelMainTC.AccessibleDescription");
            this.panelMainTC.AccessibleName = resources.GetString("panelMainTC.AccessibleName");
            this.panelMainTC.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelMainTC.Anchor")));
            this.panelMainTC.AutoScroll = ((bool)(resources.GetObject("panelMainTC.AutoScroll")));
            this.panelMainTC.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelMainTC.AutoScrollMargin")));
            this.panelMainTC.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelMainTC.AutoScrollMinSize")));
            this.panelMainTC.BackColor = System.Drawing.Color.Transparent;
            this.panelMainTC.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelMainTC.BackgroundImage")));
            this.panelMainTC.Controls.Add(this.sldBrightnessTC);
            this.panelMainTC.Controls.Add(this.sldTonalRangeTC);
            this.panelMainTC.Controls.Add(this.sldContrastTC);
            this.panelMainTC.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelMainTC.Dock")));
            this.panelMainTC.Enabled = ((bool)(resources.GetObject("panelMainTC.Enabled")));
            this.panelMainTC.Font = ((System.Drawing.Font)(resources.GetObject("panelMainTC.Font")));
            this.panelMainTC.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelMainTC.ImeMode")));
            this.panelMainTC.Location = ((System.Drawing.Point)(resources.GetObject("panelMainTC.Location")));
            this.panelMainTC.Name = "panelMainTC";
            this.panelMainTC.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelMainTC.RightToLeft")));
            this.panelMainTC.Size = ((System.Drawing.Size)(resources.GetObject("panelMainTC.Size")));
            this.panelMainTC.TabIndex = ((int)(resources.GetObject("panelMainTC.TabIndex")));
            this.panelMainTC.Text = resources.GetString("panelMainTC.Text");
            this.panelMainTC.Visible = ((bool)(resources.GetObject("panelMainTC.Visible")));
            // 
            // sldBrightnessTC
            // 
            this.sldBrightnessTC.AccessibleDescription = resources.GetString("sldBrightnessTC.AccessibleDescription");
            this.sldBrightnessTC.AccessibleName = resources.GetString("sldBrightnessTC.AccessibleName");
            this.sldBrightnessTC.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldBrightnessTC.Anchor")));
            this.sldBrightnessTC.BackColor = System.Drawing.Color.Transparent;
            this.sldBrightnessTC.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldBrightnessTC.BackgroundImage")));
            this.sldBrightnessTC.BigValue = 5F;
            this.sldBrightnessTC.CurrentValue = 0F;
            this.sldBrightnessTC.DisableForSmoothing = true;
            this.sldBrightnessTC.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldBrightnessTC.Dock")));
            this.sldBrightnessTC.Enabled = ((bool)(resources.GetObject("sldBrightnessTC.Enabled")));
            this.sldBrightnessTC.Font = ((System.Drawing.Font)(resources.GetObject("sldBrightnessTC.Font")));
            this.sldBrightnessTC.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldBrightnessTC.ImeMode")));
            this.sldBrightnessTC.Location = ((System.Drawing.Point)(resources.GetObject("sldBrightnessTC.Location")));
            this.sldBrightnessTC.MaxValue = 10F;
            this.sldBrightnessTC.MinValue = -10F;
            this.sldBrightnessTC.Name = "sldBrightnessTC";
            this.sldBrightnessTC.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldBrightnessTC.RightToLeft")));
            this.sldBrightnessTC.ShowScale = false;
            this.sldBrightnessTC.ShowText = true;
            this.sldBrightnessTC.Size = ((System.Drawing.Size)(resources.GetObject("sldBrightnessTC.Size")));
            this.sldBrightnessTC.SmallValue = 0.1F;
            this.sldBrightnessTC.TabIndex = ((int)(resources.GetObject("sldBrightnessTC.TabIndex")));
            this.sldBrightnessTC.Text = resources.GetString("sldBrightnessTC.Text");
            this.sldBrightnessTC.TextHeight = 12;
            this.sldBrightnessTC.Visible = ((bool)(resources.GetObject("sldBrightnessTC.Visible")));
            // 
            // sldTonalRangeTC
            // 
            this.sldTonalRangeTC.AccessibleDescription = resources.GetString("sldTonalRangeTC.AccessibleDescription");
            this.sldTonalRangeTC.AccessibleName = resources.GetString("sldTonalRangeTC.AccessibleName");
            this.sldTonalRangeTC.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldTonalRangeTC.Anchor")));
            this.sldTonalRangeTC.BackColor = System.Drawing.Color.Transparent;
            this.sldTonalRangeTC.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldTonalRangeTC.BackgroundImage")));
            this.sldTonalRangeTC.BigValue = 5F;
            this.sldTonalRangeTC.CurrentValue = 0F;
            this.sldTonalRangeTC.DisableForSmoothing = true;
            this.sldTonalRangeTC.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldTonalRangeTC.Dock")));
            this.sldTonalRangeTC.Enabled = ((bool)(resources.GetObject("sldTonalRangeTC.Enabled")));
            this.sldTonalRangeTC.Font = ((System.Drawing.Font)(resources.GetObject("sldTonalRangeTC.Font")));
            this.sldTonalRangeTC.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldTonalRangeTC.ImeMode")));
            this.sldTonalRangeTC.Location = ((System.Drawing.Point)(resources.GetObject("sldTonalRangeTC.Location")));
            this.sldTonalRangeTC.MaxValue = 10F;
            this.sldTonalRangeTC.MinValue = -10F;
            this.sldTonalRangeTC.Name = "sldTonalRangeTC";
            this.sldTonalRangeTC.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldTonalRangeTC.RightToLeft")));
            this.sldTonalRangeTC.ShowScale = false;
            this.sldTonalRangeTC.ShowText = true;
            this.sldTonalRangeTC.Size = ((System.Drawing.Size)(resources.GetObject("sldTonalRangeTC.Size")));
            this.sldTonalRangeTC.SmallValue = 0.1F;
            this.sldTonalRangeTC.TabIndex = ((int)(resources.GetObject("sldTonalRangeTC.TabIndex")));
            this.sldTonalRangeTC.Text = resources.GetString("sldTonalRangeTC.Text");
            this.sldTonalRangeTC.TextHeight = 12;
            this.sldTonalRangeTC.Visible = ((bool)(resources.GetObject("sldTonalRangeTC.Visible")));
            // 
            // sldContrastTC
            // 
            this.sldContrastTC.AccessibleDescription = resources.GetString("sldContrastTC.AccessibleDescription");
            this.sldContrastTC.AccessibleName = resources.GetString("sldContrastTC.AccessibleName");
            this.sldContrastTC.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldContrastTC.Anchor")));
            this.sldContrastTC.BackColor = System.Drawing.Color.Transparent;
            this.sldContrastTC.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldContrastTC.BackgroundImage")));
            this.sldContrastTC.BigValue = 5F;
            this.sldContrastTC.CurrentValue = 0F;
            this.sldContrastTC.DisableForSmoothing = true;
            this.sldContrastTC.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldContrastTC.Dock")));
            this.sldContrastTC.Enabled = ((bool)(resources.GetObject("sldContrastTC.Enabled")));
            this.sldContrastTC.Font = ((System.Drawing.Font)(resources.GetObject("sldContrastTC.Font")));
            this.sldContrastTC.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldContrastTC.ImeMode")));
            this.sldContrastTC.Location = ((System.Drawing.Point)(resources.GetObject("sldContrastTC.Location")));
            this.sldContrastTC.MaxValue = 10F;
            this.sldContrastTC.MinValue = -10F;
            this.sldContrastTC.Name = "sldContrastTC";
            this.sldContrastTC.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldContrastTC.RightToLeft")));
            this.sldContrastTC.ShowScale = false;
            this.sldContrastTC.ShowText = true;
            this.sldContrastTC.Size = ((System.Drawing.Size)(resources.GetObject("sldContrastTC.Size")));
            this.sldContrastTC.SmallValue = 0.1F;
            this.sldContrastTC.TabIndex = ((int)(resources.GetObject("sldContrastTC.TabIndex")));
            this.sldContrastTC.Text = resources.GetString("sldContrastTC.Text");
            this.sldContrastTC.TextHeight = 12;
            this.sldContrastTC.Visible = ((bool)(resources.GetObject("sldContrastTC.Visible")));
            // 
            // ToneCompressorControl
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.panelHistogramTC);
            this.Controls.Add(this.panelMainTC);
            this.Controls.Add(this.panelTabTC);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "ToneCompressorControl";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.panelHistogramTC.ResumeLayout(false);
            this.panelTabTC.ResumeLayout(false);
            this.panelMainTC.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

	}
}
