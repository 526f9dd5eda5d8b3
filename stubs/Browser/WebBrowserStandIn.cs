// Stand-in for the WinForms WebBrowser (the Internet Explorer engine) that 014's scrapers drive through frmBrowser.
// A control that shows nothing: it loads pages through WebViewStandIn (plain HTTP, no JavaScript) and hands their HTML
// on as the HtmlDocument/HtmlElement/HtmlElementCollection the scrapers read. Declared in the scrapers' namespace, these
// types take the place of System.Windows.Forms' ones there. As with the engine, Navigated and DocumentCompleted come
// after Navigate or a click has returned (through the window's message queue).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using HtmlAgilityPack;
using Mibelix.WebScraping.Web;

namespace Mibelix.Banco.Scraping
{
    /// <summary>
    /// Unlike the WinForms WebBrowser, this control draws nothing; it only loads pages and raises
    /// events.
    /// </summary>
    public class WebBrowser : Control
    {
        readonly WebViewStandIn mEngine = new WebViewStandIn();

        public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;
        public event WebBrowserNavigatedEventHandler Navigated;

        /// <summary>
        /// Only stored. No scripts run here, so it has no effect, whereas in WinForms it keeps
        /// script error dialogs from showing.
        /// </summary>
        public bool ScriptErrorsSuppressed { get; set; }
        public Uri Url => mEngine.Source;
        public string DocumentText => mEngine.Html;
        public HtmlDocument Document => mEngine.Source == null ? null : new HtmlDocument(this, mEngine.Document);

        public void Navigate(string url) => Later(() => mEngine.Navigate(url));

        internal void Click(HtmlNode node) => Later(() => mEngine.Click(node));

        void Later(Func<bool> load)
        {
            BeginInvoke((Action)(() =>
            {
                if (!load()) return;
                Navigated?.Invoke(this, new WebBrowserNavigatedEventArgs(Url));
                DocumentCompleted?.Invoke(this, new WebBrowserDocumentCompletedEventArgs(Url));
            }));
        }
    }

    public class HtmlDocument
    {
        readonly WebBrowser mBrowser;
        readonly HtmlAgilityPack.HtmlDocument mDoc;

        internal HtmlDocument(WebBrowser browser, HtmlAgilityPack.HtmlDocument doc)
        {
            mBrowser = browser;
            mDoc = doc;
        }

        public HtmlElement Body => HtmlElement.Of(mBrowser, mDoc.DocumentNode.SelectSingleNode("//body") ?? mDoc.DocumentNode);

        public HtmlElement GetElementById(string id) =>
            HtmlElement.Of(mBrowser, mDoc.GetElementbyId(id));

        /// <summary>
        /// Searches only the body, or the whole document when there is no body, whereas the
        /// WinForms call also finds elements in the head.
        /// </summary>
        public HtmlElementCollection GetElementsByTagName(string tag) => Body.GetElementsByTagName(tag);
    }

    public class HtmlElement
    {
        readonly WebBrowser mBrowser;
        readonly HtmlNode mNode;

        HtmlElement(WebBrowser browser, HtmlNode node)
        {
            mBrowser = browser;
            mNode = node;
        }

        internal static HtmlElement Of(WebBrowser browser, HtmlNode node) => node == null ? null : new HtmlElement(browser, node);

        public string Id => mNode.Id;
        public string Name => mNode.GetAttributeValue("name", "");
        public string TagName => mNode.Name.ToUpperInvariant();
        public string InnerText => mNode.Name == "option" ? WebViewStandIn.OptionText(mNode) : HtmlEntity.DeEntitize(mNode.InnerText);
        public string InnerHtml => mNode.InnerHtml;
        public string OuterHtml => mNode.OuterHtml;
        public bool Enabled => !mNode.Attributes.Contains("disabled");
        public HtmlElementCollection Children => new HtmlElementCollection(mBrowser, mNode.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element));

        public HtmlElementCollection GetElementsByTagName(string tag) =>
            new HtmlElementCollection(mBrowser, mNode.Descendants(tag.ToLowerInvariant()));

        /// <summary>The engine's attribute names: "className" is the class attribute.</summary>
        static string Attribute(string name) => name == "className" ? "class" : name;

        public string GetAttribute(string name) => mNode.GetAttributeValue(Attribute(name), "");

        public void SetAttribute(string name, string value)
        {
            if (name == "selected")
            {
                // One option of a list is selected.
                foreach (var option in mNode.Ancestors("select").SelectMany(s => s.Descendants("option")))
                {
                    option.Attributes.Remove("selected");
                }
            }
            mNode.SetAttributeValue(Attribute(name), value);
        }

        public object InvokeMember(string method)
        {
            // Only "click" is carried out, and null is always returned; WinForms invokes any named
            // DOM method and returns its result.
            if (method == "click") mBrowser.Click(mNode);
            return null;
        }

        /// <summary>
        /// Empty here; in WinForms it moves input focus to the element.
        /// </summary>
        public void Focus() { }
    }

    public class HtmlElementCollection : IEnumerable
    {
        readonly WebBrowser mBrowser;
        readonly List<HtmlNode> mNodes;

        internal HtmlElementCollection(WebBrowser browser, IEnumerable<HtmlNode> nodes)
        {
            mBrowser = browser;
            mNodes = nodes.ToList();
        }

        public int Count => mNodes.Count;
        public HtmlElement this[int index] => HtmlElement.Of(mBrowser, mNodes[index]);

        public HtmlElementCollection GetElementsByName(string name) =>
            new HtmlElementCollection(mBrowser, mNodes.Where(n => n.GetAttributeValue("name", "") == name));

        public IEnumerator GetEnumerator() => mNodes.Select(n => HtmlElement.Of(mBrowser, n)).GetEnumerator();
    }
}
