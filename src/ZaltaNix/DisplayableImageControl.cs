/*
 * Shows a PhotoImage zoomed by factor and scrolled by an offset in zoomed pixels, with an optional
 * hatched selection rectangle drawn over it. The photo, zoom, position and exposure setters record
 * state, move onto the UI thread with Invoke where they check for it, and call Refresh. OnPaint
 * rebuilds the display buffer when forceRefresh is set and re-renders the screen-sized back bitmap
 * when the offset moved, then copies that bitmap out. x and y hold the requested offset, while
 * currentX and currentY hold the one last rendered, which is the one the coordinate conversions
 * use.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;

using Quarevel.Utils;
using AldeFen;


namespace ZaltaNix
{
	public class DisplayableImageControl : System.Windows.Forms.Control, IDisplayableImage
	{
		protected System.Windows.Forms.PictureBox pictureBox;

		private AldeFen.PhotoImage photoImage;
		private Bitmap image;
		/// <summary>
		/// Screen pixels per photo pixel: 2 doubles the photo and 0.5 halves it.
		/// </summary>
		private float factor = 1.0f;

		private int currentX;
		private int currentY;

		private Rectangle selectBox = Rectangle.Empty;
		private bool showBox = false;
		private int x;
		private int y;
		private Pen boxPen;
		/// <summary>
		/// Set when the display buffer must be rebuilt, not just the view re-rendered; OnPaint
		/// clears it.
		/// </summary>
		private bool forceRefresh = true;
		private bool refreshBox = false;
		private bool boxHidden;

		private System.ComponentModel.Container components = null;
		private int maxWidth;
		private int maxHeight;

		private float exposureLevel = 1.0f;

		private byte[] tBuffer;
		private byte[] displayBuffer;
		/// <summary>
		/// Built on first use and kept until SetPhotoImage clears it. It is the display-profile
		/// transformed buffer for an LDR photo and the raw ImageBuffer for an HDR one.
		/// </summary>
		private byte[] TransformedBuffer
		{
			get
			{
				if (tBuffer == null)
				{
					if (!this.photoImage.IsHdr)
					{
						tBuffer = this.photoImage.GetProfileTransformedBuffer();
					}
					else
						tBuffer = this.photoImage.ImageBuffer;
				}
				return tBuffer;
			}
			set
			{
				tBuffer = value;
			}
		}

		public AldeFen.PhotoImage Photo
		{
			get { return photoImage; }
			set { this.SetPhotoImage(value); }
		}

        
        public int ImageWidth
        {
            // Truncated: a 1001-pixel-wide photo at factor 0.5 gives 500.
            get { return (int)(this.photoImage.Width*factor); }
        }


        public int ImageHeight
        {
            get { return (int)(this.photoImage.Height * factor); }
        }

		#region Events

		/// <summary>
		/// Forwards to the control's own MouseMove, so positions arrive in client coordinates;
		/// GetImagePoint or Screen2Pixel turns them into photo pixels.
		/// </summary>
		public event System.Windows.Forms.MouseEventHandler ImageMouseMove
		{
            add { this.MouseMove += value; }
            remove { this.MouseMove -= value; }
		}

		public delegate void DisplayImageChangedHandler(AldeFen.PhotoImage photo);
        public event DisplayImageChangedHandler DisplayImageChanged;
		private void FireImageChangedEvent(AldeFen.PhotoImage newPhoto)
		{
			if (this.DisplayImageChanged != null)
			{
				DisplayImageChanged(newPhoto);
			}
		}

		public event EventHandler ImagePositionChanged;
		protected void FireImagePositionChangedEvent()
		{
			if (ImagePositionChanged != null)
				ImagePositionChanged(this, new EventArgs());
		}
		#endregion Events

		public float ExposureLevel
		{
			set
			{
				// The forced rebuild makes GetDisplayBuffer reproduce an HDR photo at the new
				// level; an LDR photo redraws unchanged.
				this.exposureLevel = value;
                forceRefresh = true;
                Refresh();
			}
			get { return exposureLevel; }
		}

		public void ExposureUp()
		{
			ExposureLevel = ExposureLevel/2; // decrease range, increase contrast
		}
		public void ExposureDown()
		{
			ExposureLevel = ExposureLevel*2; // increase range, decrease contrast
		}

		public DisplayableImageControl()
		{
			InitializeComponent();

			this.maxWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
			this.maxHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

			this.SetStyle(ControlStyles.ResizeRedraw, true);
			// The pen keeps its own copy of the hatch brush.
			using (System.Drawing.Drawing2D.HatchBrush hatch = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.WideUpwardDiagonal, Color.Gray, Color.Transparent))
				this.boxPen = new Pen(hatch, 1);
		}

		private Rectangle prevDrawRect = Rectangle.Empty;

		#region Utility functions
		/// <summary>
		/// Uses the last rendered offset: at factor 2 and currentX 100, photo column 60 lands at
		/// screen x 20.
		/// </summary>
		public Point Pixel2Screen(Point pixelPoint)
		{
			int x = (int)(pixelPoint.X * factor - this.currentX);
			int y = (int)(pixelPoint.Y * factor - this.currentY);

			return new Point(x, y);
		}

		/// <summary>
		/// Inverts Pixel2Screen: (20 + 100) / 2 gives 60 again, truncating toward zero.
		/// </summary>
		public Point Screen2Pixel(Point screenPoint)
		{
			int x = (int)((screenPoint.X + this.currentX) / factor);
			int y = (int)((screenPoint.Y + this.currentY) / factor);

			return new Point(x, y);
		}

		public Size Size2Screen(Size pixelSize)
		{
			int width = (int)(pixelSize.Width * factor);
			int height = (int)(pixelSize.Height * factor);

			return new Size(width, height);
		} 

		/// <summary>
		/// Returns Point.Empty for points outside the photo; because the bounds test is strict, row
		/// 0 and column 0 also give Point.Empty.
		/// </summary>
		public Point GetImagePoint(Point mousePoint)
		{
			Point loc = Point.Empty;
			int x = (int)((mousePoint.X + this.currentX) / factor);
			int y = (int)((mousePoint.Y + this.currentY) / factor);

			if (x > 0 && x < this.photoImage.Width &&
				y > 0 && y < this.photoImage.Height)
			{
				loc = new Point(x, y);
			}
			return loc;
		}
		#endregion Utility functions

		#region Set methods

		private delegate void SetPhotoHandler(AldeFen.PhotoImage image, float factor);
		/// <summary>
		/// Off the UI thread, the call is re-sent through the two-argument overload with the
		/// current factor, which comes back here. The offset returns to the origin, the cached
		/// buffer is dropped and a screen-sized bitmap is allocated. The position event fires only
		/// if the old offset was not the origin. The previous photo is not disposed here.
		/// </summary>
		public void SetPhotoImage(AldeFen.PhotoImage photoImage)
		{
			if (this.InvokeRequired)
			{
				SetPhotoHandler handler = new SetPhotoHandler(this.SetPhotoImage);
				this.Invoke(handler, new object[]{ photoImage, factor});
				return;
			}

            bool needToFireSetPositionEvent = (x != 0 || y != 0);
			this.currentX = 0;
			this.currentY = 0;
			this.x = 0;
			this.y = 0;
			this.photoImage = photoImage;
			this.tBuffer = null;

			// A new bitmap is allocated on every photo change; the previous one is released.
			if (this.image != null)
				this.image.Dispose();
			this.image = new Bitmap(this.maxWidth, this.maxHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

			forceRefresh = true;

			// Refresh paints before returning, so the new photo is rendered before
			// DisplayImageChanged handlers run.
			this.Refresh();
			// might have changed the position
			FireImageChangedEvent(photoImage);
            if (needToFireSetPositionEvent)
                FireImagePositionChangedEvent();
		}

		public void SetPhotoImage(AldeFen.PhotoImage photoImage, float factor)
		{
			this.factor = factor;
            this.SetPhotoImage(photoImage);
		}
		#endregion Set methods

		#region Set Zoom methods
		
		[Browsable(false)]
		public float ZoomFactor
		{
			get	{ return this.factor; }
			set	{ this.SetZoom(value);	}
		}

		private delegate void SetZoomHandler(float factor);

        /// <summary>
        /// Zooming also resets the offset to the origin, because an offset kept in old zoomed
        /// pixels would point at a different part of the photo at the new factor.
        /// </summary>
        private void SetZoom(float factor)
		{
            bool needToFireSetPositionEvent = (x != 0 || y != 0);
            
            if (this.InvokeRequired)
			{
				SetZoomHandler handler = new SetZoomHandler(this.SetZoom);
				this.Invoke(handler, new object[]{ factor });
				return;
			}
			this.factor = factor;
			this.currentX = 0;
			this.currentY = 0;
			this.x = 0;
			this.y = 0;
			forceRefresh = true;
			this.Refresh();

			// might have changed the position
            if (needToFireSetPositionEvent)
                FireImagePositionChangedEvent();
		}

		public void ZoomTo(float factor)
		{
			this.ZoomFactor = factor;
		}
		#endregion Set Zoom methods


		#region Select box methods

		public void ShowRectangleBox(Rectangle pixelRect)
		{
			if (pixelRect != selectBox)
			{
				MiscUtils.TraceMsg("------------> ShowRectangleBox: rect={0}", pixelRect);
				this.selectBox = pixelRect;
			}
			this.showBox = true;

			this.DrawBox();
		}

		public void HideRectangleBox()
		{
			UnDrawBox();
		}
		#endregion Select box functions

		#region Offset selection and position functions
		/// <summary>
		/// Sets new offset where the image is displayed within the viewport.
		/// Image is positioned in relation to the top-left corner of the viewport.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		private delegate void SetImagePositionHandler(int x, int y, bool force);

		/// <summary>
		/// x and y are in zoomed pixels: at factor 2, an offset of 100 starts the view at photo
		/// column 50. A non-forced move only re-renders from the kept display buffer, while a
		/// forced one rebuilds that buffer too.
		/// </summary>
		public void SetNewImagePosition(int x, int y, bool force)
		{
			// An unchanged position is ignored unless forced, as the parameterless overload does
			// to redraw at the current position.
			if (force || this.x != x || this.y != y)
			{
				if (this.InvokeRequired)
				{
					SetImagePositionHandler handler = new SetImagePositionHandler(this.SetNewImagePosition);
					this.Invoke(handler, new object[]{ x, y, force});
					return;
				}
				this.x = x;
				this.y = y;
				this.forceRefresh = force;
				this.Refresh();
				FireImagePositionChangedEvent();
			}
		}

		public void SetNewImagePosition(int x, int y)
		{
			SetNewImagePosition(x, y, false);
		}

		public void SetNewImagePosition()
		{
			SetNewImagePosition(this.x, this.y, true);
		}
		#endregion Offset selection and position functions

		#region Box drawing methods

		/// <summary>
		/// Picks black or white to contrast with the photo under the box edges. The top and bottom
		/// edges are walked one pixel at a time and the left and right edges one row at a time.
		/// Each step sums the first, middle and last sample of each pixel, and a mean above 150 for
		/// all three picks black. y is flipped against the control height, and the start is clamped
		/// so the square stays within the control's width and height.
		/// </summary>
		unsafe private Color GetBoxColor(Rectangle drawRect)
		{
			if(this.Photo == null || !this.Photo.HasBuffer || this.Photo.ImageBuffer == null)
				return Color.Black;

			int width = this.Width;
			int height = this.Height;
			int x = drawRect.X;
			int y = drawRect.Y;

			int samplesPerPixel = this.Photo.SamplesPerPixel;
			// With three samples per pixel the middle and last offsets are 1 and 2; with four they
			// are 1 and 3.
			int middlePixelOffset = (samplesPerPixel-1)/2; // get middle pixel
			int lastPixelOffset = samplesPerPixel-1; // get last pixel
			int rectSize = drawRect.Width;
			int rowStride = Photo.RowStride;

			// Byte distances from the top edge to the bottom one, rectSize rows down, and from the
			// left edge to the right one, rectSize pixels across.
			int verticalStride = rowStride * rectSize;
			int horizontalStride = rectSize * samplesPerPixel;
			
			int startX = x;
			int startY = height-(y+rectSize); // offset y because of flipping issue

			// normalize 
			if (startX < 0)
				startX = 0;
			if (startX+rectSize > width-1)
				startX = width-rectSize-1;
			if (startY < 0)
				startY = 0;
			if (startY+rectSize > height-1)
				startY = height-rectSize-1;

			int i;
			int offset = 0;
			int offsetX = (startX + startY * width) * samplesPerPixel;
			int middlePixelSum = 0;
			int lastPixelSum = 0;
			int firstPixelSum = 0;
			DateTime start = DateTime.Now;
			fixed (byte* p = &Photo.ImageBuffer[0])
			{
				offset = offsetX;
				for (i=0; i<rectSize; i++)
				{
					// Edge pairs that would reach past the end of the buffer are skipped.
					if (offset+verticalStride < Photo.ImageBuffer.Length)
					{
						firstPixelSum +=
							p[offset] +
							p[offset+verticalStride];
						middlePixelSum +=
							p[offset+middlePixelOffset] +
							p[offset+middlePixelOffset+verticalStride];

						lastPixelSum += 
							p[offset+lastPixelOffset] +
							p[offset+lastPixelOffset+verticalStride];
					}
					offset += samplesPerPixel;
				}

				offset = offsetX;
				for (i=0; i<rectSize; i++)
				{
					if (offset+horizontalStride < Photo.ImageBuffer.Length)
					{
						firstPixelSum +=
							p[offset] +
							p[offset+horizontalStride];
						middlePixelSum +=
							p[offset+middlePixelOffset] +
							p[offset+middlePixelOffset+horizontalStride];
						lastPixelSum += 
							p[offset+lastPixelOffset] +
							p[offset+lastPixelOffset+horizontalStride];
					}
					offset += rowStride;
				}
			}
			
			MiscUtils.TraceMsg("Box drawn: {0}", (DateTime.Now-start).TotalMilliseconds);
			// Each loop adds up to two samples per step, 4 × rectSize in all, so a 10-pixel box
			// averages over 40 values. rectSize is positive here because OnPaint calls only with a
			// positive width.
			firstPixelSum /= rectSize*4;
			lastPixelSum /= rectSize*4;
			middlePixelSum /= rectSize*4;

			if (firstPixelSum > 150 && middlePixelSum > 150 && lastPixelSum > 150)
				return Color.Black;
			else
				return Color.White;
		}

		public void UnDrawBox()
		{
			// prevDrawRect is set only when OnPaint draws a box, so nothing repaints if no box has
			// been drawn yet or the box is already hidden.
			if (this.prevDrawRect != Rectangle.Empty && this.showBox)
			{
				this.showBox = false;
				this.Refresh();
			}
		}

		public void DrawBox()
		{
			this.showBox = true;
			this.Refresh();
		}

		public void DrawBox(Bitmap image)
		{
			this.DrawBox();
		}

		#endregion Box drawing methods

		#region Events

		#region Paint events
		/// <summary>
		/// Left empty because OnPaint itself clears the area or draws the back bitmap from the
		/// origin.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Rebuilds the back bitmap when the photo, zoom, exposure or position changed, copies it to
		/// the screen and draws the box over it, in black or white against the photo under it.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			if (photoImage == null || !photoImage.HasBuffer)
			{
				g.Clear(BackColor);
				return;
			}
			// A changed offset alone re-renders from the kept display buffer; the buffer itself is
			// rebuilt only when forced or missing.
			if (forceRefresh || displayBuffer == null || currentX != x || currentY != y)
			{
				if (forceRefresh || displayBuffer == null)
					displayBuffer = GetDisplayBuffer();
				currentX = x;
				currentY = y;
				RenderImage();
				forceRefresh = false;
			}
			g.DrawImage(image, 0, 0);

			if (showBox && selectBox != Rectangle.Empty)
			{
				// selectBox is held in photo pixels, so it is scaled and shifted into screen
				// coordinates with the current factor and offset.
				Rectangle drawRect = new Rectangle(Pixel2Screen(selectBox.Location), Size2Screen(selectBox.Size));
				// Sampling is skipped, giving white, for a box with no positive width or one at
				// least as wide as the control's smaller side less 1.
				Color boxColor = (drawRect.Width > 0 && drawRect.Width < Math.Min(Width, Height) - 1) ? GetBoxColor(drawRect) : Color.White;
				// A solid line in the contrast colour goes down first, and the grey hatch is drawn
				// over it.
				g.DrawRectangle(new Pen(boxColor), drawRect);
				g.DrawRectangle(boxPen, drawRect);
				prevDrawRect = drawRect;
			}
		}

		/// <summary>
		/// The 8-bit BGR rows shown: the display-profile buffer of an LDR photo, or an HDR photo
		/// reproduced at the exposure, where a lower ExposureLevel narrows the range around the
		/// photo's average.
		/// </summary>
		unsafe private byte[] GetDisplayBuffer()
		{
			if (!photoImage.IsHdr)
				return TransformedBuffer;
			// The output keeps the photo's row stride, so RenderImage reads it like an 8-bit,
			// three-sample buffer.
			byte[] ldr = new byte[photoImage.Height * photoImage.RowStride];
			fixed (byte* src = &TransformedBuffer[0], dst = &ldr[0])
			{
				// With a PixelAverage of 0.4 and an ExposureLevel of 0.5, the level passed is 0.2.
				InteropPM.ReproduceRgbe(photoImage.Width, photoImage.Height, photoImage.RowStride,
					photoImage.PixelAverage * exposureLevel, src, dst);
			}
			return ldr;
		}

		/// <summary>
		/// Fills the back bitmap with the photo at the zoom, from the offset (currentX, currentY) in
		/// zoomed pixels, nearest pixel, and the back colour where the photo ends. 16-bit samples
		/// give their high byte; one-sample rows give grey.
		/// </summary>
		unsafe private void RenderImage()
		{
			int w = photoImage.Width;
			int h = photoImage.Height;
			// 16-bit LDR samples take two bytes; HDR output is 8-bit with three samples per pixel.
			int bytes = (!photoImage.IsHdr && photoImage.BitsPerSample == 16) ? 2 : 1;
			int pixelBytes = (photoImage.IsHdr ? 3 : photoImage.SamplesPerPixel) * bytes;
			// With one or two samples per pixel, the green and red offsets are 0, so all three
			// output bytes copy one sample as grey. For 16-bit RGB, pixelBytes is 6, green is 2
			// and red is 4.
			int green = (pixelBytes > 2 * bytes) ? bytes : 0;
			int red = 2 * green;
			int stride = photoImage.RowStride * bytes;
			Color back = BackColor;

			// Source columns are computed once per render: at factor 0.5 and currentX 0, screen
			// column 3 reads photo column 6.
			int[] srcX = new int[maxWidth];
			for (int dx = 0; dx < maxWidth; dx++)
				srcX[dx] = (int)((dx + currentX) / factor);

			BitmapData data = image.LockBits(new Rectangle(0, 0, maxWidth, maxHeight), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			fixed (byte* src = &displayBuffer[0])
			{
				for (int dy = 0; dy < maxHeight; dy++)
				{
					byte* dst = (byte*)data.Scan0 + dy * data.Stride;
					int sy = (int)((dy + currentY) / factor);
					for (int dx = 0; dx < maxWidth; dx++, dst += 3)
					{
						// Past the photo's right or bottom edge, the pixel gets the back colour.
						if (sy >= h || srcX[dx] >= w)
						{
							dst[0] = back.B;
							dst[1] = back.G;
							dst[2] = back.R;
							continue;
						}
						// Adding bytes - 1 points at the second byte of each 16-bit sample, and at
						// the sample itself for 8-bit data.
						byte* p = src + sy * stride + srcX[dx] * pixelBytes + bytes - 1;
						// Format24bppRgb stores blue, green and red in that order, so the first
						// source sample goes to blue.
						dst[0] = p[0];
						dst[1] = p[green];
						dst[2] = p[red];
					}
				}
			}
			image.UnlockBits(data);
		}

		#endregion Paint events

		#endregion Events

		#region Dispose, Initialize

		/// <summary>
		/// Disposing the control disposes the PhotoImage it currently shows, so callers must not
		/// use that photo afterwards.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
				if (image != null)
				{
					image.Dispose();
					image = null;
				}
				boxPen.Dispose();
				if (photoImage != null)
				{
					this.photoImage.Dispose();
					this.photoImage = null;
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
            this.Size = new System.Drawing.Size(472, 336);
		}
		#endregion Component Designer generated code

		#endregion Dispose, Initialize
	}
}
