// Stand-in for the EBICS side of the stand-in bank (stubs/BankEngine/StandInBank.cs): statements and bookings
// for the EBICS stand-in (Ebics.cs).
using System.Linq;
using System.Xml.Linq;

namespace EvviDex.Bank
{
    internal partial class StandInBank
    {
        internal string Statement(XElement konto, System.DateTime von, System.DateTime bis, bool vorgemerkt) => MT940(konto, von, bis, vorgemerkt);

        /// <summary>Books onto the account and, when the other account is one of this bank's, the counter-booking there.</summary>
        internal void Buche(XElement konto, XElement buchung)
        {
            konto.Add(buchung);
            var ziel = Root.Elements("Konto").FirstOrDefault(k => (string)k.Attribute("IBAN") == (string)buchung.Attribute("IBAN"));
            if (ziel != null)
                ziel.Add(new XElement(buchung.Name, buchung.Attribute("Datum"), new XAttribute("Betrag", (-decimal.Parse((string)buchung.Attribute("Betrag"), Inv)).ToString("0.00", Inv)),
                    new XAttribute("Name", (string)konto.Attribute("Inhaber") ?? ""), new XAttribute("IBAN", (string)konto.Attribute("IBAN") ?? ""), new XAttribute("BIC", BIC), buchung.Attribute("VWZ")));
        }
    }
}
