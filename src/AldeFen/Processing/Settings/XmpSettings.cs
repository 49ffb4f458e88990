using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

using Quarevel.Misc;
using Quarevel.Misc.Exceptions;

namespace AldeFen.Processing.Settings
{
	/// <summary>
	/// Settings of a process, kept as values by key (the QuarevelConstants.Property* names) and
	/// stored in XMP files as pmtm: properties. Values are int (enums too), float or bool.
	/// </summary>
	public abstract class XmpSettings : IEnumerable
	{
		#region Fields
		private const string PmtmNamespace = "urn:quarevel:pmtm:1.0/";
		private Hashtable values = new Hashtable();
		#endregion Fields

		#region Ctor
		protected XmpSettings()
		{
			AlignImages = false;
			AlignmentType = EAlignmentType.Translation;
			AlignmentCrop = false;
			SetFactoryDefaults();
		}
		#endregion Ctor

		#region Values
		public object this[string key]
		{
			get { return values[key]; }
			set { values[key] = value; }
		}

		/// <summary>
		/// Enumerates the values as DictionaryEntry (key, value).
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return values.GetEnumerator();
		}

		protected int GetInt(string key) { return Convert.ToInt32(values[key]); }
		protected float GetFloat(string key) { return Convert.ToSingle(values[key]); }
		protected bool GetBool(string key) { return Convert.ToBoolean(values[key]); }

		public bool AlignImages
		{
			get { return GetBool(QuarevelConstants.PropertyAlign); }
			set { values[QuarevelConstants.PropertyAlign] = value; }
		}
		public EAlignmentType AlignmentType
		{
			get { return (EAlignmentType)GetInt(QuarevelConstants.PropertyAlignmentType); }
			set { values[QuarevelConstants.PropertyAlignmentType] = (int)value; }
		}
		public bool AlignmentCrop
		{
			get { return GetBool(QuarevelConstants.PropertyAlignmentCrop); }
			set { values[QuarevelConstants.PropertyAlignmentCrop] = value; }
		}

		/// <summary>
		/// Sets the values this kind of settings starts with (the alignment and method keys
		/// excepted).
		/// </summary>
		protected abstract void SetFactoryDefaults();

		/// <summary>
		/// The key whose value a file must share with these settings to load (Method,
		/// BlendingType), or null when any settings file loads.
		/// </summary>
		protected virtual string MethodKey { get { return null; } }

		private int MethodCode { get { return MethodKey == null ? 0 : GetInt(MethodKey); } }

		/// <summary>
		/// The keys of the values GetParams gives, in order; a null key stands for an unused 0.
		/// </summary>
		protected virtual string[] ParamKeys { get { return new string[0]; } }

		public virtual float[] GetParams()
		{
			string[] keys = ParamKeys;
			float[] prms = new float[keys.Length];
			for (int i = 0; i < keys.Length; i++)
				prms[i] = keys[i] == null ? 0f : GetFloat(keys[i]);
			return prms;
		}

		/// <summary>
		/// Sets the values in the order GetParams gives them, each converted to the type of
		/// the value it replaces.
		/// </summary>
		public void SetParams(object[] prms)
		{
			string[] keys = ParamKeys;
			for (int i = 0; i < keys.Length && i < prms.Length; i++)
				if (keys[i] != null)
					values[keys[i]] = Convert.ChangeType(prms[i], values[keys[i]].GetType(), CultureInfo.InvariantCulture);
		}

		public XmpSettings GetCopy()
		{
			XmpSettings copy = (XmpSettings)MemberwiseClone();
			copy.values = (Hashtable)values.Clone();
			return copy;
		}

		public string GetDebugDump()
		{
			StringBuilder sb = new StringBuilder(GetType().Name + "\n");
			foreach (string key in SortedKeys())
				sb.AppendFormat("{0}={1}\n", key, values[key]);
			return sb.ToString();
		}

		private ArrayList SortedKeys()
		{
			ArrayList keys = new ArrayList(values.Keys);
			keys.Sort();
			return keys;
		}
		#endregion Values

		#region XMP files
		/// <summary>
		/// Reads the pmtm: properties of an XMP file. Returns the file's value of MethodKey (0
		/// when there is no MethodKey), or a negative XmpSettingsException code: NoFile,
		/// InvalidFile (not XML, or no pmtm: property), WrongMethod (no MethodKey value).
		/// </summary>
		private int ReadXmp(string xmpFileName, out Hashtable props)
		{
			props = null;
			if (!File.Exists(xmpFileName))
				return (int)XmpSettingsException.EXmpSettingsException.NoFile;
			try
			{
				using (StreamReader reader = new StreamReader(xmpFileName))
					props = new XmpParser(reader).GetObjectProperties();
			}
			catch (XmlException)
			{
				return (int)XmpSettingsException.EXmpSettingsException.InvalidFile;
			}
			if (props.Count == 0)
				return (int)XmpSettingsException.EXmpSettingsException.InvalidFile;
			if (MethodKey == null)
				return 0;
			if (!(props[MethodKey] is int))
				return (int)XmpSettingsException.EXmpSettingsException.WrongMethod;
			return (int)props[MethodKey];
		}

