/*
 * Event data carrying an integer X and Y coordinate, set once by the constructor and read through
 * properties.
 */
using System;

namespace Quarevel.Misc
{
	/// <summary>
	/// Summary description for SelectedPointArgs.
	/// </summary>
	public class SelectedPointArgs : EventArgs	{
		private int x, y;
		
		public int X {get{return x;}}
		public int Y {get{return y;}}

		public SelectedPointArgs(int x, int y) 
		{
			this.x = x;
			this.y = y;
		}

	}
}
