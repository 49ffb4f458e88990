/*
 * Draws a Windows Forms button from sliced skin bitmaps and can group sibling buttons into a set
 * where one is selected. On the first paint, SliceImages loads bitmaps chosen by ControlType into
 * per-state arrays and records the corner size, which OnPaint and SetText later use for sizing.
 * The mouse overrides keep press and hover flags and repaint, and the button looks sunken only
 * while both flags are set. Undo, redo, close, minimize and maximize types are drawn by
 * BuildImageButton as a background plus glyph, and the control takes the image's size. Any other
 * type has its state's slices joined by BuildJoinedControl to the control size, with centered text
 * drawn on top. Clicking a push button clears the selection on its sibling push buttons and raises
 * ButtonPushed.
 */
#region Defines

using System;
using System.Reflection;
using System.Resources;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Quarevel.Misc;
using AldeFen;

#endregion // Defines

namespace ZaltaNix
{
    /// <summary>
    /// Defines a custom Buuton class
    /// </summary>
    public class KButton : Button
    {
        #region Data

        /// <summary>
        /// Read only by SliceImages, which runs just while allImages is null, so a new value set
        /// after the first paint loads no new images.
        /// </summary>
        private ECustomControlType ctrlType = ECustomControlType.Normal;
        private Bitmap[] images;            // buttons normal in the combo
        private Bitmap[] imagesSunken;      // buttons when combo is sunken
        private Bitmap[] imagesActive;      // butons when combo is active
        private Bitmap[] imagesDisabled;    // buttons when combo is disabled
        private Bitmap[] imagesPushed;    // buttons  when push button is pushed
        private Bitmap[] imagesUnPushed;    // buttons when push button is unpushed
        /// <summary>
        /// Index 0 to 3 holds the normal, sunken, active and disabled slice sets; a non-null value
        /// marks slicing as done.
        /// </summary>
        private Bitmap[][] allImages;       // all the images that have been sliced

        /// <summary>
        /// The round backgrounds are loaded only for undo and redo; for other image buttons they
        /// stay null and BuildImageButton sizes the control to the glyph instead.
        /// </summary>
        private Bitmap imgRound = null;          // background element of the round buttons
        private Bitmap imgRoundSunken = null;
        private Bitmap imgRoundActive = null;
        private Bitmap imgRoundDisabled = null;

        private Bitmap imgGlyph = null;          // glyph element of the round buttons
        private Bitmap imgGlyphSunken = null;
        private Bitmap imgGlyphActive = null;
        private Bitmap imgGlyphDisabled = null;

        private bool mouseIsDown = false;   //true if the button is clicked with the mouse, false otherwise
        private bool mouseIsOver = false;   //true if the mose is hover the button
        private bool isMousePressed = false;    // true if mouse button is down

        /// <summary>
        /// Both come from the first slice of the normal set and stay zero until the first paint, so
        /// sizing done before then uses no corner margin.
        /// </summary>
        private int cWidth;                 // width of the corners
        private int cHeight;                // height of the corners
        private bool autoSize = false;
        private bool isPushButton = false;
        private bool selectePushButton = false;
        private Font curFont = new Font("Tahoma", 12, FontStyle.Bold, GraphicsUnit.Pixel);
        private Size textSize;
        /// <summary>
        /// Backing delegate for ButtonPushed; it is null while nothing is subscribed.
        /// </summary>
        private ButtonPushedHandler buttonPushedHandler = null;
		private Bitmap icon;

        #endregion //Data
        #region Method
        /// <summary>
        /// Resize the button to fit its text when painted
        /// </summary>
        public bool AutoSize
        {
            get { return autoSize; }
            set { autoSize = value; }
        }

        /// <summary>
        /// Define if the button behaves as a push button of a group
        /// </summary>
        public bool IsPushButton
        {
            get { return isPushButton; }
            set { isPushButton = value; }
        }

