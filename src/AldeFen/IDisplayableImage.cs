using System.Drawing;
using System.Windows.Forms;

namespace AldeFen
{
	/// <summary>
	/// IDisplayableImage interface: contract for classes containing logic to draw an image
	/// </summary>
	public interface IDisplayableImage
	{
		event MouseEventHandler ImageMouseMove;
		Point GetImagePoint(Point mousePoint);
		float ZoomFactor { get; set; }
		PhotoImage Photo { get; }
		void ZoomTo(float factor);
	}
}
