using System;
using System.Drawing;

using Quarevel.Misc;

namespace ZaltaNix
{
	public partial class TitleBar
	{
		#region constructor
		/// <summary>
		/// The bar draws the title bar strip; the system buttons, sized like the close button's
		/// image, and the label are built once the handle exists.
		/// </summary>
		public TitleBar(KForm parent)
		{
			this.parent = parent;
			ControlType = ECustomControlType.Title;
			SysButtonSize = ControlImages.GetImage(ControlImages.ImageNameFormButtonsClose, true, 0).Size;
		}
		#endregion
	}
}
