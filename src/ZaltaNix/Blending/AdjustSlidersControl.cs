/*
 * Shows seven float sliders and a panorama checkbox inside a rounded panel, and reports any change
 * to the host through SettingsChanged. The public properties read and write the sliders'
 * CurrentValue and the checkbox's Checked directly, so the child controls hold all of the state.
 * The constructor runs InitializeComponent, which builds the children and wires the checkbox
 * handler, and then installs the shared label formatter. OnLoad later wires the slider handlers
 * and the tooltips. SetIsPanoEnability can be called off the UI thread and marshals itself onto
 * it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using Quarevel.Misc;

namespace ZaltaNix.Blending {
    public class AdjustSlidersControl : UserControl {
        private RoundedPanel roundedPanel1;
        private KSlider sldBlendingPoint;
        private KSlider sldColorSaturation;
        private KSlider sldWhiteClip;
        private KSlider sldShadows;
        private KSlider sldBlackClip;
        private KCheckBox chkImage360;
        private KSlider sldMidtone;
        private KSlider sldAccentuation;

        #region Event Handling
        /// <summary>
        /// Every raise in this control passes true, so the flag does not separate user input from
        /// values set through the properties or SetIsPanoEnability.
        /// </summary>
        public event Quarevel.Misc.QuarevelEvents.SettingsChangedHandler SettingsChanged;
        /// <summary>
        /// Raises SettingsChanged for the host. When nothing is subscribed, the change is dropped
        /// silently.
        /// </summary>
        private void FireSettingsChangedEvent(bool manual) {
            if (SettingsChanged != null) SettingsChanged(manual);
        }
        private void FireSettingsChangedEvent() {
            FireSettingsChangedEvent(true);
        }
        #endregion
        #region public properties
        /// <summary>
        /// The designer gives this slider the range -10 to 10, with steps of 0.1 and 3.
        /// ColorSaturation and Accentuation are set up the same way, and Midtone uses a big step of
        /// 4.
        /// </summary>
        public float BlendingPoint {
            get => sldBlendingPoint.CurrentValue;
            set => sldBlendingPoint.CurrentValue = value;
        }
        public float ColorSaturation {
            get => sldColorSaturation.CurrentValue;
            set => sldColorSaturation.CurrentValue = value;
        }
        public float Accentuation {
            get => sldAccentuation.CurrentValue;
            set => sldAccentuation.CurrentValue = value;
        }
        /// <summary>
        /// The designer limits Shadows, WhiteClip and BlackClip to 0 to 10 instead of -10 to 10.
        /// </summary>
        public float Shadows {
            get => sldShadows.CurrentValue;
            set => sldShadows.CurrentValue = value;
        }
        public float WhiteClip {
            get => sldWhiteClip.CurrentValue;
            set => sldWhiteClip.CurrentValue = value;
        }
        public float BlackClip {
            get => sldBlackClip.CurrentValue;
            set => sldBlackClip.CurrentValue = value;
        }
        public float Midtone {
            get => sldMidtone.CurrentValue;
            set => sldMidtone.CurrentValue = value;
        }
        /// <summary>
        /// Setting this raises SettingsChanged whenever the checked state actually changes.
        /// </summary>
        public bool Is360 {
            get => chkImage360.Checked;
            set => chkImage360.Checked = value;
        }
        /// <summary>
        /// Formats a slider value for its label with one decimal, using the current culture's
        /// separator. For example, 1.26 gives "1.3", and -10 gives "-10.0".
        /// </summary>
        protected static string GetFloatValue(float sliderValue) {
            return string.Format("{0:f1}", sliderValue);
        }
        #endregion

        /// <summary>
        /// Created in SetToolTips rather than in InitializeComponent, so it stays null until the
        /// control has loaded.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public AdjustSlidersControl() {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // This must follow InitializeComponent, because the slider fields are null until then.
            // One delegate instance is shared by all seven sliders.
            KSlider.SliderLabelFunction f = GetFloatValue;
            // GetFloatValue is static, so the shared delegate holds no reference to this instance.
            sldAccentuation.LabelFunction = f;
            sldBlackClip.LabelFunction = f;
            sldBlendingPoint.LabelFunction = f;
            sldColorSaturation.LabelFunction = f;
            sldMidtone.LabelFunction = f;
            sldShadows.LabelFunction = f;
            sldWhiteClip.LabelFunction = f;
        }

        /// <summary>
        /// Runs from OnLoad and creates a new container each time, so the tooltip is owned by
        /// components and is disposed with it.
        /// </summary>
        void SetToolTips() {
            // Held in components, which Dispose disposes.
            components = new System.ComponentModel.Container();
            ToolTip tip = new ToolTip(components);
            tip.SetToolTip(sldAccentuation, LocalText.TextToolTipAdjustAccentuation);
            tip.SetToolTip(sldBlendingPoint, LocalText.TextToolTipAdjustBlendingPoint);
            tip.SetToolTip(sldShadows, LocalText.TextToolTipAdjustShadows);
            tip.SetToolTip(sldWhiteClip, LocalText.TextToolTipAdjustWhiteClip);
            tip.SetToolTip(sldBlackClip, LocalText.TextToolTipAdjustBlackClip);
            tip.SetToolTip(sldMidtone, LocalText.TextToolTipAdjustMidtonesAdjustment);
            tip.SetToolTip(chkImage360, LocalText.TooltipChkPano);
        }
        /// <summary>
        /// Slider handlers are attached here rather than in the constructor. Values set before the
        /// control loads, including the designer's CurrentValue defaults, therefore never raise
        /// SettingsChanged. The checkbox handler is attached in InitializeComponent, so Is360
        /// raises the event even before load.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            sldBlendingPoint.SliderValueChanged += SliderValueChanged;
            sldColorSaturation.SliderValueChanged += SliderValueChanged;
            sldAccentuation.SliderValueChanged += SliderValueChanged;
            sldShadows.SliderValueChanged += SliderValueChanged;
            sldWhiteClip.SliderValueChanged += SliderValueChanged;
            sldBlackClip.SliderValueChanged += SliderValueChanged;
            sldMidtone.SliderValueChanged += SliderValueChanged;
            SetToolTips();
        }
        /// <summary>
        /// Can be called from any thread. Invoke blocks until the UI thread has applied the change.
        /// Disabling also unchecks the box, and that raises SettingsChanged through
        /// Image360CheckedChanged.
        /// </summary>
        public void SetIsPanoEnability(bool enable) {
            // Off the UI thread, this re-enters the same method on the UI thread through the
            // BoolHandler delegate, where InvokeRequired is false and the else branch runs.
            if (InvokeRequired)
                Invoke(new BoolHandler(SetIsPanoEnability), (enable));
            else {
                chkImage360.Enabled = enable;
                // CheckedChanged fires only on an actual change, so disabling a box that is
                // already unchecked raises no event.
                if (!enable) chkImage360.Checked = false;
            }
        }

        private delegate void BoolHandler(bool b);
        protected override void Dispose(bool disposing) {
            // The null check covers a control disposed before OnLoad ran, when no tooltip
            // container exists yet.
            if (disposing) if (components != null) components.Dispose();
            base.Dispose(disposing);
        }
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AdjustSlidersControl));
            this.roundedPanel1 = new ZaltaNix.RoundedPanel();
            this.chkImage360 = new ZaltaNix.KCheckBox();
            this.sldMidtone = new ZaltaNix.KSlider();
            this.sldBlackClip = new ZaltaNix.KSlider();
            this.sldWhiteClip = new ZaltaNix.KSlider();
            this.sldShadows = new ZaltaNix.KSlider();
            this.sldAccentuation = new ZaltaNix.KSlider();
            this.sldColorSaturation = new ZaltaNix.KSlider();
            this.sldBlendingPoint = new ZaltaNix.KSlider();
            this.roundedPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // roundedPanel1
            // 
            this.roundedPanel1.AccessibleDescription = resources.GetString("roundedPanel1.AccessibleDescription");
            this.roundedPanel1.AccessibleName = resources.GetString("roundedPanel1.AccessibleName");
            this.roundedPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("roundedPanel1.Anchor")));
            this.roundedPanel1.AutoScroll = ((bool)(resources.GetObject("roundedPanel1.AutoScroll")));
            this.roundedPanel1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("roundedPanel1.AutoScrollMargin")));
            this.roundedPanel1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("roundedPanel1.AutoScrollMinSize")));
            this.roundedPanel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(190)))), ((int)(((byte)(190)))), ((int)(((byte)(190)))));
            this.roundedPanel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("roundedPanel1.BackgroundImage")));
            this.roundedPanel1.Controls.Add(this.chkImage360);
            this.roundedPanel1.Controls.Add(this.sldMidtone);
            this.roundedPanel1.Controls.Add(this.sldBlackClip);
            this.roundedPanel1.Controls.Add(this.sldWhiteClip);
            this.roundedPanel1.Controls.Add(this.sldShadows);
            this.roundedPanel1.Controls.Add(this.sldAccentuation);
            this.roundedPanel1.Controls.Add(this.sldColorSaturation);
            this.roundedPanel1.Controls.Add(this.sldBlendingPoint);
            this.roundedPanel1.ControlType = Quarevel.Misc.ECustomControlType.Normal;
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
            // chkImage360
            // 
            this.chkImage360.AccessibleDescription = resources.GetString("chkImage360.AccessibleDescription");
            this.chkImage360.AccessibleName = resources.GetString("chkImage360.AccessibleName");
            this.chkImage360.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("chkImage360.Anchor")));
            this.chkImage360.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("chkImage360.Appearance")));
            this.chkImage360.BackColor = System.Drawing.Color.Transparent;
            this.chkImage360.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("chkImage360.BackgroundImage")));
            this.chkImage360.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkImage360.CheckAlign")));
            this.chkImage360.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("chkImage360.Dock")));
            this.chkImage360.Enabled = ((bool)(resources.GetObject("chkImage360.Enabled")));
            this.chkImage360.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("chkImage360.FlatStyle")));
            this.chkImage360.Font = ((System.Drawing.Font)(resources.GetObject("chkImage360.Font")));
            this.chkImage360.Image = ((System.Drawing.Image)(resources.GetObject("chkImage360.Image")));
            this.chkImage360.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkImage360.ImageAlign")));
            this.chkImage360.ImageIndex = ((int)(resources.GetObject("chkImage360.ImageIndex")));
            this.chkImage360.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("chkImage360.ImeMode")));
            this.chkImage360.Location = ((System.Drawing.Point)(resources.GetObject("chkImage360.Location")));
            this.chkImage360.Name = "chkImage360";
            this.chkImage360.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("chkImage360.RightToLeft")));
            this.chkImage360.Size = ((System.Drawing.Size)(resources.GetObject("chkImage360.Size")));
            this.chkImage360.TabIndex = ((int)(resources.GetObject("chkImage360.TabIndex")));
            this.chkImage360.Text = resources.GetString("chkImage360.Text");
            this.chkImage360.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkImage360.TextAlign")));
            this.chkImage360.Visible = ((bool)(resources.GetObject("chkImage360.Visible")));
            this.chkImage360.CheckedChanged += new System.EventHandler(this.Image360CheckedChanged);
            // 
            // sldMidtone
            // 
            this.sldMidtone.AccessibleDescription = resources.GetString("sldMidtone.AccessibleDescription");
            this.sldMidtone.AccessibleName = resources.GetString("sldMidtone.AccessibleName");
            this.sldMidtone.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldMidtone.Anchor")));
            this.sldMidtone.BackColor = System.Drawing.Color.Transparent;
            this.sldMidtone.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldMidtone.BackgroundImage")));
            this.sldMidtone.BigValue = 4F;
            this.sldMidtone.CurrentValue = 0F;
            this.sldMidtone.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldMidtone.Dock")));
            this.sldMidtone.Enabled = ((bool)(resources.GetObject("sldMidtone.Enabled")));
            this.sldMidtone.Font = ((System.Drawing.Font)(resources.GetObject("sldMidtone.Font")));
            this.sldMidtone.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldMidtone.ImeMode")));
            this.sldMidtone.Location = ((System.Drawing.Point)(resources.GetObject("sldMidtone.Location")));
            this.sldMidtone.MaxValue = 10F;
            this.sldMidtone.MinValue = -10F;
            this.sldMidtone.Name = "sldMidtone";
            this.sldMidtone.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldMidtone.RightToLeft")));
            this.sldMidtone.ShowScale = false;
            this.sldMidtone.ShowText = true;
            this.sldMidtone.Size = ((System.Drawing.Size)(resources.GetObject("sldMidtone.Size")));
            this.sldMidtone.SmallValue = 0.1F;
            this.sldMidtone.TabIndex = ((int)(resources.GetObject("sldMidtone.TabIndex")));
            this.sldMidtone.Text = resources.GetString("sldMidtone.Text");
            this.sldMidtone.TextHeight = 15;
            this.sldMidtone.Visible = ((bool)(resources.GetObject("sldMidtone.Visible")));
            // 
            // sldBlackClip
            // 
            this.sldBlackClip.AccessibleDescription = resources.GetString("sldBlackClip.AccessibleDescription");
            this.sldBlackClip.AccessibleName = resources.GetString("sldBlackClip.AccessibleName");
            this.sldBlackClip.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldBlackClip.Anchor")));
            this.sldBlackClip.BackColor = System.Drawing.Color.Transparent;
            this.sldBlackClip.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldBlackClip.BackgroundImage")));
            this.sldBlackClip.BigValue = 3F;
            this.sldBlackClip.CurrentValue = 0F;
            this.sldBlackClip.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldBlackClip.Dock")));
            this.sldBlackClip.Enabled = ((bool)(resources.GetObject("sldBlackClip.Enabled")));
            this.sldBlackClip.Font = ((System.Drawing.Font)(resources.GetObject("sldBlackClip.Font")));
            this.sldBlackClip.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldBlackClip.ImeMode")));
            this.sldBlackClip.Location = ((System.Drawing.Point)(resources.GetObject("sldBlackClip.Location")));
            this.sldBlackClip.MaxValue = 10F;
            this.sldBlackClip.MinValue = 0F;
            this.sldBlackClip.Name = "sldBlackClip";
            this.sldBlackClip.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldBlackClip.RightToLeft")));
            this.sldBlackClip.ShowScale = false;
            this.sldBlackClip.ShowText = true;
            this.sldBlackClip.Size = ((System.Drawing.Size)(resources.GetObject("sldBlackClip.Size")));
            this.sldBlackClip.SmallValue = 0.1F;
            this.sldBlackClip.TabIndex = ((int)(resources.GetObject("sldBlackClip.TabIndex")));
            this.sldBlackClip.Text = resources.GetString("sldBlackClip.Text");
            this.sldBlackClip.TextHeight = 15;
            this.sldBlackClip.Visible = ((bool)(resources.GetObject("sldBlackClip.Visible")));
            // 
            // sldWhiteClip
            // 
            this.sldWhiteClip.AccessibleDescription = resources.GetString("sldWhiteClip.AccessibleDescription");
            this.sldWhiteClip.AccessibleName = resources.GetString("sldWhiteClip.AccessibleName");
            this.sldWhiteClip.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldWhiteClip.Anchor")));
            this.sldWhiteClip.BackColor = System.Drawing.Color.Transparent;
            this.sldWhiteClip.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldWhiteClip.BackgroundImage")));
            this.sldWhiteClip.BigValue = 3F;
            this.sldWhiteClip.CurrentValue = 0F;
            this.sldWhiteClip.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldWhiteClip.Dock")));
            this.sldWhiteClip.Enabled = ((bool)(resources.GetObject("sldWhiteClip.Enabled")));
            this.sldWhiteClip.Font = ((System.Drawing.Font)(resources.GetObject("sldWhiteClip.Font")));
            this.sldWhiteClip.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldWhiteClip.ImeMode")));
            this.sldWhiteClip.Location = ((System.Drawing.Point)(resources.GetObject("sldWhiteClip.Location")));
            this.sldWhiteClip.MaxValue = 10F;
            this.sldWhiteClip.MinValue = 0F;
            this.sldWhiteClip.Name = "sldWhiteClip";
            this.sldWhiteClip.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldWhiteClip.RightToLeft")));
            this.sldWhiteClip.ShowScale = false;
            this.sldWhiteClip.ShowText = true;
            this.sldWhiteClip.Size = ((System.Drawing.Size)(resources.GetObject("sldWhiteClip.Size")));
            this.sldWhiteClip.SmallValue = 0.1F;
            this.sldWhiteClip.TabIndex = ((int)(resources.GetObject("sldWhiteClip.TabIndex")));
            this.sldWhiteClip.Text = resources.GetString("sldWhiteClip.Text");
            this.sldWhiteClip.TextHeight = 15;
            this.sldWhiteClip.Visible = ((bool)(resources.GetObject("sldWhiteClip.Visible")));
            // 
            // sldShadows
            // 
            this.sldShadows.AccessibleDescription = resources.GetString("sldShadows.AccessibleDescription");
            this.sldShadows.AccessibleName = resources.GetString("sldShadows.AccessibleName");
            this.sldShadows.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldShadows.Anchor")));
            this.sldShadows.BackColor = System.Drawing.Color.Transparent;
            this.sldShadows.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldShadows.BackgroundImage")));
            this.sldShadows.BigValue = 3F;
            this.sldShadows.CurrentValue = 0F;
            this.sldShadows.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldShadows.Dock")));
            this.sldShadows.Enabled = ((bool)(resources.GetObject("sldShadows.Enabled")));
            this.sldShadows.Font = ((System.Drawing.Font)(resources.GetObject("sldShadows.Font")));
            this.sldShadows.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldShadows.ImeMode")));
            this.sldShadows.Location = ((System.Drawing.Point)(resources.GetObject("sldShadows.Location")));
            this.sldShadows.MaxValue = 10F;
            this.sldShadows.MinValue = 0F;
            this.sldShadows.Name = "sldShadows";
            this.sldShadows.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldShadows.RightToLeft")));
            this.sldShadows.ShowScale = false;
            this.sldShadows.ShowText = true;
            this.sldShadows.Size = ((System.Drawing.Size)(resources.GetObject("sldShadows.Size")));
            this.sldShadows.SmallValue = 0.1F;
            this.sldShadows.TabIndex = ((int)(resources.GetObject("sldShadows.TabIndex")));
            this.sldShadows.Text = resources.GetString("sldShadows.Text");
            this.sldShadows.TextHeight = 15;
            this.sldShadows.Visible = ((bool)(resources.GetObject("sldShadows.Visible")));
            // 
            // sldAccentuation
            // 
            this.sldAccentuation.AccessibleDescription = resources.GetString("sldAccentuation.AccessibleDescription");
            this.sldAccentuation.AccessibleName = resources.GetString("sldAccentuation.AccessibleName");
            this.sldAccentuation.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldAccentuation.Anchor")));
            this.sldAccentuation.BackColor = System.Drawing.Color.Transparent;
            this.sldAccentuation.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldAccentuation.BackgroundImage")));
            this.sldAccentuation.BigValue = 3F;
            this.sldAccentuation.CurrentValue = 0F;
            this.sldAccentuation.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldAccentuation.Dock")));
            this.sldAccentuation.Enabled = ((bool)(resources.GetObject("sldAccentuation.Enabled")));
            this.sldAccentuation.Font = ((System.Drawing.Font)(resources.GetObject("sldAccentuation.Font")));
            this.sldAccentuation.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldAccentuation.ImeMode")));
            this.sldAccentuation.Location = ((System.Drawing.Point)(resources.GetObject("sldAccentuation.Location")));
            this.sldAccentuation.MaxValue = 10F;
            this.sldAccentuation.MinValue = -10F;
            this.sldAccentuation.Name = "sldAccentuation";
            this.sldAccentuation.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldAccentuation.RightToLeft")));
            this.sldAccentuation.ShowScale = false;
            this.sldAccentuation.ShowText = true;
            this.sldAccentuation.Size = ((System.Drawing.Size)(resources.GetObject("sldAccentuation.Size")));
            this.sldAccentuation.SmallValue = 0.1F;
            this.sldAccentuation.TabIndex = ((int)(resources.GetObject("sldAccentuation.TabIndex")));
            this.sldAccentuation.Text = resources.GetString("sldAccentuation.Text");
            this.sldAccentuation.TextHeight = 15;
            this.sldAccentuation.Visible = ((bool)(resources.GetObject("sldAccentuation.Visible")));
            // 
            // sldColorSaturation
            // 
            this.sldColorSaturation.AccessibleDescription = resources.GetString("sldColorSaturation.AccessibleDescription");
            this.sldColorSaturation.AccessibleName = resources.GetString("sldColorSaturation.AccessibleName");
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
            // sldBlendingPoint
            // 
            this.sldBlendingPoint.AccessibleDescription = resources.GetString("sldBlendingPoint.AccessibleDescription");
            this.sldBlendingPoint.AccessibleName = resources.GetString("sldBlendingPoint.AccessibleName");
            this.sldBlendingPoint.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("sldBlendingPoint.Anchor")));
            this.sldBlendingPoint.BackColor = System.Drawing.Color.Transparent;
            this.sldBlendingPoint.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sldBlendingPoint.BackgroundImage")));
            this.sldBlendingPoint.BigValue = 3F;
            this.sldBlendingPoint.CurrentValue = 0F;
            this.sldBlendingPoint.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("sldBlendingPoint.Dock")));
            this.sldBlendingPoint.Enabled = ((bool)(resources.GetObject("sldBlendingPoint.Enabled")));
            this.sldBlendingPoint.Font = ((System.Drawing.Font)(resources.GetObject("sldBlendingPoint.Font")));
            this.sldBlendingPoint.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("sldBlendingPoint.ImeMode")));
            this.sldBlendingPoint.Location = ((System.Drawing.Point)(resources.GetObject("sldBlendingPoint.Location")));
            this.sldBlendingPoint.MaxValue = 10F;
            this.sldBlendingPoint.MinValue = -10F;
            this.sldBlendingPoint.Name = "sldBlendingPoint";
            this.sldBlendingPoint.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("sldBlendingPoint.RightToLeft")));
            this.sldBlendingPoint.ShowScale = false;
            this.sldBlendingPoint.ShowText = true;
            this.sldBlendingPoint.Size = ((System.Drawing.Size)(resources.GetObject("sldBlendingPoint.Size")));
            this.sldBlendingPoint.SmallValue = 0.1F;
            this.sldBlendingPoint.TabIndex = ((int)(resources.GetObject("sldBlendingPoint.TabIndex")));
            this.sldBlendingPoint.Text = resources.GetString("sldBlendingPoint.Text");
            this.sldBlendingPoint.TextHeight = 15;
            this.sldBlendingPoint.Visible = ((bool)(resources.GetObject("sldBlendingPoint.Visible")));
            // 
            // AdjustSlidersControl
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.roundedPanel1);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "AdjustSlidersControl";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.roundedPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Every slider change counts as manual.
        /// </summary>
        private void SliderValueChanged(object obj, SliderArgs args) {
            // The SliderArgs are ignored, so listeners learn only that something changed and must
            // read the properties to find which value moved.
            FireSettingsChangedEvent(true);
        }
        private void Image360CheckedChanged(object sender, EventArgs e) {
            // Clicks and code that sets Checked reach this handler alike, so both are reported as
            // manual.
            FireSettingsChangedEvent(true);
        }
    }
}
