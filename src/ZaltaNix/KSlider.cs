/*
 * Implements a horizontal slider control drawn from bitmaps, with a strip of TextHeight pixels
 * above the track when ShowText is set and a hidden text box for typing a value. A mouse press is
 * sorted into a click region by hit-testing. A release in the same region steps the value, jumps
 * to a trail position or opens the editor. Dragging the cursor or holding an arrow key moves the
 * value and raises SliderValueChanging, and ending that gesture raises SliderValueChanged if the
 * value moved. Every paint calls InitSlider, so changes to the range or step show up on the next
 * repaint.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Quarevel.Misc;
using Quarevel.Utils;

namespace ZaltaNix
{
    public partial class KSlider : Control
    {
        private const string TextFontType = "Tahoma";
        private const GraphicsUnit TextFontUnit = GraphicsUnit.Point;
        private const FontStyle TextFontWeigth = FontStyle.Regular;
        /// <summary>
        /// The normal and selected font settings are equal, so focus changes rebuild an identical
        /// font.
        /// </summary>
        private const float TextFontSize = 8.6f;

        private const FontStyle TextFontWeigthSelected = FontStyle.Regular;
        private const float TextFontSizeSelected = 8.6f;

        private const int SliderOffsetHeight = 2;
        /// <summary>
        /// Track width is the control width minus this, leaving room for the cursor at either end.
        /// </summary>
        private const int CursorWidth = 12;

        private const int TrailDeltaHeight = 2;
        private const int TrailDeltaWidth = 4;

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Read only by GetTextImage, where true keeps the caption black while the control is
        /// disabled.
        /// </summary>
        bool enableSmooth = false;
        // SLIDER_VALUE_CHANGED
        public delegate void SliderValueHandler(Object obj, SliderArgs args);
        public event SliderValueHandler SliderValueChanged;
        // SLIDER_VALUE_CHANGING
        public event SliderValueHandler SliderValueChanging;

        /// <summary>
        /// Exposes enableSmooth under this name; it affects only the caption brush chosen in
        /// GetTextImage.
        /// </summary>
        public bool DisableForSmoothing
        {
            get { return enableSmooth; }
            set { enableSmooth = value; }
        }

        #region enum
        /// <summary>
        /// Hit-test result stored on mouse down and compared with the region under the mouse on
        /// release, so a click counts only when both match.
        /// </summary>
        private enum EClickRegion
        {
            None = 0,
            LeftSlider,
            RightSlider,
            Cursor,
            LeftTrail,
            RightTrail,
            TextVal
        }
        #endregion

        #region Slider state
        private Bitmap imageLeft;
        private Bitmap imageRight;
        private Bitmap imageTrail;
        private Bitmap imageCursor;
        private Bitmap imageCursorActive;
        private Bitmap imageCursorDisabled;
        private Bitmap imageCursorPressed;

        private Bitmap[] trailImages;

        private Rectangle rectLeft;
        private Rectangle rectRight;
        private Rectangle rectCursor;

        /// <summary>
        /// Region from the last mouse down; OnMouseUp resets it to None, even when a handler
        /// throws.
        /// </summary>
        private EClickRegion clickRegion = EClickRegion.None;
        private bool showScale = true;
        private bool showText = true;
        private int textHeight = 30;

        //this variable on true if the the left button is pressed and we are in drag mode
        private bool inDragMode = false;
        /// <summary>
        /// Value when the drag began; OnMouseUp compares against it to decide whether to raise
        /// SliderValueChanged.
        /// </summary>
        private float startDragValue = 0;
        /// <summary>
        /// Distance from the cursor's visible left edge to the press point, so the cursor does not
        /// jump under the mouse when dragging starts.
        /// </summary>
        private int dragOffset = 0;
                
        //this variable on true if a key is pressed and we are in key pressed mode
        private bool inKeyPress = false;
        /// <summary>
        /// Value captured at the first key down of a held-key run, since auto-repeat keeps
        /// inKeyPress true; OnKeyUp compares against it.
        /// </summary>
        private float keyPressValue = 0;

        private int trailWidth;
        /// <summary>
        /// Number of SmallValue steps between MinValue and MaxValue, rounded; with min 0, max 100
        /// and step 1 this is 100.
        /// </summary>
        private int valueRange;
        private int cursorPosition;
        /// <summary>
        /// Pixels per step; with a 200-pixel track and 100 steps this is 2.
        /// </summary>
        private float cursorPixInc;
        private Font textFont;
        private StringFormat textFormat;
        private float minValue;
        private float maxValue;
        private float smallValue;
        private float bigValue;
        private float curValue;
        /// <summary>
        /// Its size is the one given to the text box when InitSlider creates it.
        /// </summary>
        private Rectangle rectLastValueText;
        private KTextSliderControl txtVal;
        private bool firstTime;
        #endregion

        #region Properties
        [CategoryAttribute("Behavior")]
        public float CurrentValue
        {
            get { return curValue; }
            // A value outside MinValue..MaxValue is ignored without notice, but the control still
            // repaints; no event is raised here, which is left to SetValue.
            set 
            { 
                if(value >= minValue && value <= maxValue) 
                    curValue = value; 
                Refresh();
            }
        }
        [CategoryAttribute("Behavior")]
        public float MinValue
        {
            get { return minValue; }
            set { minValue = value; }
        }

        [CategoryAttribute("Behavior")]
        public float MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }
        [CategoryAttribute("Behavior")]
        public float SmallValue
        {
            get { return smallValue; }
            set { smallValue = value; }
        }
        [CategoryAttribute("Behavior")]
        public float BigValue
        {
            get { return bigValue; }
            set { bigValue = value; }
        }

        [CategoryAttribute("Appearance")]
        public bool ShowScale
        {
            get { return showScale; }
            set { showScale = value; }
        }

        [CategoryAttribute("Appearance")]
        public bool ShowText
        {
            get { return showText; }
            set { showText = value; }
        }

        public int TextHeight
        {
            get { return textHeight; }
            set { textHeight = value; }
        }

        public int SliderHeight
        {
            // Fixed height of the track bitmap that GetSliderImage builds.
            get { return 16; }
        }

        private bool IsSliderMoving
        {
            get { return (inDragMode || inKeyPress) ? true : false; }
        }

        private Bitmap ImageCursor
        {
            // Precedence: disabled first, then pressed while focused and dragging or key-stepping,
            // then active while focused, else the normal image.
            get
            {
                if(!Enabled) return imageCursorDisabled;
                else if(this.Focused)
                {
                    if(this.IsSliderMoving) return imageCursorPressed;
                    else return imageCursorActive;
                }
                else return imageCursor;
            }
        }
        private Rectangle CursorVisibleRect
        {
            // rectCursor is in track coordinates; shifting left by half the cursor image and down
            // past the text strip gives its position in control coordinates, as used for mouse
            // hit-testing.
            get 
            { 
                Rectangle res = new Rectangle(rectCursor.Location, rectCursor.Size);
                res.Offset(-imageCursor.Width/2,0);
                if(ShowText) res.Offset(0, TextHeight);
                return res;
            }
        }
        private Rectangle CursorExpandedRect
        {
            // Enlarges the grab area around the cursor: for a visible rectangle at (100,30) sized
            // 12x16, the offset gives (95,28), and inflating by 10 and 4 on each side gives
            // (85,24) sized 32x24.
            get
            {
                Rectangle res = new Rectangle(CursorVisibleRect.Location, CursorVisibleRect.Size);
                res.Offset(-5, -2);
                res.Inflate(10, 4);
                return res;
            }
        }
        #endregion

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // A width of 212 gives a 200-pixel track; InitSlider reads this, so a resize takes
            // effect on the next paint.
            trailWidth = this.Size.Width - CursorWidth;
        }

        public delegate string SliderLabelFunction(float sliderValue);
        public delegate float SliderInvertFunction(float sliderValue);

        public void InitSlider()
        {
            // Step count and pixel scale are recomputed on each call, because range, step and
            // width can all change between paints.
            valueRange = (int)(Math.Round((maxValue - minValue)/smallValue));
            cursorPixInc = ((float)trailWidth)/valueRange;
            CalcCursorRectangle();

            // GetSliderImage calls this on every paint; the text box is built and added only once.
            if(this.txtVal != null) return;
            this.txtVal = new KTextSliderControl(this);
            txtVal.Font = this.textFont;
            txtVal.Location = new Point(Width - 50, this.TextHeight);
            txtVal.Size = rectLastValueText.Size;
            txtVal.Visible = false;
            txtVal.Parent = this;
            txtVal.LostFocus += new EventHandler(ValueTextLostFocus);
            txtVal.BorderStyle = BorderStyle.FixedSingle;

            Color parentBackColor = Color.Gray;

            Control theParent = this;
            while(theParent.Parent != null)
                theParent = theParent.Parent;
            if(theParent != null) parentBackColor = theParent.BackColor;

            txtVal.BackColor = Color.FromArgb(190, 190, 190);
            this.txtVal.AcceptsReturn = false;
            this.Controls.Add(this.txtVal);
            this.txtVal.CausesValidation = true;
        }
        
        
        public SliderLabelFunction LabelFunction;
        public SliderInvertFunction UnLabelFunction;

        private static string DefaultLabelFunction(float sliderValue)
        {
            return "" + ((int)sliderValue);    
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// The strip from the right edge of the left end image to the cursor's left edge; when the
        /// cursor sits further left the width is negative and nothing is contained.
        /// </summary>
        private bool IsLeftTrail(int x, int y)
        {
            Point ptLeftTrailPoint = new Point(rectLeft.X + rectLeft.Width, rectLeft.Y);
            Size szLeftTrailRect = new Size(rectCursor.X - ptLeftTrailPoint.X, rectCursor.Height);
            Rectangle rectLeftTrail = new Rectangle(ptLeftTrailPoint, szLeftTrailRect);
            return rectLeftTrail.Contains(x, y);
        }
        private bool IsRightTrail(int x, int y)
        {
            // The strip from the cursor's right edge to the left edge of the right end image, with
            // the cursor's height.
            Point ptRightTrailPoint = new Point(rectCursor.X + rectCursor.Width, rectRight.Y);
            Size szRightTrailRect = new Size(rectRight.X - ptRightTrailPoint.X, rectCursor.Height);
            Rectangle rectRightTrail = new Rectangle(ptRightTrailPoint, szRightTrailRect);
            return rectRightTrail.Contains(x, y);
        }

        private bool IsTextValue(int x, int y)
        {
            String cur = this.LabelFunction(this.curValue);
            int textValueWidth = 100;
            // A 100-pixel-wide area at the top right, from y 0 down to rectRight.Y; OnPaint sets
            // that to TextHeight only when ShowText is on, else the area has no height and never
            // matches.
            Point ptTextValue = new Point(this.Width - textValueWidth - rectRight.Width/2, 0);
            Size szTextValue = new Size(textValueWidth, rectRight.Y);
            Rectangle rectTextValue = new Rectangle(ptTextValue, szTextValue);
            return rectTextValue.Contains(x, y);
        }

        /// <summary>
        /// Order matters where areas overlap: the trail strips win over the enlarged cursor area,
        /// and the end images and text area are tried last.
        /// </summary>
        private EClickRegion DetermineRegion(int x, int y)
        {
            if(IsLeftTrail(x, y)) return EClickRegion.LeftTrail;
            if(IsRightTrail(x, y)) return EClickRegion.RightTrail;
            if(CursorExpandedRect.Contains(x, y)) return EClickRegion.Cursor;
            if(rectLeft.Contains(x, y)) return EClickRegion.LeftSlider;
            if(rectRight.Contains(x, y)) return EClickRegion.RightSlider;
            if(IsTextValue(x, y)) return EClickRegion.TextVal;
            return EClickRegion.None;
        }

        private void InitializeComponent()
        {
        }

        private void RaiseValueChanged(float val) 
        {
            if(SliderValueChanged != null)
                SliderValueChanged(this, new SliderArgs(val));
        }
        private void RaiseValueChanged() 
        {
            RaiseValueChanged(this.curValue);
        }
        private void RaiseValueChanging(float val) 
        {
            if(SliderValueChanging != null)
                SliderValueChanging(this, new SliderArgs(val));
        }
        private void RaiseValueChanging() 
        {
            RaiseValueChanging(this.curValue);
        }

        /// <summary>
        /// Raises SliderValueChanged only when the value actually changed, so a value outside the
        /// range, which CurrentValue ignores, raises nothing.
        /// </summary>
        public void SetValue(float newValue)
        {
            float oldValue = CurrentValue;
            if(oldValue != newValue)
            {
                CurrentValue = newValue;
                if(CurrentValue != oldValue) RaiseValueChanged();
            }
        }

        /// <summary>
        /// Shows the inline editor over the value text, with a trailing percent sign stripped so
        /// the box holds a bare number, and all text selected so typing replaces it.
        /// </summary>
        private void EditValue()
        {
            if(txtVal == null) return;

            String st = LabelFunction(curValue);
            if(st.EndsWith("%"))
                st = st.Substring(0, st.Length - 1);

            int textWidth = 50;
            txtVal.Location = new Point(Width - textWidth, 0);
            txtVal.Multiline = true;
            txtVal.Size = new Size(textWidth, this.textHeight + 2);
            txtVal.Text = st;
            txtVal.Visible = true;
            txtVal.Focus();
            txtVal.Select(0, txtVal.Text.Length);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Focus is taken so arrow keys reach this control after any click.
            if(!this.Focused) Focus();

            this.clickRegion = DetermineRegion(e.X, e.Y);
            Console.WriteLine("Click region is {0} ({1},{2}) from {3}", this.clickRegion, e.X, e.Y, this.CursorVisibleRect);

            if(clickRegion == EClickRegion.Cursor)
            {
                //set the variable to on - we are going to drag
                inDragMode = true;
                this.startDragValue = this.curValue;
                // Only a press on the cursor region starts a drag; other regions act on release.
                dragOffset = e.X - this.CursorVisibleRect.Left;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // The finally block ends every gesture the same way, even if an event handler throws.
            try
            {
            base.OnMouseUp(e);

                EClickRegion curRegion = DetermineRegion(e.X, e.Y);

                // here we should do something special only if this is click and not drag stop

                if(this.clickRegion == curRegion)
                {
                    if(clickRegion == EClickRegion.LeftSlider)
                    {
                        // One SmallValue step down, clamped to MinValue; the right end does the
                        // same upward, clamped to MaxValue.
                        float newVal = curValue - smallValue;
                        if((newVal > this.minValue))
                            this.curValue = newVal;
                        else this.curValue = minValue;
                        this.Invalidate();
                        this.RaiseValueChanged();
                    }
                    if(this.clickRegion == EClickRegion.RightSlider)
                    {
                        float newVal = curValue + smallValue;
                        if((newVal < this.maxValue))
                            this.curValue = newVal;
                        else this.curValue = maxValue;
                        this.Invalidate();
                        this.RaiseValueChanged();
                    }
                    if(clickRegion == EClickRegion.LeftTrail)
                    {
                        // All integer arithmetic before the step multiply, so the result snaps to
                        // whole steps: x 105 with 100 steps over 200 pixels gives 10500/200 = 52,
                        // so value 52 with step 1 and min 0.
                        curValue = e.X*valueRange/trailWidth * smallValue + minValue;
                        this.Invalidate();
                        this.RaiseValueChanged();
                    }
                    if(clickRegion == EClickRegion.RightTrail)
                    {
                        curValue = e.X*valueRange/trailWidth * smallValue + minValue;
                        this.Invalidate();
                        this.RaiseValueChanged();
                    }
                    if(clickRegion == EClickRegion.TextVal)
                    {
                        this.EditValue();
                    }
                }
                // A drag raises SliderValueChanged once on release, and only if the value differs
                // from the value at the start of the drag.
                if(this.inDragMode)
                {
                    if(this.startDragValue != this.curValue)
                    {
                        this.RaiseValueChanged();
                    }
                }
            }
            finally
            {
                this.clickRegion = EClickRegion.None;
                this.inDragMode = false;
                this.Refresh();
            }
        }
          
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if(inDragMode)
            {
                // Adds half the cursor width plus one to the offset position and clamps the result
                // to 0..trailWidth: x 110, offset 4 and a 12-pixel cursor give 113, then
                // 113*100/200 = 56 steps.
                int newPosition = (e.X - this.dragOffset) + this.imageCursor.Size.Width/2 + 1;
                if(newPosition < 0) newPosition = 0;
                if(newPosition > this.trailWidth) newPosition = this.trailWidth;
                this.curValue = (newPosition*valueRange)/trailWidth * this.smallValue + this.minValue;                
                this.Invalidate();
                this.RaiseValueChanging();
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            bool baseKey = base.IsInputKey(keyData); 
            // Left and Right, with or without Shift, and Shift are returned as input keys only
            // when the base class would not treat them so, which keeps them from moving focus.
            Keys key = keyData & ~Keys.Shift;
            if(((key == Keys.Right) || 
                (key == Keys.Left) ||
                (keyData == Keys.Shift)))
                return !baseKey;
            else return baseKey;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return base.ProcessCmdKey (ref msg, keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown (e);
            MiscUtils.TraceMsg("Key downed: val={0}, shift={1}, mod={2}, 3={3}", e.KeyValue, e.Shift, e.Modifiers, e.KeyCode);
            
            // Shift selects the large step; a step that would leave the range is skipped rather
            // than clamped.
            float delta = (e.Shift) ? this.bigValue : this.smallValue;
            // Pressing Shift by itself changes nothing but still marks a key run as started.
            if(e.KeyCode != Keys.ShiftKey)
            {
                if(e.KeyCode == Keys.Right)
                {
                    if(!inKeyPress) keyPressValue = curValue;

                    float newVal = curValue + delta;
                    if((newVal <= this.maxValue)) this.curValue = newVal;
                    this.Refresh();
                    RaiseValueChanging();
                }
                if(e.KeyCode == Keys.Left)
                {
                    if(!inKeyPress) keyPressValue = curValue;
                    float newVal = curValue - delta;
                    if((newVal >= this.minValue)) this.curValue = newVal;
                    this.Refresh();
                    RaiseValueChanging();
                }
                if(e.KeyCode == Keys.Space)
                {
                    EditValue();
                }
            }
            // Set after the arrow cases so the first key down captures keyPressValue and repeats
            // do not overwrite it.
            inKeyPress = true;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp (e);
            if((e.KeyCode == Keys.Right) || (e.KeyCode == Keys.Left))
            {
                // Held arrow keys raise SliderValueChanging on each repeat but SliderValueChanged
                // only once, here, and only if the value moved.
                if(this.keyPressValue != this.curValue)
                    RaiseValueChanged();
            }
            inKeyPress = false;
            this.Refresh();
        }
        #region Painting

        /// <summary>
        /// Draws the source scaled into a new bitmap of the requested size; the caller owns the
        /// result.
        /// </summary>
        private static Bitmap ResizeImage(Bitmap bmIn, int w, int h)
        {
            Bitmap tmp = new Bitmap(w, h);
            
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(tmp);

            Rectangle rec = new Rectangle(0, 0, w, h);
            g.DrawImage(bmIn, rec);

            g.Dispose();
            return tmp;
        }

        private Bitmap GetTextImage()
        {
            // Draws the control's Text at the left and the label of the current value
            // right-aligned, measured so it ends at the control's right edge.
            Bitmap res = new Bitmap(this.Width, TextHeight);
            Graphics g = System.Drawing.Graphics.FromImage(res);
            g.DrawString(this.Text, this.textFont, (this.Enabled || enableSmooth) ? Brushes.Black : Brushes.DarkGray, 0, 0);
            String valText = this.LabelFunction(this.curValue);
            g.DrawString(valText, this.textFont, Brushes.Black, this.Width - g.MeasureString(valText, this.textFont).Width, 0);
            g.Dispose();
            return res;
        }

        /// <summary>
        /// Changes the bitmap in place and returns it, so callers pass a copy; white pixels are
        /// kept, and each other channel is shifted and clamped to 0..255, so a red of 250 plus 20
        /// becomes 255.
        /// </summary>
        private static Bitmap GetColorTonedImage(Bitmap bm, short redToAdd, short greenToAdd, short blueToAdd)
        {
            Color clr;

            for (int x = 0; x < bm.Width; x++)
            {
                for (int y = 0; y < bm.Height; y++)
                {
                    Color c = bm.GetPixel(x, y);

                    //Fill Non-White with color
                    if (c != Color.White)
                        clr = Color.FromArgb(	c.A,
												Math.Min(255, Math.Max(0, c.R + redToAdd)),
												Math.Min(255, Math.Max(0, c.G + greenToAdd)),
												Math.Min(255, Math.Max(0, c.B + blueToAdd)));
                    else
                        clr = c;
                    bm.SetPixel(x, y, clr);
                }
            }
            return bm;
        }
        private static Bitmap GetGrayTonedImage(Bitmap bm, short toneToAdd)
        {
            return GetColorTonedImage(bm, toneToAdd, toneToAdd, toneToAdd);
        }

        private Bitmap GetMovingArrowImage(float valRatio)
        {
            // Tones a copy of the cursor; a ratio of 0.5 adds 50 to each channel.
            Bitmap res = new Bitmap(this.imageCursor);
            Byte tone = (Byte)(valRatio*100);
            return GetGrayTonedImage(res, tone);
        }

        private Bitmap GetSliderImage()
        {
            Bitmap res = new Bitmap(this.Width, SliderHeight);            
            Graphics g = System.Drawing.Graphics.FromImage(res);
            // Rescales on every paint.
            this.InitSlider();
            float ratio = (curValue - minValue) / maxValue;
            
            // A track 4 pixels high, or 5 when the left image height is odd, centred at y 6. With
            // 10-pixel end images and width 212 it starts at x 6 and is 212 - 20 + 8 = 200 wide.
            Rectangle rect = new Rectangle(imageLeft.Width - TrailDeltaWidth, SliderHeight/2 - TrailDeltaHeight, Size.Width - imageLeft.Width - imageRight.Width + 8, 4  + imageLeft.Height%2);
            Rectangle brushRect = new Rectangle(rect.Location, rect.Size);
            brushRect.Inflate(1, 1);
            int shadowTone, backTone;
            shadowTone = 204;
            backTone = 102;
            
            Brush trailBrush = new System.Drawing.Drawing2D.LinearGradientBrush(rect, Color.FromArgb(backTone, backTone, backTone), Color.FromArgb(shadowTone, shadowTone, shadowTone), System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
            // After inflating by one pixel, the height is forced to 8 for the joined trail images.
            brushRect.Height = 8;
            imageTrail = ControlImages.BuildJoinedControl(
                this.trailImages,
                brushRect.Size, true);
            g.DrawImage(imageTrail, brushRect);            
            
            if(!Enabled)
            {
                Brush disabledBrush = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.BackwardDiagonal, Color.LightGray, Color.FromArgb(186, 186, 186));
                // The hatch leaves a one-pixel border of the trail visible.
                g.FillRectangle(disabledBrush, brushRect.X + 1, brushRect.Y + 1, brushRect.Width - 2, brushRect.Height - 2);
                disabledBrush.Dispose();
            }

            g.DrawImage(this.ImageCursor, this.rectCursor);

            g.Dispose();
            trailBrush.Dispose();
            return res;
        }
        
        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;

            int startPos = 0;
            if(showText)
            {
                startPos = this.TextHeight;
                DrawText(g);
            }

            // Hit-testing reads these Y values, so regions follow the layout of the last paint.
            rectLeft.Y = rectRight.Y = startPos;
            using(Bitmap slider = GetSliderImage())
                g.DrawImage(slider, 0, startPos);
             
            base.OnPaint(pe);
        }
        #endregion

        #region Internal Working

        void ValueChange(Object obj, SliderArgs args) 
        {
            this.Refresh();
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter (e);
            OnEnter(this, e);
        }
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave (e);
            OnLeave(this, e);
        }
        protected void OnEnter(Object sender, EventArgs e)
        {
            // Rebuilds the font with the same settings on entry and exit and repaints, so the
            // cursor image changes with focus.
            this.textFont = new Font(TextFontType, TextFontSize, TextFontWeigth, TextFontUnit);
            this.Refresh();
        }

        protected void OnLeave(Object sender, EventArgs e)
        {
            this.textFont = new Font(TextFontType, TextFontSize, TextFontWeigth, TextFontUnit);
            this.Refresh();
        }

        private void ControlEnabledChanged(Object sender, EventArgs e)
        {
            this.Refresh ();
        }
        

        /// <summary>
        /// Recurses into nested controls first, then subscribes every control under ctrl, at any
        /// depth, to ControlGotFocus.
        /// </summary>
        public static void RegisterFocusChanges(Control ctrl)
        {
            foreach(Control subCtrl in ctrl.Controls)
            {
                if(subCtrl.HasChildren) RegisterFocusChanges(subCtrl);
                subCtrl.GotFocus += new EventHandler(ControlGotFocus);
            }
        }

        // due to strange behavior of focus transfering between controls having the same parent
        // but not having the focus as well as regular
        // we are caching the parent's slider and 
        // if new control gets the focus (the moment we know that we lost the focus - this help us save the value)
        private static KSlider lastEditedSlider = null;
                
        /// <summary>
        /// When another control gets focus just after a slider's text box lost it, a newly focused
        /// slider that is a different slider opens its own editor; the cached slider is cleared in
        /// every case.
        /// </summary>
        private static void ControlGotFocus(Object sender, EventArgs e)
        {
            KSlider slider = sender as KSlider;
            if(slider == null)
            {
                KSlider.lastEditedSlider = null;
            }
            if((KSlider.lastEditedSlider != null) && (KSlider.lastEditedSlider != slider))
            {
                slider.EditValue();
            }
            KSlider.lastEditedSlider = null;
        }

        private void ValueTextLostFocus(Object sender, EventArgs e)
        {
           // Marks this slider as the one whose text box just gave up focus, for ControlGotFocus
           // to read.
           KSlider.lastEditedSlider = this;
        }
        #endregion
    }
}
