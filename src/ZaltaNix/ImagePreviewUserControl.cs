/*
 * Shows a thumbnail of an image file with two labels giving its pixel depth and its width and
 * height. LoadImage opens the file as a PhotoImage, remembers its name, puts the thumbnail bitmap
 * in a picture box sized within PreviewWidth and PreviewHeight, and fills the labels through
 * SetLabels. The label texts set by the designer are captured once at construction and reused as
 * format strings for every load. A hidden check box decides whether the picture box is shown, and
 * checking it again reloads the remembered file through LoadImage.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using Quarevel.Misc;
using Quarevel.Utils;
using AldeFen;
using Quarevel.Misc.Exceptions;

namespace ZaltaNix
{
	public class ImagePreviewUserControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.PictureBox imgPreview;
		private System.Windows.Forms.CheckBox chkShowPreview;
		private System.Windows.Forms.Label lblResolution;
		private System.Windows.Forms.Label lblPixelDepth;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Set only after a file opens, so a failed load keeps the earlier name; it is null until
        /// the first successful load.
        /// </summary>
        private string lastImageName;		

        /// <summary>
        /// Bounds handed to GetPreviewSize on the next load; changing them does not resize a
        /// preview already shown.
        /// </summary>
        int pw = QuarevelConstants.DefaultPreviewWidth;
        int ph = QuarevelConstants.DefaultPreviewHeight;

        public int PreviewWidth
        {
            get { return pw; }
            set { pw = value; }
        }

        public int PreviewHeight
        {
            get { return ph; }
            set { ph = value; }
        }


        /// <summary>
        /// Changing this from false to true raises CheckedChanged, which reloads the last file.
        /// </summary>
        public bool ShowPreview
        {
            get { return chkShowPreview.Checked; }
            set { chkShowPreview.Checked = value; }        
        }

        #region Text for status display

        private string textPixelDepth, textResolution;

        #endregion	

        public ImagePreviewUserControl()
		{
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Scaling runs before the label texts are captured, so it does not change the format
            // strings read next.
            GraphicsUtils.ScaleInnerControls(this, true, false);
            
            // The designer texts serve as format templates: {0} for depth, and {0} and {1} for
            // width and height.
            textPixelDepth = lblPixelDepth.Text;
            textResolution = lblResolution.Text;

            lblPixelDepth.Visible = false;
            lblResolution.Visible = false;

            // The check box stays hidden but checked, so the preview is shown by default.
            chkShowPreview.Checked = true;
            chkShowPreview.Visible = false;
            // Set after the check box, because checking it may run LoadImage with no name, which
            // hides the picture box.
            imgPreview.Visible = chkShowPreview.Checked;
        }


        /// <summary>
        /// In batch mode the control is narrowed to just fit the picture box with equal margins on
        /// both sides.
        /// </summary>
        public ImagePreviewUserControl(bool isBatch) : this()
        {
            this.components = null;
            // These values repeat the field defaults, which undoes any change made during base
            // construction.
            pw = QuarevelConstants.DefaultPreviewWidth; ph = QuarevelConstants.DefaultPreviewHeight;

            if (isBatch)
            {                
                // Width is the preview width plus its left offset on both sides. For example, 120
                // wide at X=8 gives 136.
                this.Width = imgPreview.Width + imgPreview.Location.X*2;
            }
        }

        /// <summary>
        /// Loads the specified preview into the preview control
        /// </summary>
        /// <param name="fileName">Full path of the file to be loaded into the preview</param>
        public void LoadImage(string fileName)
        {
            PhotoImage p = null;

            // A null name, such as lastImageName before any load, skips opening and only hides the
            // preview.
            if (fileName != null)
            {
                try
                {
                    p = new PhotoImage(fileName, false);
                }
                catch (CantOpenImageException e) { }
                catch (Exception e) { }
            }

            // A null name and a failure to open both reach the else branch, which hides the
            // preview and both labels.
            if (p != null)
            {                
                try
                {                    
                    lastImageName = p.FileName;
                    PhotoImage preview = p.GetThumbnailImage();

                    if (preview != null)
                    {
                        imgPreview.SizeMode = PictureBoxSizeMode.StretchImage;
                        // StretchImage makes the bitmap fill whatever size GetPreviewSize returns
                        // for the current PreviewWidth and PreviewHeight bounds.
                        imgPreview.Size = preview.GetPreviewSize(PreviewWidth, PreviewHeight);
                        // The old bitmap is disposed before it is replaced, so repeated loads do
                        // not leave earlier bitmaps undisposed.
                        if (imgPreview.Image != null)
                            imgPreview.Image.Dispose();
                        imgPreview.Image = preview.GetAsBitmap();
                        // Shown only if the check box is checked, so a preview the user has hidden
                        // stays hidden after a reload.
                        imgPreview.Visible = chkShowPreview.Checked;                        
                    }
                    else
                    {
                        imgPreview.Visible = false;
                    }

                    // The labels are set even when no thumbnail exists, since the info comes from
                    // the full image.
                    SetLabels(p.Info);
                }
                catch (SystemException e) 
                { 
                    // Only SystemException is caught here, so exceptions of other types from
                    // thumbnail handling propagate. The labels keep their previous values.
                    this.imgPreview.Visible = false;   
                }
            }
            else
            {                                
                this.imgPreview.Visible = false; 
                SetLabels(null);
            }
        }

        private void SetLabels(ImageInfo info)
        {
            if (info != null)
            {
                // Bit depth is bits per sample times samples per pixel. For example, 8 × 3 gives
                // 24.
                lblPixelDepth.Text = String.Format(textPixelDepth, (info.BitsPerSample * info.SamplesPerPixel));
                // Width fills {0} and height fills {1}; for a 640 by 480 image the template
                // receives 640 and 480.
                lblResolution.Text = String.Format(textResolution, info.Width, info.Height);

                lblPixelDepth.Visible = true;
                lblResolution.Visible = true;
            }
            else
            {
                // With no info both labels are hidden but keep their last text.
                lblPixelDepth.Visible = false;
                lblResolution.Visible = false;
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ImagePreviewUserControl));
			this.imgPreview = new System.Windows.Forms.PictureBox();
			this.chkShowPreview = new System.Windows.Forms.CheckBox();
			this.lblResolution = new System.Windows.Forms.Label();
			this.lblPixelDepth = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// imgPreview
			// 
			this.imgPreview.AccessibleDescription = resources.GetString("imgPreview.AccessibleDescription");
			this.imgPreview.AccessibleName = resources.GetString("imgPreview.AccessibleName");
			this.imgPreview.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("imgPreview.Anchor")));
			this.imgPreview.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("imgPreview.BackgroundImage")));
			this.imgPreview.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("imgPreview.Dock")));
			this.imgPreview.Enabled = ((bool)(resources.GetObject("imgPreview.Enabled")));
			this.imgPreview.Font = ((System.Drawing.Font)(resources.GetObject("imgPreview.Font")));
			this.imgPreview.Image = ((System.Drawing.Image)(resources.GetObject("imgPreview.Image")));
			this.imgPreview.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("imgPreview.ImeMode")));
			this.imgPreview.Location = ((System.Drawing.Point)(resources.GetObject("imgPreview.Location")));
			this.imgPreview.Name = "imgPreview";
			this.imgPreview.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("imgPreview.RightToLeft")));
			this.imgPreview.Size = ((System.Drawing.Size)(resources.GetObject("imgPreview.Size")));
			this.imgPreview.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode)(resources.GetObject("imgPreview.SizeMode")));
			this.imgPreview.TabIndex = ((int)(resources.GetObject("imgPreview.TabIndex")));
			this.imgPreview.TabStop = false;
			this.imgPreview.Text = resources.GetString("imgPreview.Text");
			this.imgPreview.Visible = ((bool)(resources.GetObject("imgPreview.Visible")));
			// 
			// chkShowPreview
			// 
			this.chkShowPreview.AccessibleDescription = resources.GetString("chkShowPreview.AccessibleDescription");
			this.chkShowPreview.AccessibleName = resources.GetString("chkShowPreview.AccessibleName");
			this.chkShowPreview.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("chkShowPreview.Anchor")));
			this.chkShowPreview.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("chkShowPreview.Appearance")));
			this.chkShowPreview.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("chkShowPreview.BackgroundImage")));
			this.chkShowPreview.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkShowPreview.CheckAlign")));
			this.chkShowPreview.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("chkShowPreview.Dock")));
			this.chkShowPreview.Enabled = ((bool)(resources.GetObject("chkShowPreview.Enabled")));
			this.chkShowPreview.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("chkShowPreview.FlatStyle")));
			this.chkShowPreview.Font = ((System.Drawing.Font)(resources.GetObject("chkShowPreview.Font")));
			this.chkShowPreview.Image = ((System.Drawing.Image)(resources.GetObject("chkShowPreview.Image")));
			this.chkShowPreview.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkShowPreview.ImageAlign")));
			this.chkShowPreview.ImageIndex = ((int)(resources.GetObject("chkShowPreview.ImageIndex")));
			this.chkShowPreview.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("chkShowPreview.ImeMode")));
			this.chkShowPreview.Location = ((System.Drawing.Point)(resources.GetObject("chkShowPreview.Location")));
			this.chkShowPreview.Name = "chkShowPreview";
			this.chkShowPreview.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("chkShowPreview.RightToLeft")));
			this.chkShowPreview.Size = ((System.Drawing.Size)(resources.GetObject("chkShowPreview.Size")));
			this.chkShowPreview.TabIndex = ((int)(resources.GetObject("chkShowPreview.TabIndex")));
			this.chkShowPreview.Text = resources.GetString("chkShowPreview.Text");
			this.chkShowPreview.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkShowPreview.TextAlign")));
			this.chkShowPreview.Visible = ((bool)(resources.GetObject("chkShowPreview.Visible")));
			this.chkShowPreview.CheckedChanged += new System.EventHandler(this.ShowPreviewCheckedChanged);
			// 
			// lblResolution
			// 
			this.lblResolution.AccessibleDescription = resources.GetString("lblResolution.AccessibleDescription");
			this.lblResolution.AccessibleName = resources.GetString("lblResolution.AccessibleName");
			this.lblResolution.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lblResolution.Anchor")));
			this.lblResolution.AutoSize = ((bool)(resources.GetObject("lblResolution.AutoSize")));
			this.lblResolution.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lblResolution.Dock")));
			this.lblResolution.Enabled = ((bool)(resources.GetObject("lblResolution.Enabled")));
			this.lblResolution.Font = ((System.Drawing.Font)(resources.GetObject("lblResolution.Font")));
			this.lblResolution.Image = ((System.Drawing.Image)(resources.GetObject("lblResolution.Image")));
			this.lblResolution.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblResolution.ImageAlign")));
			this.lblResolution.ImageIndex = ((int)(resources.GetObject("lblResolution.ImageIndex")));
			this.lblResolution.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lblResolution.ImeMode")));
			this.lblResolution.Location = ((System.Drawing.Point)(resources.GetObject("lblResolution.Location")));
			this.lblResolution.Name = "lblResolution";
			this.lblResolution.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblResolution.RightToLeft")));
			this.lblResolution.Size = ((System.Drawing.Size)(resources.GetObject("lblResolution.Size")));
			this.lblResolution.TabIndex = ((int)(resources.GetObject("lblResolution.TabIndex")));
			this.lblResolution.Text = resources.GetString("lblResolution.Text");
			this.lblResolution.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblResolution.TextAlign")));
			this.lblResolution.Visible = ((bool)(resources.GetObject("lblResolution.Visible")));
			// 
			// lblPixelDepth
			// 
			this.lblPixelDepth.AccessibleDescription = resources.GetString("lblPixelDepth.AccessibleDescription");
			this.lblPixelDepth.AccessibleName = resources.GetString("lblPixelDepth.AccessibleName");
			this.lblPixelDepth.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lblPixelDepth.Anchor")));
			this.lblPixelDepth.AutoSize = ((bool)(resources.GetObject("lblPixelDepth.AutoSize")));
			this.lblPixelDepth.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lblPixelDepth.Dock")));
			this.lblPixelDepth.Enabled = ((bool)(resources.GetObject("lblPixelDepth.Enabled")));
			this.lblPixelDepth.Font = ((System.Drawing.Font)(resources.GetObject("lblPixelDepth.Font")));
			this.lblPixelDepth.Image = ((System.Drawing.Image)(resources.GetObject("lblPixelDepth.Image")));
			this.lblPixelDepth.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblPixelDepth.ImageAlign")));
			this.lblPixelDepth.ImageIndex = ((int)(resources.GetObject("lblPixelDepth.ImageIndex")));
			this.lblPixelDepth.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lblPixelDepth.ImeMode")));
			this.lblPixelDepth.Location = ((System.Drawing.Point)(resources.GetObject("lblPixelDepth.Location")));
			this.lblPixelDepth.Name = "lblPixelDepth";
			this.lblPixelDepth.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblPixelDepth.RightToLeft")));
			this.lblPixelDepth.Size = ((System.Drawing.Size)(resources.GetObject("lblPixelDepth.Size")));
			this.lblPixelDepth.TabIndex = ((int)(resources.GetObject("lblPixelDepth.TabIndex")));
			this.lblPixelDepth.Text = resources.GetString("lblPixelDepth.Text");
			this.lblPixelDepth.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblPixelDepth.TextAlign")));
			this.lblPixelDepth.Visible = ((bool)(resources.GetObject("lblPixelDepth.Visible")));
			// 
			// ImagePreviewUserControl
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.lblPixelDepth);
			this.Controls.Add(this.lblResolution);
			this.Controls.Add(this.chkShowPreview);
			this.Controls.Add(this.imgPreview);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "ImagePreviewUserControl";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.ResumeLayout(false);

		}
		#endregion
        
        private void ShowPreviewCheckedChanged(object sender, EventArgs e)
        {
            // The image is reloaded from disk when the box is checked again, because unchecking
            // hides the preview without storing the bitmap.
            if (chkShowPreview.Checked)
                LoadImage(lastImageName);
            else
                imgPreview.Visible = chkShowPreview.Checked;
        }
        private void ImagePropertiesChanged(ImageInfo info)
        {

        }
    }
}
