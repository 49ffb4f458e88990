using System;
using System.Drawing;
using System.Windows.Forms;

using AldeFen;
using AldeFen.Processing;
using Quarevel.Misc;
using Quarevel.Utils;
using ZaltaNix;

namespace Quarevel
{
	/// <summary>
	/// The main window's mirror ball unwrap and its Help menu: the help pages, the online
	/// addresses and the update check.
	/// </summary>
	public partial class MainForm
	{
		#region Private Members
		private KRadioButton rbUnwrapNearest, rbUnwrapBilinear, rbUnwrapBicubic;
		#endregion

		#region Unwrap Mirror Ball
		/// <summary>
		/// Shows the unwrap panel: the interpolation and the Unwrap button.
		/// </summary>
		private void menuProcessUnwrap_Click(object sender, EventArgs e)
		{
			Label lblInterpolation = new Label();
			lblInterpolation.Text = "Interpolation:";
			lblInterpolation.Location = new Point(0, 0);
			lblInterpolation.Size = new Size(260, 18);
			rbUnwrapNearest = CreateUnwrapRadioButton("Nearest neighbor", 20);
			rbUnwrapBilinear = CreateUnwrapRadioButton("Bilinear", 42);
			rbUnwrapBicubic = CreateUnwrapRadioButton("Bicubic", 64);
			rbUnwrapBilinear.Checked = true;
			KButton btnUnwrap = new KButton();
			btnUnwrap.Text = "Unwrap";
			btnUnwrap.Location = new Point(0, 92);
			btnUnwrap.Size = new Size(80, 24);
			btnUnwrap.Click += new EventHandler(btnUnwrap_Click);

			Panel panel = new Panel();
			panel.BackColor = Color.Transparent;
			panel.Size = new Size(272, 120);
			panel.Controls.AddRange(new Control[] { lblInterpolation, rbUnwrapNearest, rbUnwrapBilinear, rbUnwrapBicubic, btnUnwrap });
			ShowToolPanel("Unwrap Mirror Ball", panel);
		}

		private KRadioButton CreateUnwrapRadioButton(string text, int top)
		{
			KRadioButton radioButton = new KRadioButton();
			radioButton.Text = text;
			radioButton.Location = new Point(8, top);
			radioButton.Size = new Size(200, 20);
			return radioButton;
		}

		/// <summary>
		/// Unwraps the current image into a panorama twice as wide as high, which then is shown.
		/// The unwrapper works on the image itself.
		/// </summary>
		private void btnUnwrap_Click(object sender, EventArgs e)
		{
			EInterpolationMethod method = EInterpolationMethod.NearestNeighbor;
			if (rbUnwrapBilinear.Checked)
				method = EInterpolationMethod.Bilinear;
			else if (rbUnwrapBicubic.Checked)
				method = EInterpolationMethod.Bicubic;

			MirrorBallUnwrapper unwrapper = new MirrorBallUnwrapper(method);
			unwrapper.InputPhoto = currentImage;
			unwrapper.ProgressMeter = ProgressNotifier.Instance;
			Cursor = Cursors.WaitCursor;
			try
			{
				unwrapper.ExecuteProcess();
				ShowImage(unwrapper.OutputPhoto, true);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				ProgressNotifier.Instance.StopProgress();
				Cursor = Cursors.Default;
			}
		}
		#endregion

		#region Help
		/// <summary>
		/// Opens the help page, manual or online address of the Help item clicked.
		/// </summary>
		private void menuHelpLink_Click(object sender, EventArgs e)
		{
			EHelpLink link = EHelpLink.Topics;
			if (sender == menuHelpTutorial)
				link = EHelpLink.Tutorial;
			else if (sender == menuHelpManual)
				link = EHelpLink.Manual;
			else if (sender == menuHelpOnline)
				link = EHelpLink.Online;
			else if (sender == menuHelpFAQ)
				link = EHelpLink.FAQ;
			try
			{
				MiscUtils.ShowHelp(link);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, MiscUtils.GetHelpPath(link) + "\n\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Reads the update feed and tells whether a newer version than this one is out; if so,
		/// offers to download it into the application data folder.
		/// </summary>
		private void menuHelpUpdates_Click(object sender, EventArgs e)
		{
			VersionRssReader reader = new VersionRssReader();
			VersionItem latest = reader.ReadVersion() ? reader.LatestVersion : null;
			if (latest == null || latest.VersionNumber == null)
			{
				MessageBox.Show(this, string.Format("The update information could not be read from {0}.", LocalText.TextUpdateUrl2Check), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			string version = typeof(MainForm).Assembly.GetName().Version.ToString();
			if (!new MiscUtils().IsVersionMoreRecent(version, latest.VersionNumber))
			{
				MessageBox.Show(this, string.Format("Quarevel {0} is up to date.", version), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			string message = string.Format("Version {0} is available (this is version {1}).\nRelease notes: {2}\n\nDownload it now?", latest.VersionNumber, version, latest.ReleaseNoteUrl);
			if (MessageBox.Show(this, message, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			try
			{
				reader.DownloadUrl(latest.DownloadUrl);
				MessageBox.Show(this, string.Format("Downloaded to {0}{1}", RegistryAccess.AppDataDirectory, FileUtils.GetFileOnly(latest.DownloadUrl, "/")), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, latest.DownloadUrl + "\n\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		#endregion
	}
}
