/*
 * Provides a borderless window that builds its own frame out of child controls: a TitleBar docked
 * at the top, thin black panels docked left, right and bottom, and a close button that backs the
 * Escape key. Client content lives in mainPanel, which is created after the frame pieces. From
 * then on, OnControlAdded moves every other control added to the form into mainPanel, so callers
 * add controls to the form as usual. The frame panels and the title bar share one set of mouse
 * handlers, and DetermineMouseLocation maps a panel and a point to the edge or corner they stand
 * for.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

using AldeFen;
using Quarevel.Misc;

namespace ZaltaNix
{
	public partial class KForm : System.Windows.Forms.Form
	{
		#region private members
		// system components
		private Panel pnLeft;
		private Panel pnRight;
		private Panel pnBottom;
		/// <summary>
		/// Stays null during the first part of the constructor, which is what keeps the frame
		/// controls on the form itself.
		/// </summary>
		private Panel mainPanel;
		
		// TitleBar
		private TitleBar titlePanel;

		private KButton btnClose;
		private KButton btnMin;
		private KButton btnMax;

		// system buttons
		private Bitmap bmCloseActive;
		private Bitmap bmCloseHover;

		private Point mouseStart = Point.Empty;

		private void BuildCloseButton() {
			btnClose = new KButton();
            btnClose.ControlType = ECustomControlType.CloseButton;
			bmCloseActive = ControlImages.GetImage("Windowframe_Close_buttons", true, 0);
			bmCloseHover = ControlImages.GetImage("Windowframe_Close_buttons", true, 1);

			btnClose.Text = "";
			btnClose.Image = bmCloseActive;
			btnClose.ImageAlign = ContentAlignment.MiddleCenter;
			btnClose.FlatStyle = FlatStyle.Flat;

			// The button is the image plus 2 px on each side, so a 16x16 image gives a 20x20
			// button, flush with the right border and centred in the borderTop strip: with
			// borderTop 20 its top is (20 - 20) / 2 = 0.
			Size size = bmCloseActive.Size;
			size.Width += 4;
			size.Height += 4;
			btnClose.Size = size;
			btnClose.Location = new Point(Width - borderRight - size.Width, (borderTop - size.Height) / 2);

			btnClose.MouseHover += new EventHandler(ButtonCloseMouseHover);
			btnClose.MouseLeave += new EventHandler(ButtonCloseMouseLeave);
		}

		#region non-client border methods
		private void BuildTitlePanel() {
			titlePanel = new TitleBar(this);
			titlePanel.Location = new Point(0, 0);
			titlePanel.Size = new Size(Width, borderTop);

			// The title bar shares the side panels' mouse handlers; TitleBar re-raises presses and
			// moves on its label and background panel as its own events, so those reach these
			// handlers too.
			titlePanel.MouseDown += new MouseEventHandler(PanelMouseDown);
			titlePanel.MouseMove += new MouseEventHandler(PanelMouseMove);
			titlePanel.MouseUp += new MouseEventHandler(PanelMouseUp);
			titlePanel.MouseLeave += new EventHandler(PanelMouseLeave);

		}

		private void BuildSidePanels() {
			pnLeft = new Panel();
			pnLeft.BackColor = Color.Black;
			pnLeft.Location = new Point(0, borderTop);
			// Location and Size are only starting values; Dock takes over on layout and stretches
			// each panel along its edge at its border thickness.
			pnLeft.Size = new Size(borderLeft, Height - borderTop);
			pnLeft.Dock = DockStyle.Left;
			Controls.Add(pnLeft);

			pnRight = new Panel();
			pnRight.BackColor = Color.Black;
			pnRight.Location = new Point(Width - borderRight, borderTop);
			pnRight.Size = new Size(borderRight, Height - borderTop);
			pnRight.Dock = DockStyle.Right;
			Controls.Add(pnRight);

			pnBottom = new Panel();
			pnBottom.BackColor = Color.Black;
			pnBottom.Location = new Point(0, Height - borderBottom);
			pnBottom.Size = new Size(Width, borderBottom);
			pnBottom.Dock = DockStyle.Bottom;
			Controls.Add(pnBottom);

			pnLeft.MouseMove += new MouseEventHandler(PanelMouseMove);
			pnRight.MouseMove += new MouseEventHandler(PanelMouseMove);
			pnBottom.MouseMove += new MouseEventHandler(PanelMouseMove);

			pnLeft.MouseLeave += new EventHandler(PanelMouseLeave);
			pnRight.MouseLeave += new EventHandler(PanelMouseLeave);
			pnBottom.MouseLeave += new EventHandler(PanelMouseLeave);

			pnLeft.MouseDown += new MouseEventHandler(PanelMouseDown);
			pnRight.MouseDown += new MouseEventHandler(PanelMouseDown);
			pnBottom.MouseDown += new MouseEventHandler(PanelMouseDown);

			pnLeft.MouseUp += new MouseEventHandler(PanelMouseUp);
			pnRight.MouseUp += new MouseEventHandler(PanelMouseUp);
			pnBottom.MouseUp += new MouseEventHandler(PanelMouseUp);
		}

		/// <summary>
		/// Runs while mainPanel is still null, so OnControlAdded leaves these frame controls on the
		/// form.
		/// </summary>
		private void BuildNonClient() {
			BuildTitlePanel();
			titlePanel.Dock = DockStyle.Top;
			Controls.Add(titlePanel);
			BuildSidePanels();
		}
		#endregion

		/// <summary>
		/// Docking lays out controls from the back of the z-order to the front, so the order of
		/// these BringToFront calls decides which docked control claims space first.
		/// </summary>
		private void SetZOrder() {
			titlePanel.BringToFront();
			mainPanel.BringToFront();
			pnLeft.BringToFront();
			pnRight.BringToFront();
		}
		#endregion

		/// <summary>
		/// Field initializers run before the constructor body, so these thicknesses are set when
		/// the frame is built; borderTopSizable is the strip at the top of the title bar that
		/// counts as the top edge.
		/// </summary>
		private int borderRight = 3;
		private int borderLeft = 3;
		private int borderBottom = 3;
		private int borderTop = 20;
		private int borderTopSizable = 3;

		private Rectangle clientRect = Rectangle.Empty;

		public KForm() 
		{
			this.FormBorderStyle = FormBorderStyle.None;

			BuildNonClient();

			// Escape triggers the close button, which closes a dialog with Cancel. It sits under
			// the title bar, which shows its own close button.
			BuildCloseButton();
			Controls.Add(btnClose);
			this.CancelButton = btnClose;

			mainPanel = new Panel();
			// Dock Fill replaces these bounds on layout with the space left by the docked frame
			// controls.
			mainPanel.Location = CRectangle.Location;
			mainPanel.Size = CRectangle.Size;
			mainPanel.Dock = DockStyle.Fill;
			Controls.Add(mainPanel);

			SetZOrder();

			// Painting into one buffer, with the background drawn in the same WM_PAINT pass,
			// reduces flicker.
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.UserPaint, true);
		}

		#region virtuals
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded (e);

			// A control the caller adds first lands on the form, then is removed and re-added to
			// mainPanel; mainPanel itself is excluded so it is not moved into itself.
			if (e.Control != mainPanel && mainPanel != null) {
				Controls.Remove(e.Control);
				mainPanel.Controls.Add(e.Control);
			}
		}

		/// <summary>
		/// A window made inactive disables the title bar, so RoundedPanel draws its disabled image
		/// set to show the inactive state. Focus moving to the form's own controls leaves it.
		/// </summary>
		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate (e);
			titlePanel.Enabled = false;
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated (e);
			titlePanel.Enabled = true;
		}
		#endregion

		#region event handling
		/// <summary>
		/// MouseHover fires only once the pointer rests on the button; both the button and the form
		/// are refreshed so the new image shows at once.
		/// </summary>
		private void ButtonCloseMouseHover(object sender, EventArgs e) {
			btnClose.Image = bmCloseHover;
			btnClose.Refresh();
			Refresh();
		}

		private void ButtonCloseMouseLeave(object sender, EventArgs e) {
			btnClose.Image = bmCloseActive;
			btnClose.Refresh();
			Refresh();
		}

		/// <summary>
		/// E.g. with Width 300 and border 3, a point on pnBottom at X 2 gives BottomLeft, X 298
		/// gives BottomRight (298 &gt; 297) and X 150 gives Bottom.
		/// </summary>
		private EBorderLocation DetermineMouseLocation(Panel panel, Point mouse) {
			Console.WriteLine("Panel={0}", panel.ToString());

			if (panel == pnLeft) {
				return EBorderLocation.Left;
			} else if (panel == pnRight) {
				return EBorderLocation.Right;
			} else if (panel == pnBottom) {
				if (mouse.X < borderLeft) {
					return EBorderLocation.BottomLeft;
				} else if (mouse.X > Width-borderRight) {
					return EBorderLocation.BottomRight;
				} else {
					return EBorderLocation.Bottom;
				}
			} else if (panel == titlePanel) {
				if (mouse.Y < borderTopSizable) {
					if (mouse.X < borderLeft) {
						return EBorderLocation.TopLeft;
					} else if (mouse.X > Width-borderRight) {
						return EBorderLocation.TopRight;
					} else {
						return EBorderLocation.Top;
					}
				} else {
					if (mouse.X < borderLeft) {
						return EBorderLocation.Left;
					} else if (mouse.X > Width-borderRight) {
						return EBorderLocation.Right;
					}
				}
			}

			return EBorderLocation.Center;
		}

		private bool inDragMode;
		private bool inSizeMode;

		/// <summary>
		/// Restores the default pointer so a cursor set while over the border does not stay in the
		/// client area.
		/// </summary>
		private void PanelMouseLeave(object sender, EventArgs e) {
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// A release on any frame panel or the title bar ends both modes at once.
		/// </summary>
		private void PanelMouseUp(object sender, MouseEventArgs e) {
			inDragMode = inSizeMode = false;
		}
		#endregion
	}
}
