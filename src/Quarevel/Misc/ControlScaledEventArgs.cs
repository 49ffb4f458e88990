/*
 * Event data holding horizontal and vertical scale factors, fixed by the constructor and exposed
 * through read-only properties.
 */
using System;

namespace Quarevel.Misc
{
	/// <summary>
	/// Summary description for ControlScaledEventArgs.
	/// </summary>
	public class ControlScaledEventArgs : EventArgs
	{
		private float scaleX;
		private float scaleY;

		public float ScaleX {get {return scaleX;}}
		public float ScaleY {get {return scaleY;}}

		public ControlScaledEventArgs(float scaleX, float scaleY) 
		{
			this.scaleX = scaleX;
			this.scaleY = scaleY;
		}
	}
}
