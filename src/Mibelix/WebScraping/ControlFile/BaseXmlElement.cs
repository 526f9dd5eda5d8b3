/*
 * Values starting with "datasource:" are replaced by the stored entry for the rest of the text;
 * other values are returned unchanged.
 */
using Mibelix.WebScraping.App;
using System;
using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
	public class BaseXmlElement
	{
		protected string GetElementValue(string value)
		{
			if (value.StartsWith("datasource:"))
			{
				var key = value.Replace("datasource:", "");
				return AppGlobal.DataSourceValues.GetValue(key);
			}
			else
			{
				return value;
			}
		}
	}
}
