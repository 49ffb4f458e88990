/*
 * Event data for a preview size change. It carries either a target size to fit into, fixed by the
 * constructor, or a size type and zoom factor that callers set afterwards.
 */
using System;
using System.Drawing;

namespace Quarevel.Misc
{
	/// <summary>
	/// Summary description for ImageSizeChangedEventArgs.
	/// </summary>
	public class ImageSizeChangedEventArgs : EventArgs
	{
		private EToneMappingPreviewSizeType sizeType;
		private float factor;
		private Size sizeToFit;

		public ImageSizeChangedEventArgs(Size sizeToFit) 
		{
			this.sizeToFit = sizeToFit;
		}
		/// <summary>
		/// A Size(0, 0) means no fit target; any non-zero width or height makes this true.
		/// </summary>
		public bool IsSizeToFit { get { return SizeToFit != new Size(0, 0); }}
		public EToneMappingPreviewSizeType SizeType { get { return sizeType;} set { sizeType = value;}}
		public float Factor { get { return factor;} set { factor = value;}}
		public Size SizeToFit { get { return sizeToFit;}}
	}
}
