using System;
using System.Drawing;
using System.Windows.Forms;

using Quarevel.Misc;

namespace ZaltaNix
{
	public partial class KForm
	{
		#region drag and resize state
		private EBorderLocation sizeLocation = EBorderLocation.None;
		private Rectangle boundsStart;
		#endregion

		/// <summary>
		/// The client area: the form less its borders and title band.
		/// </summary>
		private Rectangle CRectangle {
			get { return new Rectangle(borderLeft, borderTop, Width - borderLeft - borderRight, Height - borderTop - borderBottom); }
		}

		#region event handling
		/// <summary>
		/// A press on a border starts a resize of that edge or corner; a press anywhere else on the
		/// title bar starts a drag. The start is kept in screen coordinates because the panels move
		/// with the form.
		/// </summary>
		private void PanelMouseDown(object sender, MouseEventArgs e) {
			if (e.Button != MouseButtons.Left) {
				return;
			}
			mouseStart = Control.MousePosition;
			boundsStart = Bounds;
			sizeLocation = DetermineMouseLocation((Panel)sender, new Point(e.X, e.Y));
			inDragMode = (sizeLocation == EBorderLocation.Center);
			inSizeMode = !inDragMode;
		}

		/// <summary>
		/// Moves or resizes the form by the distance the mouse went since the press; with no
		/// button held, shows the resize cursor of the border under the mouse.
		/// </summary>
		private void PanelMouseMove(object sender, MouseEventArgs e) {
			int dx = Control.MousePosition.X - mouseStart.X;
			int dy = Control.MousePosition.Y - mouseStart.Y;
			Rectangle r = boundsStart;

			if (inDragMode) {
				Location = new Point(r.X + dx, r.Y + dy);
			} else if (inSizeMode) {
				if (sizeLocation == EBorderLocation.Left || sizeLocation == EBorderLocation.TopLeft || sizeLocation == EBorderLocation.BottomLeft) {
					r.X += dx;
					r.Width -= dx;
				}
				if (sizeLocation == EBorderLocation.Right || sizeLocation == EBorderLocation.TopRight || sizeLocation == EBorderLocation.BottomRight) {
					r.Width += dx;
				}
				if (sizeLocation == EBorderLocation.Top || sizeLocation == EBorderLocation.TopLeft || sizeLocation == EBorderLocation.TopRight) {
					r.Y += dy;
					r.Height -= dy;
				}
				if (sizeLocation == EBorderLocation.Bottom || sizeLocation == EBorderLocation.BottomLeft || sizeLocation == EBorderLocation.BottomRight) {
					r.Height += dy;
				}
				Bounds = r;
			} else {
				EBorderLocation location = DetermineMouseLocation((Panel)sender, new Point(e.X, e.Y));
				if (location == EBorderLocation.Left || location == EBorderLocation.Right) {
					Cursor = Cursors.SizeWE;
				} else if (location == EBorderLocation.Top || location == EBorderLocation.Bottom) {
					Cursor = Cursors.SizeNS;
				} else if (location == EBorderLocation.TopLeft || location == EBorderLocation.BottomRight) {
					Cursor = Cursors.SizeNWSE;
				} else if (location == EBorderLocation.TopRight || location == EBorderLocation.BottomLeft) {
					Cursor = Cursors.SizeNESW;
				} else {
					Cursor = Cursors.Default;
				}
			}
		}
		#endregion
	}
}