        /// <summary>
        /// invoke say to all button than selecte push button, then select it
        /// </summary>
        public bool IsSelectePushButton
        {
            get { return selectePushButton; }
            set
            {
                if (Parent != null)
                {
                    // Only sibling push buttons are cleared; each one is refreshed at once so it
                    // redraws with its unpushed images.
                    foreach (Control c in Parent.Controls)
                    {
                        KButton b = c as KButton;
                        if (b != null)
                        {
                            if (b != this && b.IsPushButton == true)
                            {
                                b.selectePushButton = false;
                                b.Refresh();
                            }
                        }
                    }
                }
                // The handler runs after every sibling has been cleared, so subscribers see the
                // final group state.
                selectePushButton = true;


                if (buttonPushedHandler != null)
                {
                    buttonPushedHandler(this);
                }

            }
        }
        #endregion //Method

        #region Event

        /// <summary>
        /// invoke say to all button than selecte push button, then select it
        /// </summary>
        public event ButtonPushedHandler ButtonPushed
        {
            // Synchronized locks on the instance, so concurrent add and remove calls cannot lose a
            // combined delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { buttonPushedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]


            remove { buttonPushedHandler -= value; }
        }

        #endregion //Event

        #region Properties
        public delegate void ButtonPushedHandler(object sender);
        #endregion //Delegates

        public KButton()
        {
            ResourceManager rm = new ResourceManager("ZaltaNix.ControlImages", GetType().Assembly);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            ResizeRedraw = true;
        }

        /// <summary>
        /// Only the type is set here; this path skips the style and redraw setup done by the
        /// parameterless constructor.
        /// </summary>
        public KButton(ECustomControlType ctrlType)
        {
            ControlType = ctrlType;
        }

        #region Implementation
        //------------------------------------------------------------------------------
        // function:	SliceImages
        /// <summary>
        /// Cut all the images and place them accordingly in the array
        /// </summary>
        //------------------------------------------------------------------------------
        private void SliceImages()
        {
            int b = 8;     // width of corners
            // Types other than Workflow and Tutorial, including Normal and the image types, keep
            // this default strip.
            string rscName = "ButtonsWorkflow";

            if (ctrlType == ECustomControlType.Workflow)
                rscName = "ButtonsWorkflow";

            if (ctrlType == ECustomControlType.Tutorial)
                rscName = "ButtonsTutorial";

            if (IsImageButton)
            {
                if (IsRoundedButton)
                {
                    imgRound = ControlImages.GetImage("ButtonsRound", true, 0);
                    imgRoundSunken = ControlImages.GetImage("ButtonsRound", true, 1);
                    imgRoundActive = ControlImages.GetImage("ButtonsRound", true, 2);
                    imgRoundDisabled = ControlImages.GetImage("ButtonsRound", true, 3);
                }

                // The nested choice falls through to the minimize glyphs, so MinimizeButton, the
                // only image type not tested, gets "Windowframe_Min_buttons".
                string glyphRscName =
                    (ctrlType == ECustomControlType.UndoButton ? "ButtonsUndoGlyph" :
                    (ctrlType == ECustomControlType.RedoButton ? "ButtonsRedoGlyph" :
                    (ctrlType == ECustomControlType.CloseButton ? "Windowframe_Close_buttons" :
                    (ctrlType == ECustomControlType.MaximizeButton ? "Windowframe_Max_buttons" : "Windowframe_Min_buttons"))));

                // Frame 0 to 3 of each glyph strip is normal, sunken, active and disabled, which
                // is the order BuildImageButton relies on.
                imgGlyph = ControlImages.GetImage(glyphRscName, true, 0);
                imgGlyphSunken = ControlImages.GetImage(glyphRscName, true, 1);
                imgGlyphActive = ControlImages.GetImage(glyphRscName, true, 2);
                imgGlyphDisabled = ControlImages.GetImage(glyphRscName, true, 3);
            }

            Bitmap imgButtons = ControlImages.GetImage(rscName);

            // Cut all the images and place them accordingly in the array
            allImages = new Bitmap[4][];
            for (int i = 0; i < 4; i++)
            {
                // Frame i is cut as a square the width of the source strip, and b sets the corner
                // width used when slicing it.
                allImages[i] = ControlImages.SliceImage(imgButtons, i, new Size(imgButtons.Width, imgButtons.Width), b);
            }
            images = allImages[0];
            imagesSunken = allImages[1];
            imagesActive = allImages[2];
            imagesDisabled = allImages[3];

            // load the push button
            Bitmap imgPushButton = ControlImages.GetImage("ButtonPush3");
            // The push strip is split into two half-height frames: frame 0 is the unpushed look
            // and frame 1 is the pushed look.
            imagesUnPushed = ControlImages.SliceImage(imgPushButton, 0, new Size(imgPushButton.Width, imgPushButton.Height / 2), b);
            imagesPushed = ControlImages.SliceImage(imgPushButton, 1, new Size(imgPushButton.Width, imgPushButton.Height / 2), b);
            // get the corner width and height
            cWidth = images[0].Width;
            cHeight = images[0].Height;
        }

