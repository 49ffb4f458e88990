/*
 * Wraps three sliders on a rounded panel and exposes their values as Strength, ColorSaturation and
 * Radius. The designer code sets the ranges: strength and saturation run from -10 to 10 with small
 * steps of 0.1, and radius runs from 10 to 70 with small steps of 1. After the control loads, a
 * change on any slider raises SettingsChanged with true.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AldeFen;
using Quarevel.Misc;

namespace ZaltaNix.Blending
{
	public class IntensiveSlidersControl : UserControl
	{
		public event QuarevelEvents.SettingsChangedHandler SettingsChanged;
		private void FireSettingsChangedEvent(bool manual)
		{
			// With no subscribers the event is null, so this check skips the call.
			if(SettingsChanged != null)
				SettingsChanged(manual);
		}
		private void FireSettingsChangedEvent()
		{
			// Every slider movement is reported as a manual change.
			FireSettingsChangedEvent(true);
		}
		
		private RoundedPanel roundedPanel1;

		#region Properties
		/// <summary>
		/// This class does no range check; the value goes straight to the slider.
		/// </summary>
		public float Strength
		{
			get { return sldStrength.CurrentValue; }
			set { sldStrength.CurrentValue = value; }
		}
		public float ColorSaturation
		{
			get { return sldColorSaturation.CurrentValue; }
			set { sldColorSaturation.CurrentValue = value; }
		}
		public int Radius
		{
			// The cast truncates the slider value. The radius range is 10 to 70, so 40.7 is
			// reported as 40.
			get { return (int) sldRadius.CurrentValue; }
			// The int widens to float, so setting 25 stores 25.0.
			set { sldRadius.CurrentValue = value; }
		}
		#endregion

		private KSlider sldColorSaturation;
		private KSlider sldRadius;
		private KSlider sldStrength;
		private System.ComponentModel.Container components = null;


		public IntensiveSlidersControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Only saturation and strength share this one-decimal label. The radius slider keeps
			// its own label.
			KSlider.SliderLabelFunction d = new KSlider.SliderLabelFunction(GetFloatValue);
			sldColorSaturation.LabelFunction = d;
			sldStrength.LabelFunction = d;
		}
		protected static string GetFloatValue(float sliderValue)
		{
			// This uses the current culture, so -10 shows as "-10.0" or "-10,0".
			return String.Format("{0:f1}", sliderValue);
		}

		private void SetToolTips()
		{
			// Held in components, which Dispose disposes.
			components = new System.ComponentModel.Container();
			ToolTip tt = new ToolTip(components);
			tt.SetToolTip(sldRadius, LocalText.TooltipIntensiveRadius);
			tt.SetToolTip(sldStrength, LocalText.TooltipBlendingStrength);
		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// Handlers are attached only here, so slider changes made before the control loads,
			// including the designer defaults, are not forwarded as SettingsChanged.
			sldStrength.SliderValueChanged += new KSlider.SliderValueHandler(this.SliderValueChanged);
			sldColorSaturation.SliderValueChanged += new KSlider.SliderValueHandler(this.SliderValueChanged);
			sldRadius.SliderValueChanged += new KSlider.SliderValueHandler(this.SliderValueChanged);
			SetToolTips();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components stays null unless OnLoad has run, because only SetToolTips creates
				// it.
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(IntensiveSlidersControl));
			this.roundedPanel1 = new RoundedPanel();
			this.sldRadius = new KSlider();
			this.sldColorSaturation = new KSlider();
			this.sldStrength = new KSlider();
			this.roundedPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// roundedPanel1
			// 
			this.roundedPanel1.AccessibleDescription = ((string)(resources.GetObject("roundedPanel1.AccessibleDescription")));
			this.roundedPanel1.AccessibleName = ((string)(resources.GetObject("roundedPanel1.AccessibleName")));
			this.roundedPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("roundedPanel1.Anchor")));
			this.roundedPanel1.AutoScroll = ((bool)(resources.GetObject("roundedPanel1.AutoScroll")));
			this.roundedPanel1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("roundedPanel1.AutoScrollMargin")));
			this.roundedPanel1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("roundedPanel1.AutoScrollMinSize")));
			this.roundedPanel1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(190)), ((System.Byte)(190)), ((System.Byte)(190)));
			this.roundedPanel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("roundedPanel1.BackgroundImage")));
			this.roundedPanel1.Controls.Add(this.sldRadius);
			this.roundedPanel1.Controls.Add(this.sldColorSaturation);
			this.roundedPanel1.Controls.Add(this.sldStrength);
			this.roundedPanel1.ControlType = ECustomControlType.Normal;
			this.roundedPanel1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("roundedPanel1.Dock")));
			this.roundedPanel1.Enabled = ((bool)(resources.GetObject("roundedPanel1.Enabled")));
			this.roundedPanel1.Font = ((System.Drawing.Font)(resources.GetObject("roundedPanel1.Font")));
			this.roundedPanel1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("roundedPanel1.ImeMode")));
			this.roundedPanel1.Location = ((System.Drawing.Point)(resources.GetObject("roundedPanel1.Location")));
			this.roundedPanel1.Name = "roundedPanel1";
			this.roundedPanel1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("roundedPanel1.RightToLeft")));
			this.roundedPanel1.Size = ((System.Drawing.Size)(resources.GetObject("roundedPanel1.Size")));
			this.roundedPanel1.TabIndex = ((int)(resources.GetObject("roundedPanel1.TabIndex")));
			this.roundedPanel1.Text = resources.GetString("roundedPanel1.Text");
			this.roundedPanel1.Visible = ((bool)(resources.GetObject("roundedPanel1.Visible")));
			// 
			// sldRadius
			// 
			this.sldRadius.AccessibleDescription = ((string)(resources.GetObject("sldRadius.AccessibleDescription")));
			this.sldRadius.AccessibleName = ((string)(resources.GetObject("sldRadius.AccessibleName")));
			this.sldRadius.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldRadius.Anchor")));
			this.sldRadius.BackColor = System.Drawing.Color.Transparent;
			this.sldRadius.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldRadius.BackgroundImage")));
			this.sldRadius.BigValue = 10F;
			this.sldRadius.MaxValue = 70F;
			this.sldRadius.MinValue = 10F;
			this.sldRadius.CurrentValue = 40F;
			this.sldRadius.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldRadius.Dock")));
			this.sldRadius.Enabled = ((bool)(resources.GetObject("sldRadius.Enabled")));
			this.sldRadius.Font = ((System.Drawing.Font)(resources.GetObject("sldRadius.Font")));
			this.sldRadius.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldRadius.ImeMode")));
			this.sldRadius.Location = ((System.Drawing.Point)(resources.GetObject("sldRadius.Location")));
			this.sldRadius.Name = "sldRadius";
			this.sldRadius.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldRadius.RightToLeft")));
			this.sldRadius.ShowScale = false;
			this.sldRadius.ShowText = true;
			this.sldRadius.Size = ((System.Drawing.Size)(resources.GetObject("sldRadius.Size")));
			this.sldRadius.SmallValue = 1F;
			this.sldRadius.TabIndex = ((int)(resources.GetObject("sldRadius.TabIndex")));
			this.sldRadius.Text = resources.GetString("sldRadius.Text");
			this.sldRadius.TextHeight = 15;
			this.sldRadius.Visible = ((bool)(resources.GetObject("sldRadius.Visible")));
			// 
			// sldColorSaturation
			// 
			this.sldColorSaturation.AccessibleDescription = ((string)(resources.GetObject("sldColorSaturation.AccessibleDescription")));
			this.sldColorSaturation.AccessibleName = ((string)(resources.GetObject("sldColorSaturation.AccessibleName")));
			this.sldColorSaturation.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldColorSaturation.Anchor")));
			this.sldColorSaturation.BackColor = System.Drawing.Color.Transparent;
			this.sldColorSaturation.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldColorSaturation.BackgroundImage")));
			this.sldColorSaturation.BigValue = 3F;
			this.sldColorSaturation.CurrentValue = 0F;
			this.sldColorSaturation.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldColorSaturation.Dock")));
			this.sldColorSaturation.Enabled = ((bool)(resources.GetObject("sldColorSaturation.Enabled")));
			this.sldColorSaturation.Font = ((System.Drawing.Font)(resources.GetObject("sldColorSaturation.Font")));
			this.sldColorSaturation.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldColorSaturation.ImeMode")));
			this.sldColorSaturation.Location = ((System.Drawing.Point)(resources.GetObject("sldColorSaturation.Location")));
			this.sldColorSaturation.MaxValue = 10F;
			this.sldColorSaturation.MinValue = -10F;
			this.sldColorSaturation.Name = "sldColorSaturation";
			this.sldColorSaturation.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldColorSaturation.RightToLeft")));
			this.sldColorSaturation.ShowScale = false;
			this.sldColorSaturation.ShowText = true;
			this.sldColorSaturation.Size = ((System.Drawing.Size)(resources.GetObject("sldColorSaturation.Size")));
			this.sldColorSaturation.SmallValue = 0.1F;
			this.sldColorSaturation.TabIndex = ((int)(resources.GetObject("sldColorSaturation.TabIndex")));
			this.sldColorSaturation.Text = resources.GetString("sldColorSaturation.Text");
			this.sldColorSaturation.TextHeight = 15;
			this.sldColorSaturation.Visible = ((bool)(resources.GetObject("sldColorSaturation.Visible")));
			// 
			// sldStrength
			// 
			this.sldStrength.AccessibleDescription = ((string)(resources.GetObject("sldStrength.AccessibleDescription")));
			this.sldStrength.AccessibleName = ((string)(resources.GetObject("sldStrength.AccessibleName")));
			this.sldStrength.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldStrength.Anchor")));
			this.sldStrength.BackColor = System.Drawing.Color.Transparent;
			this.sldStrength.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldStrength.BackgroundImage")));
			this.sldStrength.BigValue = 3F;
			this.sldStrength.CurrentValue = 0F;
			this.sldStrength.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldStrength.Dock")));
			this.sldStrength.Enabled = ((bool)(resources.GetObject("sldStrength.Enabled")));
			this.sldStrength.Font = ((System.Drawing.Font)(resources.GetObject("sldStrength.Font")));
			this.sldStrength.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldStrength.ImeMode")));
			this.sldStrength.Location = ((System.Drawing.Point)(resources.GetObject("sldStrength.Location")));
			this.sldStrength.MaxValue = 10F;
			this.sldStrength.MinValue = -10F;
			this.sldStrength.Name = "sldStrength";
			this.sldStrength.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldStrength.RightToLeft")));
			this.sldStrength.ShowScale = false;
			this.sldStrength.ShowText = true;
			this.sldStrength.Size = ((System.Drawing.Size)(resources.GetObject("sldStrength.Size")));
			this.sldStrength.SmallValue = 0.1F;
			this.sldStrength.TabIndex = ((int)(resources.GetObject("sldStrength.TabIndex")));
			this.sldStrength.Text = resources.GetString("sldStrength.Text");
			this.sldStrength.TextHeight = 15;
			this.sldStrength.Visible = ((bool)(resources.GetObject("sldStrength.Visible")));
			// 
			// IntensiveSlidersControl
			// 
			this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.roundedPanel1);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "IntensiveSlidersControl";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.roundedPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// All three sliders share this handler, so listeners learn only that something changed and
		/// must read the properties to see the new values.
		/// </summary>
		private void SliderValueChanged(object obj, SliderArgs args)
		{
			FireSettingsChangedEvent();
		}
	}
}
