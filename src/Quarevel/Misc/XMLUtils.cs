/*
 * Returns a node's single child value, or empty when child count differs.
 */
using System.Xml;

namespace Quarevel.Misc
{
	public class XmlUtils
	{

		public static string GetNodeChildAsString(XmlNode node)
		{
			if(node.ChildNodes.Count == 1)
			{
				return node.ChildNodes[0].Value;
			}
			else
			{
				return string.Empty;
			}
		}
	}
}
