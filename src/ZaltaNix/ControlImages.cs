using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Resources;
using System.Collections;

namespace ZaltaNix
{
	/// <summary>
	/// This class abstracts the handling of "sliced" images
	/// suited for joined buttons or bordered blocks.
	/// It also provides methods to get images from resource files.
	/// </summary>
	public class ControlImages
	{
        public static readonly Color DefaultFontColor = Color.FromArgb(27, 27, 27);
        public static readonly Brush DefaultFontBrush = new SolidBrush(DefaultFontColor);

        public const string ImageNameTabPane = "TabBox";
        public const string ImageNameTabControl = "TabButtonsLRC";
        public const string ImageNameCursor = "SliderButtons";
        public const string ImageNameTrail = "SliderBox";
        public const string ImageNameButtons = "ButtonsWorkflow";
        public const string ImageNameButtonsWorkflow = "ButtonsWorkflow";
        public const string ImageNameButtonsTutorial = "ButtonsTutorial";
        public const string ImageNameGroupBox = "GroupBox";
        public const string ImageNameGroupBoxWorkflow = "GroupBoxWorkflow";
        public const string ImageNameGroupBoxTutorial = "GroupBoxTutorial";
        public const string ImageNameGroupBoxTab = "TabBox";
        public const string ImageNameRadioButtons = "RadioButtons";
        public const string ImageNameCheckBox = "CheckBox";
        public const string ImageNameComboBoxGlyph = "ComboGlyph";
        public const string ImageNameComboBox = "ComboBox";
        public const string ImageNameButtonRound = "ButtonsRound";
        public const string ImageNameButtonsUndo = "ButtonsUndoGlyph";
        public const string ImageNameButtonsRedo = "ButtonsRedoGlyph";

        public const string ImageNameFormButtonsClose = "Windowframe_Close_buttons";
        public const string ImageNameFormButtonsMinimize = "Windowframe_Min_buttons";
        public const string ImageNameFormButtonsMaximize = "Windowframe_Max_buttons";
        public const string ImageNameFormTitle = "Windowframe_Titlebar";
        public const string ImageNameFolderIcon = "FolderIcon";

        public const string DefaultFontName = "Tahoma";

        #region Singleton and other properties
        private static System.Resources.ResourceManager imageManager;
		/// <summary>
		/// Lazily created and not thread-safe; it loads the "ZaltaNix.ControlImages" resources from
		/// this assembly.
		/// </summary>
		public static System.Resources.ResourceManager ImageManager
		{
			get
			{
                if (imageManager == null)
                {
                    imageManager = new System.Resources.ResourceManager("ZaltaNix.ControlImages", Instance.GetType().Assembly);
                }

				return imageManager;
			}
		}

        private static ControlImages instance;
        public static ControlImages Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ControlImages();
                }

