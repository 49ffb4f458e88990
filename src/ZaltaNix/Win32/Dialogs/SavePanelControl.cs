/*
 * Builds the panel that the custom save dialog embeds. It holds an export control and, optionally,
 * a save-settings control stacked above it. Once the dialog knows the rectangles of its own label
 * and combo box, it calls LayoutExportControlElements to line the panel's checkboxes and combo
 * boxes up with them. IsBig tells the dialog to reserve the taller panel height.
 */
using System.Drawing;
using System.Windows.Forms;

using Quarevel.Utils;
using ZaltaNix;
using Quarevel.Misc;

namespace ZaltaNix.Win32.Dialogs
{
    public class SavePanelControl : UserControl
    {

        #region Fields
        private ExportControl ctrlExport;
        private SaveSettingsControl ctrlSave;
        #endregion Fields

        #region Properties

        public string ExportProgram
        {
            get
            {
                return ctrlExport != null ? ctrlExport.ExportProgram : null;
            }
        }

        #endregion Properties

        #region Constructors

        public SavePanelControl(bool showSaveSettings)
        {
            ctrlExport = new ExportControl();

            Size size = ctrlExport.Size;
            ctrlExport.Location = new Point(0, 0);

            if (showSaveSettings)
            {
                ctrlSave = new SaveSettingsControl();
                this.Controls.Add(ctrlSave);
                
                // The height grows by the settings control's DPI-scaled height, and the export
                // control moves down by the same amount so the two do not overlap.
                size.Height += (int)(ctrlSave.Height*GraphicsUtils.DpiRatioY);
                ctrlExport.Top = (int)(ctrlSave.Height*GraphicsUtils.DpiRatioY);
            }
            this.Controls.Add(ctrlExport);

            this.Size = size;
            // Runs after the size is set, so the inner controls are scaled together with the final
            // layout.
            GraphicsUtils.ScaleInnerControls(this);
                        
        }

        #endregion Constructors

        #region Methods

        public void LayoutExportControlElements(Rectangle labRect, Rectangle comboRect)
        {
            //custom control pane needs to define and place its sub-elements (eg. checkboxes) but can't by itself find file dialog's coordinates
            
            int offsetLabel = GraphicsUtils.DpiRatioPercentX == 150 ? 53 : (GraphicsUtils.DpiRatioPercentX == 125 ? 60 : 35);
            int padding = GraphicsUtils.DpiRatioPercentX == 150 ? 5 : (GraphicsUtils.DpiRatioPercentX == 125 ? 10 : 0);
            int offset = GraphicsUtils.DpiRatioPercentX == 150 ? 30 : (GraphicsUtils.DpiRatioPercentX == 125 ? 34 : 0);
            int margin = GraphicsUtils.DpiRatioPercentX == 150 ? 20 : 0;

            foreach (Control element in ctrlExport.Controls)
            {
                if (element is CheckBox)
                {
                    element.Location = new Point(labRect.Right - element.Width - offsetLabel, element.Top);
                    element.Size = new Size(element.Width - padding, element.Height);
                }
                if (element is ComboBox)
                {
                    int winDialogProcessed = RegistryAccess.IsVista ? 10 : 0;
                    int deltaPos = 60;
                    // For example, at 100% with comboRect.Left 300 the combo box goes to x = 300 -
                    // 100 + 60 - 0 = 260.
                    element.Location = new Point(comboRect.Left - 100 + deltaPos - offset, element.Top);
                    // The width follows the dialog's combo box minus 60, plus 10 on Vista, minus
                    // the 150% margin.
                    element.Size = new Size(comboRect.Width - deltaPos + winDialogProcessed - margin, element.Height);
                }
                element.BringToFront();
            }
            // Widens the panel up to the right edge of the dialog's combo box, in the dialog's
            // client coordinates.
            Size = new Size(comboRect.Right, Height);            
            BringToFront();
        }
                
        #endregion Methods

        #region Properties
        /// <summary>
        /// True only when the panel was built with save settings; the dialog then makes room for
        /// the taller panel.
        /// </summary>
        public bool IsBig { get { return ctrlSave != null; } }
        #endregion Properties


    }
}
