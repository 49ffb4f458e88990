/*
 * Carries a controller name, an action and string arguments as event data; the constructor stores
 * them as given and read-only properties return them.
 */
using System;

namespace Quarevel.Misc
{
	/// <summary>
	/// Summary description for AutomationEventArgs.
	/// </summary>
	public class AutomationEventArgs : EventArgs
	{
		private string controllerName;
		private string action; 
		private string[] args;
		/// <summary>
		/// With no extra arguments the params array arrives empty, while an explicit null argument
		/// is stored as null.
		/// </summary>
		public AutomationEventArgs(string controllerName, string action, params string[] args) 
		{
			this.controllerName = controllerName;
			this.action = action;
			this.args = args;
		}

		public string ControllerName { get { return controllerName;}}
		public string Action { get { return action;}}
		public string[] Args { get { return args;}}
	}
}
