/*
 * Holds a control element's attributes as a dictionary keyed by lower-case name, and reads and
 * writes them as XML child elements. ReadXml turns each child element into a ControlAttribute
 * whose Value is the element's inner text, and WriteXml writes each entry back as an element named
 * after its key. Id, Name and Type are shortcuts over the keys id, name and type.
 */
using Mibelix.WebScraping.App;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
	[XmlRoot("attributes")]
	public class ControlAttributes : Dictionary<string, ControlAttribute>, IXmlSerializable
	{
		public enum Attribute
		{
			id, name, type
		}

		[XmlIgnore] public ControlAttribute Id { get { return GetAttribute("id"); } set { SetAttribute("id", value); } }
		[XmlIgnore] public ControlAttribute Name { get { return GetAttribute("name"); } set { SetAttribute("name", value); } }
		public ControlAttribute Type { get { return GetAttribute("type"); } set { SetAttribute("type", value); } }

		public ControlAttribute GetAttribute(string key)
		{
			// A missing key returns null instead of throwing.
			if (ContainsKey(key))
			{
				return this[key];
			}
			else
			{
				return null!;
			}
		}

		public void SetAttribute(Attribute key, ControlAttribute attribute) => this[key.ToString()] = attribute;
		public void SetAttribute(string key, ControlAttribute attribute) => this[key] = attribute;

		#region IXmlSerializable

		public XmlSchema GetSchema()
		{
			return null!;
		}

		public void ReadXml(XmlReader reader)
		{
			// Reading past the empty element leaves the reader after it, so the enclosing
			// deserialization can continue.
			if (reader.IsEmptyElement)	// do nothing
			{
				reader.Read();
				return;
			}

			var xml = new XmlDocument();
			// ReadNode consumes the whole element, including its end tag.
			var node = xml.ReadNode(reader);

			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element)
				{
					// Keys are lowered so that <ID> and <id> both fill Id; a repeated element name
					// makes Add throw.
					var key = child.Name.ToLower();
					var attribute = new ControlAttribute() { Value = child.InnerText };
					this.Add(key, attribute);
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			foreach (var kvp in this)
			{
				// Written as child elements, matching the shape ReadXml reads back.
				writer.WriteElementString(kvp.Key, kvp.Value.Value);
			}
		}

		#endregion IXmlSerializable
	}
}
