/*
 * Wraps a file path whose text form is only its last path segment. FileName can be replaced later.
 */
namespace Quarevel.Utils
{
	/// <summary>
	/// Summary description for FileItem.
	/// </summary>
	public class FileItem
	{
		protected string fileName;
		
		public string FileName { get { return fileName; } set { fileName = value;}}

		public FileItem(string fileName) 
		{
			this.fileName = fileName;
		}

		public override string ToString()
		{
			return FileUtils.GetFileOnly( fileName );
		}

	}
}
