using System;
using System.Resources;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Reflection.Emit;

using Quarevel.Misc;
using AldeFen;
namespace ZaltaNix
{
	public class KComboBox : ComboBox
	{
		private Bitmap[] images;           	// combobox normal in the combo
		private Bitmap[] imagesSunken;     	// combobox when combo is sunken
		private Bitmap[] imagesActive;     	// comboxbox when combo is active
		private Bitmap[] imagesDisabled;   	// combobox when combo is disabled
		private Bitmap[][] allImages;      	// all the images that have been sliced
		private int cWidth;                	// width of the corners
		private int cHeight;               	// height of the corners
		private Bitmap imgGlyph;			// image glyph
		private Bitmap imgGlyphActive;		// image glyph active
		private Bitmap imgGlyphPressed;		// image glyph pressed
		private Bitmap imgGlyphDisabled;	// image glyph disabled
		private Bitmap imgCheck;			// image check

		private bool isSunken;

        // This is a property we need to override because we need the text to be 
        // centered, so the text needs to be retrieved from items list even if the combo
		// is not expanded
		public override string Text
		{
            get {
                // Returns the selected item's text even while the list is closed, so OnPaint can
                // draw it; with no valid selection it falls back to the base text.
                if (SelectedIndex >= 0 && Items != null && Items.Count > SelectedIndex)
                {
                    return Items[SelectedIndex].ToString();
                }
                else
                    return base.Text;
            }
			set
			{
				base.Text = value;
			}
		}

		// rectangle of the drop down list
		private Rectangle RectangleListBox
		{
			get
			{
				// The list height is capped at MaxDropDownItems rows; for example 8 items, a
				// maximum of 5 and a height of 15 give 75.
				int height = Math.Min(MaxDropDownItems, Items.Count) * ItemHeight;
				return new Rectangle(0, 0, DropDownWidth, height);
			}
		}

		// rectangle of the drop down list and the text box
		private Rectangle RectangleListAndText
		{
			get
			{
				Rectangle rect = RectangleListBox;
				rect.Height = rect.Height + this.DisplayRectangle.Height;
				return rect;
			}
		}

		private bool selectionValid = true;		// This var is used to set the valid selected index
												// we can disable a menu item
		private int lastSelectedIndex = -1;
		private bool menuClicksDisabled = false;//Set to true if we don't trigger menu items

        public KComboBox()
		{
			SetStyle(ControlStyles.UserPaint, true);
			ResizeRedraw = true;
			// we need this mode to paint specific parts of the combo box
			DrawMode = DrawMode.OwnerDrawFixed;

			SliceImages();
			imgGlyph = ControlImages.GetImage("ComboGlyph", true, 0);
			imgGlyphActive = ControlImages.GetImage("ComboGlyph", true, 1);
			imgGlyphPressed = ControlImages.GetImage("ComboGlyph", true, 2);
			imgGlyphDisabled = ControlImages.GetImage("ComboGlyph", true, 3);
			imgCheck = ControlImages.GetImage("CheckBox", true, 5);

			// The list style comes first: Mono's ComboBox hands its back colour to its text box,
			// which refuses Transparent, and a DropDownList has no text box.
			DropDownStyle = ComboBoxStyle.DropDownList;
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
			Font = new Font("Tahoma", 9.0f, GraphicsUnit.Point);
		}

		//------------------------------------------------------------------------------
		// function:	SliceImages
		/// <summary>
		/// Cut all the images and place them accordingly in the array
		/// </summary>
		/// <returns name="">No return value</returns>
		//------------------------------------------------------------------------------
		private void SliceImages()
		{
			int borderWidth = 4;     // width of corners
			string buttonRscName = "ComboBox";
			// load the source image for the combobox button
			Bitmap imgButton = ControlImages.GetImage(buttonRscName);

			// Cut all the images and place them accordingly in the array
			allImages = new Bitmap[4][];
			for (int i = 0; i < 4; i++)
			{
				allImages[i] = ControlImages.SliceImage(imgButton, i, new Size(imgButton.Width, imgButton.Width), borderWidth);
			}
			images = allImages[0];
			imagesSunken = allImages[1];
			imagesActive = allImages[2];
			imagesDisabled = allImages[3];
			
			// get the corner width and height
			cWidth = images[0].Width;
			cHeight = images[0].Height;
		}

