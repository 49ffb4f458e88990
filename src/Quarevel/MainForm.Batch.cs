using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using AldeFen;
using AldeFen.Processing;
using AldeFen.Processing.Settings;
using Quarevel.Misc;

namespace Quarevel
{
	/// <summary>
	/// The main window's batch processing, and the tone mapping of large files straight from
	/// their file
	/// </summary>
	public partial class MainForm
	{
		#region Batch
		private void menuProcessBatch_Click(object sender, EventArgs e)
		{
			using (BatchForm form = new BatchForm())
				form.ShowDialog(this);
		}

		/// <summary>
		/// Tone maps an image too large for previews (PhotoImage.IsLargeFile) from its file with
		/// the settings through the command-line processor, into a file the user chooses, which
		/// is then opened. For the Tone Mapping panel's Process.
		/// </summary>
		protected void ToneMapLargeFile(PhotoImage photo, ToneMappingSettings settings)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "JPEG (*.jpg)|*.jpg|TIFF (*.tif)|*.tif";
			dialog.InitialDirectory = Path.GetDirectoryName(photo.FileName);
			dialog.FileName = Path.GetFileNameWithoutExtension(photo.FileName) + "_tonemapped";
			if (dialog.ShowDialog(this) != DialogResult.OK)
				return;
			bool isTiff = dialog.FilterIndex == 2;
			LargeFileToneMapper toneMapper = new LargeFileToneMapper(settings.Method, photo.FileName,
				Path.ChangeExtension(dialog.FileName, isTiff ? ".tif" : ".jpg"), isTiff ? EImageFormatType.Tiff : EImageFormatType.Jpeg);
			foreach (DictionaryEntry entry in settings)
				toneMapper[(string)entry.Key] = entry.Value;
			toneMapper.ProgressMeter = ProgressNotifier.Instance;
			toneMapper.StartProcess(new ProcessingDoneHandler(LargeFileToneMapped));
		}

		/// <summary>
		/// Comes on the tone mapper's thread: shown on the window's
		/// </summary>
		private void LargeFileToneMapped(IProcess process, EProcessDoneState state)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new ProcessingDoneHandler(LargeFileToneMapped), new object[] { process, state });
				return;
			}
			LargeFileToneMapper toneMapper = (LargeFileToneMapper)process;
			ProgressNotifier.Instance.StopProgress();
			if (state == EProcessDoneState.Error)
				MessageBox.Show(this, toneMapper.LastException.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			else if (state == EProcessDoneState.Success)
				OpenImages(new string[] { toneMapper.DestinationFile });
		}
		#endregion
	}
}
