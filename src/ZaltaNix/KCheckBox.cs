/*
 * Draws a check box whose box is a bitmap taken from the "CheckBox" resource strip, with frame 3
 * used when checked and frame 0 otherwise. OnPaint lets the base class draw the control, then
 * paints that bitmap over the box area. The bitmap is scaled to the smaller of the system check
 * size and its own width, centered vertically, and placed at the left edge for MiddleLeft
 * alignment or the right edge for any other alignment.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection.Emit;

using Quarevel.Misc;
using AldeFen;
namespace ZaltaNix
{
	/// <summary>
	/// Check box drawn with custom glyph images.
	/// </summary>
	public class KCheckBox : CheckBox
	{
		private Bitmap imgOff;			// image off
		private Bitmap imgOn;			// image on
		private Bitmap imgFocus;		// image focused
        public KCheckBox()
		{
            ResourceManager rm = new ResourceManager("ZaltaNix.ControlImages", GetType().Assembly);
			imgOff = ControlImages.GetImage("CheckBox", true, 0);
			imgOn = ControlImages.GetImage("CheckBox", true, 3);
			imgFocus = ControlImages.GetImage("CheckBox", true, 1);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
			Font = new Font("Tahoma", 9.0f, GraphicsUnit.Point);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The base paint goes first so the glyph is drawn over the standard box.
			base.OnPaint (e);
			Graphics g = e.Graphics;
			// decide the glyph to display
			Bitmap imgGlyph = Checked ? imgOn : imgOff;

			// display the glyph background
			Rectangle rcSrc = new Rectangle(0,0, imgGlyph.Width, imgGlyph.Height);
			Rectangle rc = ClientRectangle;
			int w = Math.Min(SystemInformation.MenuCheckSize.Width, imgGlyph.Width);
		
			// With a 20-pixel-high control and w of 13, the glyph spans rows 3 to 16, from
			// (20-13)/2 to (20+13)/2.
			if (CheckAlign == ContentAlignment.MiddleLeft)
			{
				rc = Rectangle.FromLTRB(0, (rc.Height - w) / 2, w, (rc.Height + w) / 2);
			}
			else
			{
				// The glyph ends one pixel inside the right edge; with Right at 100 and w of 13 it
				// spans columns 86 to 99.
				rc = Rectangle.FromLTRB(rc.Right - w - 1, (rc.Height - w) / 2, rc.Right - 1, (rc.Height + w) / 2);
			}

			g.DrawImage(imgGlyph, rc, rcSrc, GraphicsUnit.Pixel);
		
        }
	}
}