		//------------------------------------------------------------------------------
		// function:	OnDrawItem
		/// <summary>
		/// This function draws an item of the list. we need to implement our own version 
		/// since we are in mode drawfixed
		/// </summary>
		/// <param name="DrawItemEventArgs e"></param>
		//------------------------------------------------------------------------------
		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			Rectangle bounds = e.Bounds;
			Brush brush = new SolidBrush(Color.Red);

			bool paintingForText = ((e.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit);
			bool selected = ((e.State & DrawItemState.Selected) == DrawItemState.Selected);
			bool emptyItem = e.Index < 0;
			Console.Write("Building element {1} for '{2}' in {0}", e.Bounds.ToString(), e.Index, e.State);
			
			// The edit area and the empty index are painted by OnPaint, so only list rows are
			// drawn here.
			if (paintingForText || emptyItem)
			{
				if (brush != null)
				{
					brush.Dispose();
				}
				return;
			}	

			Graphics g = e.Graphics;

			Bitmap[] imgs = images;
			if (this.Focused) imgs = this.imagesActive;
			if (isSunken) imgs = imagesSunken;
			if (!Enabled) imgs = imagesDisabled;
			// A selected row uses the disabled images as its highlight background.
			if (selected) imgs = imagesDisabled;
			
			// calculate size of the list
			int height = MaxDropDownItems*this.ItemHeight + this.DisplayRectangle.Height;
			int width  = this.DropDownWidth;
			Rectangle listRect = new Rectangle(0, 0, width, height);			

			Rectangle listRectAndText = new Rectangle(bounds.X, bounds.Y + this.DisplayRectangle.Height, bounds.Width, bounds.Height);

			// build the image for the list and text
			Bitmap imgControl = ControlImages.BuildJoinedControl(imgs, listRect.Size, false);

			// Copies just this row's slice of an image as tall as the whole list, so the rows
			// together form one continuous skin.
			if (!paintingForText) g.DrawImage(imgControl, bounds, bounds, GraphicsUnit.Pixel);

			// draw the item text in the item object
			object item = Items[e.Index];
			string text = item.ToString();
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Near;
			sf.FormatFlags = StringFormatFlags.NoClip;

			// check if the control contains MenuItem, so the text needs to be
			// shifted right
			bool containsMenuItems = false;

				// Each row scans all the items; a single MenuItem shifts every row right to leave
				// a 15 pixel column for the check mark.
				foreach (object oItem in Items) 
				{
					if (oItem is MenuItem) 
					{
						containsMenuItems = true;
						break;
					}
				}

			int shift = containsMenuItems == true ? 15 : 1;
			//calculate text rectangle
			SizeF textSize = g.MeasureString(text, Font);
			Rectangle rec = new Rectangle(bounds.X + shift, bounds.Y + (int)(bounds.Height - textSize.Height) / 2,
				bounds.Width - shift, bounds.Height);

			Color fontColor = this.ForeColor;
			if (item is MenuItem) 
			{
				// for a specific menuItem, we need to display the "selected " sign
				MenuItem mItem = item as MenuItem;
				if (mItem.Checked == true)
				{
					g.DrawImage(imgCheck, new Rectangle(new Point((15 - imgCheck.Width) / 2, bounds.Y + (bounds.Height - imgCheck.Height) / 2), imgCheck.Size));
				}

				// A MenuItem whose text is "-" is drawn as a separator line, and its text is still
				// drawn on top.
				if (mItem.Text == "-")
				{
					g.DrawLine(Pens.Black, 0, bounds.Y + bounds.Height / 2, bounds.X + bounds.Width, bounds.Y + bounds.Height / 2);					
				}
				
				if (mItem.Enabled == false)
					fontColor = Color.Gray;
			}


			using (Brush fontBrush = new SolidBrush(fontColor))
				g.DrawString(text, e.Font, fontBrush, rec, sf);

			if (sf != null)
				sf.Dispose();

			if (brush != null)
			{
				brush.Dispose();
			}
		}