		/// <summary>
		/// The method (or blending type) of the settings file, as ReadXmp gives it.
		/// </summary>
		public int DetermineFileMethod(string xmpFileName)
		{
			Hashtable props;
			return ReadXmp(xmpFileName, out props);
		}

		/// <summary>
		/// Takes the values of the file for the keys these settings have; keys the file lacks
		/// keep their value. Throws XmpSettingsException for a missing or invalid file, or a
		/// file of another method.
		/// </summary>
		public void LoadXmpParams(string xmpFileName)
		{
			Hashtable props;
			int code = ReadXmp(xmpFileName, out props);
			if (code >= 0 && code != MethodCode)
				code = (int)XmpSettingsException.EXmpSettingsException.WrongMethod;
			if (code < 0)
				throw new XmpSettingsException(code, xmpFileName, MethodCode);

			Hashtable loaded = (Hashtable)values.Clone();
			try
			{
				foreach (DictionaryEntry prop in props)
					if (values.Contains(prop.Key))
						loaded[prop.Key] = Convert.ChangeType(prop.Value, values[prop.Key].GetType(), CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				throw new XmpSettingsException((int)XmpSettingsException.EXmpSettingsException.InvalidFile, xmpFileName, MethodCode);
			}
			values = loaded;
		}

		/// <summary>
		/// Writes all values as pmtm: properties of an XMP file.
		/// </summary>
		public void SaveXmpParams(string xmpFileName)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">");
			sb.AppendFormat("<rdf:Description rdf:about=\"\" xmlns:pmtm=\"{0}\">", PmtmNamespace);
			foreach (string key in SortedKeys())
			{
				object val = values[key];
				string text = val is float ? ((float)val).ToString("R", CultureInfo.InvariantCulture)
					: Convert.ToString(val, CultureInfo.InvariantCulture);
				sb.AppendFormat("<pmtm:{0}>{1}</pmtm:{0}>", key, SecurityElement.Escape(text));
			}
			sb.Append("</rdf:Description></rdf:RDF></x:xmpmeta>");
			using (StreamReader reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString()))))
				new XmpParser(reader).WriteXmp(xmpFileName);
		}
		#endregion XMP files

		#region Default and sticky settings
		/// <summary>
		/// The file of default (suffix Default) or previous (suffix Sticky) settings of this
		/// kind, e.g. ToneMappingSettings1Sticky.xmp, in RegistryAccess.XmpSettingsSystemPath.
		/// </summary>
		private string SystemFileName(string suffix)
		{
			return string.Format("{0}{1}{2}{3}.{4}", RegistryAccess.XmpSettingsSystemPath,
				GetType().Name, MethodCode, suffix, QuarevelConstants.XmpDefaultExtension);
		}

		/// <summary>
		/// True when the settings used last time (the sticky file) exist.
		/// </summary>
		public bool HasSticky
		{
			get { return File.Exists(SystemFileName(RegistryAccess.XmpSettingsSuffixSticky)); }
		}

		/// <summary>
		/// Every kind of settings starts from the previous ones when they exist and the user
		/// keeps previous settings (RegistryAccess.UsePreviousSettings).
		/// </summary>
		public bool DefaultSticky
		{
			get { return true; }
		}

		/// <summary>
		/// Loads the settings used last time; throws XmpSettingsException when there are none.
		/// </summary>
		public void SetSticky()
		{
			LoadXmpParams(SystemFileName(RegistryAccess.XmpSettingsSuffixSticky));
		}

		/// <summary>
		/// Keeps these settings as the ones used last time (the sticky file).
		/// </summary>
		public void SaveSticky()
		{
			SaveXmpParams(SystemFileName(RegistryAccess.XmpSettingsSuffixSticky));
		}

		/// <summary>
		/// Back to the factory values, or to the default file of this kind where there is one.
		/// </summary>
		public void SetDefault()
		{
			SetFactoryDefaults();
			string fileName = SystemFileName(RegistryAccess.XmpSettingsSuffixDefault);
			if (File.Exists(fileName))
				LoadXmpParams(fileName);
		}

		/// <summary>
		/// New settings for a tone mapping method (codes 1 and 2) or else a blending type, with
		/// the previous settings where PresetControl would show them, else the default ones.
		/// </summary>
		public static XmpSettings GetXmpSettings(int method)
		{
			XmpSettings settings;
			if (method == (int)EToneMappingMethod.DetailsEnhancer || method == (int)EToneMappingMethod.ToneCompressor)
				settings = new ToneMappingSettings((EToneMappingMethod)method);
			else
				settings = new BlendingSettings((EBlendingType)method);
			if (settings.HasSticky && settings.DefaultSticky && RegistryAccess.UsePreviousSettings)
				settings.SetSticky();
			else
				settings.SetDefault();
			return settings;
		}
		#endregion Default and sticky settings
	}
}
