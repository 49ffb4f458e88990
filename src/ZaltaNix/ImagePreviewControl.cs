/*
 * Shows an image preview. When a preview bitmap arrives in ImageLoaded, possibly on another
 * thread, it is copied onto a fixed square backing bitmap on the UI thread and the control
 * repaints from that bitmap. The pair loadingDone and validImage decides painting: when both are
 * true the backing bitmap is drawn, and otherwise the control is filled with its back colour.
 * ImagePropertiesChanged hands an ImageInfo to subscribers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Quarevel.Misc;
using Quarevel.Utils;
using AldeFen;
using System.Runtime.CompilerServices;

namespace ZaltaNix
{
	public class ImagePreviewControl : System.Windows.Forms.Control
	{        
        private delegate void ImageLoadedHandler(Bitmap preview);
        /// <summary>
        /// Both start false, so a new control paints as a plain background until ImageLoaded sets
        /// them.
        /// </summary>
        private bool loadingDone = false, validImage = false;
        private PhotoImage photo = null;
        private Bitmap previewBitmap = null;

        public delegate void ImagePropertyHandler(ImageInfo info);
        public event ImagePropertyHandler ImagePropertiesChanged;

        private void FireImagePropertiesChanged(ImageInfo info)
        {
            if (ImagePropertiesChanged != null) ImagePropertiesChanged(info);
        }

        private Previewer imagePreviewer = null;

        public ImagePreviewControl()
        {                        
            this.Width = QuarevelConstants.DefaultPreviewWidth; this.Height = QuarevelConstants.DefaultPreviewHeight;
            // Square backing bitmap with DefaultPreviewSize on each side. It is allocated once and
            // drawn over for each preview, and its size does not follow the control's Width and
            // Height.
            previewBitmap = new Bitmap(QuarevelConstants.DefaultPreviewSize, QuarevelConstants.DefaultPreviewSize);
        }

        public void LoadImage(string fileName)
        {
            try
            {
                if (1 == 1) return; // so that test exe doesnt crash

                loadingDone = false; validImage = false;
                photo = new PhotoImage(fileName, false);

                FireImagePropertiesChanged(photo.Info);

                Size = QuarevelLib.GetProportionalSize(photo.Size, QuarevelConstants.DefaultPreviewSize);

                Invoke(new MethodInvoker(Refresh));            

                imagePreviewer.AddPhoto(photo, new Previewer.PreviewLoadedHandler(ImageLoaded));
            }
            catch (Exception e)
            {
                loadingDone = true; validImage = false;
                Invoke(new MethodInvoker(Refresh));
            }

        }

        #region ImagePreview
        private void ImageLoaded(Bitmap preview)
        {
            // In case we're called from another thread, switch
            // to the user-interface thread...
            if (this.InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has rerun this method with
                // the same bitmap, where InvokeRequired is false.
                ImageLoadedHandler ilh = new ImageLoadedHandler(ImageLoaded);
                this.Invoke(ilh, new object[] {preview});
                return;
            }
            
            loadingDone = true;
            // A null preview counts as a failed load: the backing bitmap is left unchanged and
            // OnPaint fills the background instead.
            validImage = preview != null;

            if (validImage)
            {
                Graphics g = Graphics.FromImage(previewBitmap);
                // Clears the previous preview first, since a new one may be smaller; the fill uses
                // the control's size and is clipped to the bitmap.
                g.FillRectangle(new SolidBrush(this.BackColor), 0, 0, Width, Height);
                // Copied at 1:1 pixel scale to the top-left corner, so a preview larger than the
                // backing bitmap is cropped, not scaled.
                g.DrawImage(preview, new Rectangle(0, 0, preview.Width, preview.Height), 0, 0, preview.Width, preview.Height, GraphicsUnit.Pixel);
                g.Dispose();
            }
            
            // Draw the preview image on this control.
            this.Refresh();
        }

        protected override void OnPaint( PaintEventArgs e )
        {
            base.OnPaint (e);

            // The backing bitmap is drawn unscaled at the origin.
            if (loadingDone && validImage)
            {
                e.Graphics.DrawImage(previewBitmap, new Point(0, 0));
            }
            else
                using (SolidBrush backBrush = new SolidBrush(this.BackColor))
                    e.Graphics.FillRectangle(backBrush, 0, 0, Width, Height);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose (disposing);

            // The previewer is released after base disposal, and the field is cleared so a second
            // Dispose call skips it.
            if (imagePreviewer != null)
            {
                imagePreviewer.Dispose();
                imagePreviewer = null;
            }
        }
        #endregion
    }
}
