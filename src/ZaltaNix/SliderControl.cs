/*
 * A custom WinForms slider holds a float value between a minimum and a maximum, and the user
 * changes it with the end images, clicks on the trail, dragging the cursor or the arrow keys.
 * Mouse-down records which region was hit, and mouse-up acts only when the release lands in that
 * same region, stepping by SmallValue on the end images or BigValue on the trail and clamping to
 * the bounds. Dragging and key presses raise SliderValueChanging on every step and raise
 * SliderValueChanged once on release, if the value moved from where the gesture began. Painting
 * draws into an off-screen bitmap and shades the trail and the cursor image by where the value
 * sits in its range. InitSlider derives its step values from the range properties, so it must run
 * after they are set.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.ComponentModel;
using Quarevel.Misc;

namespace ZaltaNix
{
    public partial class SliderControl : System.Windows.Forms.Control
    {
		#region Helper Members & Types
		/// <summary>
		/// Regions a point can fall in, as chosen by DetermineRegion; None means outside all of
		/// them and is also the state restored after every mouse-up.
		/// </summary>
		private enum EClickRegion
        {
            None		=	0,    
            LeftSlider	=	1,
            RightSlider	=	2,
            Cursor		=	3,
            LeftTrail	=	4,
            RightTrail	=	5
        }

		public delegate void SliderValueHandler(object obj, SliderArgs args);

		private const int CursorWidth		=	18;
		/// <summary>
		/// Pixel offsets by which OnPaint places the background trail: it starts TrailDeltaWidth
		/// left of the left image's edge and TrailDeltaHeight above its vertical middle.
		/// </summary>
		private const int TrailDeltaHeight	=	3;
		private const int TrailDeltaWidth	=	4; 
		#endregion

		#region Member Variables
		private System.ComponentModel.Container components = null;
		private SliderValueHandler valueChangedHandler;
		private SliderValueHandler valueChangingHandler;

		private Bitmap          imageLeft;
        private Bitmap          imageRight;
        private Bitmap          imageCursor;
        private Rectangle       rectLeft;
        private Rectangle       rectRight;
        private Rectangle       rectCursor;
        /// <summary>
        /// Region under the pointer at mouse-down; OnMouseUp compares it with the release region
        /// and resets it in its finally block.
        /// </summary>
        private EClickRegion    clickRegion;

        /// <summary>
        /// inDragMode lasts from a mouse-down on the cursor to the next mouse-up; inKeyPress stays
        /// true during key auto-repeat, so keyPressValue keeps the value from the first press.
        /// </summary>
        private bool            showScale	= false,
                                inDragMode	= false,
                                inKeyPress	= false;

        /// <summary>
        /// Values at the start of a key or drag gesture, compared with curValue on release to
        /// decide whether Changed is raised.
        /// </summary>
        private float           keyPressValue,
                                dragStartValue;

        /// <summary>
        /// trailWidth is the pixel length the cursor travels; valueRange and cursorPixInc are
        /// derived from it by InitSlider.
        /// </summary>
        private int trailWidth      =       0,
                    valueRange		=		0,
                    cursorPosition  =       0;
        
        private float cursorPixInc  =       0.0F;

        private float   minValue    =       0.0F,
                        maxValue    =       0.0F,
                        smallValue  =       0.0F,
                        bigValue    =       0.0F,
                        curValue    =       0.0F;
		#endregion

		#region Custom Events
		/// <summary>
		/// Add and remove are Synchronized, so they lock on the instance and concurrent subscribers
		/// can't overwrite each other's handler lists. Raised after end-image and trail clicks, and
		/// once at the end of a drag or key press that changed the value.
		/// </summary>
		public event SliderValueHandler SliderValueChanged
		{ 
			// synchronized add/remove
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )] 
			add		{ valueChangedHandler += value; } 
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )] 
			remove	{ valueChangedHandler -= value; }
		}
		/// <summary>
		/// Raised with the provisional value on every drag move and every key step, auto-repeat
		/// included.
		/// </summary>
		public event SliderValueHandler SliderValueChanging
		{ 
			// synchronized add/remove
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )] 
			add		{ valueChangingHandler += value; } 
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )] 
			remove	{ valueChangingHandler -= value; }
		}
		#endregion

		#region Public Properties
		[Category("Behavior")]
		public float CurrentValue
		{
			get	{ return curValue; }
			// Stores the value as given: no clamping, no repaint and no event, so a caller who
			// sets it must invalidate the control.
			set	{ curValue = value; }
		}
		/// <summary>
		/// Changing the bounds after InitSlider leaves valueRange and cursorPixInc stale until
		/// InitSlider runs again.
		/// </summary>
		[Category("Behavior")]
		public float MinValue
		{
            get { return minValue; }
            set { minValue = value; }
        }
        [Category("Behavior")]
        public float MaxValue
        {
			get { return maxValue; }
            set { maxValue = value; }
        }
        /// <summary>
        /// Step for end-image clicks and plain arrow keys, and the divisor for InitSlider's step
        /// count.
        /// </summary>
        [Category("Behavior")]
        public float SmallValue
        {
            get { return this.smallValue; }
            set { this.smallValue = value; }
        }
        /// <summary>
        /// Gets or sets slider bigger change factor
        /// </summary>
        [Category("Behavior")]
        public float BigValue
        {
            get { return this.bigValue; }
            set { this.bigValue = value; }
        }
        /// <summary>
        /// Gets or sets if scale is visible
        /// </summary>
        [Category("Appearance")]
        public bool ShowScale
        {
			get { return showScale; }
            set { showScale = value; }
        }
		#endregion

		#region Public Methods
		/// <summary>
		/// Initialize slider - must be called after all properties are set
		/// </summary>
		public void InitSlider()
		{
			// The int cast truncates: 0 to 100 with step 5 gives 20 steps, but 0 to 10 with step 3
			// gives 3.
			valueRange = (int)((maxValue -minValue) / smallValue);
			
			// Pixels per step from the current trailWidth, for example 200 pixels over 20 steps
			// gives 10.
			cursorPixInc = (float)trailWidth / valueRange;
			
            CalcCursorRectangle();
		}
		#endregion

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
			base.Dispose(disposing);
		}

        /// <summary>
        /// The left trail is the strip from the right edge of the left image to the cursor's left
        /// edge, so it shrinks and grows as the cursor moves; with rectLeft at X 0 and width 10 and
        /// the cursor at X 60, it covers X 10 through 59.
        /// </summary>
        private bool isLeftTrail(int x, int y)
        {
            Point point = new Point(rectLeft.X + rectLeft.Width, rectLeft.Y);
            Size size = new Size(rectCursor.X - point.X, rectCursor.Height);
            Rectangle rect = new Rectangle(point, size);

            return rect.Contains(x, y);
        }

        /// <summary>
        /// Mirror of isLeftTrail, spanning from the cursor's right edge up to the right image's X.
        /// </summary>
        private bool isRightTrail(int x, int y)
        {
            Point point = new Point(rectCursor.X + rectCursor.Width, rectCursor.Y);
            Size size = new Size(rectRight.X - point.X, rectCursor.Height);
            Rectangle rect = new Rectangle(point, size);

            return rect.Contains(x, y);
        }

        private EClickRegion DetermineRegion(int x, int y)
        {
            // The cursor is tested first, so it wins wherever it overlaps an end image or the
            // trail.
            if (rectCursor.Contains(x, y))
                return EClickRegion.Cursor;
            else if (rectLeft.Contains(x, y))
                return EClickRegion.LeftSlider;
            else if (rectRight.Contains(x, y))
                return EClickRegion.RightSlider;
            else if (isLeftTrail(x, y))
                return EClickRegion.LeftTrail;
            else if (isRightTrail(x, y))
                return EClickRegion.RightTrail;
            else
                return EClickRegion.None;
        }

		private void InitializeComponent()
		{
		}

		#region EventHandlers
		private void RaiseValueChanged(float val)
        {
            // Copying the delegate to a local before the null test keeps a handler removed in
            // between from causing a call on null.
            SliderValueHandler handler = this.valueChangedHandler;
            if (handler != null)
                handler(this, new SliderArgs(val));
        }
		private void RaiseValueChanged()
        {
            this.RaiseValueChanged(this.curValue);
        }
		private void RaiseValueChanging(float val)
        {
            SliderValueHandler handler = this.valueChangingHandler;
            if (handler != null)
                handler(this, new SliderArgs(val));
        }
		private void RaiseValueChanging()
        {
            this.RaiseValueChanging(this.curValue);
        }
		#endregion

		#region Win32 EventHandling Virtual Functions
		protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown (e);

            // Taking focus here lets later arrow keys reach OnKeyDown.
            if (!this.Focused)
                base.Focus();
	
            clickRegion = DetermineRegion(e.X, e.Y);

            if (clickRegion == EClickRegion.Cursor)
            {
                // Only a press on the cursor starts a drag; dragStartValue lets OnMouseUp decide
                // whether Changed is due.
                inDragMode = true;
                dragStartValue = curValue;
            }
        }

        protected override void OnMouseUp (MouseEventArgs e)
        {
			try
			{
				base.OnMouseUp (e);

				EClickRegion mouseUpRegion = DetermineRegion(e.X, e.Y);
				// A press released outside its starting region does nothing, so moving off a
				// button before release cancels the click.
				if (clickRegion == mouseUpRegion)
				{
					if (clickRegion == EClickRegion.LeftSlider)
					{
						// Example: value 3, step 5, minimum 0 gives t = -2, which is not above 0,
						// so the value becomes 0.
						float t = curValue - this.SmallValue;

						if (t > minValue) 
							curValue = t; 
						else 
							curValue = minValue;
						
						base.Invalidate();
						RaiseValueChanged();
					}

					if (clickRegion == EClickRegion.RightSlider)
					{
						float t = curValue + this.SmallValue;

						if (t < maxValue) 
							curValue = t; 
						else 
							curValue = maxValue;
				
						base.Invalidate();
						RaiseValueChanged();
					}

					// Trail clicks move by BigValue toward the side that was clicked, clamped the
					// same way.
					if (clickRegion == EClickRegion.LeftTrail)
					{
						float t = curValue - bigValue;

						if (t > minValue) 
							this.curValue = t; 
						else 
							this.curValue = minValue;
				
						base.Invalidate();
						RaiseValueChanged();
					}

					if (clickRegion == EClickRegion.RightTrail)
					{
						float t = curValue + bigValue;

						if (t < maxValue) 
							curValue = t; 
						else 
							curValue = maxValue;
					
						base.Invalidate();
						RaiseValueChanged();
					}
				}
				// A drag raises Changed once on release, when it moved the value.
				if (this.inDragMode && dragStartValue != curValue)
					RaiseValueChanged();
			}
			finally
			{
				// The finally block clears the gesture state even when a subscriber throws, so the
				// control is not left in drag mode.
				clickRegion = EClickRegion.None;
				this.inDragMode = false;
			}
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove (e);

            if (inDragMode)
            {
                // Pointer offset from the cursor centre's leftmost spot: pointer 70, left image 10
                // wide and cursor 18 wide gives 70 - 10 - 9 + 1 = 52, then it is clamped to 0
                // through trailWidth.
                int x = e.X - this.imageLeft.Size.Width - this.imageCursor.Size.Width / 2 + 1;

                if (x < 0) x = 0;
                if (x > trailWidth) x = trailWidth;

                // The offset along the trail gives the value in proportion; for example x = 50
                // with trailWidth = 100 on a range of 0 to 100 gives 50.
                curValue = minValue + (maxValue - minValue) * x / trailWidth;

                base.Invalidate();
                // Dragging raises Changing; OnMouseUp raises Changed once on release.
                RaiseValueChanging();
            }
        }
		protected override bool IsInputKey(Keys keyData)
        {
            bool isKey = base.IsInputKey (keyData);
            
			// Arrow keys, with or without Shift, and Shift normally go to dialog navigation;
			// inverting the base answer sends them to OnKeyDown instead.
			Keys key = keyData & ~Keys.Shift;
			if ((key == Keys.Right) || (key == Keys.Left) || (keyData == Keys.Shift))
                return !isKey;
            else
                return isKey;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown (e);
			
			// Holding Shift swaps the small step for the big one.
			float t = (e.Shift) ? bigValue : smallValue;
			
            // Shift pressed on its own arrives as ShiftKey and changes no value.
            if (e.KeyCode != Keys.ShiftKey)
            {
                if (e.KeyCode == Keys.Right)
                {
                    // Auto-repeat calls OnKeyDown again and again; only the first call of a press
                    // records the start value.
                    if (!inKeyPress) 
						keyPressValue = curValue;

                    float v = curValue + t;

                    // A step that would reach or pass MaxValue stops at it, as mouse clicks do.
                    if (v < maxValue) 
						curValue = v;
					else
						curValue = maxValue;

                    // Refresh paints at once rather than queueing, so each repeated step shows as
                    // it happens.
                    base.Refresh();

                    RaiseValueChanging();
                }

                if (e.KeyCode == Keys.Left)
                {
                    if (!inKeyPress) 
						keyPressValue = curValue;

                    float v = curValue - t;

                    // A step that would reach or pass MinValue stops at it, as mouse clicks do.
                    if (v > minValue) 
						curValue = v;
					else
						curValue = minValue;

                    base.Refresh();
                    RaiseValueChanging();
                }
            }
			
            inKeyPress = true;
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp (e);

            if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left)
            {
                // Changed is raised once per key press and only if the value differs from the one
                // at the first press.
                if (keyPressValue != curValue)
                    RaiseValueChanged();
            }

            inKeyPress = false;
        }
		#endregion

		#region OnPaint Method (Paint Event handler)
		protected override void OnPaint(PaintEventArgs pe)
        {
            // prepare off-screen buffer
            Bitmap bmp = new Bitmap(base.Width, base.Height);
            // Drawing all parts into one bitmap and copying it to the screen in a single step
            // avoids flicker.
            Graphics g = Graphics.FromImage(bmp);

            // re-calculate cursor's rectangle location
			CalcCursorRectangle();

            float range = this.maxValue - this.minValue;
            // fraction runs from 0 at MinValue to 1 at MaxValue; an empty range yields 0 so that
            // nothing divides by zero.
            float fraction = (range != 0) ? (this.curValue - this.minValue) / range : 0.0F;

            // draw background trail
            int y = (imageLeft.Height - imageLeft.Height % 2) / 2;
            Rectangle bgTrailRect = new Rectangle(
                imageLeft.Width - TrailDeltaWidth,
                y - TrailDeltaHeight,
                Size.Width - imageLeft.Width - imageRight.Width + 8, 
                6 + imageLeft.Height % 2);
            Rectangle bgTrailRect1 = new Rectangle(
                bgTrailRect.Location, 
                bgTrailRect.Size);
            // The copy, grown by one pixel on each side and filled white first, leaves a one-pixel
            // white border around the gradient.
            bgTrailRect1.Inflate (1, 1);

            // At fraction 0 the gradient runs from 51 to 153 and at 1 from 153 to 255, so the
            // trail brightens as the value rises.
            int light = (int)(153 + 102 * fraction);
            int dark = (int)(51 + 102 * fraction);
            LinearGradientBrush bgBrush = new LinearGradientBrush (
				bgTrailRect, 
                Color.FromArgb(dark,dark,dark), 
                Color.FromArgb (light, light, light), 
				LinearGradientMode.Horizontal);

            g.FillRectangle (Brushes.White, bgTrailRect1);
            g.FillRectangle (bgBrush, bgTrailRect);

            // draw left, right images
            g.DrawImage (imageLeft, rectLeft);
            g.DrawImage (imageRight, rectRight);

            // draw cursor
			Bitmap originalImage = new Bitmap(imageCursor);
            
			// The stored cursor image is copied first, so it is left unchanged; every non-white
			// pixel gains up to 100 per channel, capped at 255, and white pixels stay as they are.
			byte lightness = (byte)(fraction * 100);

            for (int x = 0; x < originalImage.Width; x++)
            {
                for (int j = 0; j < originalImage.Height; j++)
                {
                    Color newColor;
                    Color originalColor = originalImage.GetPixel(x, j);

                    if (originalColor != Color.White)
                    {
                        newColor = Color.FromArgb(
                            originalColor.A,
                            Math.Min (255, originalColor.R + lightness),
                            Math.Min (255, originalColor.G + lightness),
                            Math.Min (255, originalColor.B + lightness));
                    }
                    else
                        newColor = originalColor;

                    originalImage.SetPixel (x, j, newColor);
                }
            }
			g.DrawImage (originalImage, rectCursor);

			// Flush off-screen buffer to screen
			pe.Graphics.DrawImage(bmp, 0, 0);

			g.Dispose();
			bmp.Dispose();
			bgBrush.Dispose();
			originalImage.Dispose();

            base.OnPaint(pe);
        }
		#endregion

    }


	namespace Win32.Dialogs
	{
		/// <summary>
		/// Plain structs in the field order of the Win32 NMHDR, OFNOTIFY, POINT and RECT
		/// structures; default sequential layout keeps that order when they are marshalled.
		/// </summary>
		internal struct NMHDR 
		{
			public IntPtr	hwndFrom;
			public IntPtr	idFrom;
			public int		code;
		}

		internal struct OfNotify 
		{
			public NMHDR	hdr;
			public IntPtr	ipOfn;
			public IntPtr	ipFile;
		}

		/// <summary>
		/// Callback shape for a dialog hook: window handle, message, two message parameters and an
		/// IntPtr result.
		/// </summary>
		public delegate IntPtr OfnHookProc(IntPtr hWnd, ushort msg, int wParam, IntPtr lParam);

		internal struct POINT 
		{
			public int X;
			public int Y;
		}

		/// <summary>
		/// As in Win32, right and bottom are edge coordinates, not a width and a height.
		/// </summary>
		internal struct RECT 
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}
	}
}
