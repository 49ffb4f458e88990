/*
 * Shows the Windows save-file dialog through a hook and puts a WinForms control inside it. The
 * constructor allocates unmanaged name, title and template buffers, fills the OPENFILENAME
 * structure, and writes the initial name in ANSI on Windows 98-like systems and in Unicode
 * elsewhere. Show copies the flags and calls the matching API. When the dialog sends
 * WM_INITDIALOG, the hook moves the control into the dialog below the files-of-type label and
 * enlarges the dialog to fit it. Results are then read back from the same name buffer. Dispose
 * frees the buffers.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using System.Resources;
using System.Collections;

using Quarevel.Misc;
using Quarevel.Utils;
using ZaltaNix;

namespace ZaltaNix.Win32.Dialogs
{
    public class SaveFileDialogCustom
    {
        public delegate void SelectionChangedHandler(String path);

        private const int MAX_PATH = 256;
        /// <summary>
        /// Size in bytes of the unmanaged file name buffer, which holds several names separated by
        /// nulls and ending in a double null. nMaxFile counts characters: half as many in Unicode.
        /// </summary>
        private const int MAX_FILENAME_BUF = 8448;
        /// <summary>
        /// Byte size of the title buffer; it is also passed unchanged as nMaxFileTitle.
        /// </summary>
        private const int MAX_FILETITLE_BUF = 336;

        private const ushort WM_INITDIALOG = 0x0110;
        private const ushort WM_SIZE = 0x0005;
        private const ushort WM_NOTIFY = 0x004E;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOMOVE = 0x0002;

        /// <summary>
        /// Receives the initial name before Show and the chosen names after it; allocated in the
        /// constructor and freed in Dispose.
        /// </summary>
        private IntPtr _fileNameBuffer;
        private IntPtr _fileTitleBuffer;

        /// <summary>
        /// Passed by reference to the API, which writes the filter index and results back into it.
        /// </summary>
        private OpenFileName _ofn;
        protected Control _userControl;
        private IntPtr _ipTemplate;

        /// <summary>
        /// Copied into _ofn.Flags on every Show, so a subclass that changes it before Show changes
        /// that call.
        /// </summary>
        protected int flags;

        #region IDD_FILEDLG = 1536 -> dialog.h
        private const int ContentPanelFiles = 0x461;
        private const int ContentLabelFilesOfType = 0x441;
        private const int ContentComboFilesOfType = 0x470;
        private const int ContentFavorites = 0x4A0;
        private const int ContentButtonOk = 0x001;
        private const int ContentButtonCancel = 0x002;
        private const int ControlSpacing = 0x08;
        private const int _PANEL_GAP_FACTOR = 3;
        #endregion

        
        /// <summary>
        /// Chooses ANSI or Unicode for the buffers, the filter, the name parsing and the API entry
        /// point, so all of them must agree.
        /// </summary>
        private bool isW98;

        /// <summary>
        /// Gets or sets the current file filter index
        /// </summary>
        public int FilterIndex
        {        
            get
            {
                return _ofn.nFilterIndex;
            }
            set
            {
                _ofn.nFilterIndex = value;
            }
        }

        public SaveFileDialogCustom(string defaultExtension, string fileName, string filter, Control userControl)
        {
            isW98 = RegistryAccess.IsWindows98Like;
           
            flags = 0x8800A6;
            
            _fileNameBuffer = Marshal.AllocCoTaskMem(MAX_FILENAME_BUF);
            _fileTitleBuffer = Marshal.AllocCoTaskMem(MAX_FILETITLE_BUF);
            
            // The zeroed buffer supplies the terminating nulls, because the initial file name is
            // later copied without one.
            byte[] bytes = new byte[MAX_FILENAME_BUF+1];
            for (int i = 0; i < MAX_FILENAME_BUF+1; i++) bytes[i] = 0x00;
            Marshal.Copy(bytes, 0, _fileNameBuffer, MAX_FILENAME_BUF);
            Marshal.Copy(bytes, 0, _fileTitleBuffer, MAX_FILETITLE_BUF);

            _ipTemplate = BuildDialogTemplate();
       
            // The Windows 98-like path uses a fixed structure size instead of the marshaled size.
            _ofn.lStructSize = isW98 ? 76 : Marshal.SizeOf(_ofn);
            _ofn.lpstrFile = _fileNameBuffer;
            // For example, the Unicode path allows 8448 / 2 = 4224 characters, which fill all 8448
            // bytes.
            _ofn.nMaxFile = isW98 ? MAX_FILENAME_BUF : MAX_FILENAME_BUF / 2;
            _ofn.lpstrDefExt = Marshal.StringToCoTaskMemUni(defaultExtension);
            _ofn.lpstrFileTitle = _fileTitleBuffer;
            _ofn.nMaxFileTitle = MAX_FILETITLE_BUF;
            // The filter must use the same encoding as the API entry point that GetSaveFileName
            // selects.
            _ofn.lpstrFilter = isW98 ? Marshal.StringToCoTaskMemAnsi(filter) : Marshal.StringToCoTaskMemUni(filter);
            _ofn.hInstance = _ipTemplate;

            // The delegate stays reachable through the _ofn field for as long as this object
            // lives.
            _ofn.lpfnHook = new OfnHookProc(MyHookProc);

            byte[] fileBytes = null;
            if (isW98) {
                ASCIIEncoding e = new ASCIIEncoding();
                fileBytes = e.GetBytes(fileName);
            } else {
                UnicodeEncoding e = new UnicodeEncoding();
                fileBytes = e.GetBytes(fileName);
            }

            // Overwrites the start of the zeroed buffer, so the name must be shorter than
            // MAX_FILENAME_BUF bytes to keep a null after it.
            Marshal.Copy(fileBytes, 0, _fileNameBuffer, fileBytes.Length);
            _userControl = userControl;
        }
        
        /// <summary>
        /// The finalizer also frees unmanaged buffers; the user control is left to its own
        /// finalizer.
        /// </summary>
        ~SaveFileDialogCustom()
        {
            Dispose(false);
        }

        public void SetOwner(IntPtr owner)
        {
            _ofn.hwndOwner = owner;
        }

        /// <summary>
        /// Picks the entry point from isW98, because the buffers were filled in that encoding.
        /// </summary>
        private bool GetSaveFileName()
        {
            if (!isW98)
                return NativeMethods.GetSaveFileName(ref _ofn);
            else
                return NativeMethods.GetSaveFileNameA(ref _ofn);
        }

        /// <summary>
        /// Returns the API result: true when the user confirmed a name, false otherwise. The owner
        /// is set only when a parent is given.
        /// </summary>
        public bool Show(Control parentControl)
        {
            _ofn.Flags = flags;
            if (parentControl != null)
            {
                SetOwner(parentControl.Handle);
            }
            return GetSaveFileName();
        }

        public bool Show()
        {
            return Show(null);
        }
   
        #region build own template for DLG
        /// <summary>
        /// Marshals a default DlgTemplate into CoTaskMem and hands it over as hInstance; Dispose
        /// frees it.
        /// </summary>
        private IntPtr BuildDialogTemplate()
        {
            DlgTemplate dlgTemplate = new DlgTemplate();
            IntPtr lpTemplate = Marshal.AllocCoTaskMem(Marshal.SizeOf(dlgTemplate));
            Marshal.StructureToPtr(dlgTemplate, lpTemplate, true);

            return lpTemplate;
        }
        #endregion

        #region implement and pass in own hook proc
        /// <summary>
        /// Returns zero for every message. Only WM_INITDIALOG changes anything.
        /// </summary>
        public IntPtr MyHookProc(IntPtr hWnd, UInt16 msg, Int32 wParam, IntPtr lParam)
        {
            if(hWnd == IntPtr.Zero)
                return IntPtr.Zero;
            switch (msg)
            {
                case WM_INITDIALOG:
                    // The hook window is a child of the real dialog, so the dialog's own items are
                    // found through its parent.
                    IntPtr hWndParent = NativeMethods.GetParent(hWnd);

                    NativeMethods.SetParent(_userControl.Handle, hWndParent);
                    FindAndResizePanels(hWnd);
                    break;
                 
                case WM_SIZE:
                    break;
                case WM_NOTIFY:
                    {
                        OfNotify ofn =
                        (OfNotify)Marshal.PtrToStructure(lParam, typeof(OfNotify));
                        ushort notifyCode = (ushort)ofn.hdr.code;
                    }
                    break;                
                default:
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Works only for a SavePanelControl; other user controls are placed but their elements are
        /// left where they are.
        /// </summary>
        private void LayoutInnerControl(RECT favRect, RECT comboRect)
        {
            if (_userControl is SavePanelControl)
            {
                SavePanelControl ctrl = (SavePanelControl)_userControl;
                ctrl.LayoutExportControlElements(NativeMethods.RectangleFromNative(favRect), NativeMethods.RectangleFromNative(comboRect));
            }
            
        }

        private RECT GetRectangle(POINT tl, POINT br)
        {
            RECT rect = new RECT();
            rect.left = tl.X;
            rect.right = br.X;
            rect.top = tl.Y;
            rect.bottom = br.Y;
            return rect;
        }

        private POINT GetScreenToClient(IntPtr hWndParent, POINT point)
        {
            NativeMethods.ScreenToClient(hWndParent, ref point);
            return point;
        }

        /// <summary>
        /// Converts both corners separately, so the result is the same rectangle in the dialog's
        /// client coordinates.
        /// </summary>
        private RECT GetScreenToClient(IntPtr hWndParent, RECT rect)
        {
            POINT tl = new POINT();
            tl.X = rect.left;
            tl.Y = rect.top;

            POINT br = new POINT();
            br.X = rect.right;
            br.Y = rect.bottom;

            NativeMethods.ScreenToClient(hWndParent, ref tl);
            NativeMethods.ScreenToClient(hWndParent, ref br);

            return GetRectangle(tl, br);

        }


        private void LayoutInnerControl(IntPtr hWnd)
        {
            IntPtr hWndParent = NativeMethods.GetParent(hWnd);
            IntPtr hWndFilterName = NativeMethods.GetDlgItem(hWndParent, ContentLabelFilesOfType);
            IntPtr hComboFilter = NativeMethods.GetDlgItem(hWndParent, ContentComboFilesOfType);
            IntPtr hWndFavorites = NativeMethods.GetDlgItem(hWndParent, ContentFavorites);

            RECT lab = new RECT();
            NativeMethods.GetWindowRect(hWndFilterName, ref lab);

            RECT favs = new RECT();
            NativeMethods.GetWindowRect(hWndFavorites, ref favs);

            RECT combo = new RECT();
            NativeMethods.GetWindowRect(hComboFilter, ref combo);
            
            LayoutInnerControl(favs, combo);
                    
        }

           
        /// <summary>
        /// Runs once from WM_INITDIALOG. The order of steps matters: it reads the dialog's item
        /// rectangles in screen coordinates, lays out the panel's elements, places the panel below
        /// the label, and grows the dialog last.
        /// </summary>
        private void FindAndResizePanels(IntPtr hWnd)
        {
            IntPtr hWndParent = NativeMethods.GetParent(hWnd);
            IntPtr hWndFilterName = NativeMethods.GetDlgItem(hWndParent, ContentLabelFilesOfType);
            IntPtr hComboFilter   = NativeMethods.GetDlgItem(hWndParent, ContentComboFilesOfType);
            IntPtr hWndFavorites  = NativeMethods.GetDlgItem(hWndParent, ContentFavorites);

            RECT parentRect = new RECT();
            NativeMethods.GetClientRect(hWndParent, ref  parentRect);

            RECT fnameRect = new RECT();
            NativeMethods.GetWindowRect(hWndFilterName, ref fnameRect);

            RECT favs = new RECT();
            NativeMethods.GetWindowRect(hWndFavorites, ref favs);
            
            RECT combo = new RECT();
            NativeMethods.GetWindowRect(hComboFilter, ref combo);
            
            
            // Starts at the label's left edge and ControlSpacing pixels below its bottom, then
            // converts to client coordinates.
            POINT leftCornerBelowStatic = new POINT();
            leftCornerBelowStatic.X = fnameRect.left;
            leftCornerBelowStatic.Y = fnameRect.bottom + ControlSpacing;

            NativeMethods.ScreenToClient(hWndParent, ref leftCornerBelowStatic);
            // The label's rectangle is passed as the first argument, so the panel's checkboxes
            // line up with the label's right edge.
            LayoutInnerControl(GetScreenToClient(hWndParent, fnameRect), GetScreenToClient(hWndParent, combo));


            // Clears the WinForms parent before the Win32 reparent, so WinForms no longer lays the
            // control out inside an old container.
            _userControl.Parent = null;
            NativeMethods.SetParent(_userControl.Handle, hWndParent);
            // SWP_NOZORDER makes the insert-after handle ignored; only the position and the
            // control's own size are applied.
            NativeMethods.SetWindowPos(_userControl.Handle, hWndParent, leftCornerBelowStatic.X, leftCornerBelowStatic.Y, _userControl.Width, _userControl.Height, SWP_NOZORDER);


            //resize main filedialog
            parentRect.right += Quarevel.Misc.RegistryAccess.IsVista ? 10 : 0; //needs a little more, looks better            
            SavePanelControl ctrl = _userControl as SavePanelControl;
            // The panel with save settings needs 80 units and the plain one 54; at a ratio of 1.5
            // these become 120 and 81 pixels.
            int panelHeight = (ctrl != null && ctrl.IsBig) ? 80 : 54;
            panelHeight = (int)(panelHeight * GraphicsUtils.DpiRatioY);

            // The dialog keeps its place on the screen. The client rectangle is used as the new
            // window size, so the outer frame ends up ControlSpacing pixels larger in each
            // direction plus the panel height.
            NativeMethods.SetWindowPos(hWndParent, IntPtr.Zero, parentRect.left, parentRect.top, 
                parentRect.right - parentRect.left + ControlSpacing,
                parentRect.bottom - parentRect.top + panelHeight + ControlSpacing,
                 SWP_NOZORDER | SWP_NOMOVE);
            
        }
        #endregion

        #region Properties
        /// <summary>
        /// Parses the buffer as null-separated names that end in a double null. For example,
        /// "C:\dir\0a.png\0b.png\0\0" gives "C:\dir", "a.png" and "b.png", while a single name
        /// gives one element. It reads bytes on the ANSI path and 2-byte chars otherwise, and never
        /// scans past nMaxFile.
        /// </summary>
        public String[] FileNames
        {
            get
            {
                ArrayList files = new ArrayList();
                unsafe
                {
                    int count = 0;
                    int offset = 0;
                    char* fileCharPtr = (char*)_fileNameBuffer.ToPointer();
                    sbyte* fileSbytePtr = (sbyte*)_fileNameBuffer.ToPointer();
                    for (; count < _ofn.nMaxFile; count++)
                    {
                        if ((fileSbytePtr[count] == '\0' && isW98)
                            || (fileCharPtr[count] == '\0' && !isW98))
                        {
                            if (isW98)
                                files.Add(new string(fileSbytePtr, offset, count - offset));
                            else
                                files.Add(new string(fileCharPtr, offset, count - offset));
                            offset = count + 1;

                            // A null right after a separator marks the double null, which ends the
                            // list.
                            if (offset < _ofn.nMaxFile && fileSbytePtr[offset] == '\0' && isW98
                                || offset < _ofn.nMaxFile && fileCharPtr[offset] == '\0' && !isW98)
                            {
                                break;
                            }

                        }
                    }
                    return (string[])files.ToArray(typeof(string));
                }
            }
        }

        /// <summary>
        /// Reads up to the first null only, so after a multiple selection it returns just the
        /// leading part.
        /// </summary>
        public string SelectedPath
        {
            get
            {
                if (!isW98)
                    return Marshal.PtrToStringUni(_fileNameBuffer);
                else
                    return Marshal.PtrToStringAnsi(_fileNameBuffer);
            }
            set
            {
                // Written into the dialog's own buffer, ended by a double null, in the encoding of
                // the constructor; like the initial name, it must be shorter than the buffer.
                byte[] bytes = (isW98 ? (Encoding)new ASCIIEncoding() : new UnicodeEncoding()).GetBytes(value + "\0\0");
                Marshal.Copy(bytes, 0, _fileNameBuffer, bytes.Length);
            }
        }

        /// <summary>
        /// Each set allocates a new Unicode copy, and the getter reads it back as Unicode.
        /// </summary>
        public string InitialPath
        {
            get
            {
                return Marshal.PtrToStringUni(_ofn.lpstrInitialDir);
            }
            set
            {
                _ofn.lpstrInitialDir = Marshal.StringToCoTaskMemUni(value);
            }
        }

        public string Filter
        {
            get
            {
                return Marshal.PtrToStringUni(_ofn.lpstrFilter);
            }
            set
            {
                _ofn.lpstrFilter = Marshal.StringToCoTaskMemUni(value);
            }
        }

        public string DefaultExtension
        {
            get
            {
                return Marshal.PtrToStringUni(_ofn.lpstrDefExt);
            }
            set
            {
                _ofn.lpstrDefExt = Marshal.StringToCoTaskMemUni(value);
            }
        }
        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Frees the native buffers on both the Dispose and the finalizer paths, and disposes the
        /// user control on the Dispose path only: a finalizer runs on its own thread, where the
        /// control may already be finalized.
        /// </summary>
        public void Dispose(bool disposing)
        {
            // On the Dispose path the finalizer is suppressed, so the buffers are freed only once
            // along that path.
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }

            Marshal.FreeCoTaskMem(_fileNameBuffer);
            Marshal.FreeCoTaskMem(_fileTitleBuffer);
            Marshal.FreeCoTaskMem(_ipTemplate);
            if (disposing)
                _userControl.Dispose();
        }

        #endregion
    }
    
}
