/*
 * A file item that also carries an application name and version string, and displays the
 * application name instead of the file name.
 */
using System;

namespace Quarevel.Utils
{
	/// <summary>
	/// Summary description for ApplicationItem.
	/// </summary>
	public class ApplicationItem : FileItem
	{
		private string appName;
		private string version;
		
		public string ApplicationName { get { return appName; }} 

		public string Version { get { return version; }} 

		public ApplicationItem(string fileName, string appName, string version) : base (fileName)
		{
			this.appName = appName;
			this.version = version;
		}

		public ApplicationItem(string fileName, string appName) : this(fileName, appName, "0.0.0.0")
		{
			this.appName = appName;
		}

		/// <summary>
		/// Overrides FileItem, which would show the file name part of the path.
		/// </summary>
		public override string ToString()
		{
			return ApplicationName;
		}
	}
}
