/*
 * String store for the values that control files reference with the "datasource:" prefix.
 * BaseXmlElement resolves them through GetValue, which returns an empty string for a missing or
 * null entry.
 */
using Mibelix.WebScraping.App;
using System;
using System.Collections.Generic;

namespace Mibelix.WebScraping.Scraping
{
	internal class DataSourceValues
	{
		Dictionary<string, object> _values = new Dictionary<string, object>();

		public void Add(string key, bool value)
		{
			// Stored as lower-case true or false, which is the text ControlAction.ValueAsBoolean
			// compares with.
			Add(key, value.ToString().ToLower());
		}
		public void Add(DataSourceKey key, string value)
		{
			Add(key.ToString(), value);
		}
		public void Add(string key, string value)
		{
			if(key == DataSourceKey.Iban.ToString())
			{
				// Adding the Iban key also stores the result of AppSupport.FormatIban under
				// IbanFormatiert.
				_values[DataSourceKey.IbanFormatiert.ToString()] = AppSupport.FormatIban(value);
			}

			_values[key] = value;
		}

		public string GetValue(string key)
		{
			if (_values.ContainsKey(key) && _values[key] != null)
			{
				return _values[key].ToString()!;
			}
			else
			{
				return "";
			}
		}

		public bool ContainsKey(string key)
		{
			return _values.ContainsKey(key);
		}
	}
}