        /// <summary>
        /// The first Refresh runs OnPaint, which measures the new Text into textSize; the resize
        /// then uses that size, and the second Refresh redraws at it. With 60x14 text and 8x8
        /// corners the button becomes 60+10+16 = 86 by 16+14 = 30.
        /// </summary>
        public void SetText(string txt)
        {
            Text = txt;
            Refresh();
            this.Size = new Size(textSize.Width + 10 + cWidth * 2, cHeight * 2 + textSize.Height);
            Refresh();
        }

        private void InitializeComponent()
        {
            Font = new Font("Arial", 12, FontStyle.Bold, GraphicsUnit.Point);
        }

        /// <summary>
        /// Image takes priority; otherwise the ImageList entry at ImageIndex is used, and null is
        /// returned when neither has content.
        /// </summary>
        private Image GetCurrentIconImage()
        {
            if (Image != null || (ImageList != null && ImageList.Images != null && ImageList.Images.Count > 0))
            {
                if (Image != null)
                    return Image;
                else
                    return ImageList.Images[ImageIndex];
            }
            return (null);
        }
        #endregion // Implementation 

        #region Properties

        public ECustomControlType ControlType
        {
            get
            {
                return ctrlType;
            }
            set
            {
                ctrlType = value;
            }
        }

		/// <summary>
		/// Icon drawn at the top left of the button text area
		/// </summary>
		public Bitmap Icon
		{
			get { return icon; }
			set { icon = value; }
		}


        private bool IsImageButton
        {
            get
            {
                return (ControlType == ECustomControlType.UndoButton ||
                    ControlType == ECustomControlType.RedoButton ||
                    ControlType == ECustomControlType.CloseButton ||
                    ControlType == ECustomControlType.MinimizeButton ||
                    ControlType == ECustomControlType.MaximizeButton);
            }
        }

        private bool IsRoundedButton
        {
            get { return (ControlType == ECustomControlType.UndoButton || ControlType == ECustomControlType.RedoButton); }
        }

        /// <summary>
        /// Dragging the pointer off while holding the button clears mouseIsOver, so the button
        /// draws raised again until it re-enters.
        /// </summary>
        private bool IsSunken
        {
            get { return (mouseIsDown && mouseIsOver); }
        }

        #endregion // Properties

        #region Overrides

        /// <summary>
        /// The base call raises Click before the group selection changes and ButtonPushed is
        /// raised.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (IsPushButton == true)
            {
                IsSelectePushButton = true;
            }

        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            InvokePaintBackground(this, e);
            // Images are sliced lazily on the first paint, so ControlType can still be set after
            // construction.
            if (allImages == null)
            {
                SliceImages();
            }
            Graphics g = e.Graphics;

			bool hasIcon = (icon != null);

			
            // Later tests win, so disabled overrides sunken.
            Bitmap[] imgs = images;
			if (IsSunken) imgs = imagesSunken;
            if (!Enabled) imgs = imagesDisabled;
            // For a push button, the pushed or unpushed images replace every other state,
            // including the disabled look.
            if (isPushButton == true)
            {
                imgs = IsSelectePushButton == true ? this.imagesPushed : this.imagesUnPushed;
            }

            // Get size of the text
            textSize = g.MeasureString(Text, Font).ToSize();

            if (autoSize)
            {
                // With an icon, its width is added and the height grows if needed; for example,
                // 86x30 text sizing and a 16x20 icon give 102 by max(16+20, 30) = 36.
                Size newSize = new Size(textSize.Width + 10 + cWidth * 2, cHeight * 2 + textSize.Height);
				if (hasIcon == true)
					Size = new Size(newSize.Width + icon.Width, Math.Max(cHeight * 2 + icon.Height, newSize.Height));
				else
					Size = newSize;

            }

