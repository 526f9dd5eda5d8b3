/*
 * Route page read from its id attribute; PageIndex is never serialized.
 */
using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
	public class ControlRoutePage
	{
		[XmlAttribute("id")] public string Id { get; set; }
		[XmlIgnore] public int PageIndex { get; set; }
	}
}
