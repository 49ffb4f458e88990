/*
 * A collapsible header that toggles Expanded when the arrow label, the expand button or the
 * optional icon is clicked. Each toggle resizes the control between its stored full size and a
 * height just below the button. The Expanded setter runs the steps in order: it raises
 * ExpandedChanging, resizes, swaps the arrow glyph and reapplies the button text.
 * SetButtonVisibility then chooses between the button and the icon before ExpandedChanged is
 * raised.
 */
#region using

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Quarevel.Misc;
using ZaltaNix;

#endregion using

namespace ZaltaNix
{
	/// <summary>
	/// The parent-control designer lets child controls be placed on this control at design time.
	/// </summary>
	[System.ComponentModel.DesignerAttribute(typeof(System.Windows.Forms.Design.ParentControlDesigner))]
	public class DisclosureControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label lblArrow;
		/// <summary>
		/// originalSize is the size restored on expanding; it stays empty until SizeOriginal is
		/// set.
		/// </summary>
		private Size originalSize, dpiIndependentOriginalSize;
		private KButton btnExpand;
		private bool hideButton;
		private const int IconWidthAdjust = 3;
		private bool showIcon;
		private Bitmap arrowIcon;
		private System.Windows.Forms.PictureBox imgIcon;
		private System.ComponentModel.Container components = null;

		public event EventHandler ExpandedChanging;
		public event EventHandler ExpandedChanged;

		private bool expandedChanging;
		protected void OnExpandedChanging(EventArgs e)
		{
			if (ExpandedChanging != null)
				ExpandedChanging(this, e);
		}

		/// <summary>
		/// Shows the button unless HideButtonWhenExpanded is set and the control is expanded. When
		/// collapsed, with the icon enabled and a bitmap present, the button is replaced by the
		/// icon and the width is trimmed to the icon's right edge. With the button at x 24 and a
		/// 16-pixel bitmap, the icon sits at x 21 and the width becomes 37. The bitmap is assigned
		/// only while the box has none. Changes to ShowIcon or ImageIcon take effect on the next
		/// call.
		/// </summary>
		private void SetButtonVisibility()
		{
			btnExpand.Visible = (!hideButton || !Expanded);

			if (showIcon && !Expanded && arrowIcon != null)
			{
				imgIcon.Location = new Point(btnExpand.Left - IconWidthAdjust, 0);
				imgIcon.Size = arrowIcon.Size;
				if (imgIcon.Image == null)
				{
					imgIcon.Image = arrowIcon;
				}	
				imgIcon.Visible = true;
				btnExpand.Visible = false;
				this.Size = new Size(imgIcon.Right, this.Height);			
			}
			else
			{
				lblArrow.Visible = true;
				imgIcon.Visible = false;
			}
		}
		protected void OnExpandedChanged(EventArgs e)
		{
			SetButtonVisibility();

			if (ExpandedChanged != null)
				ExpandedChanged(this, e);
		}

