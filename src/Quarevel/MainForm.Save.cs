using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using AldeFen;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using Quarevel.Utils;
using ZaltaNix;
using ZaltaNix.Win32.Dialogs;

namespace Quarevel
{
	/// <summary>
	/// The main window's Save As: the project's save dialog with the formats the current image
	/// can take, the file written in the chosen format, and the "open with" program.
	/// </summary>
	public partial class MainForm
	{
		#region Private Members
		/// <summary>
		/// The format of each entry of QuarevelConstants.FileFilterSaveHdr, FileFilterSave16bit and
		/// FileFilterSave8bit, in the filters' order.
		/// </summary>
		private static readonly EImageFormatType[] SaveFormatsHdr = { EImageFormatType.Hdr, EImageFormatType.Exr, EImageFormatType.Exr, EImageFormatType.Tif32 };
		private static readonly EImageFormatType[] SaveFormats16bit = { EImageFormatType.Tiff, EImageFormatType.Tiff, EImageFormatType.Jpeg };
		private static readonly EImageFormatType[] SaveFormats8bit = { EImageFormatType.Jpeg, EImageFormatType.Tiff, EImageFormatType.Bmp };
		#endregion

		#region Save As
		/// <summary>
		/// Shows the save dialog in the last used folder with the image's name, writes the image in
		/// the format of the chosen filter and starts the "open with" program on the file.
		/// </summary>
		private void menuFileSaveAs_Click(object sender, EventArgs e)
		{
			PhotoImage photo = currentImage;
			bool is16bit = !photo.IsHdr && photo.BitsPerSample == 16;
			string filter = photo.IsHdr ? QuarevelConstants.FileFilterSaveHdr : (is16bit ? QuarevelConstants.FileFilterSave16bit : QuarevelConstants.FileFilterSave8bit);
			EImageFormatType[] formats = photo.IsHdr ? SaveFormatsHdr : (is16bit ? SaveFormats16bit : SaveFormats8bit);
			string extension = Path.GetExtension(filter.Split('|')[1]);
			// the folder goes in the file name: the dialog takes the ANSI path here, the initial
			// folder is written in Unicode
			string fileName = Path.Combine(RegistryAccess.LastUsedDirectory, Path.ChangeExtension(Path.GetFileName(photo.FileName), extension));

			SavePhotoDialog dialog = new SavePhotoDialog(extension.Substring(1), fileName, filter.Replace('|', '\0') + "\0\0", !photo.IsHdr);
			try
			{
				if (!dialog.Show(this))
					return;
				string path = dialog.SelectedPath;
				int index = dialog.FilterIndex - 1;
				RegistryAccess.LastUsedDirectory = Path.GetDirectoryName(path);
				photo.FileName = path;
				// the second 16-bit entry is TIFF 8-bit
				if (is16bit && index == 1)
					photo.From16To8();

				Cursor = Cursors.WaitCursor;
				// the first OpenEXR entry is ZIP compression, the second PIZ
				bool saved = (photo.IsHdr && index == 1) ? photo.SaveAsExr(false) : photo.Save(formats[index]);
				if (!saved)
				{
					MessageBox.Show(this, string.Format("The image could not be saved as {0}.", path), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				if (RegistryAccess.ExportEnabled && dialog.SavePanelCtrl.ExportProgram != null)
					OpenWith(dialog.SavePanelCtrl.ExportProgram, path);
			}
			catch (QuarevelException ex)
			{
				MessageBox.Show(this, ex.GetFullErrorMessage(photo.FileName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor = Cursors.Default;
				dialog.Dispose();
			}
		}

		/// <summary>
		/// Starts the program on the saved file; the default viewer is the desktop's opener of the
		/// file's type.
		/// </summary>
		private void OpenWith(string program, string path)
		{
			try
			{
				if (program == ExportControl.DefaultViewerKey)
					MiscUtils.OpenUrlInBrowser(path);
				else
					Process.Start(program, "\"" + path + "\"");
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, program + "\n\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		#endregion
	}
}