		//------------------------------------------------------------------------------
		// function:	OnPaint
		/// <summary>
		/// Overriden function to customized our own paint of the combo box
		/// Warning: we don't call the DrawItem of the base class on purpose
		/// </summary>
		/// <param name="PaintEventArgs e"></param>
		//------------------------------------------------------------------------------
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Console.WriteLine("ClipRect={0}", e.ClipRectangle);

			// Paints only when the clip starts at the top; partial invalidations lower down are
			// skipped, which leaves the edit area unchanged.
			if (e.ClipRectangle.Y != 0)
			{

				return;
			}
			// Needs a parent; the background is cleared to the parent colour in place of
			// transparency.
			g.Clear(this.Parent.BackColor);

			Bitmap[] imgs = images;
			if (this.Focused) imgs = this.imagesActive;
			if (isSunken) imgs = imagesSunken;
			if (!Enabled) imgs = imagesDisabled;
			Rectangle textRect = this.DisplayRectangle;
			Rectangle listRect = RectangleListAndText;

			// Reset before the image is built, so the image always takes the edit box size, while
			// imgs above can still pick the sunken set.
			isSunken = false;

			// build the image for the list and text
			Bitmap imgControl = ControlImages.BuildJoinedControl(imgs, isSunken ? listRect.Size : textRect.Size, false);

			// build the image for the arrow and place it in the corresponding combo box
			Graphics mg = Graphics.FromImage (imgControl);
			// The arrow sits 5 pixels from the right edge and is centred vertically.
			Rectangle arrowRect = new Rectangle(textRect.Width - imgGlyph.Width - 5, (textRect.Height - imgGlyph.Height) / 2,imgGlyph.Width, imgGlyph.Height);
			Rectangle imgRect = new Rectangle(new Point(0, 0), imgGlyph.Size);
			mg.DrawImage(imgGlyph, arrowRect, imgRect, GraphicsUnit.Pixel);
			mg.Dispose();
			
			// draw the text box 
			g.DrawImage(imgControl, 0,0);

            // draw the text itself
			StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Near;
            sf.FormatFlags = StringFormatFlags.NoClip;

			SizeF textSize = g.MeasureString(Text, Font);
			// Leaves 20 pixels on the right so the text does not run under the arrow.
			Rectangle rec = new Rectangle(5, (int)(Height - textSize.Height) / 2, 
				DisplayRectangle.Width - 20,
				DisplayRectangle.Height);

			g.DrawString(Text, Font, Enabled ? ControlImages.DefaultFontBrush : Brushes.Gray, rec, sf);

		}

		//------------------------------------------------------------------------------
		// function:	OnPaintBackground
		/// <summary>
		/// Override to avoid erasing. When erasing a large problem > memory lack occurred
		/// when inside the viewer control
		/// </summary>
		/// <returns name="">No return value</returns>
		//------------------------------------------------------------------------------
		protected override void OnPaintBackground (PaintEventArgs e)
		{
		}
		///<summary>
		///OnGotFocus event handler. This method is invoked when the control is receiving the input focus.
		///<param name="EventArgs e">PaintEventArgs that contains an initialized to paint events.</param> 
		/// </summary>
        protected override void OnGotFocus(System.EventArgs e)
		{
			base.OnGotFocus (e);
			Refresh();
		}

        protected override void OnEnter(System.EventArgs e)
		{
			base.OnEnter (e);
			Refresh();
		}

        protected override void OnLostFocus(System.EventArgs e)
		{
			base.OnLostFocus (e);
			isSunken = false;
			Refresh();
		}

