/*
 * Owner-draws a list box whose items may carry an icon to the left of their text. AddIconItem
 * scales the icon to the fixed item height and stores it with the text in a ListItem; OnDrawItem
 * draws that icon, then the item's ToString text shifted right by the icon width. Drawing is
 * skipped at design time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using AldeFen;
using Quarevel.Misc;

namespace ZaltaNix
{
	public class KListBox : System.Windows.Forms.ListBox
	{
		public KListBox()
		{
			try {
				// setting this in designer mode can crash the designer
				this.DrawMode = DrawMode.OwnerDrawFixed;
			} catch (Exception e) {
				if (!InDesignMode) {
					throw new Exception(string.Format("Designer mode not set: {0}\n{1}", DesignMode, e.ToString()));
				}
			}
		}

		protected bool InDesignMode {
			get { 
				if (this.DesignMode) {
					return true;
				}

				// DesignMode is false until the control is sited, as in the constructor; the
				// LicenseManager usage mode covers that window.
				return (LicenseManager.UsageMode == LicenseUsageMode.Designtime);
			}
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter (e);
		}

		/// <summary>
		/// Scales to the item height keeping aspect ratio: a 32x24 icon with item height 12 gives f
		/// = 0.5 and a 16x12 copy, with the width truncated. The source bitmap is left as is.
		/// </summary>
		private Bitmap GetFittingIcon(Bitmap icon) {
			Size s = icon.Size;
			int h = base.GetItemHeight(0);
			float f = (float)h / s.Height;
			int w = (int)(s.Width * f);

			Bitmap b = new Bitmap(w, h);
			Graphics g = Graphics.FromImage(b);
			g.DrawImage(icon, new Rectangle(0, 0, w, h));
			g.Dispose();
			return b;
		}

		#region special list item
		public class ListItem {
			private string txt;
			private Bitmap icon;

			public Bitmap Icon {
				get { return icon; }
				set { icon = value; }
			}

			public string Text {
				get { return txt; }
				set	{ txt = value; }
			}

			public ListItem(string txt, Bitmap icon) {
				this.txt = txt;
				this.icon = icon;
			}

			/// <summary>
			/// The list box shows items through ToString, and OnDrawItem draws that same text.
			/// </summary>
			public override string ToString() {
				return txt;
			}
		}

		public void AddIconItem(Bitmap icon, string text) {
			Bitmap fit = GetFittingIcon(icon);

			ListItem li = new ListItem(text, fit);
			this.Items.Add(li);
		}

		public void AddFolderItem(string text) {
			Bitmap icon = ControlImages.GetImage("FolderIcon");
			AddIconItem(icon, text);
		}
		#endregion

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			if (InDesignMode) {
				return;		// the designer cannot draw these items
			}

			base.OnDrawItem (e);

            e.DrawBackground();

			Graphics g = e.Graphics;
			
			// handle any icon items if possible
			Bitmap icon = null;
			int iconOffset = 0;

			// Index is -1 when there is no item to draw, as in an empty list, so only the
			// background appears; plain objects draw as text with no icon offset.
			if (e.Index >= 0 && Items[e.Index] != null && Items[e.Index] is ListItem) {
				ListItem li = (ListItem)Items[e.Index];
				icon = li.Icon;
				if (icon != null) {
					g.DrawImage(icon, new Rectangle(  e.Bounds.Location, icon.Size), 
						new Rectangle(0, 0, icon.Size.Width, icon.Size.Height), GraphicsUnit.Pixel);
					iconOffset = icon.Width;
				}
			}

			if (e.Index >= 0) {
				using (Brush brush = new SolidBrush(e.ForeColor))
					g.DrawString (this.Items[e.Index].ToString(), e.Font, brush, 
						new Rectangle(e.Bounds.X + iconOffset, e.Bounds.Y, 
						e.Bounds.Width - iconOffset, e.Bounds.Height));
			}
		}		
	}
}
