using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaltaNix
{
	/// <summary>
	/// Summary description for HistogramControl.
	/// </summary>
	public class HistogramControl : Control
	{
		#region Private Fields
		private const int LineBitsLength = 10;
		private int[] values;
		private int maxValue;
		private int limit = 256; // DEFAULT VALUE
		private Color borderColor = Color.Yellow;
		private Brush rectBrush;
		private Size imgSize = Size.Empty; // AS A REQUEST
		private float[] imageValues;

		private int border;

		private MouseEventHandler HistogramMouseMoveInternal;

		// SEPARATE VERTICAL SPACE FOR LINES + TEXT BENEATH HISTOGRAM
		// BASED ON DEFAULT FONT SIZE
		private int BitsHeight;
		#endregion

		#region Public Properties
		/// <summary>
		/// Sets the ImageValues if data is desired.
		/// </summary>
		public float[] ImageValues
		{
			get{ return this.imageValues; }
			set{ this.imageValues = value; }
		}

		/// <summary>
		/// Sets the ValuesLimit if data is desired.
		/// </summary>
		public int ValuesLimit
		{
			get{ return this.limit; }
			set{ this.limit = value; }
		}
		/// <summary>
		/// Sets the ImageSize if data is desired.
		/// </summary>
		public Size ImageSize
		{
			get{ return this.imgSize; }
			set{ this.imgSize = value; }
		}
		#endregion

		#region Public Events  (CUSTOM SCALED MOUSE MOVE - SEE BELOW)
		public event MouseEventHandler HistogramMouseMove
		{
			add{ HistogramMouseMoveInternal += value; }
			remove{ HistogramMouseMoveInternal -= value; }
		}
		#endregion

		#region Properties
		/// <summary>
		/// Sets the histogram values to paint on the image.
		/// </summary>
		public int[] Values
		{
			get{ return this.values; }
			set
			{ 
				// Shorter or null arrays are ignored and the previous values are kept; longer
				// arrays are truncated to limit.
				if(value != null && value.Length >= this.limit)
				{
					// Values is copied, so later changes to the caller's array do not show until
					// it is set again.
					this.values = new int[this.limit];
					for(int i=0; i < this.limit; i++)
						this.values[i] = value[i];
				}

				// CALCULATE MAX VALUE
				CalcMaxValue();
				Refresh();
			}
		}

		public int Border
		{
			get{ return this.border; }
			set{ this.border = value; }
		}

		public Color BorderColor
		{
			get{ return this.borderColor; }
			set{ this.borderColor = value; }
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Default constructor.
		/// </summary>
		public HistogramControl()
		{
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			this.BackColor = Color.Transparent;

			// INTERNAL MOUSE MOVE EVENT HANDLER
			// SO THAT WE CAN RESCALE THE X-VALUE.
			// WE ASSUME A MAXIMUM VALUE OF LIMIT (256)
			this.MouseMove +=new MouseEventHandler(ScaledMouseMoveHandler);

			// CALCULATE LINE-BIT HEIGHT
			BitsHeight = LineBitsLength + FontHeight;
		}
		#endregion

		#region Scaled Mouse Move
		// CALCULATES THE SCALED X-VALUE FOR THE CURRENT X-POSITION
		private void ScaledMouseMoveHandler(object sender, MouseEventArgs e)
		{
			if(HistogramMouseMoveInternal != null)
			{
				// if WIDTH != LIMIT (256)
				// THEN MULTIPLY BY THE CORRESPONDING RATIO
				// RATIO == LIMIT / WIDTH

				int x = (int)(((float)e.X / Width) * 256.0f);

				MouseEventArgs eNew = new MouseEventArgs(
					e.Button, e.Clicks, x, e.Y, e.Delta);

				HistogramMouseMoveInternal(sender, eNew);
			}
		}
		#endregion

		#region Calc Max Value
		private void NewCalcMaxValue()
		{
			float percent = 0.0f;
			// An image of 1000 by 1000 gives total 1000000, so bins holding 2% or more (20000) are
			// left out of the maximum and drawn clipped above the top.
			int total  = this.imgSize.Width * this.imgSize.Height;
			// NOT GONNA LET IT BE ZERO
			if(total == 0)
				total = 1;

			// INIT MAX
			this.maxValue = 1;

			if(this.values != null)
			{
				foreach(int n in this.values)
				{
					// CALCULATE PERCENT
					percent = (float)n / total;
					if(n > this.maxValue && percent < .02)
						this.maxValue = n;
				}
			}
		}

		private void OldCalcMaxValue()
		{
			this.maxValue = 1;

			if(this.values != null)
			{
				foreach(int n in this.values)
				{
					if(n > this.maxValue) this.maxValue = n;
				}
			}
		}

		/// <summary>
		/// An empty ImageSize uses the plain maximum; with a size set, dominant bins are excluded
		/// so the rest stay visible.
		/// </summary>
		private void CalcMaxValue()
		{
			// IF SIZE IS EMPTY THEN USE THIS METHOD
			if(this.imgSize == Size.Empty)
			{
				OldCalcMaxValue();
				return;
			}

			// USE THIS METHOD INSTEAD (EXCLUDES VERY HIGH VALUES)
			NewCalcMaxValue();
		}
		#endregion

		#region OnResize and OnPaint (& Histogram Code!)
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
		}

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (this.rectBrush == null)
            {
                this.rectBrush = new SolidBrush(this.ForeColor);
            }

            Graphics g = e.Graphics;
			// FILL BACKGROUND
			using(SolidBrush backBrush = new SolidBrush(this.BackColor))
				g.FillRectangle(backBrush, this.ClientRectangle);

			float width = Width;
			float height = Height;

			// ASSUMING 256 VALUES FIXED
			if(values != null && values.Length > 0 && maxValue > 0)
			{
				// HERE LINE LEVEL DATA DIFFERS BECAUSE OF THE HEIGHT OF THE
				// STRINGS BENEATH THEM BUT IF THEIR ARE NO LINES, THEN
				// WE CAN USE THE FULL HEIGHT
				// IF LINE DATA IS INCLUDED, WE NEED TO SUBTRACT THE BITS HEIGHT
				if(imageValues != null)
					height -= BitsHeight;

				// SIZE OF A VALUE ON THE GRAPH
				float scaled = height / maxValue;
				// WIDTH BETWEEN VALUE BARS
				float wcnt   = width / values.Length;

				// CREATE IMAGE TO PAINT
				Bitmap image = new Bitmap((int)(values.Length * wcnt), (int)height);
				Graphics imageg = Graphics.FromImage(image);
				for(int i=0; i < values.Length; i++)
				{

					// Draw a single pixel if the value is zero
					if(values[i] == 0)
						imageg.FillRectangle(rectBrush, i * wcnt, height-1, wcnt, 1);
					else
						imageg.FillRectangle(rectBrush, i * wcnt, height - 2 - (values[i] * scaled), wcnt, 2 + (values[i] * scaled));
				}
				imageg.Dispose();

				Rectangle myRect = new Rectangle(0,0, image.Width, (int)height);
				g.DrawImage(image, myRect, 0, 0, image.Width, height, GraphicsUnit.Pixel);
				image.Dispose();
				
				// NOW WE NEED TO PAINT THE INTENSITY BITS
				// DIVIDE WIDTH BY NUMBER OF BITS
				if(imageValues != null)
				{
					float bitwidth = width / ImageValues.Length;
					float ypos = height;
					// Ticks start one slot in, so the first label sits one bitwidth from the left
					// edge, not at it.
					float middle = bitwidth;
					StringFormat format = new StringFormat();
					format.Alignment = StringAlignment.Center;
					for(int i = 0; i < ImageValues.Length; i++)
					{
						// NEED TO OFFSET THIS ONE A TAD
						if(i+1 == ImageValues.Length)
						{
							format.Alignment = StringAlignment.Far;
							middle--;
						}

						g.DrawLine(System.Drawing.Pens.Black, middle, ypos, middle, ypos + LineBitsLength);
										// STRING TO DRAW,	FONT, BRUSH,													X,	Y
						g.DrawString(imageValues[i].ToString("F2"), this.Font, System.Drawing.Brushes.Black, middle, ypos + LineBitsLength, format);
						middle += bitwidth;
					}
					format.Dispose();
				}

				// DEALING WITH BORDER
				if(this.border > 0)
				{
					Rectangle r = new Rectangle(Point.Empty, this.Bounds.Size);
					// Insets the rectangle by border minus one so a thick pen stays within the
					// control; a border of 1 draws on the outer edge.
					r.Inflate(new Size(1-this.border, 1-this.border));
					using(Pen borderPen = new Pen(this.borderColor, this.border))
						g.DrawRectangle(borderPen, r);
				}
			}
		}
		#endregion
	}
}
