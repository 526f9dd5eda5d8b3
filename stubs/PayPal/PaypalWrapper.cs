// Stand-in for the PayPal service and its client wrapper Mibelix.Banco.Paypal.PaypalWrapper (PayPal's API can't be
// reached here): only the members 040 MibelixNet calls. The PayPal account is an account of the stand-in bank
// (stubs/BankEngine, Bank.xml) whose number is the API user name; the API password is its user's PIN.
// Balances and transactions come from its bookings (amounts "1234,56", dates yyyyMMdd).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using EvviDex.Bank;

namespace Mibelix.Banco.Paypal
{
    public enum Response { Success, Failure, FailureWithWarning, Partial, SuccessWithWarning, Unknown, Warning }

    public class Credentials
    {
        public string ApiUsername { get; set; }
        public string ApiPassword { get; set; }
        public string ApiKey { get; set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public int Records { get; set; }
        public bool Cancel { get; set; }
    }

    public class PaypalDetails { public string Subject { get; set; } = ""; public string Note { get; set; } = ""; }

    public class PaypalResultItem
    {
        public string Betrag { get; set; } = "";
        public string NettoBetrag { get; set; } = "";
        public string Gebuehr { get; set; } = "";
        public string Waehrung { get; set; } = "EUR";
        public string BuchungsDatum { get; set; } = "";
        public string BuchungsId { get; set; } = "";
        public string Typ { get; set; } = "";
        public string Status { get; set; } = "";
        public string Name { get; set; } = "";
        public string Email { get; set; } = "";
        public string PaypalTimestamp { get; set; } = "";
        public PaypalDetails Details { get; set; } = new PaypalDetails();
        public string ErrorCode { get; set; } = "";
        public string ErrorShortMessage { get; set; } = "";
        public string ErrorLongMessage { get; set; } = "";
    }

    public class PaypalResult
    {
        public Response Response { get; set; }
        public List<PaypalResultItem> Items { get; } = new List<PaypalResultItem>();
    }

    public class PaypalWrapper
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly List<string> mLog = new List<string>();
        public Credentials Credentials { get; set; }
        public bool Details { get; set; }
        public event EventHandler<ProgressEventArgs> OnProgress;
        public string GetLog() => string.Join(Environment.NewLine, mLog);

        XElement Konto(PaypalResult r)
        {
            var bank = StandInBank.Open(null);
            var konto = bank?.Root.Elements("Konto").FirstOrDefault(k => (string)k.Attribute("Nummer") == Credentials?.ApiUsername);
            var user = konto == null ? null : bank.FindUser((string)konto.Attribute("Benutzer"));
            if (user != null && (string)user.Attribute("PIN") == Credentials.ApiPassword) return konto;
            r.Response = Response.Failure;
            r.Items.Add(new PaypalResultItem { ErrorCode = "10002", ErrorShortMessage = "Security error", ErrorLongMessage = "Security header is not valid" });
            mLog.Add("Anmeldung abgelehnt: " + Credentials?.ApiUsername);
            return null;
        }

        static string Fmt(decimal d) => d.ToString("0.00", Inv).Replace('.', ',');

        public PaypalResult HoleSaldo()
        {
            var r = new PaypalResult();
            var k = Konto(r);
            if (k == null) return r;
            decimal s = StandInBank.SaldoBis(k, DateTime.Today);
            r.Items.Add(new PaypalResultItem { Betrag = Fmt(s), Waehrung = (string)k.Attribute("Waehrung") ?? "EUR", BuchungsDatum = DateTime.Today.ToString("yyyyMMdd") });
            mLog.Add("Saldo " + Fmt(s));
            return r;
        }

        /// <summary>The transactions from von to bis (yyyyMMdd; empty: open).</summary>
        public PaypalResult HoleUmsaetze(string von, string bis)
        {
            var r = new PaypalResult();
            var k = Konto(r);
            if (k == null) return r;
            int n = 0;
            foreach (var b in k.Elements("Buchung").Where(b => string.CompareOrdinal((string)b.Attribute("Datum"), von ?? "") >= 0 && (string.IsNullOrEmpty(bis) || string.CompareOrdinal((string)b.Attribute("Datum"), bis) <= 0)))
            {
                string datum = (string)b.Attribute("Datum");
                decimal betrag = StandInBank.BBetrag(b);
                // Each transaction gets a fee of "0,00" and a net amount equal to its gross
                // amount, whereas PayPal reports the fee of a payment separately.
                r.Items.Add(new PaypalResultItem { Betrag = Fmt(betrag), NettoBetrag = Fmt(betrag), Gebuehr = "0,00", Waehrung = (string)k.Attribute("Waehrung") ?? "EUR",
                    BuchungsDatum = datum, BuchungsId = datum + "-" + (++n), Typ = betrag < 0 ? "Payment" : "Transfer", Status = "Completed", Name = (string)b.Attribute("Name") ?? "",
                    PaypalTimestamp = datum + "T00:00:00Z" + n, Details = new PaypalDetails { Subject = Details ? (string)b.Attribute("VWZ") ?? "" : "" } });
                var e = new ProgressEventArgs { Records = n };
                OnProgress?.Invoke(this, e);
                if (e.Cancel) { r.Response = Response.Partial; return r; }
            }
            r.Response = Response.Success;
            mLog.Add(n + " Umsätze");
            return r;
        }

        /// <summary>The transactions since the timestamp of the last one fetched.</summary>
        public PaypalResult HoleUmsaetzeByTimestamp(string timestamp, string bis) => HoleUmsaetze((timestamp ?? "").Length >= 8 ? timestamp.Substring(0, 8) : "", bis);
    }
}
