using System;
using System.Runtime.InteropServices;

namespace ZaltaNix.Win32.Dialogs
{
    /// <summary>
    /// The OPENFILENAME structure of the common file dialogs. SaveFileDialogCustom fills it and
    /// passes it by reference to GetSaveFileName. The string members point to buffers that the
    /// caller allocates in the encoding of the call made (ANSI or Unicode). The first 76 bytes are
    /// the older layout; pvReserved, dwReserved and FlagsEx came later.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct OpenFileName
    {
        public int lStructSize;
        public IntPtr hwndOwner;
        public IntPtr hInstance;
        public IntPtr lpstrFilter;
        public IntPtr lpstrCustomFilter;
        public int nMaxCustFilter;
        public int nFilterIndex;
        public IntPtr lpstrFile;
        public int nMaxFile;
        public IntPtr lpstrFileTitle;
        public int nMaxFileTitle;
        public IntPtr lpstrInitialDir;
        public IntPtr lpstrTitle;
        public int Flags;
        public short nFileOffset;
        public short nFileExtension;
        public IntPtr lpstrDefExt;
        public IntPtr lCustData;
        public OfnHookProc lpfnHook;
        public IntPtr lpTemplateName;
        public IntPtr pvReserved;
        public int dwReserved;
        public int FlagsEx;
    }
}
