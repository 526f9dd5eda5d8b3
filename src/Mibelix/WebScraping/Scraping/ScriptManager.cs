/*
 * Builds the JavaScript snippets that the host runs in its WebView2 page. Most methods return a
 * single call to a page-side function such as setInputValue or setClick, ending in "; ", so that
 * several snippets can be concatenated into one script. String arguments are wrapped in single
 * quotes, while booleans and integers are written as bare literals. GetStartMutationObserverScript
 * instead returns a self-contained script that reports a DOM change back to the host through the
 * WebView2 message channel.
 */
using Mibelix.WebScraping.App;
using Mibelix.WebScraping.ControlFile;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;

namespace Mibelix.WebScraping.Scraping
{
	internal static class ScriptManager
	{
		public static string GetScript_StartMutationObserver()
		{
			// Produces the same text as the overload below with an empty target id.
			var result = string.Format($"startMutationObserver(''); ");

			return result;
		}

		public static string GetScript_StartMutationObserver(string targetId)
		{
			var result = $"startMutationObserver('{targetId}'); ";

			return result;
		}

		public static string GetScript_SetInputValue(string xpath, string value)
		{
			return GetScript_SetInputValue(xpath, "", value);
		}

		public static string GetScript_SetInputValue(string xpath, string propertyName, string value)
		{
			// The xpath, property name and value are JavaScript-encoded.
			var result = $"setInputValue('{HttpUtility.JavaScriptStringEncode(xpath)}', '{HttpUtility.JavaScriptStringEncode(propertyName)}', '{HttpUtility.JavaScriptStringEncode(value)}'); ";

			return result;
		}

		public static string GetScript_SetCheckBoxValue(string xpath, bool value)
		{
			return GetScript_SetCheckBoxValue(xpath, "", value);
		}

		public static string GetScript_SetCheckBoxValue(string xpath, string propertyName, bool value)
		{
			// Reuses setInputValue but passes the flag as an unquoted true or false, so the page
			// receives a boolean rather than a string.
			var result = $"setInputValue('{HttpUtility.JavaScriptStringEncode(xpath)}', '{HttpUtility.JavaScriptStringEncode(propertyName)}', {value.ToString().ToLower()}); ";

			return result;
		}

		public static string GetScript_SetSelectValue(string xpath, string value)
		{
			return GetScript_SetSelectValue(xpath, "", value);
		}

		public static string GetScript_SetSelectValue(string xpath, string propertyName, string value)
		{
			return GetScript_SetSelectValue(xpath, propertyName, value, "");
		}

		public static string GetScript_SetSelectValue(string xpath, string propertyName, string value, string pattern)
		{
			// Each regex match in the value is replaced by an asterisk before encoding; for
			// example, the value "DE12 3456" with the pattern [0-9] becomes "DE** ****". An empty
			// pattern leaves the value as it is.
			if (pattern != "")
			{
				value = Regex.Replace(value, pattern, "*");
			}

			var result = $"setSelectValue('{HttpUtility.JavaScriptStringEncode(xpath)}', '{HttpUtility.JavaScriptStringEncode(propertyName)}', '{HttpUtility.JavaScriptStringEncode(value)}'); ";

			return result;
		}

		public static string GetScript_SetClick(string xpath)
		{
			var result = $"setClick('{HttpUtility.JavaScriptStringEncode(xpath)}'); ";

			return result;
		}

		public static string GetScript_NavigateFromLinkUrl(string elementXpath)
		{
			var result = $"navigateFromLinkUrl('{HttpUtility.JavaScriptStringEncode(elementXpath)}'); ";

			return result;
		}

		public static string GetScript_SetEmptyAction()
		{
			var result = "setEmptyAction(); ";

			return result;
		}

		public static string GetScript_SetNonePointerMode()
		{
			var result = "setNonePointerMode(); ";

			return result;
		}

		public static string GetScript_SetInputDelay(int delay)
		{
			// The delay is written as a bare number, for example setInputDelay(250); .
			var result = $"setInputDelay({delay}); ";

			return result;
		}

		public static string GetScript_SetWebRecordingEventListener()
		{
			var result = "setWebRecordingEventListener(); ";

			return result;
		}

		public static string GetScript_SetWebRecordingResultEventListener()
		{
			var result = "setWebRecordingResultEventListener(); ";

			return result;
		}

		public static string GetScript_PrintMibelixLogo()
		{
			var result = "printMibelixLogo(); ";

			return result;
		}

		public static string GetScript_LogMibelixMessage(string msg)
		{
			var result = $"logMibelixMessage('{HttpUtility.JavaScriptStringEncode(msg)}'); ";

			return result;
		}

		public static string GetStartMutationObserverScript(string targetId)
		{
			var result = "";


			// The target id is placed into a CSS id selector, so it must be valid there;
			// querySelector returns the first matching element.
			result += $"var target = document.querySelector('#{targetId}'); ";
			// The observer watches the target's whole subtree for child and text changes, but only
			// childList mutations are reported; other types are just logged to the console.
			result +=
@"

			console.log(target);

			var observer = new MutationObserver(function(mutations) {
				mutations.forEach(function(mutation) {
					console.log(mutation.type);
					console.log(mutation.target);
					console.log(mutation.target.id);

//if (mutation.target.id == "") {
//return;
//}

					if (mutation.type == 'childList') {";

			// Doubled braces in the interpolated verbatim string become literal braces, giving a
			// JS object whose action is the enum member name and whose data is the id of the
			// mutated element.
			result += $@"
						var message = {{ action: '{Enums.HostAction.mutationObserverCallback.ToString()}', data: mutation.target.id }};";

			// After posting, the observer disconnects, so mutations outside the batch that held
			// the first childList change are never reported; later changes need the script to run
			// again.
			result +=
@"
						var json = JSON.stringify(message);

						console.log(json);

						window.chrome.webview.postMessage(json);

observer.disconnect();

			console.log('endMutationObserver');
					}

				});
			});

			var config = {
				childList: true,
				characterData: true,
				subtree: true
			};

			observer.observe(target, config);

			console.log('startMutationObserver'); ";


			return result;
		}
	}
}
