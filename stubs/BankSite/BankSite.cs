// Stand-in for the vendor's scraping services (SOAP: ScrapingControlFile.asmx, SupportedScrapingInstitutes.asmx,
// Service1.asmx) and for a bank's web site (DKB credit-card online banking), made for the 019 DKB scraper and 014's older one.
// Listens on 127.0.0.1 only; the program is pointed at it by BanCo.ini [Scraping] URL=http://127.0.0.1:<Port>/
// (tests start it; it does not run inside the program). The site: /banking (login form), POST /banking/login
// (user/PIN as given to the constructor; wrong ones give the login page with an error), /banking/umsaetze
// (account, date range; with dates: the booking table), /banking/logout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace Mibelix.Banco.Stubs
{
    public class BankSite : IDisposable
    {
        const string NS = "http://services.vendor.example/";
        public const int CONTROLFILE_VERSION = 3;

        readonly HttpListener mListener = new HttpListener();
        readonly string mUser, mPin, mKarte;
        public string Saldo = "1.234,56 EUR";
        /// <summary>Buchungen: Valuta, Buchungstag (dd.MM.yyyy), Text, Betrag.</summary>
        public readonly List<string[]> Buchungen = new List<string[]>();
        public readonly List<string> Anfragen = new List<string>();

        public BankSite(string user, string pin, string karte)
        {
            mUser = user; mPin = pin; mKarte = karte;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            mListener.Prefixes.Add(Url);
            mListener.Start();
            new Thread(Annehmen) { IsBackground = true }.Start();
        }

        public string Url { get; private set; }

        void Annehmen()
        {
            try
            {
                while (true)
                {
                    var ctx = mListener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Bearbeiten(ctx));
                }
            }
            catch (HttpListenerException) { }
            catch (ObjectDisposedException) { }
        }

        void Bearbeiten(HttpListenerContext ctx)
        {
            string body;
            using (var r = new System.IO.StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
            string pfad = ctx.Request.Url.AbsolutePath;
            lock (Anfragen) Anfragen.Add(ctx.Request.HttpMethod + " " + pfad);
            string antwort, typ = "text/html; charset=utf-8";
            if (pfad.EndsWith(".asmx"))
            {
                typ = "text/xml; charset=utf-8";
                antwort = Soap(body);
            }
            else
            {
                var form = HttpUtility.ParseQueryString(ctx.Request.HttpMethod == "POST" ? body : ctx.Request.Url.Query.TrimStart('?'));
                bool angemeldet = ctx.Request.Cookies["session"]?.Value == "ok";
                if (pfad == "/banking/login")
                {
                    angemeldet = form["username"] == mUser && form["pin"] == mPin;
                    if (angemeldet) ctx.Response.AppendCookie(new Cookie("session", "ok", "/"));
                    antwort = angemeldet ? Finanzstatus() : Login("Anmeldung fehlgeschlagen: Benutzername oder PIN falsch.");
                }
                else if (pfad == "/banking/umsaetze" && angemeldet) antwort = Umsaetze(form["konto"], form["von"], form["bis"]);
                else if (pfad == "/banking/logout") antwort = Seite("<p>Sie wurden abgemeldet.</p>");
                else antwort = Login("");
            }
            byte[] daten = Encoding.UTF8.GetBytes(antwort);
            ctx.Response.ContentType = typ;
            ctx.Response.ContentLength64 = daten.Length;
            ctx.Response.OutputStream.Write(daten, 0, daten.Length);
            ctx.Response.Close();
        }

        static string Seite(string inhalt) => "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Banking</title></head><body>" + inhalt + "</body></html>";

        static string Login(string fehler) => Seite((fehler == "" ? "" : "<div class=\"error\">" + fehler + "</div>") +
            "<form id=\"loginForm\" method=\"post\" action=\"/banking/login\"><input type=\"text\" id=\"username\" name=\"username\"/>" +
            "<input type=\"password\" id=\"pin\" name=\"pin\"/><button type=\"submit\" id=\"anmelden\" name=\"anmelden\" value=\"1\">Anmelden</button></form>");

        string Finanzstatus() => Seite("<div id=\"saldo\" class=\"clearfix module accountBalance\">Saldo: <span class=\"floatRight\">" + Saldo + "</span></div>" +
            "<a id=\"umsatzLink\" href=\"/banking/umsaetze\">Umsätze</a>");

        string Umsaetze(string konto, string von, string bis)
        {
            string maskiert = mKarte.Substring(0, 4) + new string('*', mKarte.Length - 8) + mKarte.Substring(mKarte.Length - 4);
            string html = "<form id=\"umsatzForm\" method=\"get\" action=\"/banking/umsaetze\"><select id=\"konto\" name=\"konto\"><option value=\"0\">Girokonto 1234567890</option>" +
                "<option value=\"1\">" + maskiert + " Visa Kreditkarte</option></select><input type=\"text\" id=\"von\" name=\"von\"/><input type=\"text\" id=\"bis\" name=\"bis\"/>" +
                "<input type=\"submit\" id=\"anzeigen\" name=\"anzeigen\" value=\"Umsätze anzeigen\"/></form>";
            if (von != null && konto == "1")
            {
                html += "<table id=\"umsatzTabelle\" class=\"creditcardtransactionsTable\"><thead><tr><th>Datum</th><th>Beschreibung</th><th>Betrag</th><th>Währung</th></tr></thead><tbody>";
                foreach (var b in Buchungen.Where(x => Datum(x[1]) >= Datum(von) && Datum(x[1]) <= Datum(bis)))
                {
                    html += "<tr><td class=\"transactionDate\"><span>" + b[0] + "</span><span>" + b[1] + "</span></td><td class=\"transactionText\">" + SecurityElement.Escape(b[2]) +
                        "</td><td headers=\"amount\"><span>" + b[3] + "</span></td><td headers=\"currency\">EUR</td><td><a href=\"#\">Details</a></td></tr>";
                }
                html += "</tbody></table><div class=\"clearfix module accountBalance\">Saldo: <span class=\"floatRight\">" + Saldo + "</span></div>" +
                    "<a id=\"logout\" href=\"/banking/logout\">Abmelden</a>";
            }
            return Seite(html);
        }

        static DateTime Datum(string s) => DateTime.ParseExact(s, "dd.MM.yyyy", CultureInfo.InvariantCulture);

        /// <summary>The control file for the 019 DKB scraper, pointing at this site.</summary>
        public string Steuerdatei() =>
            "<controlfile version=\"" + CONTROLFILE_VERSION + "\" mindllversion=\"0.0.0\">" +
            "<route name=\"default\"><page id=\"login\"/><page id=\"finanzstatus\"/><page id=\"umsatzsuche\"/><page id=\"umsaetze\"/></route>" +
            "<page id=\"login\" url=\"" + Url + "banking\" identifier=\"//form[@id='loginForm']\">" +
            Control("username", "<action type=\"input\" value=\"datasource:Username\"/>") + Control("pin", "<action type=\"input\" value=\"datasource:Password\"/>") +
            Control("anmelden", "<action type=\"click\"/>") + "</page>" +
            "<page id=\"finanzstatus\" identifier=\"//div[@id='saldo']\">" + Control("saldo", "<action type=\"result\" datatype=\"AccountBalance\"/>") +
            Control("umsatzLink", "<action type=\"link\"/>") + "</page>" +
            "<page id=\"umsatzsuche\" identifier=\"//form[@id='umsatzForm']\">" +
            Control("konto", "<action type=\"select\" value=\"datasource:AccountNumber\" pattern=\"(?&lt;=^\\d{4}\\d*)\\d(?=\\d*\\d{4}$)\"/>") +
            Control("von", "<action type=\"input\" value=\"datasource:Date1\"/>") + Control("bis", "<action type=\"input\" value=\"datasource:Date2\"/>") +
            Control("anzeigen", "<action type=\"click\"/>") + "</page>" +
            "<page id=\"umsaetze\" identifier=\"//table[@id='umsatzTabelle']\">" + Control("umsatzTabelle", "<action type=\"result\" datatype=\"SingleResultRow\"/>") +
            Control("logout", "<action type=\"click\"/>") + "</page></controlfile>";

        /// <summary>The step script (htmlnodes) for 014's DKB scraper, pointing at this site.</summary>
        public string Skript() =>
            "<htmlnodes url=\"" + Url + "banking\" version=\"" + CONTROLFILE_VERSION + "\">" +
            "<htmlnode type=\"input\" id=\"username\" value=\"username\"/><htmlnode type=\"input\" id=\"pin\" value=\"password\"/>" +
            "<htmlnode type=\"button\" id=\"anmelden\"/><htmlnode type=\"a\" value=\"" + Url + "banking/umsaetze\"/>" +
            "<htmlnode type=\"select\" id=\"konto\" name=\"konto\"/><htmlnode type=\"input\" id=\"von\" value=\"vonDatum\"/>" +
            "<htmlnode type=\"input\" id=\"bis\" value=\"bisDatum\"/><htmlnode type=\"button\" id=\"anzeigen\"/><htmlnode type=\"span\"/>" +
            "<htmlnode type=\"a\" value=\"" + Url + "banking/logout\"/></htmlnodes>";

        static string Control(string id, string actions) => "<control><attributes><id>" + id + "</id></attributes>" + actions + "</control>";

        string Soap(string anfrage)
        {
            string methode = Regex.Match(anfrage, @"<soap:Body>\s*<(\w+)").Groups[1].Value;
            string ergebnis = "";
            if (methode == "getActualControlFileVersion") ergebnis = CONTROLFILE_VERSION.ToString();
            else if (methode == "getActualControlFile")
                ergebnis = "<Version>" + CONTROLFILE_VERSION + "</Version><ControlFileContent>" + SecurityElement.Escape(Steuerdatei()) + "</ControlFileContent><ExtraInformation />";
            else if (methode == "getSupportedScrapingInstituts")
                ergebnis = "<ScrapingInstitut><BLZ>12030000</BLZ><Bankname>Deutsche Kreditbank (DKB)</Bankname><GVs>HKKAZ,HKSAL</GVs><Kommentar /><BankIcon>dkb</BankIcon>" +
                    "<BezeichnungBenutzername>Anmeldename</BezeichnungBenutzername><BezeichnungKonto>Kartennummer</BezeichnungKonto></ScrapingInstitut>";
            else if (methode == "GetScrapingScript2") ergebnis = SecurityElement.Escape(Skript());
            else if (methode == "GetScriptVersion2") ergebnis = CONTROLFILE_VERSION.ToString();
            else if (methode == "GetScriptInfo") ergebnis = "_STATUS_OK_";
            else if (methode == "GetMinDLLVersion") ergebnis = "0";
            else if (methode == "GetUnterstuetzteScrapingBanken") ergebnis = "<string>12030000+Deutsche Kreditbank (DKB)+HKKAZ,HKSAL</string>";
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + methode +
                "Response xmlns=\"" + NS + "\"><" + methode + "Result>" + ergebnis + "</" + methode + "Result></" + methode + "Response></soap:Body></soap:Envelope>";
        }

        public void Dispose()
        {
            mListener.Close();
        }
    }
}
