// Placeholder until the real dialog types land; deleted by their owner.
namespace ZaltaNix.Win32.Dialogs { public class OpenFileName {} public struct DlgTemplate {} public class SaveSettingsControl : System.Windows.Forms.UserControl {} }
