/*
 * Lets the user pick an external program for exported files. A check box turns the choice on, and
 * a drop-down list holds program entries followed by NumberOfNonProgItems fixed designer items,
 * the last of which opens a file dialog. On load, the list comes from a saved
 * "file*name|file*name" string, or from a scan of the program files folders when no string is
 * saved. The chosen index and the check box state are kept through RegistryAccess. Programs are
 * inserted before the fixed items, so indices below NumberOfProg are programs.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using Quarevel.Misc;
using Quarevel.Utils;

namespace ZaltaNix
{
	/// <summary>
	/// Summary description for ExportControl.
	/// </summary>
	public class ExportControl : UserControl
	{
		#region Private Consts
		/// <summary>
		/// Splits saved entries from each other, while the pair separator splits one entry into
		/// file name and display name, e.g. "a.exe*A|b.exe*B".
		/// </summary>
		private const string ProgramListSeparator	= "|";
		private const string ProgramPairSeparator = "*";
		/// <summary>
		/// Count of fixed items the designer adds after the programs, which NumberOfProg subtracts
		/// from the item count.
		/// </summary>
		private const int NumberOfNonProgItems = 2;
		private const string ParenAppPath = "Adobe";
		private const string KeywordAdobe = "adobe";
		private const string KeywordPhotoshop = "photoshop";
		private const string KeywordPhotoshopElements = "elements";
		private const string KeywordLightroom = "lightroom";
		#endregion

		#region Private Consts (Public)
        /// <summary>
        /// Stored in place of a file name to mark the default-viewer entry, both in the saved list
        /// and as ExportProgram's result for plain-text entries.
        /// </summary>
        public const string DefaultViewerKey        = "DefaultViewer";
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets the selected ExportProgram from ComboBox items.
		/// </summary>
		public string ExportProgram
		{
			get
			{
				// Indices at or above NumberOfProg are the fixed items, and -1 means no selection;
				// both give null.
				if(this.cbxPrograms.SelectedIndex >= 0 && this.cbxPrograms.SelectedIndex < NumberOfProg)
				{
					ApplicationItem appItem = this.cbxPrograms.Items[this.cbxPrograms.SelectedIndex] as ApplicationItem;
					if (appItem != null)
						return appItem.FileName;
					else
						return DefaultViewerKey;
				}
				return null;
			}
		}

		private int NumberOfProg
		{
			// Example: with three programs plus the two fixed items, Count is 5 and this gives 3,
			// which is also the index of the first fixed item.
			get { return this.cbxPrograms.Items.Count - NumberOfNonProgItems;}
		}
		#endregion

		#region Private Fields
		private System.Windows.Forms.CheckBox chkOpenWith;
		private System.Windows.Forms.ComboBox cbxPrograms;
		private System.Windows.Forms.OpenFileDialog dlgOpenFile;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		/// 
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// These arrays are parallel: one index pairs a folder wildcard, an executable wildcard and
		/// a name keyword for one program family, so their order and lengths must stay in step.
		/// </summary>
		private readonly string[] knownProgramsPaths = {"*Photoshop*Element*", "*Photoshop*Lightroom*", "*Photoshop*CS*"};
		private readonly string[] knownPrograms = {"photoshop elements *.exe","*lightroom*.exe","photoshop*.exe"};
		private readonly string[] knownKeywords = {"elements", "lightroom", "photoshop"};

		#endregion

		#region Constructor and OnLoad Stuff
		public ExportControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			string exePathsByType = RegistryAccess.ExportProgramsListString;

			ApplicationItem[] progItems = null;

			if(MiscUtils.StringIsSet(exePathsByType))
			{
				// Each entry is "file*name"; a DefaultViewerKey file name marks the default
				// viewer, which is added back below as plain text.
				string[] pathsByType = exePathsByType.Split(ProgramListSeparator.ToCharArray());
				progItems = new ApplicationItem[pathsByType.Length];
				for(int i=0; i < pathsByType.Length; i++)
				{
					string[] pathsAndType = pathsByType[i].Split(ProgramPairSeparator.ToCharArray());
					progItems[i] = new ApplicationItem(pathsAndType[0], pathsAndType[1]);
				}
			}
			else
				progItems = GetKnownApplications();

			// A null result (parent folder absent) and an empty scan both fall through to a single
			// default entry.
			if(progItems != null && progItems.Length > 0)
			{
				foreach(ApplicationItem item in progItems)
				{
					if (item.FileName != DefaultViewerKey)
						AddProgramItemToMenu(item);
					else
						AddProgramItemToMenu(item.ApplicationName);
				}
			}
			else
			{
				// CREATE DEFAULT LIST
				AddProgramItemToMenu(LocalText.TextExportDefaultProgram);
				RegistryAccess.ExportProgramsIndex = 0;
			}

			// A saved index beyond the programs falls back to the first entry.
			if(RegistryAccess.ExportProgramsIndex < NumberOfProg)
				this.cbxPrograms.SelectedIndex = RegistryAccess.ExportProgramsIndex;
			else
				this.cbxPrograms.SelectedIndex = 0;

			SaveProgramsList();
			this.chkOpenWith.Checked = RegistryAccess.ExportEnabled;
			SetEnability();

			// Attach this after everything is set up.
			this.cbxPrograms.SelectedIndexChanged += new EventHandler(ListSelectedIndexChanged);
			this.chkOpenWith.CheckedChanged += new EventHandler(OpenWithCheckedChanged);
		}
#endregion

		#region Listbox Managment Methods
		private void AddProgramItemToMenu(object item, bool select)
		{
			// Inserting at NumberOfProg places the item just before the fixed items; afterwards
			// NumberOfProg has grown by one, so NumberOfProg - 1 is the new item. Example: with
			// only the two fixed items, the item goes to index 0, Count becomes 3 and index 0 is
			// selected.
			this.cbxPrograms.Items.Insert(NumberOfProg, item);
			this.cbxPrograms.SelectedIndex = NumberOfProg - 1;
		}

		private void AddProgramItemToMenu(object item)
		{
			AddProgramItemToMenu(item, false);
		}

		private string GetApplicationVersion(string fileName)
		{
			// Walks back over trailing digits and dots and returns that run, e.g. "App 7.0" gives
			// "7.0" and "App" gives an empty string.
			int i = fileName.Length - 1;
			while(i >= 0 && ((fileName[i] >= '0' && fileName[i] <= '9') || fileName[i] == '.')) --i;
			return fileName.Substring(i+1);
		}

		private ApplicationItem[] GetKnownApplications()
		{
			return GetKnownApplicationsFromDisk();
		}

		private ApplicationItem[] GetKnownApplicationsFromRegistry()
		{
			int count = 0;
			ArrayList[] appLists = new ArrayList[knownPrograms.Length];
			ApplicationItem[] apps = RegistryAccess.GetInstalledApplications();
			foreach(ApplicationItem application in apps)
			{
				if(application.ApplicationName != null)
				{
					string name = application.ApplicationName.ToLower();	
					if(name.IndexOf(KeywordAdobe) >= 0)
					{
						// Keywords are tried in array order and the loop breaks on the first
						// match, so a name containing several keywords counts only for the
						// earliest.
						for(int i = 0; i < knownKeywords.Length; i++)
						{
							if(name.IndexOf(knownKeywords[i]) >= 0 && application.FileName != null && application.FileName.Length >= 4)
							{
								string path = application.FileName;
								// FileName is read as a folder here and, when an executable
								// matches the family pattern, replaced by that file's full path.
								DirectoryInfo appDir = new DirectoryInfo(path);
								FileInfo[] files = appDir.GetFiles(knownPrograms[i]);
								if(files != null && files.Length > 0)
									application.FileName = files[0].FullName;

								bool newitem = true;
								if(appLists[i] == null)
									appLists[i] = new ArrayList();
								else
								{
									foreach(ApplicationItem item in appLists[i])
									{
										// An entry is a duplicate when the folder of an already
										// kept file, plus a trailing backslash, equals the folder
										// path this application reported.
										string itempath = Path.GetDirectoryName(item.FileName) + "\\";
										if(Object.Equals(itempath, path))
										{
											newitem = false;
											break;
										}
									}
								}

								if(newitem == false)
									break;
								else
								{
									appLists[i].Add(application);
									++count;
								}
								break;
							}
						}
					}
				}
			}

			ApplicationItem[] appItems = new ApplicationItem[count];
			foreach(ArrayList appList in appLists)
			{
				if(appList != null)
				{
					foreach(object obj in appList)
					{
						ApplicationItem appItem = obj as ApplicationItem;
						// The count runs down, so the array fills from its end: with three kept
						// items, the first found lands at index 2 and the last at 0.
						appItems[--count] = appItem;
					}
				}
			}

			return appItems;
		}

		private ApplicationItem[] GetKnownApplicationsFromDisk(string exePath)
		{
			// Returns null, not an empty array, when the parent folder is missing.
			string dirPath = Path.Combine(exePath, ParenAppPath);
			// IF ADOBE PARENT FOLDER DOESN'T EXIST RETURN NULL
			if(Directory.Exists(dirPath) == false)
				return null;

			ArrayList appList = new ArrayList();
			for(int i = 0; i < knownProgramsPaths.Length; i++)
			{
				string subPath = knownProgramsPaths[i];
				string pattern = knownPrograms[i];
				// RETRIEVE ALL FOLDERS MATCHING KEY STRING
				string[] progDirs = Directory.GetDirectories(dirPath, subPath);
				if(progDirs != null && progDirs.Length > 0)
				{
					foreach(string progDir in progDirs)
					{
						// THEN FETCH EXE FILENAME PATTERN THAT MATCHES THIS PROG TYPE
						DirectoryInfo info = new DirectoryInfo(progDir);
						// Only the first matching executable in each folder is taken, and the
						// folder's name becomes the display name.
						FileInfo[] files = info.GetFiles(pattern);
						// IF RETURNED LIST IS VALID
						if(files != null && files.Length > 0)
						{
							bool newitem = true;
							string file = files[0].FullName;
							// CHECK FILE LIST FOR ITEMS
							foreach(ApplicationItem item in appList)
							{
								if(item.FileName == file)
								{
									newitem = false;
									break;
								}
							}
							// ADD ITEM IF NEW
							if(newitem)
								appList.Add(new ApplicationItem(file, Path.GetFileName(progDir)));
						}
					}
				}
			}
			return (ApplicationItem[])appList.ToArray(typeof(ApplicationItem));
		}

		private ApplicationItem[] GetKnownApplicationsFromDisk()
		{
			ApplicationItem[] apps = null;
			// WE'RE TRYING TO GET 64-BIT FILES IF AVAILABLE
			if(RegistryAccess.IsMachine64Bits)
			{
				// On a 64-bit machine the 64-bit program files folder is scanned first; the
				// regular folder is scanned only when that gives null or nothing.
				apps = GetKnownApplicationsFromDisk(RegistryAccess.ProgramFilesPathFor64Bits);
				if(apps != null && apps.Length > 0)
					return apps;
			}
			apps = GetKnownApplicationsFromDisk(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
			return apps;
		}

		private void SaveProgramsList()
		{
			if(this.cbxPrograms.Items.Count > 0)
			{
				// Only program entries are saved, in display order, so saved positions line up
				// with ExportProgramsIndex.
				string[] exeTypes = new string[NumberOfProg];
				for(int i=0; i < NumberOfProg; i++)
				{
					ApplicationItem appItem = this.cbxPrograms.Items[i] as ApplicationItem;
					if (appItem != null)
					{
						exeTypes[i] = appItem.FileName + ProgramPairSeparator + appItem.ApplicationName;
					}
					else if(i == 0)
					{
						// A plain-text entry at index 0 is saved as the sentinel key with a fixed
						// name, which OnLoad turns back into a plain-text item.
						exeTypes[i] = DefaultViewerKey + ProgramPairSeparator + "Default Viewer";
					}
				}
				RegistryAccess.ExportProgramsListString = string.Join(ProgramListSeparator, exeTypes);
			}
		}
		#endregion

		#region Adding a Program
		private void AddProgram()
		{
			dlgOpenFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			dlgOpenFile.Filter = "Programs Files (*.exe)|*.exe";
			if(dlgOpenFile.ShowDialog() == DialogResult.OK)
			{
				// The display name is the name of the folder holding the executable, e.g. a file
				// inside a folder named Viewer shows as Viewer.
				ApplicationItem item = new ApplicationItem(dlgOpenFile.FileName, Path.GetFileName(Path.GetDirectoryName(dlgOpenFile.FileName)));
				// Selecting the new item raises the selection event again, which stores its index.
				AddProgramItemToMenu(item, true);
				SaveProgramsList();
			}
		}
		#endregion

		#region Component Framework Stuff
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ExportControl));
            this.chkOpenWith = new System.Windows.Forms.CheckBox();
            this.cbxPrograms = new System.Windows.Forms.ComboBox();
            this.dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // chkOpenWith
            // 
            this.chkOpenWith.AccessibleDescription = resources.GetString("chkOpenWith.AccessibleDescription");
            this.chkOpenWith.AccessibleName = resources.GetString("chkOpenWith.AccessibleName");
            this.chkOpenWith.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("chkOpenWith.Anchor")));
            this.chkOpenWith.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("chkOpenWith.Appearance")));
            this.chkOpenWith.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("chkOpenWith.BackgroundImage")));
            this.chkOpenWith.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkOpenWith.CheckAlign")));
            this.chkOpenWith.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("chkOpenWith.Dock")));
            this.chkOpenWith.Enabled = ((bool)(resources.GetObject("chkOpenWith.Enabled")));
            this.chkOpenWith.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("chkOpenWith.FlatStyle")));
            this.chkOpenWith.Font = ((System.Drawing.Font)(resources.GetObject("chkOpenWith.Font")));
            this.chkOpenWith.Image = ((System.Drawing.Image)(resources.GetObject("chkOpenWith.Image")));
            this.chkOpenWith.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkOpenWith.ImageAlign")));
            this.chkOpenWith.ImageIndex = ((int)(resources.GetObject("chkOpenWith.ImageIndex")));
            this.chkOpenWith.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("chkOpenWith.ImeMode")));
            this.chkOpenWith.Location = ((System.Drawing.Point)(resources.GetObject("chkOpenWith.Location")));
            this.chkOpenWith.Name = "chkOpenWith";
            this.chkOpenWith.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("chkOpenWith.RightToLeft")));
            this.chkOpenWith.Size = ((System.Drawing.Size)(resources.GetObject("chkOpenWith.Size")));
            this.chkOpenWith.TabIndex = ((int)(resources.GetObject("chkOpenWith.TabIndex")));
            this.chkOpenWith.Text = resources.GetString("chkOpenWith.Text");
            this.chkOpenWith.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkOpenWith.TextAlign")));
            this.chkOpenWith.Visible = ((bool)(resources.GetObject("chkOpenWith.Visible")));
            // 
            // cbxPrograms
            // 
            this.cbxPrograms.AccessibleDescription = resources.GetString("cbxPrograms.AccessibleDescription");
            this.cbxPrograms.AccessibleName = resources.GetString("cbxPrograms.AccessibleName");
            this.cbxPrograms.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cbxPrograms.Anchor")));
            this.cbxPrograms.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cbxPrograms.BackgroundImage")));
            this.cbxPrograms.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cbxPrograms.Dock")));
            this.cbxPrograms.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxPrograms.Enabled = ((bool)(resources.GetObject("cbxPrograms.Enabled")));
            this.cbxPrograms.Font = ((System.Drawing.Font)(resources.GetObject("cbxPrograms.Font")));
            this.cbxPrograms.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cbxPrograms.ImeMode")));
            this.cbxPrograms.IntegralHeight = ((bool)(resources.GetObject("cbxPrograms.IntegralHeight")));
            this.cbxPrograms.ItemHeight = ((int)(resources.GetObject("cbxPrograms.ItemHeight")));
            this.cbxPrograms.Items.AddRange(new object[] {
            resources.GetString("cbxPrograms.Items"),
            resources.GetString("cbxPrograms.Items1")});
            this.cbxPrograms.Location = ((System.Drawing.Point)(resources.GetObject("cbxPrograms.Location")));
            this.cbxPrograms.MaxDropDownItems = ((int)(resources.GetObject("cbxPrograms.MaxDropDownItems")));
            this.cbxPrograms.MaxLength = ((int)(resources.GetObject("cbxPrograms.MaxLength")));
            this.cbxPrograms.Name = "cbxPrograms";
            this.cbxPrograms.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cbxPrograms.RightToLeft")));
            this.cbxPrograms.Size = ((System.Drawing.Size)(resources.GetObject("cbxPrograms.Size")));
            this.cbxPrograms.TabIndex = ((int)(resources.GetObject("cbxPrograms.TabIndex")));
            this.cbxPrograms.Text = resources.GetString("cbxPrograms.Text");
            this.cbxPrograms.Visible = ((bool)(resources.GetObject("cbxPrograms.Visible")));
            // 
            // dlgOpenFile
            // 
            this.dlgOpenFile.Filter = resources.GetString("dlgOpenFile.Filter");
            this.dlgOpenFile.Title = resources.GetString("dlgOpenFile.Title");
            // 
            // ExportControl
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.cbxPrograms);
            this.Controls.Add(this.chkOpenWith);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "ExportControl";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.ResumeLayout(false);

        }

		#endregion

		#endregion

		#region Private Methods
		private void SetEnability()
		{
			// The program list is usable only while the check box is checked.
			this.cbxPrograms.Enabled = this.chkOpenWith.Checked;
        }
		#endregion

		#region Event Handling
		private void ListSelectedIndexChanged(object sender, EventArgs e)
		{
			// ADD PROGRAM MENU ITEM SELECTED
			if(this.cbxPrograms.SelectedIndex == NumberOfProg)
			{
				// This assignment raises the handler again, which then stores index 0.
				this.cbxPrograms.SelectedIndex = 0; // SET BACK TO DEFAULT VIEWER
				return;
			}
			// PROGRAM IN LIST SELECTED
			else if(this.cbxPrograms.SelectedIndex < NumberOfProg)
			{
				RegistryAccess.ExportProgramsIndex = this.cbxPrograms.SelectedIndex;
			}
			// ALWAYS REMEMBER TO ADD 1 BEFORE REVISING THIS
			if(this.cbxPrograms.SelectedIndex == this.cbxPrograms.Items.Count - 1)
			{
				// The last item opens the file dialog; a program added there becomes the
				// selection.
				AddProgram();
			}
			this.cbxPrograms.SelectAll();
		}

		private void OpenWithCheckedChanged(object sender, EventArgs e)
		{
			// TOGGLE ENABLED REGISTRY KEY
			RegistryAccess.ExportEnabled = this.chkOpenWith.Checked;
			SetEnability();
		}
		#endregion
	}
}
