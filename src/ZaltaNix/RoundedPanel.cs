/*
 * Fills a panel with an image joined from slices of a bitmap chosen by ControlType, rebuilt at the
 * current Size on each background paint. The slices load on the first paint, so ControlType must
 * be set before then; later changes are not picked up.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using Quarevel.Misc;
using ZaltaNix;

namespace ZaltaNix
{
	public class RoundedPanel : System.Windows.Forms.Panel
	{
		#region private members
		private ECustomControlType ctrlType = ECustomControlType.Normal;

		private Bitmap[] images;
		private Bitmap[] imagesDisabled;
		private int cWidth;
		private int cHeight;
		#endregion

		#region public members
		public ECustomControlType ControlType {
			get { return ctrlType; }
			set { ctrlType = value; }
		}
		#endregion

		#region constructor
		public RoundedPanel()
		{
			this.BackColor = Color.FromArgb(190, 190, 190);
			// The joined image depends on Size, so every resize repaints the whole panel.
			ResizeRedraw = true;
		}
		#endregion

		#region public methods
		private void SliceImages() {
			string imageFile = "GroupBox";

			if (ctrlType == ECustomControlType.Workflow) {
				imageFile = "GroupBoxWorkflow";
			} else if (ctrlType == ECustomControlType.Tutorial) {
				imageFile = "GroupBoxTutorial";
			} else if (ctrlType == ECustomControlType.TabLike) {
				imageFile = "TabBox";
			} else if (ctrlType == ECustomControlType.Title) {
				imageFile = "Windowframe_Titlebar";

				Bitmap b = ControlImages.GetImage(imageFile);
				Size s = new Size(b.Width, b.Height / 2);
				images = ControlImages.SliceImage(ControlImages.GetImage(imageFile, true, 0, s));
				imagesDisabled = ControlImages.SliceImage(ControlImages.GetImage(imageFile, true, 1, s));
				return;
			}

			Bitmap bn = ControlImages.GetImage(imageFile);
			images = ControlImages.SliceImage(bn);
		}

		#endregion

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			base.OnPaintBackground (pevent);

			if (images == null) {
				SliceImages();
				cWidth = images[0].Width;
				cHeight = images[0].Height;
			}

			// Only the Title type has a disabled set; other types draw the same slices whether
			// enabled or not.
			Bitmap[] imgs = (imagesDisabled != null && !Enabled) ? imagesDisabled : images;

			if (Size != Size.Empty) {
				Bitmap res = ControlImages.BuildJoinedControl(imgs, Size, false);
				if (res == null) {
					return;
				}

				pevent.Graphics.DrawImage(res, 0, 0);
			}
		}
	}
}
