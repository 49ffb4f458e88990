/*
 * Draws a KForm's title bar and hosts minimize, maximize and close buttons at the right, a caption
 * label and a transparent background panel. Button clicks act on the parent form, closing it or
 * toggling its window state. Mouse presses and moves on the label and background panel are
 * re-raised as the bar's own events, so listeners on the bar see clicks anywhere except on the
 * buttons. Disabling the bar makes RoundedPanel draw its disabled images.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Resources;

using Quarevel.Misc;
using ZaltaNix;

namespace ZaltaNix
{
	/// <summary>
	/// Implementation of the app title bar for KForm
	/// </summary>
	public partial class TitleBar : RoundedPanel
	{
		#region system control button info
		private KForm parent;
		private KButton btnClose;
		private KButton btnMin;
		private KButton btnMax;

		private Label lblText;
		private Panel glassPanel;

		private readonly System.Drawing.Size SysButtonSize;
		/// <summary>
		/// X of the leftmost button slot, set by BuildButtons and used as the caption label's
		/// width.
		/// </summary>
		private int sysStart;
		#endregion

		#region instance building
		/// <summary>
		/// The children are built only once the handle exists, because they depend on the panel's
		/// final Width and Height. The order matters: the label uses sysStart from BuildButtons,
		/// and SetHooks needs glassPanel from BuildLabel. A handle made again keeps them.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated (e);

			if (btnClose != null)
				return;
			BuildButtons();
			BuildLabel();
			SetHooks();
		}

		private void BuildButtons() {
			// Each slot is a button plus 4 px: with 16x16 buttons and Width 300, close sits at X
			// 280, minimize at 260 and maximize at 240, each centred vertically.
			int start = SysButtonSize.Width + 4;
			int loc = Width - start;

			// close
			btnClose = new KButton(ECustomControlType.CloseButton);
			btnClose.Location = new Point(loc, (Height - SysButtonSize.Height) / 2);
			btnClose.BackColor = Color.Transparent;
			btnClose.Anchor = AnchorStyles.Right;
			Controls.Add(btnClose);

			// minimize
			btnMin = new KButton(ECustomControlType.MinimizeButton);
			loc -= start;
			btnMin.Location = new Point(loc, (Height - SysButtonSize.Height) / 2);
			btnMin.BackColor = Color.Transparent;
			Controls.Add(btnMin);
			// A hidden button keeps its slot, so the caption width does not depend on which boxes
			// the form shows.
			btnMin.Visible  = parent.MinimizeBox;
			btnMin.Anchor = AnchorStyles.Right;

			// maximize
			btnMax = new KButton(ECustomControlType.MaximizeButton);
			loc -= start;
			btnMax.Location = new Point(loc, (Height - SysButtonSize.Height) / 2);
			btnMax.BackColor = Color.Transparent;
			btnMax.Anchor = AnchorStyles.Right;
			Controls.Add(btnMax);
			btnMax.Visible = parent.MaximizeBox;

			sysStart = loc;
		}

		private void SetHooks() {
			btnClose.Click += new EventHandler(ButtonCloseClick);
			btnMin.Click += new EventHandler(ButtonMinClick);
			btnMax.Click += new EventHandler(ButtonMaxClick);

			glassPanel.MouseDown += new MouseEventHandler(ControlMouseDown);
			glassPanel.MouseMove += new MouseEventHandler(ControlMouseMove);
			glassPanel.MouseUp += new MouseEventHandler(ControlMouseUp);
		}

		/// <summary>
		/// Returns early if the children were never built; removing with new delegates works
		/// because delegates to the same method on the same object compare equal.
		/// </summary>
		private void UnSetHooks() {
			if (btnClose == null || glassPanel == null) {
				return;
			}

			btnClose.Click -= new EventHandler(ButtonCloseClick);
			btnMin.Click -= new EventHandler(ButtonMinClick);
			btnMax.Click -= new EventHandler(ButtonMaxClick);

			glassPanel.MouseDown -= new MouseEventHandler(ControlMouseDown);
			glassPanel.MouseMove -= new MouseEventHandler(ControlMouseMove);
			glassPanel.MouseUp -= new MouseEventHandler(ControlMouseUp);
		}

		private void BuildLabel() {
			lblText = new Label();
			lblText.Text = parent.Text;
			lblText.BackColor = Color.Transparent;
			lblText.Font = new Font("Tahoma", 11, FontStyle.Bold, GraphicsUnit.Pixel);
			lblText.Size = new Size(sysStart, lblText.PreferredHeight);
			// Font.Size is 11 here, so the top is (Height - 12) / 2, e.g. 4 for a 20 px bar.
			lblText.Location = new Point(10, (Height - (int)lblText.Font.Size-1) / 2);
			lblText.ForeColor = parent.Focused ? Color.FromArgb(240, 240, 240) : Color.FromArgb(170, 170, 170);
			Controls.Add(lblText);

			lblText.MouseDown += new MouseEventHandler(ControlMouseDown);
			lblText.MouseMove += new MouseEventHandler(ControlMouseMove);
			lblText.MouseUp += new MouseEventHandler(ControlMouseUp);

			// panel to hit test
			glassPanel = new Panel();
			glassPanel.BackColor = Color.Transparent;
			glassPanel.Size = this.Size;
			glassPanel.Location = new Point(0, 0);
			Controls.Add(glassPanel);
		}
		#endregion

		#region instance construction
		/// <summary>
		/// Puts each button in its own panel, with the close and minimize panels docked right, and
		/// lets the label docked Fill take what remains.
		/// </summary>
		private void OldNewBuildButtons() {
			// to allow right clicking below the buttons to bring up the system menu
			Panel p = new Panel();

			// close
			btnClose = new KButton(ECustomControlType.CloseButton);
			p.Controls.Add(btnClose);
			p.Dock = DockStyle.Right;
			Controls.Add(p);

			// minimize
			p = new Panel();
			btnMin = new KButton(ECustomControlType.MinimizeButton);
			btnMin.Visible = parent.MinimizeBox;
			p.Controls.Add(btnMin);
			p.Dock = DockStyle.Right;
			Controls.Add(p);

			// maximize
			p = new Panel();
			btnMax = new KButton(ECustomControlType.MaximizeButton);
			btnMax.Visible = parent.MaximizeBox;
			p.Controls.Add(btnMax);
			Controls.Add(p);

			lblText = new Label();
			lblText.Text = parent.Text;
			lblText.Dock = DockStyle.Fill;
			lblText.ForeColor = parent.Focused ? Color.FromArgb(240, 240, 240) : Color.FromArgb(170, 170, 170);
			Controls.Add(lblText);
		}
		#endregion

		#region windows event handling
		private void WindowGotFocus(object sender, EventArgs e) {
			Enabled = true;
		}

		private void WindowLostFocus(object sender, EventArgs e) {
			Enabled = false;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
			UnSetHooks();
		}

		/// <summary>
		/// The event args pass through unchanged, so locations stay relative to the child: on
		/// glassPanel at 0,0 they match the bar, while on the label they are offset by 10 px.
		/// </summary>
		private void ControlMouseDown(object sender, MouseEventArgs e) {
			this.OnMouseDown(e);
		}

		private void ControlMouseMove(object sender, MouseEventArgs e) {
			this.OnMouseMove(e);
		}

		private void ControlMouseUp(object sender, MouseEventArgs e) {
			this.OnMouseUp(e);
		}

		private void ButtonCloseClick(object sender, EventArgs e) {
			parent.Close();
		}

		private void ButtonMaxClick(object sender, EventArgs e) {
			// Maximized goes back to Normal, and any other state maximizes.
			parent.WindowState = parent.WindowState == FormWindowState.Maximized ? 
				FormWindowState.Normal : FormWindowState.Maximized;
		}

		private void ButtonMinClick(object sender, EventArgs e) {
			parent.WindowState = parent.WindowState == FormWindowState.Minimized ? 
				FormWindowState.Normal : FormWindowState.Minimized;
		}
		#endregion
	}
}
