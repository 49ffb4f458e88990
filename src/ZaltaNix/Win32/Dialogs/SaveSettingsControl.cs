/*
 * Builds a one-row panel (a label, a number box and a check box) whose two inputs start from the
 * values stored in RegistryAccess. Handlers are attached only after each control has its starting
 * value, so only later user edits write back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Quarevel.Misc;

namespace ZaltaNix.Win32.Dialogs
{
    /// <summary>
    /// The saving options shown in the save dialog: the JPEG quality and whether the settings are
    /// saved with the image. Both are kept by RegistryAccess and written back as soon as they
    /// change.
    /// </summary>
    public class SaveSettingsControl : UserControl
    {
        #region Fields
        private Label lblJpegQuality;
        private NumberBox nbxJpegQuality;
        private CheckBox chkSaveSettings;
        #endregion Fields

        #region Constructors

        public SaveSettingsControl()
        {
            lblJpegQuality = new Label();
            lblJpegQuality.Text = "JPEG quality:";
            lblJpegQuality.TextAlign = ContentAlignment.MiddleLeft;
            lblJpegQuality.Location = new Point(0, 3);
            lblJpegQuality.Size = new Size(80, 20);

            nbxJpegQuality = new NumberBox(RegistryAccess.JpegQuality);
            nbxJpegQuality.MinValue = 1;
            nbxJpegQuality.MaxValue = 100;
            nbxJpegQuality.Location = new Point(84, 3);
            nbxJpegQuality.Size = new Size(40, 20);
            // Subscribing after the value and limits are set keeps any change raised during setup
            // from reaching RegistryAccess.
            nbxJpegQuality.NumberChanged += new EventHandler(JpegQualityNumberChanged);

            chkSaveSettings = new CheckBox();
            chkSaveSettings.Text = "Save the settings with the image";
            chkSaveSettings.Checked = RegistryAccess.SaveSettingsWithImage;
            chkSaveSettings.Location = new Point(136, 3);
            chkSaveSettings.Size = new Size(230, 20);
            // Setting Checked above raises CheckedChanged, and the handler is attached only now,
            // so loading the stored value does not write it back.
            chkSaveSettings.CheckedChanged += new EventHandler(SaveSettingsCheckedChanged);

            Controls.Add(lblJpegQuality);
            Controls.Add(nbxJpegQuality);
            Controls.Add(chkSaveSettings);
            // The check box ends at 136 + 230 = 366, inside the 370 width; the height of 26 is the
            // 20-pixel rows plus 3 above and below.
            Size = new Size(370, 26);
        }

        #endregion Constructors

        #region Event Handling

        private void JpegQualityNumberChanged(object sender, EventArgs e)
        {
            RegistryAccess.JpegQuality = nbxJpegQuality.Value;
        }

        private void SaveSettingsCheckedChanged(object sender, EventArgs e)
        {
            RegistryAccess.SaveSettingsWithImage = chkSaveSettings.Checked;
        }

        #endregion Event Handling
    }
}
