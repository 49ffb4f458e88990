/*
 * Static helpers used across the program: building NUL-separated file-dialog filter strings from
 * extension tables, converting between local paths and file URLs, parsing exposure values written
 * as decimals or fractions, opening help targets, parsing and comparing dotted version strings,
 * and tracing registry values, array contents and memory counters. TraceEnvironment,
 * TraceRegObject and PrivateBytes all route through TraceMsg or GetPerformanceCounter, so what
 * they produce follows whatever those two do. Shared state is static: the cached current process,
 * the monitored process and the peak-memory value that changing it resets.
 */
using System;
using System.Collections;
using System.Text;
using System.Diagnostics;

using Microsoft.Win32;

namespace Quarevel.Utils
{
	public class MiscUtils
	{
		#region CLASS constants
		/// <summary>
		/// PathToUrl adds this prefix and UrlToPath requires it; the three slashes put a drive path
		/// such as C:/x right after the scheme.
		/// </summary>
		private const string	LocalFilePrefix = @"file:///";
		/// <summary>
		/// These are bare file names; TraceFileName and TraceFileName2 place them in the user's
		/// Documents folder.
		/// </summary>
		private const string	TraceFile = "tracepm.txt";
		private const string	TraceFile2 = "tracepm2.txt";
		#endregion
        /// <summary>
        /// Peak process memory value, shared across the program; assigning a new Process2Monitor
        /// while one is already set resets it to 0.
        /// </summary>
        public static long maxProcessMemory;
       private static Process curProc;
       /// <summary>
       /// Fetches the current process on first use and returns the same cached object afterwards.
       /// </summary>
       private static Process CurrentProcess
       {
           get
           {
               if (curProc == null)
               {
                   curProc = Process.GetCurrentProcess();
               }
               return curProc;
           }
       }
		#region CLASS utilities
		public static bool StringIsSet(string s)
		{
			return s != null && s.Length > 0;			
		}

		/// <summary>
		/// Builds one entry per label in the form "Label &lt;EXT1, EXT2&gt;" + sep +
		/// "*.ext1;*.ext2" + sep, where exts[i] holds the extensions for labels[i], so exts needs
		/// at least as many rows as labels. Example: exts {{"jpg","jpeg"}}, labels {"JPEG"} and sep
		/// "|" give "JPEG &lt;JPG, JPEG&gt;|*.jpg;*.jpeg|".
		/// </summary>
		public static string GetFilterString(string[][] exts, string[] labels, string sep)
		{
			StringBuilder filter = new StringBuilder();

			for (int i = 0; i < labels.Length; i++)
			{
				StringBuilder	strListExts = new StringBuilder();
				StringBuilder	strExts		= new StringBuilder();
				
				for (int j = 0; j < exts[i].Length; j++)
				{
					// Separators go in only from the second extension on, so neither list starts
					// with one.
					if (strListExts.Length > 0)
					{
						strListExts.Append(";");
						strExts.Append(", ");
					}
					strListExts.AppendFormat(@"*.{0}", exts[i][j]);
					strExts.AppendFormat((exts[i][j]).ToUpper());
				}

				filter.AppendFormat(@"{0} <{1}>{3}{2}{3}", labels[i], strExts, strListExts, sep);
			}

			return filter.ToString();
		}

		/// <summary>
		/// With NUL as the separator, each label and its pattern list become NUL-terminated
		/// strings, one after another.
		/// </summary>
		public static string GetFilterString(string[][] exts, string[] labels)
		{
			return GetFilterString(exts, labels, "\0");
		}

