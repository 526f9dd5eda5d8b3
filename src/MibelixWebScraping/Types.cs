/*
 * Declares the types the scraper shares: its settings, the event argument classes, enums for
 * modes, errors and action types, and the XML model that XmlSerializer fills from a control file.
 * A control file lists routes as ordered page ids and pages with url, identifier and controls.
 * MibelixWebScraper matches route entries to pages by id and runs each control's actions.
 * AppGlobal holds the data source values in a single static instance that every scraper uses.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Mibelix.WebScraping.Scraping;

namespace Mibelix.WebScraping
{
    public enum ExecutionMode { Normal, Debug, ConnectionMonitoring }

    /// <summary>Keys of the "datasource:" values a control file can refer to.</summary>
    public enum DataSourceKey { Username, Password, FromDate, ToDate, Date1, Date2, AccountNumber, Iban, IbanFormatiert }

    /// <summary>Errors that end a scraping run.</summary>
    public enum ProcessError { None, ControlFileNotLoaded, RouteNotFound, PageNotRecognized, ElementNotFound, NavigationFailed, Exception }

    public class ScraperSettings
    {
        public string ControlFilePath { get; set; } = "";
        public string ResultFilePath { get; set; } = "";
        /// <summary>
        /// Matched case-sensitively against the name attribute of each route.
        /// </summary>
        public string ControlRoute { get; set; } = "default";
        public bool IsWebViewFormVisible { get; set; }
        public bool IsWebViewReadOnly { get; set; }
        /// <summary>Pause in ms before each next page is read.</summary>
        public int ExecutionDelay { get; set; }
        /// <summary>Longest wait in ms for a page to be loaded.</summary>
        public int ActionTimeout { get; set; } = 20000;
    }

    public class ControlFileLoadedEventArgs : EventArgs
    {
        public string Version { get; set; }
        public string MinDllVersion { get; set; }
    }

    public class NextControlPageLoadedEventArgs : EventArgs
    {
        public string PageId { get; set; }
        public int PageIndex { get; set; }
    }

    public class ResultDataParsedEventArgs : EventArgs
    {
        public ControlFile.ResultDataType ResultDataType { get; set; }
        public string Data { get; set; }
    }

    public class DownloadCompletedEventArgs : EventArgs
    {
        public string ResultFilePath { get; set; }
    }

    public class ProcessCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; set; }
        public ProcessError Error { get; set; }
    }

    /// <summary>Result of HtmlParser: rows and header as JSON arrays.</summary>
    public class HtmlResult
    {
        /// <summary>
        /// Empty rather than null when nothing was parsed; for balances the scraper parses Data as
        /// a JSON array.
        /// </summary>
        public string Data { get; set; } = "";
        public string Header { get; set; } = "";
    }
}

namespace Mibelix.WebScraping.ControlFile
{
    /// <summary>What a result action hands on: the current names and those of the older control files.</summary>
    public enum ResultDataType { Sales, Balance, AccountBalance, SingleResultRow, ConsoleAndFile, FileOnly }

    /// <summary>
    /// None is the enum's default; DoActions has no branch for it, so such an action only goes
    /// through the element check and the LastError check.
    /// </summary>
    public enum ActionType { None, Empty, Navigate, Input, Checkbox, Select, Click, Link, Result, Download }

    public class ControlAttribute
    {
        public string Value { get; set; } = "";
    }

    /// <summary>
    /// Root of a control file: &lt;controlfile version mindllversion&gt; with its routes (ordered page ids)
    /// and pages (url, identifier = XPath that shows the page is loaded, controls with their actions).
    /// </summary>
    [XmlRoot("controlfile")]
    public class ControlFileData
    {
        /// <summary>
        /// These defaults remain when the attribute is absent.
        /// </summary>
        [XmlAttribute("version")] public string Version { get; set; } = "0";
        [XmlAttribute("mindllversion")] public string MinDllVersion { get; set; } = "";
        /// <summary>
        /// Without a wrapper element, each repeated route or page element directly under the root
        /// becomes one list entry.
        /// </summary>
        [XmlElement("route")] public List<ControlRoute> Routes { get; set; } = new List<ControlRoute>();
        [XmlElement("page")] public List<ControlPage> Pages { get; set; } = new List<ControlPage>();
    }

    public class ControlRoute
    {
        [XmlAttribute("name")] public string Name { get; set; }
        /// <summary>
        /// Each page child of a route is one entry, in document order, which Run follows.
        /// </summary>
        [XmlElement("page")] public List<ControlRoutePage> Pages { get; set; } = new List<ControlRoutePage>();
    }

    public class ControlPage : BaseXmlElement
    {
        private string _url = "";
        [XmlAttribute("id")] public string Id { get; set; }
        /// <summary>
        /// The setter stores the attribute text unchanged; the getter passes it through
        /// GetElementValue on every read.
        /// </summary>
        [XmlAttribute("url")] public string Url { get { return GetElementValue(_url); } set { _url = value; } }
        /// <summary>
        /// An empty identifier skips the page check in Run.
        /// </summary>
        [XmlAttribute("identifier")] public string Identifier { get; set; } = "";
        [XmlElement("control")] public List<ControlElement> Controls { get; set; } = new List<ControlElement>();
    }

    public class ControlElement
    {
        [XmlElement("attributes")] public ControlAttributes Attributes { get; set; } = new ControlAttributes();
        [XmlElement("action")] public List<ControlAction> Actions { get; set; } = new List<ControlAction>();

        /// <summary>XPath of the element: "xpath" as given, else built from id, name and type.</summary>
        public string GetXPath()
        {
            // An explicit xpath attribute takes precedence over id, name and type.
            var xpath = Attributes.GetAttribute("xpath");
            if (xpath != null) return xpath.Value;
            string cond = "";
            foreach (var key in new[] { "id", "name", "type" })
            {
                var a = Attributes.GetAttribute(key);
                if (a != null) cond += "[@" + key + "=\"" + a.Value + "\"]";
            }
            // With none of the attributes set, this returns "", which DoActions treats as no
            // element.
            return cond == "" ? "" : "//*" + cond;
        }
    }
}

namespace Mibelix.WebScraping.App
{
    internal static class AppGlobal
    {
        /// <summary>
        /// Static, so it is replaced by each new MibelixWebScraper.
        /// </summary>
        public static DataSourceValues DataSourceValues = new DataSourceValues();
    }

    internal static class AppSupport
    {
        /// <summary>IBAN in groups of four: "DE12 3456 ...".</summary>
        public static string FormatIban(string iban)
        {
            iban = (iban ?? "").Replace(" ", "");
            var parts = new List<string>();
            // The last group can be shorter: "DE1234567" becomes "DE12 3456 7".
            for (int i = 0; i < iban.Length; i += 4) parts.Add(iban.Substring(i, Math.Min(4, iban.Length - i)));
            return string.Join(" ", parts);
        }
    }

    internal static class Enums
    {
        public enum HostAction { mutationObserverCallback }
    }

    internal static class StringExtensions
    {
        public static bool ContainsIgnoreCase(this string str, string value)
        {
            // A null str gives false.
            return str != null && str.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}

namespace Mibelix.WebScraping.Web
{
    /// <summary>
    /// Static properties, so these values apply to the whole process.
    /// </summary>
    public static class WebViewEnvironment
    {
        public static string UserDataPath { get; set; } = "";
        public static string ProxyServerHost { get; set; } = "";
        public static int ProxyServerPort { get; set; }
        public static string ProxyServerUsername { get; set; } = "";
        public static string ProxyServerPassword { get; set; } = "";
    }
}
