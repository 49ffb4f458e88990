/*
 * A WinForms user control that lets the user pick a light-smoothing level either from five push
 * buttons or from a slider, with a checkbox switching between the two. The constructor builds the
 * button array that maps position to level, wires every button's push to one handler, and lays the
 * slider over the button panel's area. Button pushes and mode toggles both end in
 * RaiseLightSmoothingChanged, which reads and then resets notifyChanges, so property setters can
 * clear that flag to keep their own changes from raising LightSmoothingChanged.
 */
namespace ZaltaNix.ToneMapping
{
	using System;
	using System.Resources;
	using System.Drawing;
	using System.Windows.Forms;

	using Quarevel;
	using Quarevel.Misc;
	using ZaltaNix;

	/// <summary>
	/// A user control to set the tone-mapping light smoothing, either by preset buttons or by a slider
	/// </summary>
	public class LightSmoothingControl : System.Windows.Forms.UserControl
	{
		#region private variables

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Starts true; the IsPreset and LightSmoothing setters clear it just before a change, and
		/// RaiseLightSmoothingChanged sets it back.
		/// </summary>
		private bool notifyChanges = true;
		RoundedPanel pnlMain;
		private System.Windows.Forms.Label lblSmoothing;
		private ZaltaNix.KButton btnMin;
		private ZaltaNix.KButton btnLow;
		private ZaltaNix.KButton btnMid;
		private ZaltaNix.KButton btnHigh;
		private ZaltaNix.KButton btnMax;
		private ZaltaNix.KCheckBox chkPresetsMode;
		private System.Windows.Forms.Panel pnlButtons;

		KSlider sldSmoothing;
		KButton[] lightSmoothingButtons;
		#endregion

		#region public events

		/// <summary>
		/// Subscriptions go straight to the slider, so handlers hear slider movement directly;
		/// slider changes do not raise LightSmoothingChanged here.
		/// </summary>
		public event ZaltaNix.KSlider.SliderValueHandler SliderValueChanged
		{
			add
			{
				sldSmoothing.SliderValueChanged += value;
			}
			remove
			{
				sldSmoothing.SliderValueChanged -= value;
			}
		}

		public event EventHandler LightSmoothingChanged;

		#endregion

		#region public properties

		/// <summary>
		/// Setting a different value fires CheckedChanged, which consumes the suppression flag, so
		/// a programmatic mode change raises no LightSmoothingChanged. Equal values skip this so
		/// the flag is never left set.
		/// </summary>
		public bool IsPreset
		{
			get
			{
				return chkPresetsMode.Checked;
			}
			set
			{
				if(chkPresetsMode.Checked != value)
				{
					notifyChanges = false;
					chkPresetsMode.Checked = value;
				}
			}
		}

		public int LightSmoothing
		{
			get
			{
				// The array runs Min to Max, so the level is the reversed index: btnMin (index 0)
				// gives 4, btnMid gives 2, btnMax gives 0.
				for(int i = 0; i < lightSmoothingButtons.Length; i++)
				{
					KButton button = lightSmoothingButtons[i];
					if(button.IsSelectePushButton)
					{
						return 4 - i;
					}
				}
				// With no button selected, level 3 is reported.
				return 3;
			}
			set
			{
				// Out-of-range levels are silently ignored and leave the selection as it is.
				if(value < 0 || value > 4)
				{
					return;
				}
				// Suppresses only the next LightSmoothingChanged, which is the one this selection
				// triggers.
				notifyChanges = false;
				lightSmoothingButtons[4 - value].IsSelectePushButton = true;
			}
		}

		public KSlider SmoothingSlider
		{
			get
			{
				return sldSmoothing;
			}
		}

		public KButton SelectedPushButton
		{
			get
			{
				foreach(KButton button in lightSmoothingButtons)
				{
					if(button.IsSelectePushButton)
					{
						return button;
					}
				}
				// Reached when no button is selected, the same case in which LightSmoothing
				// reports 3.
				return null;
			}
		}

		#endregion


