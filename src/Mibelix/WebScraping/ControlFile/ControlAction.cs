using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Mibelix.WebScraping.App;

namespace Mibelix.WebScraping.ControlFile
{
	[XmlRoot(ElementName = "action")]
	public class ControlAction : BaseXmlElement
	{
		// wird benötigt, da für den ControlAction Typ ein Enum definiert werden muss, welches zusätzlich serialisiert wird.
		// Da in der XML der Name eines Element unabhängig vom Typ sein soll, ist eine zusätzliche Property nötig.
		[XmlAttribute("type")]
		public string TypeAsString
		{
			// Written in lower case; reading ignores case.
			get { return Type.ToString().ToLower(); }
			// Unknown names leave Type at ActionType's default value, not at Empty.
			set { Enum.TryParse(value, true, out ActionType type); Type = type; }
		}

		private string _value = "";

		[XmlAttribute("value")]
		public string Value
		{
			// A "datasource:" value is resolved at each read, so it reflects the current data
			// source values.
			get { return GetElementValue(_value); }
			set { _value = value; }
		}

		[XmlIgnore]
		public bool ValueAsBoolean
		{
			get
			{
				// Case-sensitive, so "True" reads as false.
				if (Value == "true")
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Checks the raw stored value, before resolution.
		/// </summary>
		[XmlIgnore] public bool IsValueDataSource => _value.StartsWith("datasource:");
		[XmlIgnore] public string ValueDataSourceKey => IsValueDataSource ? _value.Replace("datasource:", "") : "";

		[XmlIgnore] public ActionType Type { get; set; } = ActionType.Empty;
		[XmlAttribute("datatype"), DefaultValue(ResultDataType.Sales)] public ResultDataType DataType { get; set; } = ResultDataType.Sales;
		[XmlAttribute("propertyname"), DefaultValue("")] public string PropertyName { get; set; } = "";
		[XmlAttribute("pattern"), DefaultValue("")] public string Pattern { get; set; } = "";
	}
}
