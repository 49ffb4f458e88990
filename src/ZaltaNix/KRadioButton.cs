/*
 * Paints a radio button whose glyph is a bitmap picked by Checked and Enabled from one image
 * strip, drawn over the standard rendering.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace ZaltaNix
{
	public class KRadioButton : System.Windows.Forms.RadioButton
	{
		#region images
		Bitmap imgOff;
		Bitmap imgOn;
		Bitmap imgFocus;
		Bitmap imgDisabledOff;
		Bitmap imgDisabledOn;
		#endregion

		public KRadioButton()
		{
			ResourceManager rs = new ResourceManager("ZaltaNix.ControlImages", this.GetType().Assembly);

			#region load images
			imgOff = ControlImages.GetImage("RadioButtons", true, 0);
			imgOn = ControlImages.GetImage("RadioButtons", true, 3);
			imgFocus = ControlImages.GetImage("RadioButtons", true, 1);
			imgDisabledOff = ControlImages.GetImage("RadioButtons", true, 2);
			imgDisabledOn = ControlImages.GetImage("RadioButtons", true, 5);
			#endregion

			// Must come before BackColor is set to Transparent, which WinForms rejects on controls
			// without this style.
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			BackColor = Color.Transparent;
			this.Font = new Font("Tahoma", 9.0f, GraphicsUnit.Point);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			Graphics g = e.Graphics;
			Bitmap img = Checked ? ((Enabled)?imgOn:imgDisabledOn) : ((Enabled)?imgOff:imgDisabledOff);

			Rectangle src = new Rectangle(0, 0, img.Width, img.Height);
			Rectangle dst = ClientRectangle;

			// this is for the radio button itself
			int offset = Math.Min(SystemInformation.MenuCheckSize.Width, img.Width);
			if (CheckAlign == ContentAlignment.MiddleLeft) {
				dst = Rectangle.FromLTRB(0, (dst.Height - offset) / 2, offset, (dst.Height + offset) / 2);
			} else {
				dst = Rectangle.FromLTRB(dst.Right - offset - 1, (dst.Height - offset) / 2, dst.Right, (dst.Height + offset) / 2);
			}

			g.DrawImage(img, dst, src, GraphicsUnit.Pixel);
		}
	}
}