		public LightSmoothingControl()
		{
			InitializeComponent();

			// The order here defines the level mapping used by LightSmoothing; reordering changes
			// every level.
			lightSmoothingButtons = new KButton[5] { btnMin, btnLow, btnMid, btnHigh, btnMax };

			foreach(KButton btn in lightSmoothingButtons)
			{
				btn.ButtonPushed += new KButton.ButtonPushedHandler(PushedButtonChanged);
				btn.Size = new Size(btn.Width, btn.Height - 4);
			}

			sldSmoothing = new KSlider();
			sldSmoothing.ShowText = true;
			// The slider reuses the label's caption, because the label sits inside the button
			// panel and is hidden along with it.
			sldSmoothing.Text = lblSmoothing.Text;
			// The slider takes the button panel's bounds so the two can swap in the same place;
			// only one is visible at a time.
			sldSmoothing.Location = new Point(pnlButtons.Left, pnlButtons.Top + lblSmoothing.Top);
			sldSmoothing.Size = pnlButtons.Size;
			sldSmoothing.BigValue = 1.0F;
			// Fine mode spans -10 to 10 in steps of 0.1.
			sldSmoothing.MaxValue = 10.0F;
			sldSmoothing.MinValue = -10.0F;
			sldSmoothing.SmallValue = 0.1F;
			// The designer sets Checked before wiring CheckedChanged, so the handler never ran
			// during setup and the initial visibility has to be set here; with the box checked,
			// the slider starts hidden.
			sldSmoothing.Visible = !IsPreset;
			this.pnlMain.Controls.Add(sldSmoothing);
		}

		public void SetToolTips(ToolTip tp)
		{
			foreach(Control c in pnlButtons.Controls)
			{
				// Every child of the button panel, the label included, gets the same tooltip text.
				tp.SetToolTip(c, LocalText.TextHlpTmSmooth);
			}
		}

