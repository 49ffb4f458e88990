#region Using Directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
using Quarevel.Misc;
using AldeFen.Processing.Settings;

#endregion

namespace ZaltaNix.ToneMapping
{
	/// <summary>
	/// Base of the tone mapping panels: holds the settings the sliders edit, writes the sliders
	/// back into them on every change and tells its users with SettingsChanged.
	/// </summary>
	public class ToneMappingControl : System.Windows.Forms.UserControl
	{
		#region Protected data
		protected ToneMappingSettings settings;
		protected Panel panelHistogram;
		#endregion

		#region Settings changed events
		public event QuarevelEvents.SettingsChangedHandler SettingsChanged;
		protected void FireSettingsChangedEvent(bool manual)
		{
			if (SettingsChanged != null)
				SettingsChanged(manual);
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Setting new settings (a preset, undo or redo) moves the sliders to them without raising
		/// SettingsChanged.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ToneMappingSettings CurrentSettings
		{
			get { return settings; }
			set
			{
				settings = value;
				SetSliderValues();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual HistogramControl Histogram { get; set; }

		public virtual bool ShowHistogram
		{
			get { return panelHistogram.Visible; }
			set { panelHistogram.Visible = value; }
		}

		public virtual EToneMappingMethod Method
		{
			get { return settings.Method; }
		}
		#endregion

		#region Settings and sliders
		/// <summary>
		/// Copies the settings into the sliders.
		/// </summary>
		public virtual void SetSliderValues()
		{
		}

		/// <summary>
		/// Copies the sliders into the settings.
		/// </summary>
		protected virtual void SetSettingsValue()
		{
		}

		/// <summary>
		/// Every slider change is written into the settings and reported as manual.
		/// </summary>
		protected void SlidersValueChanged(object obj, SliderArgs args)
		{
			SetSettingsValue();
			FireSettingsChangedEvent(true);
		}

		/// <summary>
		/// DesignMode is not yet set while the constructor runs, so LicenseManager is checked as
		/// well.
		/// </summary>
		protected bool InDesignMode
		{
			get { return DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
		}
		#endregion

		#region Shared helpers
		/// <summary>
		/// Label of the white and black point sliders, a whole percentage; KSlider strips the sign
		/// when the value is typed in.
		/// </summary>
		public static string GetClippedValue(float sliderValue)
		{
			return String.Format("{0:f0}%", sliderValue);
		}

		/// <summary>
		/// Label of the other sliders, one decimal in the current culture.
		/// </summary>
		public static string GetFloatValue(float sliderValue)
		{
			return String.Format("{0:f1}", sliderValue);
		}

		private static ToolTip toolTip;
		/// <summary>
		/// One tool tip shared by all tone mapping panels.
		/// </summary>
		public static ToolTip ToolTipInstance
		{
			get
			{
				if (toolTip == null)
					toolTip = new ToolTip();
				return toolTip;
			}
		}
		#endregion
	}
}