		public static string GetImagesFiterString()
		{
			// Labels and filterExts are matched by index, so an entry added to one array needs its
			// counterpart at the same position in the other; index 0 is the all-images entry.
			string[] filterLabels = {
										Quarevel.Misc.LocalText.TextAllImagesExtensionLabel,
										"JPEG", "TIFF", 
										"Radiance RGBE", 					
										"OpenEXR", "PSD", "Windows Bitmap",										
										"Canon RAWs",
										"Nikon RAWs",
										"Fuji RAWs",
										"Olympus RAWs",
                                        "Sony RAWs",
										"Pentax RAWs",
										"Minolta RAWs",
										"Kodak RAWs",
										"Sigma RAWs",
										"Panasonic RAWs",
                                        "Digital Negative",
										"Hasselblad RAWs",
									};
			ArrayList	extensions = new ArrayList();
			// Slot 0 stays null until the loop below fills it with the union of all the other
			// lists.
			string[][]	filterExts = {null, 
										Quarevel.Misc.QuarevelConstants.JpegExtensions,
										Quarevel.Misc.QuarevelConstants.TiffExtensions,
										Quarevel.Misc.QuarevelConstants.HdrExtensions,
										Quarevel.Misc.QuarevelConstants.ExrExtensions,
										Quarevel.Misc.QuarevelConstants.PsdExtensions,
										Quarevel.Misc.QuarevelConstants.BmpExtensions,
										Quarevel.Misc.QuarevelConstants.RawCanonExtensions,
										Quarevel.Misc.QuarevelConstants.RawNikonExtensions,
										Quarevel.Misc.QuarevelConstants.RawFujiExtensions,
										Quarevel.Misc.QuarevelConstants.RawOlympusExtensions,
										Quarevel.Misc.QuarevelConstants.RawSonyExtensions,
										Quarevel.Misc.QuarevelConstants.RawPentaxExtensions,
										Quarevel.Misc.QuarevelConstants.RawMinoltaExtensions,
										Quarevel.Misc.QuarevelConstants.RawKodakExtensions,
										Quarevel.Misc.QuarevelConstants.RawSigmaExtensions, 
										Quarevel.Misc.QuarevelConstants.RawPanasonicExtensions, 
                                        Quarevel.Misc.QuarevelConstants.RawDigitalNegativeExtensions,
										Quarevel.Misc.QuarevelConstants.RawHasselbladExtensions,
										                                                    };

			// generate extension array for "All Images" file filter
			for (int i = 1; i < filterExts.Length; i++)
			{
				// Extensions are added as they come, so one that appears in two groups is listed
				// twice; only the generic RAW list below is checked against what is already
				// present.
				foreach (string s in filterExts[i])
					extensions.Add(s);
			}
			// add generic Raw extension not found in filterExts
			foreach (string s in Quarevel.Misc.QuarevelConstants.RawExtensions)
			{
				if (extensions.IndexOf(s) == - 1)
					extensions.Add(s);
			}
			filterExts[0] = (string[])extensions.ToArray(typeof(string));

			string filter = GetFilterString(filterExts, filterLabels);
			int idx = filter.IndexOf("<");
			// Only the first entry is changed: everything from the space before the first "<" up
			// to the first NUL is removed. For example, "All <JPG, ...>\0*.jpg;..." becomes
			// "All\0*.jpg;...".
			return filter.Substring(0, idx - 1) + filter.Substring(filter.IndexOf("\0"));
		}

		public static string PathToUrl(string path)
		{
			string	url = null;

			if (path != null)
			{
				url = String.Format("{0}{1}", LocalFilePrefix, path.Replace("\\", "/"));
			}

			return url;
		}

		public static string UrlToPath(string url)
		{
			string	path = null;

			if (url != null && url.StartsWith(LocalFilePrefix))
			{
				path = url.Substring(LocalFilePrefix.Length).Replace("/", "\\"); 
			}

			return path;
		}

		/// <summary>
		/// Every space becomes a no-break space (U+00A0). FormattedUrlToUrl reverses this, so a URL
		/// that already held U+00A0 does not come back unchanged.
		/// </summary>
		public static string UrlToFormattedUrl(string url)
		{
			return url.Replace(' ', '\u00A0');
		}

		public static string FormattedUrlToUrl(string url)
		{
			return url.Replace('\u00A0', ' ');
		}

		public static float DetermineValueEV(string txtEV)
		{
			txtEV = txtEV.Trim();

			// A slash at position 0 does not count, so "/3" goes to float.Parse as is and throws a
			// FormatException there.
			bool	isInFraction = txtEV.IndexOf("/") > 0;
			// Plain values such as "-2" or "0.7" are returned straight from float.Parse.
			if (!isInFraction)
				return float.Parse(txtEV);

			// "1 1/3" gives 1 + 1/3 = 1.333; "-2/3" gives -0.667. A negative mixed form such as
			// "-1 1/3" takes its sign for the fraction too: -1 - 0.333 = -1.333. Parsing uses the
			// current culture.
			string[]	parts = txtEV.Split(" ".ToCharArray());
			// Without a space, parts[0] is the whole fraction and the whole-number part stays 0.
			string		numPart = parts[0];
			int			intPart = 0;
			int			sign = 1;
			if (parts.Length > 1)
			{
				numPart = parts[1];
				intPart = Int32.Parse(parts[0]);
				// The sign comes from the text rather than from intPart, so "-0 1/2" still gives
				// -0.5 even though Int32.Parse yields 0.
				sign = parts[0].StartsWith("-") ? -1 : 1;
			}
			string[] 	components = numPart.Split("/".ToCharArray());
			// Division binds before addition, so this is intPart + (sign * numerator /
			// denominator).
			return intPart + sign * float.Parse(components[0])/float.Parse(components[1]);
		}

		public static void OpenUrlInBrowser(string url)
		{
			// Mono hands no document to the desktop's opener: on Unix the opener is started
			// itself, with the path written in this platform's separators.
			if (Environment.OSVersion.Platform == PlatformID.Unix)
				Process.Start("xdg-open", "\"" + url.Replace('\\', '/') + "\"");
			else
				Process.Start(url);
		}

