/*
 * Element that pairs a routename attribute with its text content.
 */
using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
	public class ControlMapping
	{
		[XmlAttribute("routename")] public string RouteName { get; set; }
		[XmlText] public string Text { get; set; }
	}
}
