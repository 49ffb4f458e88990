using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaltaNix
{
	public partial class SliderControl
	{
		#region Construction
		/// <summary>
		/// Loads the end button and cursor images, which share the KSlider strips.
		/// </summary>
		public SliderControl()
		{
			InitializeComponent();
			SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
			Bitmap lrc = ControlImages.GetImage(ControlImages.ImageNameTabControl);
			Size endSize = new Size(lrc.Width / 3, lrc.Height);
			imageLeft = ControlImages.GetImage(ControlImages.ImageNameTabControl, false, 0, endSize);
			imageRight = ControlImages.GetImage(ControlImages.ImageNameTabControl, false, 1, endSize);
			imageCursor = ControlImages.GetImage(ControlImages.ImageNameCursor, true, 0);
		}
		#endregion

		/// <summary>
		/// The trail is what lies between the end buttons less the cursor's width; the cursor's
		/// left edge moves along it in proportion to the value.
		/// </summary>
		private void CalcCursorRectangle()
		{
			trailWidth = Width - imageLeft.Width - imageRight.Width - imageCursor.Width;
			float range = maxValue - minValue;
			cursorPosition = (range != 0) ? (int)((curValue - minValue) / range * trailWidth) : 0;
			rectLeft = new Rectangle(0, 0, imageLeft.Width, imageLeft.Height);
			rectRight = new Rectangle(Width - imageRight.Width, 0, imageRight.Width, imageRight.Height);
			rectCursor = new Rectangle(imageLeft.Width + cursorPosition, (imageLeft.Height - imageCursor.Height) / 2, imageCursor.Width, imageCursor.Height);
		}
	}
}
