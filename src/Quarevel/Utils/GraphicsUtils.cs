/*
 * Measures the screen DPI on first use, as a ratio to 96, and uses it to scale sizes and whole
 * trees of Windows Forms controls. Both ratios live in static fields shared by all callers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quarevel.Utils
{
	/// <summary>
	/// Summary description for GraphicsUtils.
	/// </summary>
	public class GraphicsUtils
	{
		private const float DpiDefaultX = 96.0F;
		private const float DpiDefaultY = 96.0F;

		/// <summary>
		/// Zero means not yet measured; the first read of either ratio measures both.
		/// </summary>
		private static float dpiRatioX = 0;
		private static float dpiRatioY = 0;

		public static float DpiRatioX 
		{ 
			get
			{
				if (dpiRatioX <= 0) 
				{
					SetDpiSize();
				}
				return dpiRatioX;
			}
		}

		public static float DpiRatioY 
		{ 
			get
			{
				if (dpiRatioY <= 0) 
				{
					SetDpiSize();
				}
				return dpiRatioY;
			}
		}

		public static int DpiRatioPercentX
		{
			// At 120 dpi the ratio is 1.25, giving 125.
			get{ return (int)(DpiRatioX * 100.0F);}
		}
		public static int DpiRatioPercentY
		{
			get{ return (int)(DpiRatioY * 100.0F);}
		}

		public static float DpiFontRatio
		{
			get
			{
				// Only exact 125 and 150 percent have font ratios, for example 144 dpi gives 150
				// and then 1.35. Any other percentage, such as 110, gives 1.
				switch (DpiRatioPercentX)
				{
					case 150 : return 1.35F; 
					case 125 : return 1.2F;
					default: return 1;
				}
			}
		}

		public static Size GetScaledSize(Size s) 
		{
			// Truncates, so 100x33 at ratio 1.25 becomes 125x41, because 41.25 drops its fraction.
			return new Size((int)(s.Width*DpiRatioX), (int)(s.Height*DpiRatioY));
		}
		public static Size GetUnScaledSize(Size s) 
		{
			// Also truncates: 41 / 1.25 = 32.8 gives 32, so scaling and unscaling can lose a
			// pixel.
			return new Size((int)(s.Width/DpiRatioX), (int)(s.Height/DpiRatioY));
		}

		private static void SetDpiSize()
		{
			// Get the dpi of the system which should be 96, 120 or 144 typically
			Form f = new Form();
			// A throwaway form supplies the window handle needed to create a Graphics and read the
			// DPI; both are disposed afterwards.
			Graphics g = Graphics.FromHwnd(f.Handle);
			dpiRatioX = g.DpiX / DpiDefaultX;
			dpiRatioY = g.DpiY / DpiDefaultY;
			g.Dispose();
			f.Dispose();
		}

		/// <summary>
		/// Resizes the parent, then each child that has no children of its own. SizeF.ToSize
		/// truncates fractions. Listed exceptions are skipped together with their subtrees.
		/// </summary>
		public static void ScaleInnerControls(Control parentControl, bool scaleWidth, bool scaleHeight, Control[] exceptions) 
		{
			float scaleWidthVal = scaleWidth ? DpiRatioX : 1;
			float scaleHeightVal = scaleHeight ? DpiRatioY : 1;

			parentControl.Size = new SizeF(parentControl.Width * scaleWidthVal, parentControl.Height * scaleHeightVal).ToSize();
			foreach (Control ctrl in parentControl.Controls) 
			{
				if (exceptions != null && Array.IndexOf(exceptions, ctrl) >= 0) 
					continue;

				if (ctrl.HasChildren)
				{
					// Containers are handled by the one-argument overload, which resizes them and
					// their children on both axes with no exceptions, whatever flags were passed
					// in.
					ScaleInnerControls(ctrl);
				} 
				else 
				{
					ctrl.Size = new SizeF(ctrl.Width * scaleWidthVal, ctrl.Height * scaleHeightVal).ToSize();
				}
			}		
		}

		public static void ScaleInnerControls(Control parentControl, bool scaleWidth, bool scaleHeight) 
		{
			ScaleInnerControls(parentControl, scaleWidth, scaleHeight, null);
		}

		public static void ScaleInnerControls(Control parentControl) 
		{
			ScaleInnerControls(parentControl, true, true, null);
		}
	}
}
