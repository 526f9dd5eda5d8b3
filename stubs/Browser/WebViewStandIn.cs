// Stand-in for the browser engines the scrapers drive (Microsoft Edge WebView2 behind Mibelix.WebScraping,
// WinForms WebBrowser). Loads pages over plain HTTP (with cookies), keeps their HTML as a document and
// carries out the page-script calls the library sends (setInputValue, setSelectValue, setClick,
// navigateFromLinkUrl; display-only calls are ignored). Runs no JavaScript of the pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace Mibelix.WebScraping.Web
{
    public class WebViewStandIn
    {
        /// <summary>
        /// A fixed value; the WebView2 runtime reports the version that is actually installed.
        /// </summary>
        public const string RuntimeVersion = "0.0-standin";

        readonly CookieContainer _cookies = new CookieContainer();
        HtmlDocument _doc = new HtmlDocument();

        public Uri Source { get; private set; }
        public string LastError { get; private set; } = "";
        public string Html => _doc.DocumentNode.OuterHtml;
        public HtmlDocument Document => _doc;

        public bool Navigate(string url) => Load(url, null);

        public bool Exists(string xpath) => _doc.DocumentNode.SelectSingleNode(xpath) != null;

        public string GetOuterHtml(string xpath) => _doc.DocumentNode.SelectSingleNode(xpath)?.OuterHtml ?? "";

        public bool Download(string url, string file)
        {
            try
            {
                File.WriteAllBytes(file, Request(url, null, out _));
                return true;
            }
            catch (WebException ex)
            {
                LastError = ex.Message;
                return false;
            }
        }

        /// <summary>Carries out the page-script calls of a script ("name('arg', 'arg', true); ...").</summary>
        public void ExecuteScript(string script)
        {
            // Only the four page-script calls in the switch below are carried out, found by
            // pattern matching; any other script text is ignored, while WebView2 runs the whole
            // script as JavaScript.
            foreach (Match call in Regex.Matches(script, @"(\w+)\(((?:'(?:[^'\\]|\\.)*'|[^)'])*)\);"))
            {
                var args = Regex.Matches(call.Groups[2].Value, @"'((?:[^'\\]|\\.)*)'|(true|false)")
                    .Cast<Match>().Select(m => m.Groups[2].Success ? m.Groups[2].Value : Regex.Unescape(m.Groups[1].Value)).ToList();
                var node = args.Count > 0 && args[0] != "" ? _doc.DocumentNode.SelectSingleNode(args[0]) : null;
                switch (call.Groups[1].Value)
                {
                    case "setInputValue":
                        if (node == null) break;
                        if (node.GetAttributeValue("type", "") == "checkbox")
                        {
                            if (args[2] == "true") node.SetAttributeValue("checked", "checked"); else node.Attributes.Remove("checked");
                        }
                        else node.SetAttributeValue(args[1] == "" ? "value" : args[1], args[2]);
                        break;
                    case "setSelectValue":
                        if (node == null) break;
                        // The option whose text contains the value; "*" in the value stands for any character.
                        var pattern = string.Join(".", args[2].Split('*').Select(Regex.Escape));
                        foreach (var option in node.Descendants("option"))
                        {
                            option.Attributes.Remove("selected");
                        }
                        var hit = node.Descendants("option").FirstOrDefault(o => Regex.IsMatch(OptionText(o), pattern));
                        hit?.SetAttributeValue("selected", "selected");
                        break;
                    case "setClick":
                        if (node != null) Click(node);
                        break;
                    case "navigateFromLinkUrl":
                        if (node != null) Load(new Uri(Source, node.GetAttributeValue("href", "")).ToString(), null);
                        break;
                }
            }
        }

        /// <summary>Follows a link or sends the form around the node; false when nothing was loaded.</summary>
        public bool Click(HtmlNode node)
        {
            if (node.Name == "a")
            {
                return Load(new Uri(Source, HtmlEntity.DeEntitize(node.GetAttributeValue("href", ""))).ToString(), null);
            }
            var form = node.Ancestors("form").FirstOrDefault();
            if (form == null) return false;
            var fields = new List<string>();
            foreach (var f in form.Descendants().Where(d => d.Name == "input" || d.Name == "select" || d.Name == "textarea"))
            {
                string name = f.GetAttributeValue("name", "");
                string type = f.GetAttributeValue("type", "text").ToLower();
                if (name == "" || ((type == "submit" || type == "button") && f != node) || (type == "checkbox" && !f.Attributes.Contains("checked"))) continue;
                string value = f.GetAttributeValue("value", "");
                if (f.Name == "select")
                {
                    var opt = f.Descendants("option").FirstOrDefault(o => o.Attributes.Contains("selected")) ?? f.Descendants("option").FirstOrDefault();
                    value = opt == null ? "" : opt.GetAttributeValue("value", OptionText(opt));
                }
                else if (f.Name == "textarea") value = f.InnerText;
                fields.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(HtmlEntity.DeEntitize(value)));
            }
            string query = string.Join("&", fields);
            string action = new Uri(Source, HtmlEntity.DeEntitize(form.GetAttributeValue("action", Source.ToString()))).ToString();
            // The form is sent without running its onsubmit handler or any page script, as a
            // browser would.
            if (form.GetAttributeValue("method", "get").ToLower() == "post") return Load(action, query);
            return Load(action.Split('?')[0] + "?" + query, null);
        }

        /// <summary>HtmlAgilityPack leaves an option's text beside it, not in it.</summary>
        internal static string OptionText(HtmlNode option) =>
            HtmlEntity.DeEntitize(option.InnerText != "" ? option.InnerText : option.NextSibling?.NodeType == HtmlNodeType.Text ? option.NextSibling.InnerText : "");

        bool Load(string url, string post)
        {
            try
            {
                byte[] data = Request(url, post, out Uri uri);
                Source = uri;
                _doc = new HtmlDocument();
                // Always decoded as UTF-8, whatever charset the response or the page declares,
                // unlike a browser.
                _doc.LoadHtml(Encoding.UTF8.GetString(data));
                LastError = "";
                return true;
            }
            catch (WebException ex)
            {
                LastError = url + ": " + ex.Message;
                return false;
            }
        }

        byte[] Request(string url, string post, out Uri uri)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = _cookies;
            if (post != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] body = Encoding.UTF8.GetBytes(post);
                using (var s = request.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var ms = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(ms);
                uri = response.ResponseUri;
                return ms.ToArray();
            }
        }
    }
}
