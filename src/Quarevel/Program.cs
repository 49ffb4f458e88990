using System;
using System.Reflection;
using System.Windows.Forms;

using Quarevel.Misc;

namespace Quarevel
{
	/// <summary>
	/// The start of the program.
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main()
		{
			// MainApplicationPath reads the location of this assembly.
			RegistryAccess.MainAssembly = Assembly.GetExecutingAssembly();
			Application.Run(new MainForm());
		}
	}
}