            // The width never drops below the text width, so a narrow button still lays out the
            // whole text.
            int w = Math.Max(Width - (2 * cWidth), textSize.Width);
            int h = Height - (2 * cHeight);


            // Image buttons skip the slice sets, the text and the icon entirely.
            if (IsImageButton == true)
            {
                BuildImageButton(g);
            }
			else
			{
				// let's create the control

				Bitmap imgControl = ControlImages.BuildJoinedControl(imgs, Size, false);
				g.DrawImage(imgControl, 0, 0);
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                // This rectangle only places the icon at the top left inside the corners, shifted
                // 2 pixels when sunken.
                RectangleF rec = new RectangleF(cWidth, cHeight, w, h);
				if (IsSunken == true)
					rec.Offset(2, 2);

                if (hasIcon == true)
					g.DrawImage(icon, rec.X, rec.Y);

				// The text is centered over the whole client area rather than the inner rectangle,
				// with a 1 pixel shift when sunken.
				rec = ClientRectangle;
                if (IsSunken)
                {
                    rec.Offset(1, 1);
                }
                g.DrawString(Text, Font, Enabled ? ControlImages.DefaultFontBrush : Brushes.Gray, rec, sf);
                

            }
        }

        //------------------------------------------------------------------------------
        // function:	CalculateTextCenterRectangle
        /// <summary>
        /// Calculate the proper size of the textbox to display a centered text
        /// </summary>
        /// <param name="Graphics g"></param>
        /// <param name="RectangleF btnRect"></param>
        /// <returns name="RectangleF">Calculated proper size of the textbox</returns>
        //------------------------------------------------------------------------------
        private RectangleF CalculateTextCenterRectangle(Graphics g, RectangleF btnRect)
        {
            SizeF textSize = g.MeasureString(Text, this.Font, Width);
            // Centers the text, measured with wrapping at the control width, inside btnRect; a
            // 100x30 rectangle and 40x14 text give a rectangle at (30, 8).
            return (new RectangleF((btnRect.Width - textSize.Width) / 2, (btnRect.Height - textSize.Height) / 2, textSize.Width, textSize.Height));
        }

        //------------------------------------------------------------------------------
        // function:	BuildImageButton
        /// <summary>
        /// Build a push button with an image or text inside
        /// </summary>
        //------------------------------------------------------------------------------
        private void BuildImageButton(Graphics g)
        {
            // Each test overrides the previous one, so the priority is disabled, then sunken, then
            // focused, then normal.
            Bitmap img = imgRound;
            Bitmap imgGlyph = this.imgGlyph;

            if (this.Focused)
            {
                img = imgRoundActive;
                imgGlyph = imgGlyphActive;
            }

            // decide if the button is sunken
            if (IsSunken)
            {
                img = imgRoundSunken;
                imgGlyph = imgGlyphSunken;
            }

            // decide if the control is enabled or not
            if (!Enabled)
            {
                img = imgRoundDisabled;
                imgGlyph = imgGlyphDisabled;
            }

            // The control is resized to the background, or to the glyph when there is no round
            // background.
            Size = (img != null ? img.Size : imgGlyph.Size);

            // The glyph is centered on the background; a 24-pixel background with a 16-pixel glyph
            // puts it at (4, 4).
            Point imgGlyphPoint = (img != null ? new Point((img.Width - imgGlyph.Width) / 2, (img.Height - imgGlyph.Height) / 2) : new Point(0, 0));

            if (img != null)
                g.DrawImage(img, new Rectangle(new Point(0, 0), img.Size));

            if (imgGlyph != null)
            {
                g.DrawImage(imgGlyph, new Rectangle(imgGlyphPoint, imgGlyph.Size));
            }
        }

        /// <summary>
        /// Repaints at once so the disabled or normal slices and the gray or normal text match the
        /// new state.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Refresh();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Sets the flags for IsSunken and repaints immediately to show the pressed look.
            mouseIsDown = true;
            isMousePressed = true;
            Refresh();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            mouseIsDown = false;
            isMousePressed = false;
            Refresh();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Hover only feeds IsSunken, so entering without a pressed button redraws the same
            // look.
            mouseIsOver = true;
            Refresh();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mouseIsOver = false;
            Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion // Overrides
    }
}
