using System;
using System.Windows.Forms;

namespace ZaltaNix
{
	public partial class ScrollableDisplayableImageControl
	{
		#region Event handlers
		/// <summary>
		/// A left press starts a drag: the press point and the current offsets are kept, and
		/// displayImage_MouseMove pans by the distance from them.
		/// </summary>
		private void displayImage_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || !AllowDragging || photoImage == null)
				return;
			dragPoint = new System.Drawing.Point(e.X, e.Y);
			dragImageX = ScrollHorizontalValue;
			dragImageY = ScrollVerticalValue;
			dragging = true;
		}
		#endregion
	}
}
