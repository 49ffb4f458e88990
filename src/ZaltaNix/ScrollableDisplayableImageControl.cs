/*
 * A Windows Forms user control that puts a DisplayableImageControl under a horizontal and a
 * vertical scroll bar and a corner panel, and keeps the bars and the image offset in step. New
 * photos, zoom changes and control resizes all end in SetScrollValues, which sizes and shows the
 * bars for the scaled image. Scroll bar events and mouse drags both end in PanTo, which passes a
 * pixel offset to the inner control. Mouse events from the inner control are offered either
 * unchanged or shifted by the viewport origin. SetPhotoImage, SetZoom and SetScrollValues
 * re-invoke themselves on the UI thread when called from another thread.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AldeFen;
using Quarevel.Utils;

namespace ZaltaNix
{
	/// <summary>
	/// Summary description for ScrollableDisplayableImageControl.
	/// </summary>
	public partial class ScrollableDisplayableImageControl : System.Windows.Forms.UserControl, IDisplayableImage
	{
		private System.Windows.Forms.HScrollBar scrollHorizontal;
		private System.Windows.Forms.VScrollBar scrollVertical;
		private System.Windows.Forms.StatusBar statusBarDummy;
		private DisplayableImageControl displayImage;
		/// <summary>
		/// Pointer position where a drag started, in the inner control's coordinates.
		/// displayImage_MouseMove measures movement from this point.
		/// </summary>
		private System.Drawing.Point  dragPoint;
		/// <summary>
		/// Horizontal image offset when the drag started; the anchor that drag movement is
		/// subtracted from.
		/// </summary>
		private int dragImageX;
		private int dragImageY;
		private bool allowDragging = true;
		/// <summary>
		/// Mirrors the bar's Visible flag as last set by SetHorizontalScrollValue; SetScrollValues
		/// reads it to lay out the corner panel.
		/// </summary>
		private bool scrollHorizontalVisible;
		private bool scrollVerticalVisible;
		private bool dragging = false;
		private PhotoImage photoImage;
		private System.Windows.Forms.Panel pnlCorner;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Zoom factor used by ImageWidth and ImageHeight; it starts at 1.0 and is changed by
		/// SetPhotoImage and SetZoom.
		/// </summary>
		private float factor = 1.0F;

		/// <summary>
		/// InitializeComponent already hooks TranslateImageMouseDown and TranslateImageMouseUp, so
		/// MouseDown and MouseUp each get a second handler here for drag tracking.
		/// </summary>
		public ScrollableDisplayableImageControl()
		{
			InitializeComponent();
			displayImage.MouseDown += new MouseEventHandler(displayImage_MouseDown);
			displayImage.MouseUp += new MouseEventHandler(displayImage_MouseUp);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The inner control is disposed only if it is not already disposed, and the
				// reference is then cleared.
				if (displayImage != null && !displayImage.IsDisposed)
				{
					displayImage.Dispose();
				}
				displayImage = null;
			}
			base.Dispose( disposing );
		}
		
		public PhotoImage Photo
		{
			get { return photoImage; }
			// Goes through the one-argument overload, so a new photo keeps the current zoom
			// factor.
			set { SetPhotoImage(value); }
		}

		[System.Runtime.InteropServices.DllImport ("User32.Dll")]
		public static extern long SetCursorPos (int x, int y);
 
		[ System.Runtime.InteropServices.DllImport ("User32.Dll")] 
		private static extern bool GetCursorPos(out POINT point); 

		[System.Runtime.InteropServices.DllImport ("User32.Dll")]
		public static extern bool ClientToScreen(IntPtr hWnd, ref POINT point);

		/// <summary>
		/// Matches the Win32 POINT layout of two 32-bit ints used by the user32 calls above.
		/// </summary>
		public struct POINT 
		{ 
			public int x; 
			public int y; 
		} 

		public void SetPhotoImage(PhotoImage image, float factor)
		{
			if (this.InvokeRequired )
			{
				this.Invoke(new SetPhotoHandler(SetPhotoImage),new object[]{image, factor});
				return;
			}
			// The offsets are reset before the new image is stored, so an offset from the old
			// image cannot fall outside the new range.
			scrollHorizontal.Value = 0;
			scrollVertical.Value = 0;
			photoImage = image;
			this.factor = factor;
			// The image and factor are stored before SetScrollValues, because ImageWidth and
			// ImageHeight read both of them.
			displayImage.SetPhotoImage(image, factor);
			SetScrollValues();
		}

		private delegate void SetPhotoHandler(PhotoImage image, float factor);

		public void SetPhotoImage(PhotoImage image)
		{
			SetPhotoImage(image, factor);
		}

		private delegate void SetZoomHandler(float factor);

		private void SetZoom(float factor)
		{
			if (this.InvokeRequired )
			{
				this.Invoke(new SetZoomHandler(SetZoom),new object[]{factor});
				return;
			}
			// The factor must be stored before SetScrollValues, because the scroll ranges come
			// from ImageWidth and ImageHeight. Resetting the values afterwards raises
			// ValueChanged, which pans to (0,0) unless a drag is active.
			this.factor = factor;
			SetScrollValues();
			scrollHorizontal.Value = 0;
			scrollVertical.Value = 0;
			displayImage.ZoomFactor = factor;
		}

		public void ZoomTo(float factor)
		{
			// Routes through the ZoomFactor setter, which leads to SetZoom.
			ZoomFactor = factor;
		}

		public DisplayableImageControl DisplayImage
		{
			get
			{
				return displayImage;
			}
		}

		public void PanTo(int x, int y)
		{
			displayImage.SetNewImagePosition(x, y);
		}

		
		public Point ShowRectangleBox(Rectangle pixelRect)
		{
			Rectangle viewport = new Rectangle(scrollHorizontal.Value, scrollVertical.Value,
				ClientImageWidth, ClientImageHeight);

			// Both offsets stay zero, so the method returns (0,0) in every case.
			int xOffset = 0, yOffset = 0;
			displayImage.ShowRectangleBox(pixelRect);
			return new Point(xOffset,yOffset);
		}

		public void HideRectangleBox()
		{
			displayImage.HideRectangleBox();
		}

		#region Implement required GrabIt! members

		public int ImageWidth
		{
			// Truncated scaled width; for example, a 1000-pixel photo at factor 0.5 gives 500.
			// photoImage must be set first.
			get { return (int)(photoImage.Width*factor); }
		}

		public int ImageHeight
		{
			get { return (int)(photoImage.Height*factor); }
		}

		public Rectangle ViewPort 
		{
			// The origin is the scroll value of each bar that is visible, or 0 when it is hidden;
			// the size is the client area with the bars taken off.
			get { return new Rectangle(scrollHorizontal.Visible ? scrollHorizontal.Value : 0, 
					 	scrollVertical.Visible ? scrollVertical.Value : 0,
				ClientImageWidth, ClientImageHeight); }
		}

		/// <summary>
		/// Only shrinks the control, and only by the amount the client area exceeds the unscaled
		/// photo. For example, a client height of 400 with a 300-pixel photo reduces Height by 100.
		/// </summary>
		public void TrimToImageSize()
		{
			Size s = new Size(Width, Height);
			if (ClientImageHeight > photoImage.Height)
				s.Height -= (ClientImageHeight - photoImage.Height);
			if (ClientImageWidth > photoImage.Width)
				s.Width -= (ClientImageWidth - photoImage.Width);
			if (Size != s)
				Size = s;
		}

		public bool AllowDragging
		{
			get { return allowDragging; }
			set { allowDragging = value; }
		}

		#endregion

		#region Private properties

		private int ClientImageWidth 
		{ 
			// The inner control is docked to fill the whole control, so a visible vertical bar's
			// width is taken off its client width.
			get { return displayImage.ClientSize.Width - (scrollVertical.Visible ? scrollVertical.Width : 0); }
		}

		private int ClientImageHeight
		{ 
			get { return displayImage.ClientSize.Height -  (scrollHorizontal.Visible ? scrollHorizontal.Height : 0); }
		}

		#endregion

		#region Image event handling
		private event MouseEventHandler imageAbsoluteMouseMove;
		/// <summary>
		/// The Absolute events report coordinates shifted by the viewport origin. The plain Image
		/// events below attach directly to the inner control's events.
		/// </summary>
		public event MouseEventHandler ImageAbsoluteMouseMove
		{
			add { imageAbsoluteMouseMove += value; }
			remove { imageAbsoluteMouseMove -= value; }
		}

		public event MouseEventHandler ImageMouseMove
		{
			add { displayImage.MouseMove += value; }
			remove { displayImage.MouseMove -= value; }
		}

		private event MouseEventHandler imageAbsoluteMouseDown;
		public event MouseEventHandler ImageAbsoluteMouseDown
		{
			add { imageAbsoluteMouseDown += value; }
			remove { imageAbsoluteMouseDown -= value; }
		}

		public event MouseEventHandler ImageMouseDown
		{
			add { displayImage.MouseDown += value; }
			remove { displayImage.MouseDown -= value; }
		}

		private event MouseEventHandler imageAbsoluteMouseUp;
		public event MouseEventHandler ImageAbsoluteMouseUp
		{
			add { imageAbsoluteMouseUp += value; }
			remove { imageAbsoluteMouseUp -= value; }
		}

		public event MouseEventHandler ImageMouseUp
		{
			add { displayImage.MouseUp += value; }
			remove { displayImage.MouseUp -= value; }
		}

		public event EventHandler ImageMouseEnter
		{
			add { displayImage.MouseEnter += value; }
			remove { displayImage.MouseEnter -= value; }
		}

		public event EventHandler ImageMouseLeave
		{
			add { displayImage.MouseLeave += value; }
			remove { displayImage.MouseLeave -= value; }
		}

		public event EventHandler ImagePositionChanged
		{
			add { displayImage.ImagePositionChanged += value; }
			remove { displayImage.ImagePositionChanged -= value; }
		}

		private void TranslateMouseEvent(MouseEventHandler evt, object sender, MouseEventArgs me)
		{
			// Adds the viewport origin. A click at (10,20) with the horizontal bar at 150 and the
			// vertical bar hidden is reported as (160,20).
			MouseEventArgs me2 = new MouseEventArgs(me.Button, me.Clicks, me.X + ViewPort.Left, me.Y + ViewPort.Top, me.Delta);
			if (evt != null)
				evt(sender, me2);
		}

		private void TranslateImageMouseMove(object sender, MouseEventArgs e)
		{
			// Fed by the inner control's ImageMouseMove event rather than MouseMove, and writes
			// every move to the console.
			Console.WriteLine("TranslateMouseMove: {0},{1}", e.X, e.Y);
			TranslateMouseEvent(imageAbsoluteMouseMove, sender, e);
		}

		private void TranslateImageMouseUp(object sender, MouseEventArgs e)
		{
			TranslateMouseEvent(imageAbsoluteMouseUp, sender, e);
		}

		private void TranslateImageMouseDown(object sender, MouseEventArgs e)
		{
			TranslateMouseEvent(imageAbsoluteMouseDown, sender, e);
		}

		public event DisplayableImageControl.DisplayImageChangedHandler DisplayImageChanged
		{
			add { displayImage.DisplayImageChanged += value;}
			remove { displayImage.DisplayImageChanged -= value;}
		}
		#endregion

		#region Zoom handling

		public float ZoomFactor
		{
			// Reads the factor back from the inner control; the setter goes through SetZoom.
			get => displayImage.ZoomFactor;
		    set => SetZoom(value);
		}
		#endregion

		#region Mouse position handling

		public Point GetImagePoint(Point mousePoint)
		{
			return displayImage.GetImagePoint(mousePoint);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.scrollHorizontal = new System.Windows.Forms.HScrollBar();
			this.scrollVertical = new System.Windows.Forms.VScrollBar();
			this.statusBarDummy = new System.Windows.Forms.StatusBar();
			this.displayImage = new ZaltaNix.DisplayableImageControl();
			this.pnlCorner = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// scrollHorizontal
			// 
			this.scrollHorizontal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.scrollHorizontal.Location = new System.Drawing.Point(0, 320);
			this.scrollHorizontal.Name = "scrollHorizontal";
			this.scrollHorizontal.Size = new System.Drawing.Size(472, 17);
			this.scrollHorizontal.TabIndex = 5;
			this.scrollHorizontal.ValueChanged += new System.EventHandler(this.ScrollValueChanged);
			this.scrollHorizontal.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ScrollScrolled);
			// 
			// scrollVertical
			// 
			this.scrollVertical.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.scrollVertical.Location = new System.Drawing.Point(472, 0);
			this.scrollVertical.Name = "scrollVertical";
			this.scrollVertical.Size = new System.Drawing.Size(17, 320);
			this.scrollVertical.TabIndex = 4;
			this.scrollVertical.ValueChanged += new System.EventHandler(this.ScrollValueChanged);
            this.scrollVertical.Scroll += new ScrollEventHandler(ScrollScrolled);
            
            // 
            // statusBarDummy
            // 
            this.statusBarDummy.Location = new System.Drawing.Point(0, 319);
			this.statusBarDummy.Name = "statusBarDummy";
			this.statusBarDummy.Size = new System.Drawing.Size(488, 17);
			this.statusBarDummy.TabIndex = 3;
			// 
			// displayImage
			// 
			this.displayImage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.displayImage.ExposureLevel = 1F;
			this.displayImage.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(224)), ((System.Byte)(192)));
			this.displayImage.Location = new System.Drawing.Point(0, 0);
			this.displayImage.Name = "displayImage";
			this.displayImage.Photo = null;
			this.displayImage.Size = new System.Drawing.Size(488, 336);
			this.displayImage.TabIndex = 6;
			this.displayImage.TabStop = false;
			this.displayImage.ZoomFactor = 1F;
			this.displayImage.ImageMouseMove += new System.Windows.Forms.MouseEventHandler(this.TranslateImageMouseMove);
			this.displayImage.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TranslateImageMouseUp);
			this.displayImage.MouseMove += new System.Windows.Forms.MouseEventHandler(this.displayImage_MouseMove);
			this.displayImage.MouseDown += new MouseEventHandler(TranslateImageMouseDown);
			// 
			// pnlCorner
			// 
			this.pnlCorner.Location = new System.Drawing.Point(472, 320);
			this.pnlCorner.Name = "pnlCorner";
			this.pnlCorner.Size = new System.Drawing.Size(16, 16);
			this.pnlCorner.TabIndex = 7;
			// 
			// ScrollableDisplayableImageControl
			// 
			this.Controls.Add(this.pnlCorner);
			this.Controls.Add(this.scrollHorizontal);
			this.Controls.Add(this.scrollVertical);
			this.Controls.Add(this.displayImage);
			this.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.Name = "ScrollableDisplayableImageControl";
			this.Size = new System.Drawing.Size(488, 336);
			this.SizeChanged += new System.EventHandler(this.ControlSizeChanged);
			this.ResumeLayout(false);

		}
		#endregion

		private void SetHorizontalScrollValue()
		{
			if (photoImage != null && ClientImageWidth > 0 && ClientImageHeight > 0)
			{
				// Set Horizontal scroll properties
				MiscUtils.TraceMsg("ImageWidth={0}, ClientWidth={1}", ImageWidth, ClientImageWidth);
				// The bar's range is in scaled pixels: Maximum is the image width and LargeChange
				// is the visible width.
				if (ImageWidth > ClientImageWidth)
				{
					scrollHorizontal.Maximum = ImageWidth;
					scrollHorizontal.LargeChange = ClientImageWidth;
					scrollHorizontal.Enabled = true;
					scrollHorizontal.Visible = true;
					scrollHorizontalVisible = true;
					// Clamps Value so Value + LargeChange does not exceed Maximum. For an image
					// 1000 wide and a client 400 wide, a Value of 700 becomes 600.
					if (scrollHorizontal.Value + scrollHorizontal.LargeChange > scrollHorizontal.Maximum)
						scrollHorizontal.Value = scrollHorizontal.Maximum - scrollHorizontal.LargeChange;
				}
				else
				{
					scrollHorizontal.Enabled = false;
					scrollHorizontal.Visible = false;
					scrollHorizontalVisible = false;
				}
			}
		}

		private void SetVerticalScrollValue()
		{
			// Has no null or size check of its own; SetScrollValues makes that check before
			// calling it.
			MiscUtils.TraceMsg("ImageHeight={0}, ClientHeight={1}", ImageHeight, ClientImageHeight);
			if (ImageHeight > ClientImageHeight)
			{
				scrollVertical.Maximum = ImageHeight;
				scrollVertical.LargeChange = ClientImageHeight;
				scrollVertical.Enabled = true;
				scrollVertical.Visible = true;
				scrollVerticalVisible = true;
				if (scrollVertical.Value + scrollVertical.LargeChange > scrollVertical.Maximum)
					scrollVertical.Value = scrollVertical.Maximum - scrollVertical.LargeChange;
			}
			else
			{
				scrollVertical.Enabled = false;
				scrollVertical.Visible = false;
				scrollVerticalVisible = false;
			}
		}

		private void SetScrollValues()
		{
			if (this.InvokeRequired)
			{
                Invoke(new MethodInvoker(SetScrollValues));
				return;
			}
			if (photoImage != null && ClientImageWidth > 0 && ClientImageHeight > 0)
			{
				// Both bars are computed twice because showing one bar shrinks the client size
				// seen by the other. For example, a 500x390 image in a 480x400 client: the
				// horizontal bar appears, the height drops to 383, so the vertical bar appears
				// too, and the second pass sees the final widths.
				SetHorizontalScrollValue();
				SetVerticalScrollValue();
				SetHorizontalScrollValue();
				SetVerticalScrollValue();

				// Need to have a corner when both scrolling bars are visible
				if (scrollHorizontalVisible && scrollVerticalVisible)
				{
					// When both bars show, each is shortened by the corner size, and the corner
					// panel fills the square between their ends.
					scrollVertical.Height = ClientSize.Height - pnlCorner.Height;
					scrollHorizontal.Width = ClientSize.Width - pnlCorner.Width;
					pnlCorner.Left = scrollHorizontal.Right;
					pnlCorner.Top = scrollVertical.Bottom;
					pnlCorner.Size = new Size(scrollVertical.Width, scrollHorizontal.Height);
					pnlCorner.Visible = true;
				}
				else
				{
					pnlCorner.Visible = false;
					if (scrollHorizontalVisible)
						scrollHorizontal.Width = ClientSize.Width;
					else if (scrollVerticalVisible)
						scrollVertical.Height = ClientSize.Height;
				}
			}
		}

		#region Private Properties
		private int ScrollHorizontalValue
		{
			get
			{
				if (!scrollHorizontal.Visible)
					return 0;
                // Maps the bar value to an image offset by the ratio (ImageWidth -
                // ClientImageWidth)/(Maximum - LargeChange). Right after SetHorizontalScrollValue
                // that ratio is 1, so the offset equals Value. A hidden bar gives 0.
                return (int)(scrollHorizontal.Value
                             * (float)(ImageWidth - ClientImageWidth)
                             / (scrollHorizontal.Maximum - scrollHorizontal.LargeChange));
			}
			set
			{
				// Inverse of the getter: converts an image offset back into a bar value.
				scrollHorizontal.Value = (int)(((float)value)
					                           /(ImageWidth - ClientImageWidth)
                                               * (scrollHorizontal.Maximum - scrollHorizontal.LargeChange));
			}
		}

		private int ScrollHorizontalMaximum
		{
			get
			{
				// Largest horizontal image offset; the drag handler clamps to it.
				return ImageWidth - ClientImageWidth;
			}
		}

		private int ScrollVerticalValue
		{
			get
			{
				if (!scrollVertical.Visible)
					return 0;
				return (int)(scrollVertical.Value 
					          * (float)(ImageHeight - ClientImageHeight)
					          / ((double)(scrollVertical.Maximum - scrollVertical.LargeChange)));
			}
			set
			{
				scrollVertical.Value = (int)((((float)value)
					                           /(ImageHeight - ClientImageHeight))
					                           * (double)(scrollVertical.Maximum - scrollVertical.LargeChange));
			}
		}

		private int ScrollVerticalMaximum
		{
			get { return ImageHeight - ClientImageHeight; }
		}

		#endregion

		#region Event handlers
		private void ScrollScrolled(object sender, ScrollEventArgs e)
		{
			// Pans on every Scroll event, even during a drag.
			PanTo(ScrollHorizontalValue,
				ScrollVerticalValue);
		}

		private void ScrollValueChanged(object sender, System.EventArgs e)
		{
			// Skipped during a drag, because displayImage_MouseMove sets the values itself and
			// then pans once.
			if (!dragging)
				PanTo(ScrollHorizontalValue,
					  ScrollVerticalValue);
		}

		private void ControlSizeChanged(object sender, System.EventArgs e)
		{
			SetScrollValues();
		}

		private void displayImage_MouseMove(object sender, MouseEventArgs e)
		{
			if (dragging)
			{
				// Clearing AllowDragging during a drag ends the drag at the next mouse move.
				if (!AllowDragging)
				{
					dragging = false;
					return;
				}
				
				// The offset moves opposite to the pointer so the image follows it. With
				// dragImageX at 200, moving the mouse 30 pixels right gives 170.
				int newImageX = dragImageX - (e.X - dragPoint.X);
				int newImageY = dragImageY - (e.Y - dragPoint.Y);
				// Each offset is clamped between the bar's Minimum and the largest offset before
				// it is applied.
				if (newImageX > ScrollHorizontalMaximum)
					newImageX = ScrollHorizontalMaximum;
				else if (newImageX < scrollHorizontal.Minimum)
					newImageX = scrollHorizontal.Minimum;
				if (newImageY > ScrollVerticalMaximum)
					newImageY = ScrollVerticalMaximum;
				else if (newImageY < scrollVertical.Minimum)
					newImageY = scrollVertical.Minimum;

				MiscUtils.TraceMsg("Move: {0}", new System.Drawing.Point(e.X - dragPoint.X, e.Y - dragPoint.Y));
				// Only enabled bars take the new offset; a disabled axis keeps its current value.
				if (scrollHorizontal.Enabled)
					ScrollHorizontalValue = newImageX;
				if (scrollVertical.Enabled)
					ScrollVerticalValue = newImageY;
				MiscUtils.TraceMsg("Horiz: {0}  Vert: {1}", ScrollHorizontalValue,
						ScrollVerticalValue);

				PanTo(ScrollHorizontalValue,
				   	ScrollVerticalValue);
			}
		}

		private void displayImage_MouseUp(object sender, MouseEventArgs e)
		{
			// Ends any drag; the next mouse move no longer pans.
			dragging = false;
		}
		#endregion
		private bool settingScrollValues = false;
    }
}