		/// <summary>
		/// Whatever GetHelpPath returns for the link is opened, whether it is a local file or a web
		/// address.
		/// </summary>
		public static void ShowHelp(Quarevel.Misc.EHelpLink lnk)
		{
			OpenUrlInBrowser(GetHelpPath(lnk));
		}
		
		/// <summary>
		/// Local targets are MainApplicationPath with a file name appended directly, so that path
		/// must already end with a separator. Online targets come from localized text, and a value
		/// outside the listed cases gives null.
		/// </summary>
		public static string GetHelpPath(Quarevel.Misc.EHelpLink lnk)
		{
			switch (lnk)
			{
				case Quarevel.Misc.EHelpLink.Topics:
					return string.Format(@"{0}QuarevelHelp.html",
						Quarevel.Misc.RegistryAccess.MainApplicationPath);
				case Quarevel.Misc.EHelpLink.Tutorial:
					return string.Format(@"{0}Tutorial\index.html",
											Quarevel.Misc.RegistryAccess.MainApplicationPath);
				case Quarevel.Misc.EHelpLink.Online:
					return Quarevel.Misc.LocalText.UrlSupport;
				case Quarevel.Misc.EHelpLink.Manual:
					return string.Format(@"{0}QuarevelProManual.pdf",
											Quarevel.Misc.RegistryAccess.MainApplicationPath);
				case Quarevel.Misc.EHelpLink.FAQ:
					return Quarevel.Misc.LocalText.UrlFAQ;
			}
			return null;
		}

		/// <summary>
		/// Only the leading digits are read, so "3rc1" gives 3. A part that starts with a
		/// non-digit, such as "b2", leaves an empty string for Int32.Parse and so returns 0 through
		/// the catch.
		/// </summary>
		private static int GetVersionNumber(string versionPart)
		{
			try
			{
				int	i = 0;
				for (i = 0; i < versionPart.Length; i ++)
				{
					if (versionPart[i] < '0' || versionPart[i] > '9')
						break;
				}
				return Int32.Parse(versionPart.Substring(0, i));
			}
			catch (Exception)
			{
				// the first time installing this parser, version numbers with * 
				// will give an exception
				return 0;
			}
		}

		/// <summary>
		/// The version is split on dots into a fixed four-slot array whose unused slots stay 0. For
		/// example, "2.1" gives {2,1,0,0} and "1.0.*" gives {1,0,0,0}.
		/// </summary>
		public static int[] GetVersion(string version)
		{
			string[] parts = version.Split(".".ToCharArray());
			if (parts.Length > 0)
			{
				int[]	versions = new int[4];
				for (int i = 0; i < versions.Length; i++)
				{
					versions[i] = 0;
				}
				for (int i = 0; i < parts.Length; i++)
				{
					versions[i] = GetVersionNumber(parts[i]);
				}
				return versions;
			}
			return null;
		}

