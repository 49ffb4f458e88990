using System;
using System.Collections;

using Quarevel.Misc;

namespace AldeFen.Processing.Settings
{
	/// <summary>
	/// The successive settings of a panel, for undo and redo. Each change adds a new entry
	/// after the current one and drops the entries that could be redone.
	/// </summary>
	public class XmpSettingsList
	{
		private ArrayList list = new ArrayList();
		private int current = -1;

		/// <summary>
		/// Raised (manual false) when undo, redo, loading, default or previous settings change
		/// the current setting.
		/// </summary>
		public event QuarevelEvents.SettingsChangedHandler SettingsChanged;

		public XmpSettingsList(XmpSettings settings)
		{
			Add(settings);
		}

		public XmpSettings CurrentSetting
		{
			get { return (XmpSettings)list[current]; }
		}
		public bool CanUndo
		{
			get { return current > 0; }
		}
		public bool CanRedo
		{
			get { return current < list.Count - 1; }
		}

		public void Add(XmpSettings settings)
		{
			list.RemoveRange(current + 1, list.Count - current - 1);
			list.Add(settings);
			current = list.Count - 1;
		}

		public void Undo()
		{
			if (CanUndo)
			{
				current--;
				FireSettingsChanged();
			}
		}
		public void Redo()
		{
			if (CanRedo)
			{
				current++;
				FireSettingsChanged();
			}
		}

		/// <summary>
		/// Adds the settings of the file; throws XmpSettingsException (and adds nothing) for a
		/// missing or invalid file, or a file of another method.
		/// </summary>
		public void LoadSettings(string xmpFileName)
		{
			XmpSettings settings = CurrentSetting.GetCopy();
			settings.LoadXmpParams(xmpFileName);
			AddChanged(settings);
		}
		public void SetDefault()
		{
			XmpSettings settings = CurrentSetting.GetCopy();
			settings.SetDefault();
			AddChanged(settings);
		}
		public void SetSticky()
		{
			XmpSettings settings = CurrentSetting.GetCopy();
			settings.SetSticky();
			AddChanged(settings);
		}

		private void AddChanged(XmpSettings settings)
		{
			Add(settings);
			FireSettingsChanged();
		}
		private void FireSettingsChanged()
		{
			if (SettingsChanged != null)
				SettingsChanged(false);
		}
	}
}