		#region minimized controls / designer code

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LightSmoothingControl));
			this.pnlMain = new ZaltaNix.RoundedPanel();
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.btnMax = new ZaltaNix.KButton();
			this.btnHigh = new ZaltaNix.KButton();
			this.btnMid = new ZaltaNix.KButton();
			this.btnLow = new ZaltaNix.KButton();
			this.btnMin = new ZaltaNix.KButton();
			this.lblSmoothing = new System.Windows.Forms.Label();
			this.chkPresetsMode = new ZaltaNix.KCheckBox();
			this.pnlMain.SuspendLayout();
			this.pnlButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlMain
			// 
			this.pnlMain.AccessibleDescription = resources.GetString("pnlMain.AccessibleDescription");
			this.pnlMain.AccessibleName = resources.GetString("pnlMain.AccessibleName");
			this.pnlMain.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("pnlMain.Anchor")));
			this.pnlMain.AutoScroll = ((bool)(resources.GetObject("pnlMain.AutoScroll")));
			this.pnlMain.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("pnlMain.AutoScrollMargin")));
			this.pnlMain.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("pnlMain.AutoScrollMinSize")));
			this.pnlMain.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(190)), ((System.Byte)(190)), ((System.Byte)(190)));
			this.pnlMain.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlMain.BackgroundImage")));
			this.pnlMain.Controls.Add(this.pnlButtons);
			this.pnlMain.Controls.Add(this.chkPresetsMode);
			this.pnlMain.ControlType = Quarevel.Misc.ECustomControlType.Normal;
			this.pnlMain.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("pnlMain.Dock")));
			this.pnlMain.Enabled = ((bool)(resources.GetObject("pnlMain.Enabled")));
			this.pnlMain.Font = ((System.Drawing.Font)(resources.GetObject("pnlMain.Font")));
			this.pnlMain.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("pnlMain.ImeMode")));
			this.pnlMain.Location = ((System.Drawing.Point)(resources.GetObject("pnlMain.Location")));
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("pnlMain.RightToLeft")));
			this.pnlMain.Size = ((System.Drawing.Size)(resources.GetObject("pnlMain.Size")));
			this.pnlMain.TabIndex = ((int)(resources.GetObject("pnlMain.TabIndex")));
			this.pnlMain.Text = resources.GetString("pnlMain.Text");
			this.pnlMain.Visible = ((bool)(resources.GetObject("pnlMain.Visible")));
			// 
			// pnlButtons
			// 
			this.pnlButtons.AccessibleDescription = resources.GetString("pnlButtons.AccessibleDescription");
			this.pnlButtons.AccessibleName = resources.GetString("pnlButtons.AccessibleName");
			this.pnlButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("pnlButtons.Anchor")));
			this.pnlButtons.AutoScroll = ((bool)(resources.GetObject("pnlButtons.AutoScroll")));
			this.pnlButtons.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("pnlButtons.AutoScrollMargin")));
			this.pnlButtons.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("pnlButtons.AutoScrollMinSize")));
			this.pnlButtons.BackColor = System.Drawing.Color.Transparent;
			this.pnlButtons.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlButtons.BackgroundImage")));
			this.pnlButtons.Controls.Add(this.btnMax);
			this.pnlButtons.Controls.Add(this.btnHigh);
			this.pnlButtons.Controls.Add(this.btnMid);
			this.pnlButtons.Controls.Add(this.btnLow);
			this.pnlButtons.Controls.Add(this.btnMin);
			this.pnlButtons.Controls.Add(this.lblSmoothing);
			this.pnlButtons.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("pnlButtons.Dock")));
			this.pnlButtons.Enabled = ((bool)(resources.GetObject("pnlButtons.Enabled")));
			this.pnlButtons.Font = ((System.Drawing.Font)(resources.GetObject("pnlButtons.Font")));
			this.pnlButtons.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("pnlButtons.ImeMode")));
			this.pnlButtons.Location = ((System.Drawing.Point)(resources.GetObject("pnlButtons.Location")));
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("pnlButtons.RightToLeft")));
			this.pnlButtons.Size = ((System.Drawing.Size)(resources.GetObject("pnlButtons.Size")));
			this.pnlButtons.TabIndex = ((int)(resources.GetObject("pnlButtons.TabIndex")));
			this.pnlButtons.Text = resources.GetString("pnlButtons.Text");
			this.pnlButtons.Visible = ((bool)(resources.GetObject("pnlButtons.Visible")));
			// 
			// btnMax
			// 
			this.btnMax.AccessibleDescription = resources.GetString("btnMax.AccessibleDescription");
			this.btnMax.AccessibleName = resources.GetString("btnMax.AccessibleName");
			this.btnMax.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("btnMax.Anchor")));
			this.btnMax.AutoSize = false;
			this.btnMax.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnMax.BackgroundImage")));
			this.btnMax.ControlType = Quarevel.Misc.ECustomControlType.Normal;
			this.btnMax.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("btnMax.Dock")));
			this.btnMax.Enabled = ((bool)(resources.GetObject("btnMax.Enabled")));
			this.btnMax.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("btnMax.FlatStyle")));
			this.btnMax.Font = ((System.Drawing.Font)(resources.GetObject("btnMax.Font")));
			this.btnMax.Icon = null;
			this.btnMax.Image = ((System.Drawing.Image)(resources.GetObject("btnMax.Image")));
			this.btnMax.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnMax.ImageAlign")));
			this.btnMax.ImageIndex = ((int)(resources.GetObject("btnMax.ImageIndex")));
			this.btnMax.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("btnMax.ImeMode")));
			this.btnMax.IsPushButton = true;
			this.btnMax.IsSelectePushButton = true;
			this.btnMax.Location = ((System.Drawing.Point)(resources.GetObject("btnMax.Location")));
			this.btnMax.Name = "btnMax";
			this.btnMax.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("btnMax.RightToLeft")));
			this.btnMax.Size = ((System.Drawing.Size)(resources.GetObject("btnMax.Size")));
			this.btnMax.TabIndex = ((int)(resources.GetObject("btnMax.TabIndex")));
			this.btnMax.Text = resources.GetString("btnMax.Text");
			this.btnMax.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnMax.TextAlign")));
			this.btnMax.Visible = ((bool)(resources.GetObject("btnMax.Visible")));
			// 
			// btnHigh
			// 
			this.btnHigh.AccessibleDescription = resources.GetString("btnHigh.AccessibleDescription");
			this.btnHigh.AccessibleName = resources.GetString("btnHigh.AccessibleName");
			this.btnHigh.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("btnHigh.Anchor")));
			this.btnHigh.AutoSize = false;
			this.btnHigh.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnHigh.BackgroundImage")));
			this.btnHigh.ControlType = Quarevel.Misc.ECustomControlType.Normal;
			this.btnHigh.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("btnHigh.Dock")));
			this.btnHigh.Enabled = ((bool)(resources.GetObject("btnHigh.Enabled")));
			this.btnHigh.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("btnHigh.FlatStyle")));
			this.btnHigh.Font = ((System.Drawing.Font)(resources.GetObject("btnHigh.Font")));
			this.btnHigh.Icon = null;
			this.btnHigh.Image = ((System.Drawing.Image)(resources.GetObject("btnHigh.Image")));
			this.btnHigh.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnHigh.ImageAlign")));
			this.btnHigh.ImageIndex = ((int)(resources.GetObject("btnHigh.ImageIndex")));
			this.btnHigh.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("btnHigh.ImeMode")));
			this.btnHigh.IsPushButton = true;
			this.btnHigh.IsSelectePushButton = true;
			this.btnHigh.Location = ((System.Drawing.Point)(resources.GetObject("btnHigh.Location")));
			this.btnHigh.Name = "btnHigh";
			this.btnHigh.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("btnHigh.RightToLeft")));
			this.btnHigh.Size = ((System.Drawing.Size)(resources.GetObject("btnHigh.Size")));
			this.btnHigh.TabIndex = ((int)(resources.GetObject("btnHigh.TabIndex")));
			this.btnHigh.Text = resources.GetString("btnHigh.Text");
			this.btnHigh.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnHigh.TextAlign")));
			this.btnHigh.Visible = ((bool)(resources.GetObject("btnHigh.Visible")));
			// 
			// btnMid
			// 
			this.btnMid.AccessibleDescription = resources.GetString("btnMid.AccessibleDescription");
			this.btnMid.AccessibleName = resources.GetString("btnMid.AccessibleName");
			this.btnMid.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("btnMid.Anchor")));
			this.btnMid.AutoSize = false;
			this.btnMid.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnMid.BackgroundImage")));
			this.btnMid.ControlType = Quarevel.Misc.ECustomControlType.Normal;
			this.btnMid.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("btnMid.Dock")));
			this.btnMid.Enabled = ((bool)(resources.GetObject("btnMid.Enabled")));
			this.btnMid.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("btnMid.FlatStyle")));
			this.btnMid.Font = ((System.Drawing.Font)(resources.GetObject("btnMid.Font")));
			this.btnMid.Icon = null;
			this.btnMid.Image = ((System.Drawing.Image)(resources.GetObject("btnMid.Image")));
			this.btnMid.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnMid.ImageAlign")));
			this.btnMid.ImageIndex = ((int)(resources.GetObject("btnMid.ImageIndex")));
			this.btnMid.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("btnMid.ImeMode")));
			this.btnMid.IsPushButton = true;
			this.btnMid.IsSelectePushButton = true;
			this.btnMid.Location = ((System.Drawing.Point)(resources.GetObject("btnMid.Location")));
			this.btnMid.Name = "btnMid";
			this.btnMid.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("btnMid.RightToLeft")));
			this.btnMid.Size = ((System.Drawing.Size)(resources.GetObject("btnMid.Size")));
			this.btnMid.TabIndex = ((int)(resources.GetObject("btnMid.TabIndex")));
			this.btnMid.Text = resources.GetString("btnMid.Text");
			this.btnMid.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnMid.TextAlign")));
			this.btnMid.Visible = ((bool)(resources.GetObject("btnMid.Visible")));
			// 
			// btnLow
			// 
			this.btnLow.AccessibleDescription = resources.GetString("btnLow.AccessibleDescription");
			this.btnLow.AccessibleName = resources.GetString("btnLow.AccessibleName");
			this.btnLow.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("btnLow.Anchor")));
			this.btnLow.AutoSize = false;
			this.btnLow.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnLow.BackgroundImage")));
			this.btnLow.ControlType = Quarevel.Misc.ECustomControlType.Normal;
			this.btnLow.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("btnLow.Dock")));
			this.btnLow.Enabled = ((bool)(resources.GetObject("btnLow.Enabled")));
			this.btnLow.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("btnLow.FlatStyle")));
			this.btnLow.Font = ((System.Drawing.Font)(resources.GetObject("btnLow.Font")));
			this.btnLow.Icon = null;
			this.btnLow.Image = ((System.Drawing.Image)(resources.GetObject("btnLow.Image")));
			this.btnLow.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnLow.ImageAlign")));
			this.btnLow.ImageIndex = ((int)(resources.GetObject("btnLow.ImageIndex")));
			this.btnLow.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("btnLow.ImeMode")));
			this.btnLow.IsPushButton = true;
			this.btnLow.IsSelectePushButton = true;
			this.btnLow.Location = ((System.Drawing.Point)(resources.GetObject("btnLow.Location")));
			this.btnLow.Name = "btnLow";
			this.btnLow.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("btnLow.RightToLeft")));
			this.btnLow.Size = ((System.Drawing.Size)(resources.GetObject("btnLow.Size")));
			this.btnLow.TabIndex = ((int)(resources.GetObject("btnLow.TabIndex")));
			this.btnLow.Text = resources.GetString("btnLow.Text");
			this.btnLow.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnLow.TextAlign")));
			this.btnLow.Visible = ((bool)(resources.GetObject("btnLow.Visible")));
			// 
			// btnMin
			// 
			this.btnMin.AccessibleDescription = resources.GetString("btnMin.AccessibleDescription");
			this.btnMin.AccessibleName = resources.GetString("btnMin.AccessibleName");
			this.btnMin.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("btnMin.Anchor")));
			this.btnMin.AutoSize = false;
			this.btnMin.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnMin.BackgroundImage")));
			this.btnMin.ControlType = Quarevel.Misc.ECustomControlType.Normal;
			this.btnMin.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("btnMin.Dock")));
			this.btnMin.Enabled = ((bool)(resources.GetObject("btnMin.Enabled")));
			this.btnMin.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("btnMin.FlatStyle")));
			this.btnMin.Font = ((System.Drawing.Font)(resources.GetObject("btnMin.Font")));
			this.btnMin.Icon = null;
			this.btnMin.Image = ((System.Drawing.Image)(resources.GetObject("btnMin.Image")));
			this.btnMin.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnMin.ImageAlign")));
			this.btnMin.ImageIndex = ((int)(resources.GetObject("btnMin.ImageIndex")));
			this.btnMin.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("btnMin.ImeMode")));
			this.btnMin.IsPushButton = true;
			this.btnMin.IsSelectePushButton = true;
			this.btnMin.Location = ((System.Drawing.Point)(resources.GetObject("btnMin.Location")));
			this.btnMin.Name = "btnMin";
			this.btnMin.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("btnMin.RightToLeft")));
			this.btnMin.Size = ((System.Drawing.Size)(resources.GetObject("btnMin.Size")));
			this.btnMin.TabIndex = ((int)(resources.GetObject("btnMin.TabIndex")));
			this.btnMin.Text = resources.GetString("btnMin.Text");
			this.btnMin.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnMin.TextAlign")));
			this.btnMin.Visible = ((bool)(resources.GetObject("btnMin.Visible")));
			// 
			// lblSmoothing
			// 
			this.lblSmoothing.AccessibleDescription = resources.GetString("lblSmoothing.AccessibleDescription");
			this.lblSmoothing.AccessibleName = resources.GetString("lblSmoothing.AccessibleName");
			this.lblSmoothing.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lblSmoothing.Anchor")));
			this.lblSmoothing.AutoSize = ((bool)(resources.GetObject("lblSmoothing.AutoSize")));
			this.lblSmoothing.BackColor = System.Drawing.Color.Transparent;
			this.lblSmoothing.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lblSmoothing.Dock")));
			this.lblSmoothing.Enabled = ((bool)(resources.GetObject("lblSmoothing.Enabled")));
			this.lblSmoothing.Font = ((System.Drawing.Font)(resources.GetObject("lblSmoothing.Font")));
			this.lblSmoothing.Image = ((System.Drawing.Image)(resources.GetObject("lblSmoothing.Image")));
			this.lblSmoothing.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblSmoothing.ImageAlign")));
			this.lblSmoothing.ImageIndex = ((int)(resources.GetObject("lblSmoothing.ImageIndex")));
			this.lblSmoothing.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lblSmoothing.ImeMode")));
			this.lblSmoothing.Location = ((System.Drawing.Point)(resources.GetObject("lblSmoothing.Location")));
			this.lblSmoothing.Name = "lblSmoothing";
			this.lblSmoothing.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblSmoothing.RightToLeft")));
			this.lblSmoothing.Size = ((System.Drawing.Size)(resources.GetObject("lblSmoothing.Size")));
			this.lblSmoothing.TabIndex = ((int)(resources.GetObject("lblSmoothing.TabIndex")));
			this.lblSmoothing.Text = resources.GetString("lblSmoothing.Text");
			this.lblSmoothing.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblSmoothing.TextAlign")));
			this.lblSmoothing.Visible = ((bool)(resources.GetObject("lblSmoothing.Visible")));
			// 
			// chkPresetsMode
			// 
			this.chkPresetsMode.AccessibleDescription = resources.GetString("chkPresetsMode.AccessibleDescription");
			this.chkPresetsMode.AccessibleName = resources.GetString("chkPresetsMode.AccessibleName");
			this.chkPresetsMode.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("chkPresetsMode.Anchor")));
			this.chkPresetsMode.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("chkPresetsMode.Appearance")));
			this.chkPresetsMode.BackColor = System.Drawing.Color.Transparent;
			this.chkPresetsMode.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("chkPresetsMode.BackgroundImage")));
			this.chkPresetsMode.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkPresetsMode.CheckAlign")));
			this.chkPresetsMode.Checked = true;
			this.chkPresetsMode.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkPresetsMode.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("chkPresetsMode.Dock")));
			this.chkPresetsMode.Enabled = ((bool)(resources.GetObject("chkPresetsMode.Enabled")));
			this.chkPresetsMode.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("chkPresetsMode.FlatStyle")));
			this.chkPresetsMode.Font = ((System.Drawing.Font)(resources.GetObject("chkPresetsMode.Font")));
			this.chkPresetsMode.Image = ((System.Drawing.Image)(resources.GetObject("chkPresetsMode.Image")));
			this.chkPresetsMode.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkPresetsMode.ImageAlign")));
			this.chkPresetsMode.ImageIndex = ((int)(resources.GetObject("chkPresetsMode.ImageIndex")));
			this.chkPresetsMode.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("chkPresetsMode.ImeMode")));
			this.chkPresetsMode.Location = ((System.Drawing.Point)(resources.GetObject("chkPresetsMode.Location")));
			this.chkPresetsMode.Name = "chkPresetsMode";
			this.chkPresetsMode.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("chkPresetsMode.RightToLeft")));
			this.chkPresetsMode.Size = ((System.Drawing.Size)(resources.GetObject("chkPresetsMode.Size")));
			this.chkPresetsMode.TabIndex = ((int)(resources.GetObject("chkPresetsMode.TabIndex")));
			this.chkPresetsMode.Text = resources.GetString("chkPresetsMode.Text");
			this.chkPresetsMode.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkPresetsMode.TextAlign")));
			this.chkPresetsMode.Visible = ((bool)(resources.GetObject("chkPresetsMode.Visible")));
			this.chkPresetsMode.CheckedChanged += new System.EventHandler(this.PresetsModeCheckedChanged);
			// 
			// LightSmoothingControl
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.pnlMain);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "LightSmoothingControl";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.pnlMain.ResumeLayout(false);
			this.pnlButtons.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		#region private code

		/// <summary>
		/// The flag is restored on every call, so a suppression lasts for exactly one change.
		/// </summary>
		private void RaiseLightSmoothingChanged()
		{
			if(LightSmoothingChanged != null && notifyChanges)
			{
				// Handlers receive null event arguments, so they must not read e.
				LightSmoothingChanged(this, null);
			}
			notifyChanges = true;
		}

		#endregion

		#region event handlers

		private void PresetsModeCheckedChanged(object sender, System.EventArgs e)
		{
			// IsPreset already holds the new state here, so the visible input always matches the
			// mode. The raise call runs even when suppressed, because that call is what resets the
			// flag.
			sldSmoothing.Visible = !IsPreset;
			pnlButtons.Visible = IsPreset;
			RaiseLightSmoothingChanged();
		}

		private void PushedButtonChanged(Object sender)
		{
			// Every push notifies unless the LightSmoothing setter cleared the flag just before.
			RaiseLightSmoothingChanged();
		}

		#endregion
	}
}
