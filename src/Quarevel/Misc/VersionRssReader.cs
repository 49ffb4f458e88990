/*
 * Reads an RSS update feed from the configured location into a list of VersionItem objects, picks
 * the most recent by release date, and can stream a file from a URL into the application data
 * directory. ReadVersion must succeed first: versions stays null until it loads a document, and
 * LatestVersion, and with it the parameterless DownloadUrl, depend on that list.
 */
using System;
using System.Xml;
using System.Net;
using System.IO;
using System.Collections;

namespace Quarevel.Misc
{
	public class VersionRssReader
	{
		
		#region Fields

		private string uri; 
		private ArrayList versions;

		#endregion Fields
		#region Properties

		public ArrayList Versions { get { return versions;  } }
		public VersionItem LatestVersion 
		{ 
			get
			{
                DateTime dateMax = DateTime.MinValue;
				VersionItem resItem = null;

				foreach(VersionItem versionItem in versions)
				{
					// Strict comparison keeps the first of equal dates and never picks items left
					// at DateTime.MinValue; an empty list yields null.
					if(versionItem.ReleaseDate > dateMax)
					{		
                        dateMax = versionItem.ReleaseDate;
						resItem = versionItem;
					}
				}

				return resItem;
			}
		}
		#endregion Properties


		#region Ctor
		public VersionRssReader(string updatesUrl)
		{
			uri= updatesUrl;
		}
		public VersionRssReader() : this(LocalText.TextUpdateUrl2Check){}
		#endregion Ctor

		public void DownloadUrl(string url)
		{
			string fileName = Quarevel.Utils.FileUtils.GetFileOnly(url, "/");

			HttpWebRequest webRequest= (HttpWebRequest)WebRequest.Create(url);
			using(HttpWebResponse webResponse= (HttpWebResponse)webRequest.GetResponse())
			using(BinaryReader reader= new BinaryReader(webResponse.GetResponseStream()))
			using(BinaryWriter writer= new BinaryWriter(new FileStream(RegistryAccess.AppDataDirectory + fileName, FileMode.Create, FileAccess.Write)))
			{
				// Reads to the end of the response: the feed's length attribute need not be the file's size.
				byte[] outbytes;
				// Copies in 64 KiB chunks; ReadBytes returns an empty array only at end of stream.
				while((outbytes= reader.ReadBytes(64 * 1024)).Length > 0)
					writer.Write(outbytes);
				writer.Close();
				reader.Close();
			}
		}

		public void DownloadUrl()
		{
			// Needs at least one item with a date after DateTime.MinValue, or LatestVersion is
			// null here.
			this.DownloadUrl(LatestVersion.InstallerUrl);
		}

		/// <summary>
		/// Creates list of version items.
		/// xml should be formated as rss file
		/// it supports any version
		/// 
		/// returns true on success, false on failure
		/// </summary>
		public bool ReadVersion()
		{
			// Any failure, whether loading, XML parsing or a bad item, is logged and turned into
			// false; items added before the failure stay in versions.
			try
			{
				XmlTextReader xmlReader= new XmlTextReader(uri);
				{
					xmlReader.WhitespaceHandling= WhitespaceHandling.None;
					xmlReader.DtdProcessing= DtdProcessing.Ignore;
				}

				XmlDocument xmlDoc= new XmlDocument();
				using(xmlReader)
					xmlDoc.Load(xmlReader);
				XmlNode parent= xmlDoc.ParentNode;

				versions= new ArrayList();


				// Only items directly under channel elements of a root rss element are read; the
				// channel title is fetched but not used.
				XmlNodeList groups= xmlDoc.SelectNodes("rss/channel");

				foreach(XmlNode channelNode in groups)
				{
					XmlNode channelTitle= channelNode.SelectSingleNode("title");
					string title= XmlUtils.GetNodeChildAsString(channelTitle);
					foreach(XmlNode item in channelNode.SelectNodes("item"))
					{
						versions.Add(new VersionItem(item));
					}
				}
			}

			catch(Exception ex)
			{
                Quarevel.Utils.MiscUtils.TraceMsg("Got exception while trying to read version update information:\n{0}", ex);
				return false;
			}

			return true;
		}
	}
}
