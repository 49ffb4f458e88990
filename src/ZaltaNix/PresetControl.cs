/*
 * Lets the user pick, load and save settings presets through a context menu whose checked item
 * decides what a combo box shows. The constructor builds an undoable settings list for one method
 * and, for the details enhancer, inserts built-in presets; on load, SetMenu rescans the settings
 * folder for matching .xmp files, rebuilds the menu items between the two separators and copies
 * every visible item into the combo. Choosing an item loads its file into the settings list,
 * leaves only that item checked and raises SettingsChanged. Saving writes the current setting to a
 * chosen file, then rescans so the new file appears and is checked.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using AldeFen.Processing.Settings;
using Quarevel.Misc;
using Quarevel.Utils;

namespace ZaltaNix
{
	/// <summary>
	/// Combo box for choosing, loading and saving settings presets.
	/// </summary>
	public class PresetControl : System.Windows.Forms.UserControl
	{
		#region Private controls variables
		private System.Windows.Forms.Label lblPreset;
		
		/// <summary>
		/// Holds every entry, in designer order Default, Previous, Custom, Sep1, Sep2, Load, Save,
		/// Sep4, Export; presets are inserted around Sep1.
		/// </summary>
		private System.Windows.Forms.ContextMenu	mnuPreset;
		private System.Windows.Forms.OpenFileDialog	openXmpDialog;
		private System.Windows.Forms.SaveFileDialog	saveXmpDialog;

		private PresetControl.ComboMenuItem		mnuItmDefault;
		private PresetControl.ComboMenuItem		mnuItmPrevious;
		private PresetControl.ComboMenuItem		mnuItmCustom;

		private PresetControl.ComboMenuItem		mnuSep1;
		private PresetControl.ComboMenuItem		mnuSep2;

		private PresetControl.ComboMenuItem		mnuItmLoadSettings;
		private PresetControl.ComboMenuItem		mnuItmSaveSettings;
		private PresetControl.ComboMenuItem		mnuSep4;
		private PresetControl.ComboMenuItem		mnuItmExportSettings;
		
		private KComboBox						cbxPreset;
		private const string					SeparatorStart = "---";
		#endregion

		#region Protected variables
		protected int sepIdx;
		protected AldeFen.Processing.Settings.XmpSettingsList settings;
		protected string sepLabel;
		protected enum EItemsStates {Default, Previous, Custom, Load, Save};
		#endregion
		
		#region Public properties

		public XmpSettingsList Settings
		{
			get
			{
				return settings;
			}
		}

		public String SelectedItemText
		{
			// Returns the text of the first checked menu item, or null when none is checked.
			get
			{
				foreach (MenuItem mnu in mnuPreset.MenuItems)
				{
					if (mnu.Checked)
					{
						return mnu.Text;
					}
				}
				return null;
			}
		}

		public bool AllowSave
		{
			get
			{
				return allowSave;
			}
			// SetMenu rebuilds the combo from visible menu items only, so hiding Save here also
			// removes it from the combo.
			set
			{
				allowSave = value;
				mnuItmSaveSettings.Visible = value;
				SetMenu();
			}
		}
		#endregion

		protected bool InDesignMode
		{
			// DesignMode is still false inside a constructor, so the LicenseManager check is what
			// catches designer use during construction.
			get
			{
				if (this.DesignMode)
				{
					return true;
				}
				return LicenseManager.UsageMode == LicenseUsageMode.Designtime;
			}
		}

		#region Private variables
		private System.ComponentModel.Container components = null;
		private bool allowSave = true;
		#endregion
		#region Private classes
		/// <summary>
		/// Menu item that is also stored directly in the combo; ToString returns Text so the combo
		/// displays the menu caption.
		/// </summary>
		private class ComboMenuItem : MenuItem
		{
			#region Private variables
			private bool	isBuiltin;
			/// <summary>
			/// Base name without folder or extension; PresetSettingClick adds the folder and
			/// extension when loading.
			/// </summary>
			private string	fileName;
			#endregion
			#region Public properties
			public bool IsBuiltin
			{
				get
				{
					return isBuiltin;
				}
			}
			public string FileName
			{
				get
				{
					return fileName;				 
				}
			}
			#endregion
			public override String ToString()
			{
				return Text;
			}
			public ComboMenuItem()
				: base()
			{}
			public ComboMenuItem(string txt, bool isBuiltin, string fileName)
				: base(txt)
			{
				this.isBuiltin = isBuiltin;
				this.fileName = fileName;
			}
			/// <summary>
			/// A user preset uses its caption as its file name and is never built-in.
			/// </summary>
			public ComboMenuItem(string txt)
				: this(txt, false, txt)
			{}
		}
		#endregion

		#region Settings changed events
		public event Quarevel.Misc.QuarevelEvents.SettingsChangedHandler SettingsChanged;
		protected void FireSettingsChangedEvent(bool manual)
		{
			if (SettingsChanged != null)
				this.SettingsChanged(manual);
		}
		/// <summary>
		/// Raises the event as a manual change.
		/// </summary>
		protected void FireSettingsChangedEvent()
		{
			this.FireSettingsChangedEvent(true);
		}
		#endregion
		#region Creation and destruction
		public PresetControl(int method, XmpSettings settings)
		{
			try
			{
				// The label is hidden and the combo moved up by its height, with the control
				// shrunk by the same amount, so no empty band stays above the combo.
				this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
				this.BackColor = Color.Transparent;
				this.method = method;
				this.ebType = this.method = method;
				// Must run first, because the following lines use the label, combo and dialogs it
				// creates.
				InitializeComponent();
				lblPreset.Visible = false;
				cbxPreset.Location = new Point(cbxPreset.Left,cbxPreset.Top-lblPreset.Height);
				this.Size = new Size(this.Width,this.Height-lblPreset.Height);
				saveXmpDialog.InitialDirectory = RegistryAccess.XmpSettingsPath;
				openXmpDialog.InitialDirectory = RegistryAccess.LastOpenDirectory;
				// Drops the placeholder strings the designer put into the combo; real items come
				// from the menu.
				cbxPreset.Items.Clear();
				// Settings must exist before SetBuiltinMenu, since HasBuiltinPresets reads the
				// current setting.
				CreateSettings(method, settings);
				this.SetBuiltinMenu();
			}
			catch (Exception ex)
			{
				// Outside the designer any construction failure is rethrown wrapped; in the
				// designer it is ignored so the control can still be shown.
				if (!InDesignMode)
					throw new Exception("Designer mode not set: " + ex);
			}
		}
		
		public PresetControl(Quarevel.Misc.EToneMappingMethod method, ToneMappingSettings settings)
			: this((int)method, settings)
		{}
		public PresetControl(ToneMappingSettings settings)
			: this(settings.Method, settings)
		{}
		public PresetControl(Quarevel.Misc.EToneMappingMethod method)
			: this(method, null)
		{}
		/// <summary>
		/// Designer constructor, defaulting to the details enhancer method with default settings.
		/// </summary>
		public PresetControl() // for designer mode
			: this(Quarevel.Misc.EToneMappingMethod.DetailsEnhancer)
		{}
		#endregion
		#region Other public methods
		public void AddSettingsToList(XmpSettings setting)
		{
			// A copy is added, so later changes to the caller's object do not reach the list; the
			// Custom entry then becomes the only checked item.
			settings.Add(setting.GetCopy());
			CheckOnly(mnuItmCustom);
		}
		#endregion
		#region Private methods
		private bool HasBuiltinPresets
		{
			get
			{
				// Built-in presets exist only for tone mapping settings with the details enhancer
				// method.
				return (settings != null && settings.CurrentSetting is ToneMappingSettings
						&& this.Method == Quarevel.Misc.EToneMappingMethod.DetailsEnhancer);
			}
		}
		private void SetBuiltinMenu()
		{
			if (this.HasBuiltinPresets)
			{
				string[] files = this.DetailsEnhancerBuiltinPresetFiles;
				// The names text is split on ':' and its count drives the loop, so it must hold no
				// more entries than the file array (four), or files[n] goes out of range.
				string[] names = Quarevel.Misc.LocalText.TextDetailsEnhancerBuiltinPresetNames.Split(":".ToCharArray());
				int count = names.Length;

				// Each insert goes at Sep1's current index, which pushes Sep1 down, so the items
				// keep their order: a '-' separator, then the built-ins in array order, then Sep1.
				this.mnuPreset.MenuItems.Add(this.mnuSep1.Index, new ComboMenuItem("-"));
				for (int n = 0; n < count; n++)
				{
					string file = files[n];
					ComboMenuItem mnu =
							new ComboMenuItem(names[n], true, file.Substring(0, file.IndexOf(".")));
					mnu.Click += new EventHandler(this.PresetSettingClick);
					mnuPreset.MenuItems.Add(this.mnuSep1.Index, mnu);
				}
				this.builtinSet = true;
			}
		}
			
		/// <summary>
		/// Returns null when the settings folder is missing, otherwise the names of the .xmp files
		/// there whose method, read from each file, equals a positive method or blending type
		/// value; the array is empty when none match.
		/// </summary>
		protected string[] GetPresetsFiles()
		{
			ArrayList arrlst = new ArrayList();
			// Get the xmp files of the settings folder that match the current method
			string path = RegistryAccess.XmpSettingsPath;
			DirectoryInfo d = new DirectoryInfo(path);
			if (d.Exists)
			{
				FileSystemInfo[] fils = d.GetFileSystemInfos(Quarevel.Misc.QuarevelConstants.XmpSearchFilter);
				if (fils.Length > 0)
				{
					for (int n = 0; n < fils.Length; n++)
					{
						FileSystemInfo fil = fils[n];
						// Checks the part of the path after the folder, keeping only entries that
						// have no backslash after its first character.
						if (fil.FullName.Substring(path.Length).IndexOf("\\") <= 0)
						{
							int fileMethod = CurrentSetting.DetermineFileMethod(fil.FullName);

							if (((this.method > 0) && (this.method == fileMethod))
								|| (this.ebType > 0) && (this.ebType == fileMethod))
							{
								arrlst.Add(fil.Name);
							}
						}
					}
				}
			}
			else
			{
				return null;
			}
			return ((string[])arrlst.ToArray(typeof(string)));
		}
		private void SetComboFromMenu()
		{
			cbxPreset.Items.Clear();
			cbxPreset.SelectedIndex = -1;
			int i = 0;
			// i counts visible items only, so it is the combo position of the checked item, not
			// its menu index.
			foreach (MenuItem mnu in mnuPreset.MenuItems)
			{
				if (mnu.Visible)
				{
					cbxPreset.Items.Add(mnu);
					if (mnu.Checked)
					{
						bool mnuEnabled = mnu.Enabled;
						mnu.Enabled = false;
						cbxPreset.SelectedIndex = i;
						mnu.Enabled = mnuEnabled;
					}
					i++;
				}
			}
		}

		/// <summary>
		/// Rebuilds the file presets between Sep1 and Sep2, keeps the check on a preset that still
		/// exists, and refreshes the combo.
		/// </summary>
		protected void SetMenu()
		{
			if (!this.builtinSet)
				SetBuiltinMenu();

			string[] presetFiles = GetPresetsFiles();
			if (presetFiles != null && presetFiles.Length > 0)
			{
				string sel = null;
				// Example: Sep1 at 8 and Sep2 at 11 gives 3, so the loop removes the two items
				// after Sep1, each time at Sep1's index plus one.
				int interval = mnuSep2.Index - mnuSep1.Index;
				if (interval > 1)
				{
					// remove all elements in between
					for (int presetIdx = 1; presetIdx < interval; presetIdx++)
					{
						MenuItem mnu = mnuPreset.MenuItems[mnuSep1.Index+1];
						if (mnu.Checked)
						{
							sel = mnu.Text;
						}
						mnuPreset.MenuItems.RemoveAt(mnu.Index);
					}
				}
				// Each new item is inserted right after Sep1, so the order is reversed: files A
				// then B end up as Sep1, B, A, Sep2.
				foreach (string fileName in presetFiles)
				{
					ComboMenuItem mnu =  new ComboMenuItem(fileName.Substring(0, fileName.IndexOf(".")));
					if (mnu.Text == sel)
					{
						mnu.Checked = true;
					}
					mnu.Click += new EventHandler(this.PresetSettingClick);
					mnuPreset.MenuItems.Add(mnuSep1.Index+1, mnu);
				}
				mnuSep2.Visible = true;
			}
			else
			{
				// With no matching files the second separator is hidden; items between the
				// separators are removed only on the path above.
				mnuSep2.Visible = false;
			}
			SetComboFromMenu();
		}
		#endregion
		#region Component Designer Code
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The combo is disposed here and the field cleared, so it must not be used after
				// disposal.
				if( cbxPreset != null && !cbxPreset.IsDisposed)
				{
					cbxPreset.Dispose();
				}
				cbxPreset = null;
			}
			base.Dispose( disposing );
		}
		
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PresetControl));
			this.lblPreset = new System.Windows.Forms.Label();
			this.mnuPreset = new System.Windows.Forms.ContextMenu();
			this.mnuItmDefault = new ZaltaNix.PresetControl.ComboMenuItem();
			this.mnuItmPrevious = new ZaltaNix.PresetControl.ComboMenuItem();
			this.mnuItmCustom = new ZaltaNix.PresetControl.ComboMenuItem();
			this.mnuSep1 = new ZaltaNix.PresetControl.ComboMenuItem();
			this.mnuSep2 = new ZaltaNix.PresetControl.ComboMenuItem();
			this.mnuItmLoadSettings = new ZaltaNix.PresetControl.ComboMenuItem();
			this.mnuItmSaveSettings = new ZaltaNix.PresetControl.ComboMenuItem();
			this.mnuSep4 = new ZaltaNix.PresetControl.ComboMenuItem();
			this.mnuItmExportSettings = new ZaltaNix.PresetControl.ComboMenuItem();
			this.cbxPreset = new ZaltaNix.KComboBox();
			this.openXmpDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveXmpDialog = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();
			// 
			// lblPreset
			// 
			this.lblPreset.AccessibleDescription = resources.GetString("lblPreset.AccessibleDescription");
			this.lblPreset.AccessibleName = resources.GetString("lblPreset.AccessibleName");
			this.lblPreset.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lblPreset.Anchor")));
			this.lblPreset.AutoSize = ((bool)(resources.GetObject("lblPreset.AutoSize")));
			this.lblPreset.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lblPreset.Dock")));
			this.lblPreset.Enabled = ((bool)(resources.GetObject("lblPreset.Enabled")));
			this.lblPreset.Font = ((System.Drawing.Font)(resources.GetObject("lblPreset.Font")));
			this.lblPreset.Image = ((System.Drawing.Image)(resources.GetObject("lblPreset.Image")));
			this.lblPreset.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblPreset.ImageAlign")));
			this.lblPreset.ImageIndex = ((int)(resources.GetObject("lblPreset.ImageIndex")));
			this.lblPreset.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lblPreset.ImeMode")));
			this.lblPreset.Location = ((System.Drawing.Point)(resources.GetObject("lblPreset.Location")));
			this.lblPreset.Name = "lblPreset";
			this.lblPreset.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblPreset.RightToLeft")));
			this.lblPreset.Size = ((System.Drawing.Size)(resources.GetObject("lblPreset.Size")));
			this.lblPreset.TabIndex = ((int)(resources.GetObject("lblPreset.TabIndex")));
			this.lblPreset.Text = resources.GetString("lblPreset.Text");
			this.lblPreset.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblPreset.TextAlign")));
			this.lblPreset.Visible = ((bool)(resources.GetObject("lblPreset.Visible")));
			// 
			// mnuPreset
			// 
			this.mnuPreset.MenuItems.AddRange(
				new System.Windows.Forms.MenuItem[] {
					this.mnuItmDefault,
					this.mnuItmPrevious,
					this.mnuItmCustom,
					this.mnuSep1,
					this.mnuSep2,
					this.mnuItmLoadSettings,
					this.mnuItmSaveSettings,
					this.mnuSep4,
					this.mnuItmExportSettings
				}
			);
			this.mnuPreset.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mnuPreset.RightToLeft")));
			// 
			// mnuItmDefault
			// 
			this.mnuItmDefault.Checked = true;
			this.mnuItmDefault.Enabled = ((bool)(resources.GetObject("mnuItmDefault.Enabled")));
			this.mnuItmDefault.Index = 0;
			this.mnuItmDefault.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuItmDefault.Shortcut")));
			this.mnuItmDefault.ShowShortcut = ((bool)(resources.GetObject("mnuItmDefault.ShowShortcut")));
			this.mnuItmDefault.Text = resources.GetString("mnuItmDefault.Text");
			this.mnuItmDefault.Visible = ((bool)(resources.GetObject("mnuItmDefault.Visible")));
			this.mnuItmDefault.Click += new System.EventHandler(this.MenuItemDefaultSettingsClick);
			// 
			// mnuItmPrevious
			// 
			this.mnuItmPrevious.Enabled = ((bool)(resources.GetObject("mnuItmPrevious.Enabled")));
			this.mnuItmPrevious.Index = 1;
			this.mnuItmPrevious.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuItmPrevious.Shortcut")));
			this.mnuItmPrevious.ShowShortcut = ((bool)(resources.GetObject("mnuItmPrevious.ShowShortcut")));
			this.mnuItmPrevious.Text = resources.GetString("mnuItmPrevious.Text");
			this.mnuItmPrevious.Visible = ((bool)(resources.GetObject("mnuItmPrevious.Visible")));
			this.mnuItmPrevious.Click += new System.EventHandler(this.MenuItemPreviousSettingsClick);
			// 
			// mnuItmCustom
			// 
			this.mnuItmCustom.Enabled = ((bool)(resources.GetObject("mnuItmCustom.Enabled")));
			this.mnuItmCustom.Index = 2;
			this.mnuItmCustom.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuItmCustom.Shortcut")));
			this.mnuItmCustom.ShowShortcut = ((bool)(resources.GetObject("mnuItmCustom.ShowShortcut")));
			this.mnuItmCustom.Text = resources.GetString("mnuItmCustom.Text");
			this.mnuItmCustom.Visible = ((bool)(resources.GetObject("mnuItmCustom.Visible")));
			// 
			// mnuSep1
			// 
			this.mnuSep1.Enabled = ((bool)(resources.GetObject("mnuSep1.Enabled")));
			this.mnuSep1.Index = 3;
			this.mnuSep1.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuSep1.Shortcut")));
			this.mnuSep1.ShowShortcut = ((bool)(resources.GetObject("mnuSep1.ShowShortcut")));
			this.mnuSep1.Text = resources.GetString("mnuSep1.Text");
			this.mnuSep1.Visible = ((bool)(resources.GetObject("mnuSep1.Visible")));
			// 
			// mnuSep2
			// 
			this.mnuSep2.Enabled = ((bool)(resources.GetObject("mnuSep2.Enabled")));
			this.mnuSep2.Index = 4;
			this.mnuSep2.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuSep2.Shortcut")));
			this.mnuSep2.ShowShortcut = ((bool)(resources.GetObject("mnuSep2.ShowShortcut")));
			this.mnuSep2.Text = resources.GetString("mnuSep2.Text");
			this.mnuSep2.Visible = ((bool)(resources.GetObject("mnuSep2.Visible")));

			// 
			// mnuItmLoadSettings
			// 
			this.mnuItmLoadSettings.Enabled = ((bool)(resources.GetObject("mnuItmLoadSettings.Enabled")));
			this.mnuItmLoadSettings.Index = 5;
			this.mnuItmLoadSettings.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuItmLoadSettings.Shortcut")));
			this.mnuItmLoadSettings.ShowShortcut = ((bool)(resources.GetObject("mnuItmLoadSettings.ShowShortcut")));
			this.mnuItmLoadSettings.Text = resources.GetString("mnuItmLoadSettings.Text");
			this.mnuItmLoadSettings.Visible = ((bool)(resources.GetObject("mnuItmLoadSettings.Visible")));
			this.mnuItmLoadSettings.Click += new System.EventHandler(this.MenuItemLoadSettingsClick);
			// 
			// mnuItmSaveSettings
			// 
			this.mnuItmSaveSettings.Enabled = ((bool)(resources.GetObject("mnuItmSaveSettings.Enabled")));
			this.mnuItmSaveSettings.Index = 6;
			this.mnuItmSaveSettings.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuItmSaveSettings.Shortcut")));
			this.mnuItmSaveSettings.ShowShortcut = ((bool)(resources.GetObject("mnuItmSaveSettings.ShowShortcut")));
			this.mnuItmSaveSettings.Text = resources.GetString("mnuItmSaveSettings.Text");
			this.mnuItmSaveSettings.Visible = ((bool)(resources.GetObject("mnuItmSaveSettings.Visible")));
			this.mnuItmSaveSettings.Click += new System.EventHandler(this.MenuItemSaveSettingsClick);
			// 
			// mnuSep4
			// 
			this.mnuSep4.Enabled = ((bool)(resources.GetObject("mnuSep4.Enabled")));
			this.mnuSep4.Index = 7;
			this.mnuSep4.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuSep4.Shortcut")));
			this.mnuSep4.ShowShortcut = ((bool)(resources.GetObject("mnuSep4.ShowShortcut")));
			this.mnuSep4.Text = resources.GetString("mnuSep4.Text");
			this.mnuSep4.Visible = ((bool)(resources.GetObject("mnuSep4.Visible")));
			// 
			// mnuItmExportSettings
			// 
			this.mnuItmExportSettings.Enabled = ((bool)(resources.GetObject("mnuItmExportSettings.Enabled")));
			this.mnuItmExportSettings.Index = 8;
			this.mnuItmExportSettings.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuItmExportSettings.Shortcut")));
			this.mnuItmExportSettings.ShowShortcut = ((bool)(resources.GetObject("mnuItmExportSettings.ShowShortcut")));
			this.mnuItmExportSettings.Text = resources.GetString("mnuItmExportSettings.Text");
			this.mnuItmExportSettings.Visible = ((bool)(resources.GetObject("mnuItmExportSettings.Visible")));
			this.mnuItmExportSettings.Click += new System.EventHandler(this.MenuItemExportSettingsClick);
			// 
			// cbxPreset
			// 
			this.cbxPreset.AccessibleDescription = resources.GetString("cbxPreset.AccessibleDescription");
			this.cbxPreset.AccessibleName = resources.GetString("cbxPreset.AccessibleName");
			this.cbxPreset.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cbxPreset.Anchor")));
			this.cbxPreset.BackColor = System.Drawing.Color.Transparent;
			this.cbxPreset.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cbxPreset.BackgroundImage")));
			this.cbxPreset.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cbxPreset.Dock")));
			this.cbxPreset.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cbxPreset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxPreset.Enabled = ((bool)(resources.GetObject("cbxPreset.Enabled")));
			this.cbxPreset.Font = ((System.Drawing.Font)(resources.GetObject("cbxPreset.Font")));
			this.cbxPreset.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cbxPreset.ImeMode")));
			this.cbxPreset.IntegralHeight = ((bool)(resources.GetObject("cbxPreset.IntegralHeight")));
			this.cbxPreset.ItemHeight = ((int)(resources.GetObject("cbxPreset.ItemHeight")));
			this.cbxPreset.Items.AddRange(new object[] {
													   resources.GetString("cbxPreset.Items"),
													   resources.GetString("cbxPreset.Items1"),
													   resources.GetString("cbxPreset.Items2"),
													   resources.GetString("cbxPreset.Items3"),
													   resources.GetString("cbxPreset.Items4"),
													   resources.GetString("cbxPreset.Items5")});
			this.cbxPreset.Location = ((System.Drawing.Point)(resources.GetObject("cbxPreset.Location")));
			this.cbxPreset.MaxDropDownItems = ((int)(resources.GetObject("cbxPreset.MaxDropDownItems")));
			this.cbxPreset.MaxLength = ((int)(resources.GetObject("cbxPreset.MaxLength")));
			this.cbxPreset.Name = "cbxPreset";
			this.cbxPreset.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cbxPreset.RightToLeft")));
			this.cbxPreset.Size = ((System.Drawing.Size)(resources.GetObject("cbxPreset.Size")));
			this.cbxPreset.TabIndex = ((int)(resources.GetObject("cbxPreset.TabIndex")));
			this.cbxPreset.Text = resources.GetString("cbxPreset.Text");
			this.cbxPreset.Visible = ((bool)(resources.GetObject("cbxPreset.Visible")));
			// 
			// openXmpDialog
			// 
			this.openXmpDialog.DefaultExt = "xmp";
			this.openXmpDialog.Filter = resources.GetString("openXmpDialog.Filter");
			this.openXmpDialog.Title = resources.GetString("openXmpDialog.Title");
			// 
			// saveXmpDialog
			// 
			this.saveXmpDialog.DefaultExt = "xmp";
			this.saveXmpDialog.Filter = resources.GetString("saveXmpDialog.Filter");
			this.saveXmpDialog.Title = resources.GetString("saveXmpDialog.Title");
			// 
			// PresetControl
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.cbxPreset);
			this.Controls.Add(this.lblPreset);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "PresetControl";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
		#region Events

		/// <summary>
		/// The menu is rebuilt before it is shown, so it lists the files present right now.
		/// </summary>
		private void MenuButtonClick(object sender, System.EventArgs e)
		{
			SetMenu();
			mnuPreset.Show(this.Parent, lblPreset.Location);
		}

		#region Undo & Redo
		// undo and redo management
		public bool CanUndo
		{
			get
			{
				return this.settings.CanUndo;
			}
		}
		public bool CanRedo
		{
			get
			{
				return this.settings.CanRedo;
			}
		}
		/// <summary>
		/// Raises the change event only when an undo step exists; Redo below works the same way.
		/// </summary>
		public void Undo()
		{
			if (CanUndo)
			{
				this.settings.Undo();
				FireSettingsChangedEvent();
			}
		}
		public void Redo()
		{
			if (CanRedo)
			{
				this.settings.Redo();
				FireSettingsChangedEvent();
			}
		}
		#endregion
		#region Settings load and save #1
		/// <summary>
		/// False when the settings could not be loaded, which the user has been told.
		/// </summary>
		private bool LoadXmpSettings(string xmpFileName)
		{
			try
			{
				settings.LoadSettings(xmpFileName);
				return true;
			}
			catch (Quarevel.Misc.Exceptions.XmpSettingsException xmpEx)
			{
				MessageBox.Show(xmpEx.Message);
				return false;
			}
		}
		private void SaveXmpSettings(string xmpFileName)
		{
			// Any failure is only reported in a message box, so the caller cannot tell whether the
			// file was written.
			try
			{
				settings.CurrentSetting.SaveXmpParams(xmpFileName);
			}
			catch (Exception exc)
			{
				MessageBox.Show(string.Format(
						"The following error occured while saving settings file:\n{0}", exc.Message));
			}
		}
		private int method;
		private int ebType;
		/// <summary>
		/// A null settings argument is replaced by the defaults for the method; the list is new
		/// each time, so earlier undo history is dropped.
		/// </summary>
		private void CreateSettings(int method, XmpSettings settings)
		{
			if (settings == null)
			{
				settings = XmpSettings.GetXmpSettings(method);
			}
			this.settings = new XmpSettingsList(settings);
			this.settings.SettingsChanged += new Quarevel.Misc.QuarevelEvents.SettingsChangedHandler(
					this.SettingsSettingsChanged);
		}
		public Quarevel.Misc.EToneMappingMethod Method
		{
			// Changing the method rebuilds the settings list with defaults; setting the same value
			// keeps the current list and its history.
			set
			{
				int newMethod = (int)value;
				if (newMethod != method)
				{
					method = newMethod;
					CreateSettings(method, null);
				}
			}
			get
			{
				return (Quarevel.Misc.EToneMappingMethod)(method);
			}
		}

		public Quarevel.Misc.EBlendingType BlendingType
		{
			// Same as Method but keyed on the blending type, which also feeds the file filter in
			// GetPresetsFiles.
			set
			{
				int newBlendingType = (int)value;
				if (newBlendingType != ebType)
				{
					ebType = newBlendingType;
					CreateSettings(ebType, null);
				}
			}
			get
			{
				return (Quarevel.Misc.EBlendingType)this.ebType;
			}
		}
		public AldeFen.Processing.Settings.XmpSettings CurrentSetting
		{
			get
			{
				return this.settings.CurrentSetting;
			}
		}
		#endregion
		# region Settings load and save #2

		private bool builtinSet = false;
		private string[] DetailsEnhancerBuiltinPresetFiles = {
								"Natural.xmp",
								"SmoothSkies.xmp",
								"Painterly.xmp",
								"Grunge.xmp"};

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// SetMenu runs before CheckOnly so the combo already holds the items whose selection
			// CheckOnly updates.
			if (!this.InDesignMode)
			{
				SetMenu();
				// Previous is chosen only when the setting has sticky values, marks them as
				// default, and the registry enables previous settings; otherwise Default.
				CheckOnly(((this.CurrentSetting.HasSticky && this.CurrentSetting.DefaultSticky) && RegistryAccess.UsePreviousSettings)
							? this.mnuItmPrevious : this.mnuItmDefault);
				SetToolTips();
			}
		}
		private void PresetDropDown(object sender, System.EventArgs e)
		{
			// redo the menu
			SetMenu();
			mnuPreset.Show(this.lblPreset, this.cbxPreset.Location);
		}
		private void SettingsSettingsChanged(bool manual)
		{
			// do nothing
		}
		#endregion
		#region Private methods
		private void PresetClick(object sender, System.EventArgs e)
		{
			mnuPreset.Show(this.cbxPreset, this.cbxPreset.Location);
		}

		private string[] GetPresetMenuFileNames()
		{
			int beginIdx = mnuSep2.Index;
			int endIdx = mnuSep1.Index;
			ArrayList arrlst = new ArrayList();
			foreach (MenuItem mnu in mnuPreset.MenuItems)
			{
				arrlst.Add(mnu.Text);
			}
			return (string[])arrlst.ToArray(typeof(string));
		}
		private void CheckFileMenuItem(string fileName)
		{
			// Files outside the settings folder leave the checks unchanged.
			if (fileName.StartsWith(RegistryAccess.XmpSettingsPath))
			{
				bool fileNameIsPreset = false;
				// Strips the folder and everything from the first '.', so the folder path followed
				// by "Soft.xmp" is matched against a menu item captioned "Soft"; with no match the
				// Custom entry is checked.
				fileName = fileName.Substring(RegistryAccess.XmpSettingsPath.Length);
				fileName = fileName.Substring(0,fileName.IndexOf("."));
				foreach (MenuItem mnu in mnuPreset.MenuItems)
				{
					if (mnu.Text == fileName)
					{
						CheckOnly(mnu);
						fileNameIsPreset = true;
						break;
					}	
				}
				if (!fileNameIsPreset)
				{
					CheckOnly(mnuItmCustom);
				}
			}
		}

		#endregion
		#region Menu clicks
		private void MenuItemLoadSettingsClick(object sender, System.EventArgs e) {
			// let user open an xmp file to load settings
			if (this.openXmpDialog.ShowDialog() == DialogResult.OK)
			{
				string fileName = openXmpDialog.FileName;
				if (!LoadXmpSettings(fileName))
					return;
				// Runs only after a successful load, so a failed file leaves the previous check
				// and settings event untouched.
				CheckFileMenuItem(fileName);
				FireSettingsChangedEvent();
			}
		}
		private void MenuItemSaveSettingsClick(object sender, System.EventArgs e)
		{
			// save the current settings to a file
			MiscUtils.TraceMsg("In Save settings");
			MiscUtils.TraceMsg("In Save settings", CurrentSetting.GetDebugDump());
			if (this.saveXmpDialog.ShowDialog() == DialogResult.OK)
			{
				MiscUtils.TraceMsg("Settings file choosen is {0}, proceeding with saving...", this.saveXmpDialog.FileName);
				SaveXmpSettings(this.saveXmpDialog.FileName);
				MiscUtils.TraceMsg("Done SaveXmpSettings, dump is:\n{0}", CurrentSetting.GetDebugDump());
				// Rescans first so a newly saved file already has a menu item when
				// CheckFileMenuItem looks for it.
				SetMenu();
				CheckFileMenuItem(this.saveXmpDialog.FileName);
			}
			else
			{
				MiscUtils.TraceMsg("Save settings dialog aborted");
			}
		}
		
		private void MenuItemDefaultSettingsClick(object sender, System.EventArgs e)
		{
			try
			{
				// On failure the check and the event are skipped and only a message is shown; the
				// Previous handler below works the same way.
				settings.SetDefault();
				CheckOnly(mnuItmDefault);
				FireSettingsChangedEvent();
			}
			catch (Quarevel.Misc.Exceptions.XmpSettingsException xmpEx)
			{
				MessageBox.Show(xmpEx.Message);
			}
		}
		private void MenuItemPreviousSettingsClick(object sender, System.EventArgs e)
		{
			try
			{
				// load the settings that were used on an image the last time the user run the app
				settings.SetSticky();
				CheckOnly(mnuItmPrevious);
				FireSettingsChangedEvent();
			}
			catch (Quarevel.Misc.Exceptions.XmpSettingsException xmpEx)
			{
				MessageBox.Show(xmpEx.Message);
			}
		}
		private void MenuItemExportSettingsClick(object sender, System.EventArgs e)
		{
		}
		private void UnCheckAllMenuItems()
		{
			foreach (MenuItem mnu in mnuPreset.MenuItems)
			{
				mnu.Checked = false;
			}
		}
		/// <summary>
		/// Leaves exactly one checked item, which SelectedItemText and the combo selection both
		/// rely on.
		/// </summary>
		private void CheckOnly(MenuItem item)
		{
			UnCheckAllMenuItems();
			item.Checked = true;
			this.cbxPreset.UpdateSelectedMenuIndex();
		}
		#endregion
		#region Preset item clicks
		private void PresetSettingClick(object sender, System.EventArgs e)
		{
			ComboMenuItem mnu = (ComboMenuItem)sender;
			// Example: the built-in "Natural" item loads "Natural" plus a '.' and the default
			// extension from the built-in folder; user presets load from the settings folder.
			string xmpFileName = string.Format(@"{0}{1}.{2}",
				mnu.IsBuiltin ? RegistryAccess.BuiltinSettingsPath : RegistryAccess.XmpSettingsPath,
				mnu.FileName,
				Quarevel.Misc.QuarevelConstants.XmpDefaultExtension);
			// A preset that fails to load leaves the checked item, and the combo goes back to it.
			if (!LoadXmpSettings(xmpFileName))
			{
				this.cbxPreset.UpdateSelectedMenuIndex();
				return;
			}
			CheckOnly(mnu);
			FireSettingsChangedEvent();
		}
		#endregion
		#region Tool tips
		private void SetToolTips()
		{
			ToolTip tt = new ToolTip();
		}
		#endregion
	}
	#endregion
}
