/*
 * Lets the user pick two different images from one array through two stacked list boxes in a
 * rounded panel. The choices are kept as indexes into the array. Each list shows every image
 * except the one chosen in the other list, so the same entry can't be picked twice. When a list
 * box reports a new choice, the matching setter finds the image, rebuilds both lists and then
 * raises SelectionChanged.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using AldeFen;
using Quarevel.Misc;

namespace ZaltaNix.Blending
{
	public class TwoImagesControl : UserControl
	{
		public event EventHandler SelectionChanged;
		private void FireSelectionChanged()
		{
			if(SelectionChanged != null)
				SelectionChanged(this, new EventArgs());
		}

		private RoundedPanel panelOuter;
		ImageListBox ctrlFirst;
		ImageListBox ctrlSecond;
		
		private PhotoImage[] images;
		/// <summary>
		/// Indexes into images, not into the trimmed arrays the list boxes show.
		/// </summary>
		private int firstSelected;
		private int secondSelected;
		/// <summary>
		/// Copies images in order, skipping one position: for A,B,C and index 1 it returns A,C. An
		/// index outside the array skips nothing.
		/// </summary>
		private PhotoImage[] GetImagesLessOne(int indexToRemove)
		{
			ArrayList list = new ArrayList();
			int i = 0;
			foreach(PhotoImage img in images)
			{
				if(i != indexToRemove)
					list.Add(img);
				i++;
			}
			return (PhotoImage[]) list.ToArray(typeof(PhotoImage));
		}
		/// <summary>
		/// Each list gets the array without the other list's choice, and only then is its own
		/// selection set against those new contents.
		/// </summary>
		private void SetInnerLists()
		{
			ctrlFirst.Images = GetImagesLessOne(secondSelected);
			ctrlSecond.Images = GetImagesLessOne(firstSelected);
			ctrlFirst.SelectedImage = images[firstSelected];
			ctrlSecond.SelectedImage = images[secondSelected];
		}

		public PhotoImage[] Images
		{
			get { return images; }
			// Resets the choices to the first two entries; here both lists get the whole array,
			// without the exclusion SetInnerLists applies.
			set
			{
				images = value;
				firstSelected = 0;
				secondSelected = 1;
				ctrlFirst.Images = value;
				ctrlFirst.SelectedImageIndex = 0;
				ctrlSecond.Images = value;
				ctrlSecond.SelectedImageIndex = 1;
			}
		}
		public PhotoImage FirstSelected
		{
			get { return images[firstSelected]; }
			// Finds the value with ==; the first match wins, and a value not in the array leaves
			// the choice unchanged.
			set
			{
				for(int i=0; i<images.Length; i++)
					if(images[i] == value)
					{
						firstSelected = i;
						SetInnerLists();
						return;
					}
			}
		}
		public PhotoImage SecondSelected
		{
			get { return images[secondSelected]; }
			set
			{
				for(int i=0; i<images.Length; i++)
					if(images[i] == value)
					{
						secondSelected = i;
						SetInnerLists();
						return;
					}
			}
		}
		public int GetIndexImage1()
		{
			return firstSelected;
		}	
		public int GetIndexImage2()
		{
			return secondSelected;
		}

		/// <summary>
		/// Determines whether the input image list has more than two images in it.
		/// </summary>
		public bool HasMoreThanTwoImages
		{
			get
			{
				if (images != null)
				{
					if (images.Length > 2)
						return true;
				}

				return false;
			}
		}
		private System.ComponentModel.Container components = null;

		public TwoImagesControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		/// <summary>
		/// images needs at least two entries, since SetInnerLists reads images[1].
		/// </summary>
		public TwoImagesControl(PhotoImage[] images) : this()
		{
			this.images = images;
			// Like Images, the lists start on images 0 and 1.
			secondSelected = 1;
			
			ctrlFirst = new ImageListBox();
			ctrlFirst.Location = new Point(0, 0);
			ctrlFirst.Size = new Size(200, 96);
			ctrlFirst.Text = LocalText.BlendingImage1;
			
			ctrlSecond = new ImageListBox();
			ctrlSecond.Location = new Point(0, ctrlFirst.Height);
			ctrlSecond.Size = new Size(200, 96);
			ctrlSecond.Text = LocalText.BlendingImage2;

			panelOuter.Controls.Add(ctrlFirst);
			panelOuter.Controls.Add(ctrlSecond);
			
			SetInnerLists();
			// The handlers are attached after the first SetInnerLists, so filling the lists at
			// start-up raises no SelectionChanged from this control.
			ctrlFirst.SelectionChanged += new EventHandler(FirstSelectionChanged);
			ctrlSecond.SelectionChanged += new EventHandler(SecondSelectionChanged);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TwoImagesControl));
			this.panelOuter = new RoundedPanel();
			this.SuspendLayout();
			// 
			// panelOuter
			// 
			this.panelOuter.AccessibleDescription = ((string)(resources.GetObject("panelOuter.AccessibleDescription")));
			this.panelOuter.AccessibleName = ((string)(resources.GetObject("panelOuter.AccessibleName")));
			this.panelOuter.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelOuter.Anchor")));
			this.panelOuter.AutoScroll = ((bool)(resources.GetObject("panelOuter.AutoScroll")));
			this.panelOuter.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelOuter.AutoScrollMargin")));
			this.panelOuter.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelOuter.AutoScrollMinSize")));
			this.panelOuter.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(190)), ((System.Byte)(190)), ((System.Byte)(190)));
			this.panelOuter.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelOuter.BackgroundImage")));
			this.panelOuter.ControlType = ECustomControlType.Normal;
			this.panelOuter.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelOuter.Dock")));
			this.panelOuter.Enabled = ((bool)(resources.GetObject("panelOuter.Enabled")));
			this.panelOuter.Font = ((System.Drawing.Font)(resources.GetObject("panelOuter.Font")));
			this.panelOuter.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelOuter.ImeMode")));
			this.panelOuter.Location = ((System.Drawing.Point)(resources.GetObject("panelOuter.Location")));
			this.panelOuter.Name = "panelOuter";
			this.panelOuter.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelOuter.RightToLeft")));
			this.panelOuter.Size = ((System.Drawing.Size)(resources.GetObject("panelOuter.Size")));
			this.panelOuter.TabIndex = ((int)(resources.GetObject("panelOuter.TabIndex")));
			this.panelOuter.Text = resources.GetString("panelOuter.Text");
			this.panelOuter.Visible = ((bool)(resources.GetObject("panelOuter.Visible")));
			// 
			// TwoImagesControl
			// 
			this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.panelOuter);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "TwoImagesControl";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The setter rebuilds both lists before listeners are told, so they already see the new
		/// indexes.
		/// </summary>
		private void FirstSelectionChanged(object sender, EventArgs e)
		{
			this.FirstSelected = ctrlFirst.SelectedImage;
			FireSelectionChanged();
		}
		private void SecondSelectionChanged(object sender, EventArgs e)
		{
			this.SecondSelected = ctrlSecond.SelectedImage;
			FireSelectionChanged();
		}
	}
}
