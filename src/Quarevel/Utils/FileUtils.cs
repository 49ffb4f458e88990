/*
 * Static helpers that split backslash-separated paths into folder, name and extension, check image
 * extensions, and delete files or import temp folders. Path splitting first maps the platform
 * separator to a backslash, so the same rules apply on every platform. Deletion helpers either
 * ignore failures or check for existence first.
 */
using System;
using System.IO;

namespace Quarevel.Utils
{
	/// <summary>
	/// Summary description for FileUtils.
	/// </summary>
	public class FileUtils
	{
		/// <summary>
		/// Returns the text after the last separator, for example "C:\a\b.jpg" gives "b.jpg". A
		/// path with no separator comes back whole, and a null or empty one gives null.
		/// </summary>
		public static string GetFileOnly(string filePath, string separator) 
		{
			string file = null;
			if (filePath != null && filePath.Length > 0) 
			{
				int pos = filePath.LastIndexOf(separator);
				if (pos >= 0) 
				{
					file = filePath.Substring(pos+1);
				} 
				else 
				{
					file = filePath;
				}
			}
			return file;
		}
		public static string GetFileOnly(string filePath) 
		{
			// Folders end at a backslash or, where it differs, the platform's separator.
			return filePath == null ? null : GetFileOnly(filePath.Replace(Path.DirectorySeparatorChar, '\\'), @"\");
		}
		
		/// <summary>
		/// "C:\a\b.jpg" gives "C:\a". Replace swaps one character for one, so the index found in
		/// the normalized copy is valid in the original string. Input without a separator, or null
		/// or empty input, is returned unchanged.
		/// </summary>
		public static string GetFilePath(string filePath) 
		{
			string path = null;
			if (filePath != null && filePath.Length > 0) 
			{
				int pos = filePath.Replace(Path.DirectorySeparatorChar, '\\').LastIndexOf(@"\");
				if (pos >= 0) 
				{
					path = filePath.Substring(0, pos);
				} 
				else 
				{
					path = filePath;
				}
			} 
			else 
			{
				path = filePath;
			}
			return path;
		}

		/// <summary>
		/// "C:\a\b\c.jpg" gives folder path "C:\a\b" and then "b". A trailing backslash is trimmed
		/// first so the last segment is not empty.
		/// </summary>
		public static string GetImmediateFolderName(string filePath) 
		{
			string file = null;
			if (filePath != null && filePath.Length > 0) 
			{
				string path = GetFilePath(filePath).Replace(Path.DirectorySeparatorChar, '\\');

				if (path.EndsWith(@"\")) 
				{
					path = path.Substring(0, path.Length - 1);
				}
				int pos = path.LastIndexOf(@"\");
				if (pos >= 0) 
				{
					file = path.Substring(pos+1);
				} 
				else 
				{
					file = path;
				}
			}
			return file;
		}
		/// <summary>
		/// Null or one-character input gives null. A dot at index 0 is not treated as an extension,
		/// so ".hdr" stays ".hdr".
		/// </summary>
		public static string GetFileWithoutExt(string filePath, bool keepPath) 
		{
			if ( filePath == null ) 
			{
				return null;
			}
			if ( filePath.Length <= 1 ) 
			{
				return null;
			}

			string fileName = keepPath ? filePath : GetFileOnly(filePath);
			string name = fileName.LastIndexOf( "." ) > 0 ? fileName.Substring(0, fileName.LastIndexOf(".")) : fileName;                 
			return name;
		}

		/// <summary>
		/// The dot must follow the last backslash and not start the string. "img.tif" gives "tif",
		/// while "C:\a.b\file" gives an empty string. Only backslashes are checked.
		/// </summary>
		public static string GetFileExtension(string filePath)
		{
			string ext = string.Empty;
			if (filePath != null && filePath.LastIndexOf(".") > 0 && filePath.LastIndexOf(".") > filePath.LastIndexOf(@"\"))
			{
				ext = filePath.Substring(filePath.LastIndexOf(".") + 1);
			}
			return ext;
		}

		/// <summary>
		/// ("pic.jpg", "_hdr") gives "pic_hdr.jpg"; without an extension the suffix is simply
		/// appended.
		/// </summary>
		public static string AddSuffixTofile(string fileName, string suffix)
		{
			string ext = GetFileExtension(fileName);
			if (ext.Length > 0)
			{
				return string.Format("{0}{1}.{2}", GetFileWithoutExt(fileName, true), suffix, ext);
			} 
			else 
			{
				return string.Format("{0}{1}", fileName, suffix);
			}
		}

		public static string GetFileWithoutExt(string filePath) {
			return GetFileWithoutExt(filePath, false);
		}

		/// <summary>
		/// True only when there are neither files nor subfolders; a missing folder makes
		/// DirectoryInfo throw.
		/// </summary>
		public static bool DirectoryIsEmpty(string dirPath) 
		{
			DirectoryInfo info = new DirectoryInfo(dirPath);
			return info.GetFiles().Length == 0 && info.GetDirectories().Length == 0;
		}

		/// <summary>
		/// Expects a bare extension without a dot, such as "jpg". Matching is exact and
		/// case-sensitive, first against the flat list and then against each per-type list.
		/// </summary>
		public static bool IsImageExtension(string ext) 
		{
			if (Array.IndexOf(Quarevel.Misc.QuarevelConstants.AllImagesExtensions, ext)>=0) return true;

			foreach (string[] extensions in Quarevel.Misc.QuarevelConstants.AllImagesExtensionsByType)
			{
				if (Array.IndexOf(extensions, ext)>=0) return true;
			}

			return false;
		}

		/// <summary>
		/// Path.GetExtension includes the dot, which is stripped; the rest is lower-cased, so
		/// "A.JPG" is checked as "jpg".
		/// </summary>
		public static bool IsImageFile(string fileName) {
			if (!MiscUtils.StringIsSet(fileName) ) return false;
			string ext = Path.GetExtension(fileName);
			if (!MiscUtils.StringIsSet(ext) ) return false;
			return IsImageExtension(Path.GetExtension(fileName).Substring(1).ToLower());
		}
		/// <summary>
		/// Any deletion error is swallowed, so a locked file stays with no sign to the caller.
		/// </summary>
		public static void DeleteFile(string file)
		{
			if (File.Exists(file)) 
			{
				try 
				{
					File.Delete(file);
				} 
				catch (Exception) 
				{
				}
			}
		}
		/// <summary>
		/// For each file, deletes its parent folder with all contents when that folder's name has
		/// the 23-character prefix plus 12 more characters (35 in all). The Exists check skips
		/// folders already removed for an earlier file in the same folder.
		/// </summary>
		public static void CleanImportTempFolder(string[] files)
		{
			if (files == null)
				return;

			foreach (string filePath in files)
			{
				string parentDir = Path.GetDirectoryName(filePath);
				string subDirectory = Path.GetFileName(parentDir);

				if (subDirectory.StartsWith("temp_lrexport2quarevel_") && subDirectory.Length==35 && Directory.Exists( parentDir ) )
				{
					Directory.Delete( parentDir, true);
				}
			}
		}
	
	}
}
