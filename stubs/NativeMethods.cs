// Stand-in for the user32/comdlg32 calls of SaveFileDialogCustom.cs: the Windows common save
// dialog (GetSaveFileName, GetSaveFileNameA) and the window functions its hook uses, none of which
// exist under Mono. GetSaveFileName shows a plain WinForms save window that holds the dialog items
// the hook looks up by id and calls the hook with WM_INITDIALOG; the window functions act on the
// WinForms controls behind the handles.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace ZaltaNix.Win32.Dialogs
{
    /// <summary>
    /// The common save dialog and window functions, worked on WinForms controls.
    /// </summary>
    internal static class NativeMethods
    {
        private const ushort WM_INITDIALOG = 0x0110;
        private const int OFN_OVERWRITEPROMPT = 0x0002;
        private const int OFN_ENABLEHOOK = 0x0020;
        private const uint SWP_NOMOVE = 0x0002;

        #region Common dialog

        /// <summary>
        /// Unicode form: the strings of the structure are UTF-16.
        /// </summary>
        public static bool GetSaveFileName(ref OpenFileName ofn)
        {
            return ShowSaveWindow(ref ofn, false);
        }

        /// <summary>
        /// ANSI form: the strings of the structure are in the system's ANSI encoding.
        /// </summary>
        public static bool GetSaveFileNameA(ref OpenFileName ofn)
        {
            return ShowSaveWindow(ref ofn, true);
        }

        /// <summary>
        /// Shows the save window. On OK the chosen path, ended by a double null, goes into
        /// lpstrFile and the 1-based filter index into nFilterIndex; Cancel changes nothing.
        /// </summary>
        private static bool ShowSaveWindow(ref OpenFileName ofn, bool ansi)
        {
            string fileName = ReadString(ofn.lpstrFile, ansi);
            string directory = ReadString(ofn.lpstrInitialDir, ansi);
            if (Path.IsPathRooted(fileName))
            {
                directory = Path.GetDirectoryName(fileName);
                fileName = Path.GetFileName(fileName);
            }
            if (directory == null || !Directory.Exists(directory))
                directory = Environment.CurrentDirectory;

            using (SaveWindow window = new SaveWindow(ReadFilter(ofn.lpstrFilter, ansi), ofn.nFilterIndex,
                directory, fileName, (ofn.Flags & OFN_OVERWRITEPROMPT) != 0))
            {
                if ((ofn.Flags & OFN_ENABLEHOOK) != 0 && ofn.lpfnHook != null)
                    ofn.lpfnHook(window.HookChild.Handle, WM_INITDIALOG, 0, IntPtr.Zero);

                bool accepted = window.ShowDialog(Control.FromHandle(ofn.hwndOwner)) == DialogResult.OK;
                window.ReleaseForeignControls();
                if (!accepted)
                    return false;

                byte[] bytes = (ansi ? Encoding.Default : Encoding.Unicode).GetBytes(window.SelectedPath + "\0\0");
                if (bytes.Length > ofn.nMaxFile * (ansi ? 1 : 2))
                    return false;
                Marshal.Copy(bytes, 0, ofn.lpstrFile, bytes.Length);
                ofn.nFilterIndex = window.SelectedFilterIndex;
                return true;
            }
        }

        private static string ReadString(IntPtr text, bool ansi)
        {
            if (text == IntPtr.Zero)
                return null;
            return ansi ? Marshal.PtrToStringAnsi(text) : Marshal.PtrToStringUni(text);
        }

        /// <summary>
        /// Reads the null-separated list that ends with an empty string: description, pattern,
        /// description, pattern...
        /// </summary>
        private static string[] ReadFilter(IntPtr filter, bool ansi)
        {
            System.Collections.ArrayList parts = new System.Collections.ArrayList();
            int offset = 0;
            string part;
            while (filter != IntPtr.Zero && (part = ReadString(new IntPtr(filter.ToInt64() + offset), ansi)).Length > 0)
            {
                parts.Add(part);
                offset += (ansi ? Encoding.Default.GetByteCount(part) + 1 : (part.Length + 1) * 2);
            }
            return (string[])parts.ToArray(typeof(string));
        }

        #endregion Common dialog

        #region Window functions

        public static IntPtr GetParent(IntPtr hWnd)
        {
            Control control = Control.FromHandle(hWnd);
            return (control != null && control.Parent != null) ? control.Parent.Handle : IntPtr.Zero;
        }

        public static IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent)
        {
            Control child = Control.FromHandle(hWndChild);
            if (child == null)
                return IntPtr.Zero;
            IntPtr previous = GetParent(hWndChild);
            child.Parent = Control.FromHandle(hWndNewParent);
            return previous;
        }

        /// <summary>
        /// The dialog items carry their id in Tag.
        /// </summary>
        public static IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem)
        {
            Control dialog = Control.FromHandle(hDlg);
            if (dialog != null)
                foreach (Control item in dialog.Controls)
                    if (nIDDlgItem.Equals(item.Tag))
                        return item.Handle;
            return IntPtr.Zero;
        }

        /// <summary>
        /// The window's bounds in screen coordinates.
        /// </summary>
        public static bool GetWindowRect(IntPtr hWnd, ref RECT rect)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
                return false;
            rect = RectangleToNative(control.Parent == null ? control.Bounds : control.Parent.RectangleToScreen(control.Bounds));
            return true;
        }

        public static bool GetClientRect(IntPtr hWnd, ref RECT rect)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
                return false;
            rect = RectangleToNative(control.ClientRectangle);
            return true;
        }

        public static bool ScreenToClient(IntPtr hWnd, ref POINT point)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
                return false;
            Point client = control.PointToClient(new Point(point.X, point.Y));
            point.X = client.X;
            point.Y = client.Y;
            return true;
        }

        /// <summary>
        /// Moves and sizes the window (outer size), or only sizes it with SWP_NOMOVE. The callers
        /// pass SWP_NOZORDER, so the insert-after window is not used.
        /// </summary>
        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
                return false;
            if ((uFlags & SWP_NOMOVE) != 0)
                control.Size = new Size(cx, cy);
            else
                control.SetBounds(X, Y, cx, cy);
            return true;
        }

        public static Rectangle RectangleFromNative(RECT rect)
        {
            return Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
        }

        private static RECT RectangleToNative(Rectangle rectangle)
        {
            RECT rect = new RECT();
            rect.left = rectangle.Left;
            rect.top = rectangle.Top;
            rect.right = rectangle.Right;
            rect.bottom = rectangle.Bottom;
            return rect;
        }

        #endregion Window functions

        #region Save window

        /// <summary>
        /// The save window: the file list of the folder, the file name box, the "save as type"
        /// label and combo, OK and Cancel, each with the id of the common dialog's item, and an
        /// empty child in which the hook runs.
        /// </summary>
        private class SaveWindow : Form
        {
            private const int IdOk = 0x001;
            private const int IdCancel = 0x002;
            private const int IdLabelFilesOfType = 0x441;
            private const int IdPanelFiles = 0x461;
            private const int IdComboFilesOfType = 0x470;
            private const int IdFileName = 0x480;

            private string[] filter;
            private string directory;
            private bool overwritePrompt;
            private ListBox lstFiles;
            private TextBox txtFileName;
            private ComboBox cbxFilesOfType;

            public Panel HookChild;
            public string SelectedPath;
            public int SelectedFilterIndex;

            public SaveWindow(string[] filter, int filterIndex, string directory, string fileName, bool overwritePrompt)
            {
                this.filter = filter;
                this.directory = directory;
                this.overwritePrompt = overwritePrompt;

                Text = "Save As - " + directory;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MinimizeBox = false;
                MaximizeBox = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterScreen;
                ClientSize = new Size(480, 272);

                lstFiles = (ListBox)AddItem(new ListBox(), IdPanelFiles, 8, 8, 464, 200, null);
                AddItem(new Label(), 0, 8, 218, 150, 20, "File name:");
                txtFileName = (TextBox)AddItem(new TextBox(), IdFileName, 164, 216, 216, 20, fileName);
                AddItem(new Label(), IdLabelFilesOfType, 8, 246, 150, 20, "Save as type:");
                cbxFilesOfType = (ComboBox)AddItem(new ComboBox(), IdComboFilesOfType, 164, 244, 216, 21, null);
                Button btnOk = (Button)AddItem(new Button(), IdOk, 388, 214, 84, 24, "Save");
                Button btnCancel = (Button)AddItem(new Button(), IdCancel, 388, 242, 84, 24, "Cancel");
                HookChild = (Panel)AddItem(new Panel(), 0, 0, 0, 0, 0, null);

                cbxFilesOfType.DropDownStyle = ComboBoxStyle.DropDownList;
                for (int i = 0; i + 1 < filter.Length; i += 2)
                    cbxFilesOfType.Items.Add(filter[i]);
                if (cbxFilesOfType.Items.Count > 0)
                    cbxFilesOfType.SelectedIndex = Math.Max(0, Math.Min(filterIndex, cbxFilesOfType.Items.Count) - 1);
                FillFileList();

                AcceptButton = btnOk;
                CancelButton = btnCancel;
                btnCancel.DialogResult = DialogResult.Cancel;
                btnOk.Click += new EventHandler(OkClick);
                lstFiles.SelectedIndexChanged += new EventHandler(FilesSelectedIndexChanged);
                cbxFilesOfType.SelectedIndexChanged += new EventHandler(FilesOfTypeSelectedIndexChanged);
                CreateControl();
            }

            private Control AddItem(Control item, int id, int x, int y, int width, int height, string text)
            {
                item.Tag = id;
                item.SetBounds(x, y, width, height);
                if (text != null)
                    item.Text = text;
                Controls.Add(item);
                return item;
            }

            /// <summary>
            /// The controls the hook put in belong to the caller, which disposes them: they leave
            /// the window before it is disposed.
            /// </summary>
            public void ReleaseForeignControls()
            {
                for (int i = Controls.Count - 1; i >= 0; i--)
                    if (Controls[i].Tag == null)
                        Controls[i].Parent = null;
            }

            /// <summary>
            /// The first pattern's extension of the chosen type, such as ".jpg", or null.
            /// </summary>
            private string FilterExtension
            {
                get
                {
                    int index = cbxFilesOfType.SelectedIndex * 2 + 1;
                    if (index < 1 || index >= filter.Length)
                        return null;
                    string extension = Path.GetExtension(filter[index].Split(';')[0]);
                    return (extension.Length > 1 && extension.IndexOf('*') < 0) ? extension : null;
                }
            }

            private void FillFileList()
            {
                lstFiles.Items.Clear();
                int index = cbxFilesOfType.SelectedIndex * 2 + 1;
                string patterns = (index >= 1 && index < filter.Length) ? filter[index] : "*";
                foreach (string pattern in patterns.Split(';'))
                    foreach (string file in Directory.GetFiles(directory, pattern.Trim()))
                        lstFiles.Items.Add(Path.GetFileName(file));
            }

            private void FilesSelectedIndexChanged(object sender, EventArgs e)
            {
                if (lstFiles.SelectedItem != null)
                    txtFileName.Text = (string)lstFiles.SelectedItem;
            }

            private void FilesOfTypeSelectedIndexChanged(object sender, EventArgs e)
            {
                FillFileList();
                if (FilterExtension != null && txtFileName.Text.Length > 0)
                    txtFileName.Text = Path.ChangeExtension(txtFileName.Text, FilterExtension);
            }

            private void OkClick(object sender, EventArgs e)
            {
                if (txtFileName.Text.Trim().Length == 0)
                    return;
                string path = Path.Combine(directory, txtFileName.Text.Trim());
                if (!Path.HasExtension(path) && FilterExtension != null)
                    path += FilterExtension;
                if (overwritePrompt && File.Exists(path) && MessageBox.Show(this, path + " already exists.\nDo you want to replace it?",
                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    return;
                SelectedPath = path;
                SelectedFilterIndex = cbxFilesOfType.SelectedIndex + 1;
                DialogResult = DialogResult.OK;
            }
        }

        #endregion Save window
    }
}
