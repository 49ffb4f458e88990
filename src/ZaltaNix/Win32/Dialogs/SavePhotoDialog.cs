/*
 * Specializes the custom save dialog for photos by choosing the control to embed: either a bare
 * save-settings control, or a SavePanelControl with optional save settings. SavePanelCtrl exposes
 * the embedded control only when it is a SavePanelControl.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using System.Drawing.Printing;
using System.Resources;

using AldeFen;
using ZaltaNix;
using Quarevel.Misc;
using Quarevel.Utils;

namespace ZaltaNix.Win32.Dialogs
{
    /// <summary>
    /// Displays a dialog for saving a photo
    /// file, overriding the default one from Windows.
    /// </summary>
    public class SavePhotoDialog : SaveFileDialogCustom
    {
        /// <summary>
        /// Returns null when the embedded control is not a SavePanelControl, because of the "as"
        /// cast.
        /// </summary>
        public SavePanelControl SavePanelCtrl { get { return _userControl as SavePanelControl; }  }
        
        public SavePhotoDialog(string defaultExtension, string fileName, string filter) :
            base(defaultExtension, fileName, filter, new SaveSettingsControl()) { }
        
        public SavePhotoDialog(string defaultExtension, string fileName, string filter, bool showSaveSettings) :
            base(defaultExtension, fileName, filter, new SavePanelControl(showSaveSettings)) { }
    }
}