        /// <summary>
        /// Slots are compared from the most significant down, and the first difference decides.
        /// "1.2.10" against "1.3" returns true at slot 1; equal versions return false.
        /// </summary>
        public bool IsVersionMoreRecent(string curVersion, string newVersion)
        {
            int[]   curVers = GetVersion(curVersion);
            int[]   newVers = GetVersion(newVersion);

            for (int i = 0; i < curVers.Length; i++)
            {
                if (newVers[i] > curVers[i])
                    return true;
                if (newVers[i] < curVers[i])
                    return false;
            }
            return false;
        }
		public static bool IsDefaultCulture
		{
			get
			{
                // LCID 1033 is English (United States); any other current culture returns false.
                return System.Windows.Forms.Application.CurrentCulture.LCID == 1033;
			}
		}
		#endregion
		#region CLASS trace utilities
		public static string TraceFileName
		{
			get
			{
				// The path is built with a backslash, so it uses Windows separators.
				return string.Format(@"{0}\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), TraceFile);
			}
		}
		public static string TraceFileName2
		{
			get
			{
				return string.Format(@"{0}\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), TraceFile2);
			}
		}

		public static void InitTrace()
		{
		} // InitTrace

        
        public static void TraceMsg(string msg, params object[] parms)
        {
			
        }

        public static bool TraceToFile
		{
			get
			{
				return false;
			}
		}

        public static void TraceMemory(string msg, int estMem)
        {
		}

        /// <summary>
        /// The shorter overloads chain down to TraceMemory(msg, estMem), passing an estimate of 0
        /// and, for the bare overload, an empty message.
        /// </summary>
        public static void TraceMemory(string msg)
        {
			TraceMemory(msg, 0);
        }

        public static void TraceMemory()
        {
			TraceMemory(string.Empty);
        }

        public static void TraceEnvironment()
        {
            // Logs the OS version, the runtime version and the working set in bytes.
            TraceMsg("Environment info: {0} - {1} - {2}",
                System.Environment.OSVersion, System.Environment.Version, System.Environment.WorkingSet);
        }

        public static long GetPerformanceCounter(string cat, string count, string inst)
        {
			return 0;
        }

        public static long GetPerformanceCounter(string cat, string count)
        {
			return 0;
        }

        /// <summary>
        /// Queries the "Private Bytes" counter of the Process category for this process's name. Any
        /// exception is traced and turned into -1, so -1 means the query failed.
        /// </summary>
        public static long PrivateBytes
        {
            get {
                try
                {
                    return GetPerformanceCounter("Process", "Private Bytes", CurrentProcess.ProcessName);
                }
                catch (Exception e)
                {
                    TraceMsg(@"Got exception while getting private bytes: {0}", e);
                    return -1;
                }
            }
        }

        /// <summary>
        /// Uses the fixed instance name "Quarevel" rather than the current process name, and
        /// catches no exceptions, unlike PrivateBytes.
        /// </summary>
        public static long VirtualBytes
        {
            get
            {
                return GetPerformanceCounter("Process", "Virtual Bytes", "Quarevel");
            }
        }

        /// <summary>
        /// Lists elements as "[i]=value" joined by ", ". The end index is exclusive and is clamped
        /// to arr.Length, and a start at or past end gives "". Example: {5, 7} with 0 and 10 gives
        /// "[0]=5, [1]=7".
        /// </summary>
        public static string DumpArrayRange(Array arr, int start, int end)
        {
			StringBuilder	s = new StringBuilder("");

			if (end >= arr.Length)
				end = arr.Length;

            if (start < end)
            {
                for (int i = start; i < end; i++)
                {
                    if (s.Length > 0)
                        s.Append(", ");
                    s.AppendFormat("[{0}]={1}", i, arr.GetValue(i).ToString());
                }
            }
            return s.ToString();
        }

        /// <summary>
        /// The end index is exclusive, so DumpArrayStart(arr, 3) shows indexes 0 to 2.
        /// </summary>
        public static string DumpArrayStart(Array arr, int end)
        {
            return DumpArrayRange(arr, 0, end);
        }

        public static string DumpArray(Array arr)
        {
            if (arr != null)
                return DumpArrayRange(arr, 0, arr.Length);
            return "null";
        }

        /// <summary>
        /// Reads raw bytes from ptr+start up to ptr+end-1 with no bounds check, so the caller must
        /// make sure that whole range is readable.
        /// </summary>
        public static unsafe string DumpPtrAsByteRange(IntPtr ptr, int start, int end)
        {
            byte *arr = (byte *) ptr.ToPointer();
			StringBuilder	s = new StringBuilder("");

            if (start < end)
            {
                for (int i = start; i < end; i++)
                {
                    if (s.Length > 0)
                        s.Append(", ");
                    s.AppendFormat("[{0}]={1}", i, arr[i]);
                }
            }
            return s.ToString();

        }

		/// <summary>
		/// Reads a value under the "General" section. A SystemException while reading is traced and
		/// leaves obj null, so the "Got null value" line is logged as well.
		/// </summary>
		public static void TraceRegObject(string key)
		{
			Object	obj = null;
			try
			{
				obj = Quarevel.Misc.RegistryAccess.GetQuarevelKey("General", key);
			}
			catch (SystemException ex)
			{
				TraceMsg("Recovered reg obj for {1} from {0}", ex, key);
			}
			if (obj != null)
			{
				try
				{
					TraceMsg("obj for {0} is {1} of type {2}", key, obj.ToString(), obj.GetType());
					if (obj.GetType() == typeof(byte[]))
					{
						StringBuilder	str = new StringBuilder("");
						byte[]			bts = (byte[])obj;
						// Bytes are appended as decimal numbers with no separator, so {1, 23} and
						// {12, 3} both print "123".
						for (int i = 0; i < bts.Length; i++)
						{
							str.Append(bts[i]);
						}
						TraceMsg("bts={0}", str);
					}
				}
				catch (SystemException ex)
				{
					TraceMsg("Recovered reg obj for {1} from {0}", ex, key);
				}				
			}
			else
				TraceMsg("Got null value for " + key);
		}
		#endregion

        /// <summary>
        /// Replacing a monitored process resets maxProcessMemory to 0; setting the first one, when
        /// none was set, leaves it unchanged.
        /// </summary>
        public static Process Process2Monitor
        {
            get { return process2Monitor; }
            set
            {
                if (process2Monitor != null)
                {
                    MiscUtils.maxProcessMemory = 0;
                }
                process2Monitor = value;
            }
        }

        private static long maxMan;
        private static long maxPbs;
        private static long curMesure;
        private static long curMan;
        private static Process process2Monitor;
	}
}
