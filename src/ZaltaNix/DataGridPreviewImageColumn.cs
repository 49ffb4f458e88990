using System.Drawing;
using System.Windows.Forms;

using ZaltaNix;

namespace ZaltaNix
{
    /// <summary>
    /// This class displays a column of images inside a DataGrid.
    /// </summary>
    public class DataGridPreviewImageColumn : DataGridColumnStyle
    {
        /// <summary>
        /// Every row is drawn as a fixed 100×100 cell.
        /// </summary>
        int width = 100;
        int height = 100;

        /// <summary>
        /// Constructor
        /// </summary>
        public DataGridPreviewImageColumn()
        {
        }

        /// <summary>
        /// Get the minimum height of the column.
        /// </summary>
        /// <returns>The minimum height.</returns>
        protected override int GetMinimumHeight()
        {
            return this.height;
        }

        /// <summary>
        /// Get the preferred height of the column.
        /// </summary>
        /// <returns>The preferred height.</returns>
        protected override int GetPreferredHeight(Graphics g, object value)
        {
            return this.height;
        }

        /// <summary>
        /// Get the preferred size for the column.
        /// </summary>
        /// <param name="g">The <see cref="System.Drawing.Graphics"/> used 
        /// to draw.</param>
        /// <param name="value">The object to be painted.</param>
        /// <returns>The preferred width and height.</returns>
        protected override Size GetPreferredSize(Graphics g, object value)
        {
            return new Size(this.width, this.height);
        }

        /// <summary>
        /// Paint the custom column.
        /// </summary>
        /// <param name="g">The <see cref="System.Drawing.Graphics"/> to paint with.</param>
        /// <param name="bounds">The bounds of the control to paint into.</param>
        /// <param name="source">The <see cref="System.Windows.Forms.CurrencyManager"/> that 
        /// the list for this control comes from.</param>
        /// <param name="rowNum">The current row number.</param>
        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum)
        {
            Paint(g, bounds, source, rowNum, false);
        }

        /// <summary>
        /// Paint the column with the option of painting right to left.
        /// </summary>
        /// <param name="g">The <see cref="System.Drawing.Graphics"/> to paint with.</param>
        /// <param name="bounds">The bounds of the control to paint into.</param>
        /// <param name="source">The <see cref="System.Windows.Forms.CurrencyManager"/> that 
        /// the list for this control comes from.</param>
        /// <param name="rowNum">The current row number.</param>
        /// <param name="alignToRight">True if alignment is to be facing right.</param>
        protected override void Paint(
			Graphics g, 
			Rectangle bounds, 
			CurrencyManager source, 
			int rowNum, 
			bool alignToRight)
        {
            Paint(g, bounds, source, rowNum, Brushes.White, Brushes.Black, alignToRight);
        }

        /// <summary>
        /// This is the main paint method. Here we draw the images, effectively showing them in the cell.
        /// </summary>
        /// <param name="g">The <see cref="System.Drawing.Graphics"/> to paint with.</param>
        /// <param name="bounds">The bounds of the control to paint into.</param>
        /// <param name="source">The <see cref="System.Windows.Forms.CurrencyManager"/> that 
        /// the list for this control comes from.</param>
        /// <param name="rowNum">The current row number.</param>
        /// <param name="backBrush">The <see cref="System.Drawing.Brush"/> to paint the background with.</param>
        /// <param name="foreBrush">The <see cref="System.Drawing.Brush"/> to paint the foreground with.</param>
        /// <param name="alignToRight">True if alignment is to be facing right.</param>
        protected override void Paint(
			Graphics g, 
			Rectangle bounds, 
			CurrencyManager source, 
			int rowNum, 
			Brush backBrush, 
			Brush foreBrush, 
			bool alignToRight)
        {
            // A cell without a Bitmap, such as a null or a database null in a new row, is drawn
            // empty.
            Bitmap img = this.GetColumnValueAtRow(source, rowNum) as Bitmap;
            if (img == null)
            {
                g.FillRectangle(Brushes.White, bounds);
                return;
            }
            
            Rectangle imgRect = new Rectangle(bounds.Location, img.Size);
            // The image is centered when it is smaller than the cell. When it is larger, it is
            // anchored at the top-left and clipped by the bounds.
            imgRect.Offset((bounds.Width>img.Width)?(bounds.Width-img.Width)/2:0, 
                (bounds.Height>img.Height)?(bounds.Height-img.Height)/2:0);
            
            // The background is always white, whatever brush is passed in.
            g.FillRectangle(Brushes.White, bounds);
            g.DrawImage(img, imgRect, 0,0, img.Width, img.Height, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Cells are display-only, so edit, abort and commit do nothing and commit always reports
        /// success.
        /// </summary>
        protected override void Abort(int rowNum) { }

        protected override void Edit(
			CurrencyManager source, 
			int rowNum, 
			Rectangle bounds, 
			bool readOnly, 
			string instantText, 
			bool cellIsVisible) { }

        protected override bool Commit(CurrencyManager dataSource, int rowNum)
        {
            return true;
        }

        /// <summary>
        /// Repaints the column, for example after the preview images change.
        /// </summary>
        public void RefreshPreview()
        {
            this.Invalidate();
        }
    }
}
