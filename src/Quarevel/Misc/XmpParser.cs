/*
 * Loads an XMP document, walks it recursively to build a flat text dump, and stores the trimmed
 * text of each single-child element with prefix pmtm in a table keyed by local name.
 * GetObjectProperties turns those strings into int, float or enum ordinals, falling back to the
 * raw string. The loaded document is kept so WriteXmp can save it; the copy constructor
 * deep-clones the document and copies dump and table.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Globalization;


namespace Quarevel.Misc
{
	public class XmpParser
	{
		#region Fields
		
		private StringBuilder sb;
		private XmlNode xNode;
		private Hashtable textProperties;

		#endregion Fields

		#region Properties

		public Hashtable TextProperties{ get {return textProperties;} }
		public string Text {get { if(sb != null) { return sb.ToString(); } else { return string.Empty;} }}
		public string HashText {
			get
			{
				StringBuilder sbReturn= new StringBuilder("");
				if(textProperties != null)
				{
					foreach(DictionaryEntry kvp in textProperties)
					{
						sbReturn.AppendFormat("{0}={1}\n", kvp.Key, kvp.Value);
					}
				}

				return sbReturn.ToString();
			}
		}


		#endregion Properties


		#region Ctor

		public XmpParser(StreamReader reader)
		{
			sb= new StringBuilder("");
			textProperties= new Hashtable();

			XmlTextReader xReader= new XmlTextReader(reader);
			xReader.DtdProcessing= DtdProcessing.Ignore;
			XmlDocument xDoc= new XmlDocument();
			xDoc.Load(xReader);
			this.ParseNode(xDoc);
			this.xNode= xDoc;
		}

		public XmpParser(string xmpFileName) : this(new StreamReader(xmpFileName))
		{
		}

		public XmpParser(XmpParser fromParser)
		{
			this.xNode= fromParser.xNode.Clone();
			this.sb= new StringBuilder(fromParser.Text);
			this.textProperties= (Hashtable)fromParser.textProperties.Clone();
		}
		
		#endregion Ctor


		public bool WriteXmp(string fileName)
		{
			if(this.xNode != null)
			{
				using(XmlTextWriter writer= new XmlTextWriter(fileName, Encoding.Default))
				{
					this.xNode.WriteTo(writer);
				}
				return true;
			}
			
			return false;
		}

		public void WriteXmpTest()
		{
			this.WriteXmp("C:\\Images\\Quarevel\\Samples\\3BracketedImages\\xmp\\TestWrite.xmp");
		}

		private void ParseNode(XmlNode node)
		{
			if(node != null)
			{
				if(node.HasChildNodes)
				{
					// An element prints as 'name(prefix)=' with an empty value, since elements
					// carry no Value; its text child then prints as 'value=...'.
					sb.AppendFormat("{0}({2})={1}\n", node.LocalName, node.Value, node.Prefix); 
					// this is multi-one value node
					foreach(XmlNode subNode in node.ChildNodes)
					{
						this.ParseNode(subNode);
					}

					if(node.Prefix == "pmtm" && node.HasChildNodes && node.ChildNodes.Count == 1)
					{
						// Later elements with the same local name overwrite earlier ones, whatever
						// their namespace URI.
						textProperties[node.LocalName] = node.ChildNodes[0].InnerText.Trim();
					}
				}
				else
				{
					sb.AppendFormat("value={0}\n", node.InnerText);
				}
			}
		}

		public Hashtable GetObjectProperties()
		{
			Hashtable propsHash= new Hashtable();
			// A fresh NumberFormatInfo is culture-neutral, so '.' is the decimal separator: '2.5'
			// fails int.Parse and becomes 2.5f, while '3' stays an int because int is tried first.
			NumberFormatInfo provider= new NumberFormatInfo();
			foreach(DictionaryEntry prop in textProperties)
			{
				string val= (string)prop.Value;
				// try to convert it to int
				try
				{
					int.Parse(val, provider);
					propsHash[prop.Key]= int.Parse(val, provider);
				
					continue;
				}
				catch(SystemException)
				{
				}

				// try to convert it to float
				try
				{
					float.Parse(val, provider);
					propsHash[prop.Key]= float.Parse(val, provider);
				
					continue;
				}
				catch(SystemException)
				{
				}

				// try to convert enum
				string valEnum= val.Replace(" ", "");

				// tone mapping??
				try
				{
					// Spaces are stripped and matching is case-sensitive: 'Tone Compressor'
					// becomes ToneCompressor, ordinal 2. Tone-mapping names win over smoothing
					// names when both could match.
					EToneMappingMethod enumVal= (EToneMappingMethod)Enum.Parse(typeof(EToneMappingMethod), valEnum);
					propsHash[prop.Key]= (int)enumVal;
					continue;
				}
				catch(SystemException)
				{
				}

				// ok, smoothing then??
				try
				{
					// 'Very Low' becomes VeryLow, ordinal 0; 'Normal' is not a tone-mapping name,
					// so it lands here as 2.
					ESmoothingType enumVal= (ESmoothingType)Enum.Parse(typeof(ESmoothingType), valEnum);
					propsHash[prop.Key]= (int)enumVal;
					continue;
				}
				catch(SystemException)
				{
				}


				propsHash[prop.Key]= prop.Value;
			}

			return propsHash;
		}


	}
}
