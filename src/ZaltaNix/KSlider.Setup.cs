using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaltaNix
{
    public partial class KSlider
    {
        #region Construction
        /// <summary>
        /// Loads the images and the text font; the value label shows the whole value until a
        /// caller sets its own LabelFunction.
        /// </summary>
        public KSlider()
        {
            InitializeComponent();
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
            LabelFunction = new SliderLabelFunction(DefaultLabelFunction);
            textFont = new Font(TextFontType, TextFontSize, TextFontWeigth, TextFontUnit);
            LoadImages();
            EnabledChanged += new EventHandler(ControlEnabledChanged);
        }

        /// <summary>
        /// The end buttons are the left and right thirds of the tab buttons strip; the cursor
        /// strip holds the normal, active, pressed and disabled cursors; the trail is a 9-slice
        /// with 3 pixel corners, so it joins into the 8 pixel high trail.
        /// </summary>
        private void LoadImages()
        {
            Bitmap lrc = ControlImages.GetImage(ControlImages.ImageNameTabControl);
            Size endSize = new Size(lrc.Width / 3, lrc.Height);
            imageLeft = ControlImages.GetImage(ControlImages.ImageNameTabControl, false, 0, endSize);
            imageRight = ControlImages.GetImage(ControlImages.ImageNameTabControl, false, 1, endSize);
            imageCursor = ControlImages.GetImage(ControlImages.ImageNameCursor, true, 0);
            imageCursorActive = ControlImages.GetImage(ControlImages.ImageNameCursor, true, 1);
            imageCursorPressed = ControlImages.GetImage(ControlImages.ImageNameCursor, true, 2);
            imageCursorDisabled = ControlImages.GetImage(ControlImages.ImageNameCursor, true, 3);
            trailImages = ControlImages.SliceImage(ControlImages.GetImage(ControlImages.ImageNameTrail), 3);
        }
        #endregion

        #region Painting
        /// <summary>
        /// Draws the name and the value label in the text band and keeps the value label's
        /// rectangle for the edit box.
        /// </summary>
        private void DrawText(Graphics g)
        {
            Bitmap text = GetTextImage();
            g.DrawImage(text, 0, 0);
            text.Dispose();
            SizeF valSize = g.MeasureString(LabelFunction(curValue), textFont);
            rectLastValueText = new Rectangle(Width - (int)valSize.Width, 0, (int)valSize.Width, TextHeight);
        }

        /// <summary>
        /// The cursor's left edge sits cursorPixInc pixels a step from the left of the trail; the
        /// end buttons take the band's height at either end.
        /// </summary>
        private void CalcCursorRectangle()
        {
            cursorPosition = (int)Math.Round((curValue - minValue) / smallValue * cursorPixInc);
            rectCursor = new Rectangle(cursorPosition, (SliderHeight - imageCursor.Height) / 2, imageCursor.Width, imageCursor.Height);
            rectLeft = new Rectangle(0, rectLeft.Y, imageLeft.Width, SliderHeight);
            rectRight = new Rectangle(Width - imageRight.Width, rectRight.Y, imageRight.Width, SliderHeight);
        }
        #endregion
    }
}
