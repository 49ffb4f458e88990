using System.Runtime.InteropServices;

namespace ZaltaNix.Win32.Dialogs
{
    /// <summary>
    /// The DLGTEMPLATE header of an in-memory dialog template (18 bytes, WORD aligned), used as
    /// the child template in which the save dialog's hook runs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct DlgTemplate
    {
        public uint style;
        public uint dwExtendedStyle;
        public ushort cdit;
        public short x;
        public short y;
        public short cx;
        public short cy;
    }
}
