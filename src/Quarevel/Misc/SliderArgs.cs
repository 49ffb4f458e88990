using System;

namespace Quarevel.Misc
{
	/// <summary>
	/// Summary description for SliderArgs.
	/// </summary>
	public class SliderArgs : EventArgs	{
		private float val;

		public float SliderValue {get{return val;}}

		/// <summary>
		/// Holds the slider position as a float, fixed when the event is raised.
		/// </summary>
		public SliderArgs(float initialValue) {
			val = initialValue;
		}
	}
}
