/*
 * Builds one release entry from an RSS item node: the constructor walks the item's direct
 * children, matches element and enclosure attribute names against the constants, and copies text
 * or attribute values into fields read back through the properties. Unmatched names are ignored,
 * so a field missing from the item stays null, zero or DateTime.MinValue.
 */
using System;
using System.Xml;
using System.Globalization;


namespace Quarevel.Misc
{
	/// <summary>
	/// Represent a version item as in version release rss item.
	/// Item looks as follows:
	/// <item>
    ///    <title>Quarevel 3.1</title> 
	///    <description> Changes from Version 3.0
    ///    - New Presets being added
    ///     </description>
    /// <rallano:releaseNotesLink>https://updates.example/releasenotes.html</rallano:releaseNotesLink> 
    ///    <pubDate>31-Aug-2005 +12:13:59</pubDate> 
    ///     <enclosure url="https://updates.example/downloads/" rallano:version="3.1" length="10" type="exe"/>
	///  </item>
	/// </summary>
	public class VersionItem
	{
		/// <summary>
		/// Tag definitions
		/// </summary>
		private const string TagTitle= "title";
		private const string TagReleaseNotesLink= "rallano:releaseNotesLink";
		private const string TagDate= "pubDate";
		private const string TagEnclosure= "enclosure";
		private const string AttrEnclosureUrl= "url";
		private const string AttrEnclosureVersion= "rallano:version";
		private const string AttrEnclosureLength= "length";
		private const string AttrEnclosureType= "type";
		private const string AttrEnclosureInstallerUrl= "installer";

		private string uri;
		private string installerUrl;
		private string title;
		private string releaseNotesUrl;
		private string version;
		private int length;
		private string encType;
		private DateTime date;



		public string DownloadUrl{ get { return uri;}}
		public string InstallerUrl{ get { return installerUrl;}}
		public string Title{ get { return title;}}
		public string ReleaseNoteUrl{ get { return releaseNotesUrl;}}
		public string VersionNumber{ get { return version;}}
		public int Length{ get { return length;}}
		public string EncodingType{ get { return encType;}}
		public DateTime ReleaseDate{ get { return date;}}



		public VersionItem(XmlNode item)
		{
			foreach(XmlNode node in item)
			{
				// IsInterned returns the name when an equal string is interned (every case
				// constant is) and null otherwise; null matches no case, so unknown tags fall
				// through silently.
				switch(string.IsInterned(node.Name))
				{
					case TagTitle:
						title= XmlUtils.GetNodeChildAsString(node);
						break;
					case TagReleaseNotesLink:
						releaseNotesUrl= XmlUtils.GetNodeChildAsString(node);
						break;
					case TagDate:
						IFormatProvider provider= new CultureInfo("en-US", true);
						// Text shaped like 'dd-MMM-yyyy +hh:mm:ss' is cut at the first '+' and
						// trimmed, keeping only the day part, so the time is dropped; month
						// abbreviations are read in en-US, and an empty or differently shaped
						// value makes ParseExact throw out of the constructor.
						string dateString= XmlUtils.GetNodeChildAsString(node).Split("+".ToCharArray())[0].Trim();
						date = DateTime.ParseExact(dateString, "dd-MMM-yyyy", provider);
						break;
					case TagEnclosure:
						foreach(XmlAttribute attribute in node.Attributes)
						{
							switch(string.IsInterned(attribute.Name))
							{
								case AttrEnclosureVersion:
									version= attribute.Value;
									break;
								case AttrEnclosureLength:
									// A non-numeric length makes int.Parse throw, which aborts
									// building the whole item.
									length= int.Parse(attribute.Value);
									break;
								case AttrEnclosureType:
									encType= attribute.Value;
									break;
								case AttrEnclosureUrl:
									uri= attribute.Value;
									break;
								case AttrEnclosureInstallerUrl:
									installerUrl= attribute.Value;
									break;
							}
						}
						break;
				}
			}
		}
	}
}