        protected override void OnDropDown(System.EventArgs e)
		{
			base.OnDropDown (e);
			Console.WriteLine("In dropdown DroppedDown: {0}", DroppedDown);
			isSunken = true;
			Refresh();
		}


		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged (e);
			Refresh();
		}


		//------------------------------------------------------------------------------
		// function:	TriggerMenuItem
		/// <summary>
		/// This private function updates the selected item and trigger parameters
		/// it is used only when combo is made of MenuItem combination
		/// </summary>
		/// <returns name="">No return value</returns>
		//------------------------------------------------------------------------------
        private void TriggerMenuItem()
		{
			// Acts only when the selection is a MenuItem: an enabled item is clicked, and a
			// disabled one marks the selection invalid so it can be reverted.
			if (SelectedIndex >= 0 && Items != null && Items.Count > SelectedIndex && Items[SelectedIndex] is MenuItem) 
			{
				// we want to update the rectangle with the selected index
				MenuItem item = Items[SelectedIndex] as MenuItem;
				// trigger the combo box element if enabled
				if (item.Enabled) 
				{
					item.PerformClick();
				}
				else 
				{
					selectionValid = false;
				}
				Refresh();
			}
		}


		//------------------------------------------------------------------------------
		// function:	SetSelectedIndex
		/// <summary>
		/// Public interface to set a new index. If the new index is valid, the menu click events will happen
		/// </summary>
		/// <param name="index">index to be set in the combo box</param>
		//------------------------------------------------------------------------------
		public void SetSelectedIndex(int index)
		{
			
			if (SelectedIndex != index)
			{
				// Changing the index from code does not fire the menu command; the flag is cleared
				// in OnSelectedIndexChanged.
				menuClicksDisabled = true;
				SelectedIndex = index; 
			}
		}

		//------------------------------------------------------------------------------
		// function:	UpdateSelectedMenuIndex
		/// <summary>
		/// This function checks the items MenuItem and look for the checked item, this updates the index
		/// and calls the function OnIndexChange
		/// </summary>
		//------------------------------------------------------------------------------
		public void UpdateSelectedMenuIndex()
		{
			if (Items != null)
			{
				for (int i = 0; i < Items.Count; i ++)
				{
					if (Items[i] is MenuItem) 
					{
						MenuItem mItem = Items[i] as MenuItem;
						if (mItem.Checked == true) {
							// Only the first checked MenuItem is selected.
							SetSelectedIndex(i);
							break;
						}				
					}
				}
			}
			else
				return;
		}

		//------------------------------------------------------------------------------
		// function:	OnSelectedIndexChanged
		/// <summary>
		/// Function triggered when the selected index changes
		/// </summary>
		/// <param name="EventArgs e"></param>
		//------------------------------------------------------------------------------
        protected override void OnSelectedIndexChanged(System.EventArgs e)
		{
			// Reset before the menu is triggered, because TriggerMenuItem may clear it.
			selectionValid = true;
			
			base.OnSelectedIndexChanged (e);
			Refresh();

			if (!menuClicksDisabled)
			{
				// trigger menu item if any
				TriggerMenuItem();
			}
			// Cleared after each change so that only one selection made from code skips the menu
			// click.
			menuClicksDisabled = false;

			// update the selection in the combo box
			if (selectionValid == true)
			{
				lastSelectedIndex = SelectedIndex;
			}
			else 
			{
				// in here we want to select a valid item					
				if (Items != null && lastSelectedIndex < Items.Count)
				{
					SetSelectedIndex(lastSelectedIndex);
				}
				else
				{
					SetSelectedIndex(-1);
				}
			}
		}

        ///<summary>
        ///This method disposes a KComboBox object. 
        ///<param name="bool disposing">
        ///Set <b>true</b> to release both managed and unmanaged resources.
        ///Set <b>false</b> to release only managed resources.</param>
        /// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
		}
	}
}