		/// <summary>
		/// InitializeComponent must run first, because the icon box copies the arrow label's
		/// position and size and joins the label's parent. Clicking the icon toggles Expanded just
		/// as the button does.
		/// </summary>
		public DisclosureControl()
		{
			// This call is required by the Windows.Forms Designer.

			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			InitializeComponent();

			imgIcon = new System.Windows.Forms.PictureBox();
			imgIcon.Location = lblArrow.Location;
			imgIcon.Size = lblArrow.Size;
			imgIcon.Visible = false;			
			imgIcon.Click += new System.EventHandler(this.btnExpand_Click);
			lblArrow.Parent.Controls.Add(imgIcon);

			lblArrow.Text = "▼";
			SetButtonVisibility();
		}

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
			this.lblArrow = new System.Windows.Forms.Label();
			this.btnExpand = new KButton();
			this.SuspendLayout();
			// 
			// lblArrow
			// 
			this.lblArrow.Font = new System.Drawing.Font("Arial", 8F);
			this.lblArrow.Location = new System.Drawing.Point(0, 8);
			this.lblArrow.Name = "lblArrow";
			this.lblArrow.Size = new System.Drawing.Size(16, 13);
			this.lblArrow.TabIndex = 0;
			this.lblArrow.Text = "?";
			this.lblArrow.Click += new System.EventHandler(this.lblArrow_Click);
			// 
			// btnExpand
			// 
            this.btnExpand.AutoSize = false;
			this.btnExpand.ControlType = Quarevel.Misc.ECustomControlType.Workflow;
			this.btnExpand.Icon = null;
			this.btnExpand.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.btnExpand.IsPushButton = false;
			this.btnExpand.IsSelectePushButton = true;
			this.btnExpand.Location = new System.Drawing.Point(24, 7);
			this.btnExpand.Name = "btnExpand";
			this.btnExpand.Size = new System.Drawing.Size(112, 18);
			this.btnExpand.TabIndex = 33;
			this.btnExpand.Text = "ButtonText";
			this.btnExpand.Click += new System.EventHandler(this.btnExpand_Click);
			// 
			// DisclosureControl
			// 
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(190)), ((System.Byte)(190)), ((System.Byte)(190)));
			this.Controls.Add(this.btnExpand);
			this.Controls.Add(this.lblArrow);
			this.Name = "DisclosureControl";
			this.Resize += new System.EventHandler(this.DisclosureControl_Resize);
			this.ResumeLayout(false);

		}
		#endregion Component Designer generated code

		/// <summary>
		/// Setting it does not resize the control; the value is applied the next time Expanded
		/// becomes true.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Size SizeOriginal
		{
			get { return originalSize; }
			set 
			{ 
				dpiIndependentOriginalSize = value;
				originalSize = value;
			}
		}

		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Size ButtonSize
        {
            get { return btnExpand.Size; }
			set 
			{ 
				btnExpand.Size = value;
				if (originalButtonSize == Size.Empty)
					originalButtonSize = value;
			}
        }

		Size originalButtonSize = Size.Empty;
        
		private string buttonText = "ButtonText";
		[Localizable(true)]
		public string ButtonText
		{
			get {  return buttonText; }
			set 
			{
                buttonText = value;
				SetButtonText();
			}
		}


		[DefaultValue(false)]
		public bool HideButtonWhenExpanded
		{
			get { return hideButton; }
			set 
            { 
                hideButton = value;
                SetButtonVisibility();
            }
		}

		/// <summary>
		/// Expanded property.
		/// </summary>
		bool expanded = true;
		[DefaultValue(true)]
		public bool Expanded
		{
			get { return expanded; }
			set 
			{ 
				
	            // Assigning the current value does nothing and raises no events.
	            if (expanded != value)
                {
                    if (this.ParentForm != null)
                        this.ParentForm.SuspendLayout();

                    // The finally block resumes the parent form's layout and clears
                    // expandedChanging even if a handler throws.
                    try
                    {
                        expandedChanging = true;
                        OnExpandedChanging(new EventArgs());

                        // GetSize reads its argument rather than the field, so the resize happens
                        // before expanded changes.
                        this.Size = GetSize(value);
                        expanded = value;

                        if (expanded)
                        {
                            lblArrow.Text = "▼";
                        }
                        else
                        {
                            lblArrow.Text = "►";
                        }
                        SetButtonText();
                        OnExpandedChanged(new EventArgs());
                    }
                    finally
                    {
                        expandedChanging = false;
                        if (this.ParentForm != null)
                            this.ParentForm.ResumeLayout();
                    }
                }
			}
		}


        public bool ShowIcon
        {
            get { return showIcon && arrowIcon != null; }
            set { showIcon = value; }
        }

        public Bitmap ImageIcon
        {
            get { return arrowIcon; }
            set { arrowIcon = value; }
        }

		/// <summary>
		/// Collapsing keeps the current width and cuts the height to 10 pixels below the button:
		/// with the designer's button at y 7 and 18 high, that gives 35.
		/// </summary>
		public Size GetSize(bool expanded)
		{
			if (expanded)
				return originalSize;
			else
                return new Size(this.Size.Width, btnExpand.Bottom + 10);
		}

        private void SetButtonText()
        {
            btnExpand.Text = buttonText;
        }

		private void btnExpand_Click(object sender, System.EventArgs e)
		{
			Expanded = !Expanded;
		}

		private void DisclosureControl_Resize(object sender, System.EventArgs e)
		{
		}

		private void lblArrow_Click(object sender, System.EventArgs e)
		{
			Expanded = !Expanded;
		}
	}
}