                return instance;
            }
        }

        private ControlImages(){}
        #endregion


        #region Image methods
        /// <summary>
		/// Gets an image from the resource manager.
		/// </summary>
		/// <param name="imgResourceName"></param>
		/// <returns></returns>
		public static Bitmap GetImage(string imgResourceName)
		{
            // Returns null when the resource is missing, and the cast fails if the resource is not
            // a bitmap.
            return (Bitmap)ImageManager.GetObject(imgResourceName);
        }
		
		/// <summary>
		/// Gets an item from the source image.
		/// Depending on the orientation of the source image,
		/// takes it from successive rows (horizontal) or columns (vertical).
		/// </summary>
		/// <param name="imgResourceName">Resource name for the source image.</param>
		/// <param name="vertical">True if the source image is vertical.</param>
		/// <param name="imgIdx">Index of the image to get.</param>
		/// <param name="itemSize">Size of the item.</param>
		/// <returns>A new bitmap with the image.</returns>
		public static Bitmap GetImage(string imgResourceName, bool vertical, int imgIdx, 
			Size itemSize)
		{
			Bitmap srcImage = GetImage(imgResourceName);
			Bitmap destImage = new Bitmap(itemSize.Width, itemSize.Height);

			// Frames are laid out in a strip: item n starts at n times the item width, or n times
			// the item height for vertical strips.
			int offsetX = (vertical) ? 0 : imgIdx*itemSize.Width;
			int offsetY = (vertical) ? imgIdx*itemSize.Height : 0;
			Rectangle srcRect = new Rectangle(offsetX, offsetY, itemSize.Width, itemSize.Height);

			Graphics g = Graphics.FromImage(destImage);
			g.DrawImage(
				srcImage, 
				new Rectangle(new Point(0,0), itemSize), 
				srcRect, 
				GraphicsUnit.Pixel);

            g.Dispose();
            return destImage;
		}
        
        public static Bitmap GetImage(string imgResourceName, bool vertical, int imgIdx)
		{
			Bitmap srcImage = GetImage(imgResourceName);
			// Assumes square frames whose side equals the strip's shorter edge. A 16×64 vertical
			// strip, for example, gives four 16×16 items.
			int minimum = Math.Min(srcImage.Width, srcImage.Height);
			return GetImage(imgResourceName, vertical, imgIdx, new Size(minimum, minimum));
		}

		public static Bitmap GetImage(string imgResourceName, bool vertical)
		{
			return GetImage(imgResourceName, vertical, 0);
		}

        /// <summary>
        /// Writes a nearest-free scaled PNG copy; factor multiplies both sides.
        /// </summary>
        private static void SaveBig(Bitmap im, string path, int factor)
        {
            int newW, newH;

            newW = im.Width * factor;
            newH = im.Height * factor;

            Bitmap destImage = new Bitmap(newW, newH);

            Graphics g = Graphics.FromImage(destImage);

            Rectangle srcRect = new Rectangle(0, 0, im.Width, im.Height);
            Rectangle destRect = new Rectangle(0, 0, newW, newH);

            g.DrawImage(
                im,
                destRect,
                srcRect,
                GraphicsUnit.Pixel);

            g.Dispose();

            destImage.Save(path, ImageFormat.Png);
        }

        public static void SaveBig(Bitmap im, string path)
        {
            SaveBig(im, path, 8);
        }

        public static void SaveBig(Bitmap im)
        {
            SaveBig(im, @"C:\Temp\test.png");
        }
		#endregion

        #region Image slice / pattern building
		#region Slicing methods
        /// <summary>
        /// The cache is keyed by bitmap instance, then item size, then index, margin and
        /// orientation.
        /// </summary>
        private static Hashtable slicedImages = new Hashtable();

		/// <summary>
		/// Slices a source image in 9 parts.
		/// </summary>
		/// <param name="srcImage">Source image.</param>
		/// <param name="vertical">True if the source image is vertical.</param>
		/// <param name="imgIdx">Index of the image to slice.</param>
		/// <param name="itemSize">Size of item to slice.</param>
		/// <param name="margin">Margin of each part defining the grid.</param>
		/// <returns></returns>
		public static Bitmap[] SliceImage(
			Bitmap srcImage, 
			bool vertical, 
			int imgIdx, 
			Size itemSize, 
			int margin)
		{
			// Check caching:
            Hashtable referenceTable = null;
            Hashtable cacheTable = null;
            string sliceKey = imgIdx + "/" + margin + "/" + vertical;
            // A repeated call with the same image, size, index, margin and orientation returns
            // the same cached array.
            if (slicedImages.ContainsKey(srcImage))
            {
                referenceTable = (slicedImages[srcImage] as Hashtable);
                if (referenceTable.ContainsKey(itemSize))
                {
                    cacheTable = (referenceTable[itemSize] as Hashtable);
                    if (cacheTable.ContainsKey(sliceKey))
                    {
                        return (Bitmap[])cacheTable[sliceKey];
                    }
                }
                else
                {
                    cacheTable = new Hashtable();
                    referenceTable[itemSize] = cacheTable;
                }
            }
            else
            {
                referenceTable = new Hashtable();
                cacheTable = new Hashtable();
                slicedImages[srcImage] = referenceTable;
                referenceTable[itemSize] = cacheTable;
            }

            // Cut image:
            Bitmap[] bmps = new Bitmap[9];
            int offsetX = (vertical) ? 0 : imgIdx*itemSize.Width;
            int offsetY = (vertical) ? imgIdx*itemSize.Height : 0;
            int w = 0;
            int h = 0;
            int xOffset=0, yOffset=0;
            for( int row = 0; row < 3; ++row )
            {
                xOffset = 0;
                for( int col = 0; col < 3; ++col )
                {
                    // Even columns and rows are margin-wide corners or edges; the middle ones take
                    // the rest. For a 32-pixel item with an 8-pixel margin, the widths are 8, 16
                    // and 8.
                    if (col%2==0)
                        w = margin; 
                    else
                        w = itemSize.Width-margin*2;

                    if (row%2==0)
                        h = margin;
                    else
                        h= itemSize.Height-margin*2;

                    Rectangle srcRect = new Rectangle(offsetX+xOffset, offsetY+yOffset, w,h);
                    Rectangle destRect = new Rectangle(0,0, w,h);
                    // Parts are stored row by row: indices 0 to 2 are the top row and 4 is the
                    // center.
                    bmps[col+row*3] = new Bitmap(w,h);
                    Graphics g = Graphics.FromImage(bmps[col+row*3]);

                    g.DrawImage(
                        srcImage, 
                        destRect, 
                        srcRect,
                        GraphicsUnit.Pixel);
                    g.Dispose();
                    xOffset+=w;

                }
                yOffset+=h;
            }

            cacheTable[sliceKey] = bmps;

            return bmps;
		}
        public static Bitmap[] SliceImage(
            Bitmap srcImage, 
            int imgIdx, 
            Size itemSize, 
            int margin)
        {
            return SliceImage(srcImage, true, imgIdx, itemSize, margin);
        }

		public static Bitmap[] SliceImage(Bitmap srcImage, Size itemSize, int margin)
		{
			return SliceImage(srcImage, 0, itemSize, margin);
		}

		public static Bitmap[] SliceImage(Bitmap srcImage, int margin)
		{
			return SliceImage(srcImage, srcImage.Size, margin);
		}

		/// <summary>
		/// By default the whole image is sliced as one vertical item with an 8-pixel margin.
		/// </summary>
		public static Bitmap[] SliceImage(Bitmap srcImage)
		{
			return SliceImage(srcImage, 8);
		}
		#endregion
		#region Joining methods
        /// <summary>
        /// Repeats the pattern across imgSize. The loops run one step beyond the edge, and drawing
        /// outside the bitmap is clipped.
        /// </summary>
        public static Bitmap TilePattern(Bitmap pattern, Size imgSize)
        {
            int newW = imgSize.Width;
            int newH = imgSize.Height;
            int pattW = pattern.Width;
            int pattH = pattern.Height;

            Bitmap dest = new Bitmap(newW, newH);
            Graphics g = Graphics.FromImage(dest);

            Rectangle srcRect = new Rectangle(0, 0, pattW, pattH);
            for( int x = 0; x < newW+pattW; x+=pattW )
            {
                for( int y = 0; y < newH+pattH; y+=pattH )
                {
                    int w = pattW;
                    int h = pattH;
                    if (x+pattW > newW)
                    {
                        w = newW-x;
                    }
                    if (y+pattH > newH)
                    {
                        h = newH-y;
                    }

                    Rectangle destRect = new Rectangle(x, y, w, h);
                    g.DrawImage(pattern, destRect, srcRect, GraphicsUnit.Pixel);
                }
            }

            g.Dispose();

            return dest;
        }

        /// <summary>
        /// Joined images are cached by the array instance and then by control size, and the same
        /// bitmap is returned to every caller.
        /// </summary>
        private static Hashtable builtImages = new Hashtable();
        private static ImageAttributes stretchAttributes = new ImageAttributes();
		/// <summary>
		/// Build a grid control from 9 parts.
		/// </summary>
		/// <param name="images">Array of 9 images.</param>
		/// <param name="ctrlSize">Control size.</param>
		/// <param name="doTile">True if a pattern must be tiled as the center image.</param>
		/// <returns></returns>
        public static Bitmap BuildJoinedControl(Bitmap[] images, 
			Size ctrlSize, bool doTile)
        {
            // Check caching:
            Hashtable cacheTable = null;
            if (builtImages.ContainsKey(images))
            {
                cacheTable = (Hashtable)builtImages[images];
                if (cacheTable.ContainsKey(ctrlSize))
                {
                    return (Bitmap)cacheTable[ctrlSize];
                }
            }
            else
            {
                cacheTable = new Hashtable();
                builtImages.Add(images, cacheTable);
            }

            stretchAttributes.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
            // All corners are assumed to share the size of the top-left part.
            int cornerW = images[0].Width;
            int cornerH = images[0].Height; 
            
            // Build control:
            Bitmap destImage = new Bitmap(ctrlSize.Width, ctrlSize.Height);
            Graphics g = Graphics.FromImage(destImage);

            // We may need to slightly adapt the width/height.
            int newW = ctrlSize.Width - 2 * cornerW;
            int newH = ctrlSize.Height - 2 * cornerH;
            // Returns null when the control is no wider or taller than two corners. The bitmap
            // allocated above is not used in that case.
            if (newH <= 0 || newW <= 0)
            {
                return null;
            }
            
            // Build cut rectangles:
            int w=0, h=0;
            int offsetX=0, offsetY=0;
            for( int row = 0; row < 3; row++ )
            {
                offsetX = 0;
                for( int col = 0; col < 3; col++ )
                {
                    int ctrlIdx = col+row*3;
                    Rectangle cutRect = new Rectangle(new Point(0,0), images[ctrlIdx].Size);

                    if (col%2==0)
                        w = cornerW;
                    else
                        w = newW;

                    if (row%2==0)
                        h = cornerH;
                    else
                        h = newH;

                    Rectangle destRectTile = new Rectangle(offsetX, offsetY, w, h);
                    // Drawn to three corner points: Mono's libgdiplus does not stretch a source
                    // rectangle into a destination rectangle when one of the two scales is 1. The
                    // flipped wrap keeps a stretched part's last pixels from fading out.
                    Point[] destPoints = { destRectTile.Location, new Point(destRectTile.Right, offsetY), new Point(offsetX, destRectTile.Bottom) };
                    // The middle source rectangles are shrunk by one pixel on each side, which
                    // keeps the edge pixels from being sampled when stretching.
                    if ( col == 1 ) cutRect.Inflate( -1, 0 );
                    if ( row == 1 ) cutRect.Inflate( 0, -1 );

                    // Only the edge and center parts are tiled; the corners are always drawn at
                    // their own size.
                    if ( doTile
                         && ( row%3 == 1 || col%3 == 1 ) )
                        // This is a repeated pattern, already of the destination's size, drawn whole:
                        g.DrawImage( TilePattern( images[ctrlIdx],
							destRectTile.Size), 
							destPoints,
							new Rectangle(new Point(0,0), destRectTile.Size),
							GraphicsUnit.Pixel, stretchAttributes);
                    else
                        g.DrawImage( images[ctrlIdx],
							destPoints,
							cutRect,
							GraphicsUnit.Pixel, stretchAttributes);

                    offsetX+=w;
                }

                offsetY+=h;
            }
            
            g.Dispose();

            cacheTable[ctrlSize] = destImage;

            return destImage;
        }
        #endregion
        #endregion

        #region Image cleaning
        /// <summary>
        /// Removes the bitmap from both caches before disposing it. Only top-level keys are
        /// checked, so cached parts or joined results are not removed.
        /// </summary>
        public static void DisposeBitmap(Bitmap img)
        {
            if (builtImages.ContainsKey(img))
                builtImages.Remove(img);

            if (slicedImages.ContainsKey(img))
                slicedImages.Remove(img);

            img.Dispose();
        }
        #endregion
    }
}
