/*
 * Shows a titled list of PhotoImage items next to a small preview box, and raises SelectionChanged
 * when the user picks a different item. Assigning Images refills the list. Setting SelectedImage
 * selects an item by matching it against the array. Both setters detach the list's
 * SelectedIndexChanged handler while they work, so changes made there neither redraw through the
 * handler nor raise the event. When the handler does run, SelectedImageIndexChanged redraws the
 * preview through RefreshPreviewImage before notifying subscribers, so listeners find the new
 * image already shown.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;

using Quarevel.Misc;
using Quarevel.Utils;
using AldeFen;
using Quarevel.Misc.Exceptions;
using System.Runtime.CompilerServices;

namespace ZaltaNix
{    
    public class ImageListBox : System.Windows.Forms.UserControl	
    {
        private PictureBox imgPreview;
        private ListBox lbxImages;
        private RoundedPanel pnlTitle;
        private Label lblTitle;
        /// <summary>
        /// True only while the Images setter rebuilds the list; SelectedImageIndexChanged ignores
        /// selection changes raised in that window.
        /// </summary>
        private bool inUpdateList;
        private System.ComponentModel.Container components = null;

        private PhotoImage[] images;
        /// <summary>
        /// Last index passed to SelectedImageIndex, starting at -1 for no selection; the getter
        /// reads the list box instead of this field.
        /// </summary>
        private int imgIdx = -1;

        public override string Text
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        public PhotoImage[] Images 
        {
            get { return images; }
            set 
            {
                // Detaching first keeps Clear, which drops the selection to -1, from running the
                // change handler on a half-built list. The setter leaves nothing selected and does
                // not redraw the preview.
                UnRegisterSelectedIndexChanged();

                inUpdateList = true;
                images = value; 
                lbxImages.Items.Clear(); 
                // A null array leaves the list empty.
                if (images != null)
                foreach(PhotoImage p in images)
                {
                    lbxImages.Items.Add(p);                    
                }
                inUpdateList = false;
                RegisterSelectedIndexChanged();
            }
        }

        public int SelectedImageIndex 
        {
            // The list box's selection, which the user may have changed since the last set.
            get { return lbxImages.SelectedIndex; }
            // Setting the list box's index raises SelectedIndexChanged. Unlike SelectedImage, this
            // path therefore refreshes the preview and fires SelectionChanged, provided the index
            // is 0 or more.
            set 
            {
                if (value != imgIdx)
                {                    
                    imgIdx = value;               
                }
                lbxImages.SelectedIndex = value;
            }
        }

        public PhotoImage SelectedImage
        {
            // With nothing selected the index is -1, and the Items indexer throws instead of
            // yielding null.
            get { return (PhotoImage)lbxImages.Items[lbxImages.SelectedIndex]; }
            set 
            {
                // Walks the images array in order and selects the first entry equal (==) to value,
                // relying on the list holding the array's items at the same indexes. If none
                // matches, or images is null, the selection stays as it was and the preview is
                // redrawn for it. Because the handler is detached, SelectionChanged is not raised.
                UnRegisterSelectedIndexChanged();
                int i = 0;
                if (images != null)
                foreach (PhotoImage p in images)
                {
                    if (p == value)
                    {
                        lbxImages.SelectedIndex = i; break;

                    }
                    i++;
                }
                RefreshPreviewImage();
                RegisterSelectedIndexChanged();
            }
        }        

        public event System.EventHandler SelectionChanged;

        private void FireSelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, new EventArgs());
        }

        public ImageListBox()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Attached once here. Later, RegisterSelectedIndexChanged and
            // UnRegisterSelectedIndexChanged are called in pairs, so one subscription remains.
            lbxImages.SelectedIndexChanged += new EventHandler(SelectedImageIndexChanged);

            // Allow a transparent background
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        private void RegisterSelectedIndexChanged()
        {
            lbxImages.SelectedIndexChanged += new EventHandler(SelectedImageIndexChanged);
        }

        private void UnRegisterSelectedIndexChanged()
        {
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method.
            lbxImages.SelectedIndexChanged -= new EventHandler(SelectedImageIndexChanged);
        }

        public ImageListBox(PhotoImage[] images, int idx) : this()
        {
            this.images = images;
        }

        public ImageListBox(PhotoImage[] images) : this(images, 0)
        {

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
            this.imgPreview = new System.Windows.Forms.PictureBox();
            this.lbxImages = new System.Windows.Forms.ListBox();
            this.pnlTitle = new ZaltaNix.RoundedPanel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.pnlTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // imgPreview
            // 
            this.imgPreview.Location = new System.Drawing.Point(8, 28);
            this.imgPreview.Name = "imgPreview";
            this.imgPreview.Size = new System.Drawing.Size(56, 56);
            // Mono draws nothing of a bitmap larger than the box unless it is scaled into it.
            this.imgPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imgPreview.TabIndex = 0;
            this.imgPreview.TabStop = false;
            // 
            // lbxImages
            // 
            this.lbxImages.Location = new System.Drawing.Point(64, 20);
            this.lbxImages.Name = "lbxImages";
            this.lbxImages.Size = new System.Drawing.Size(128, 69);
            this.lbxImages.TabIndex = 1;
            // 
            // pnlTitle
            // 
            this.pnlTitle.BackColor = System.Drawing.Color.FromArgb(190, 190, 190);
            this.pnlTitle.Controls.Add(this.lblTitle);
            this.pnlTitle.ControlType = Quarevel.Misc.ECustomControlType.Normal;
            this.pnlTitle.Location = new System.Drawing.Point(8, 4);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Size = new System.Drawing.Size(184, 16);
            this.pnlTitle.TabIndex = 2;
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblTitle.Location = new System.Drawing.Point(0, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(184, 23);
            this.lblTitle.TabIndex = 0;
            // 
            // ImageListBox
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.pnlTitle);
            this.Controls.Add(this.lbxImages);
            this.Controls.Add(this.imgPreview);
            this.Name = "ImageListBox";
            this.Size = new System.Drawing.Size(200, 96);
            this.pnlTitle.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        
        private void RefreshPreviewImage()
        {
            // An index of -1 means no selection; the box then keeps whatever image it last showed.
            if (lbxImages.SelectedIndex >= 0)
            {
                PhotoImage p = lbxImages.Items[lbxImages.SelectedIndex] as PhotoImage;

                // Rendered and reduced to the box: GetAsBitmap copies 8- and 16-bit buffers only,
                // at full size, and once Mono has drawn a bitmap of some 140 megapixels scaled
                // down, it draws nothing more in the program's windows.
                if (p != null)                
                    imgPreview.Image = p.GetPreview(imgPreview.Width, imgPreview.Height);                
            }
        }

        private void SelectedImageIndexChanged(object sender, EventArgs e)
        {
            // Negative indexes come from the selection being cleared; they leave the preview and
            // subscribers untouched.
            if (!inUpdateList && lbxImages.SelectedIndex >= 0)
            {
                RefreshPreviewImage();                
                FireSelectionChanged();
            }
        }
    }
}
