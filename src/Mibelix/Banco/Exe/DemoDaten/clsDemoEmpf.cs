/*
 * Holds a fixed list of demo payees as embedded XML and turns each element into a clsDemoEmpfDaten
 * record. The attributes are n name, i IBAN, w amount, v purpose, g GV code, m first month, t
 * period, x variation and k category. Parse must run before Daten or Item are used. NextMonat and
 * NextJahr are not filled by Parse.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Mibelix.Banco.Exe.DemoDaten
{
    /// <summary>
    /// Ein Demo-Empfänger: Name, Konto, Betrag (Vorzeichen = Ein-/Ausgang), Verwendungszweck,
    /// GV-Code, Kategorie (ID in FixData/BanCoRegeln.arg), erster Monat, Turnus in Monaten (0 = unregelmäßig) und Schwankung in Prozent.
    /// NextMonat/NextJahr führt DemoDaten.Umsätze beim Erzeugen.
    /// </summary>
    internal class clsDemoEmpfDaten
    {
        public string Name = "";
        public string IBAN = "";
        public string BIC = "";
        /// <summary>
        /// The amount is kept as text with a decimal comma, for example "-84,00". The sign shows
        /// the direction: "2450,00" for salary coming in and "-780,00" for rent going out.
        /// </summary>
        public string Betrag = "";
        public string Vwz = "";
        public string GVCode = "";
        public int Kategorie;
        public int Monat;
        /// <summary>
        /// Example from the list: "Versicherung AG" has m="1" and t="3", meaning it starts in month
        /// 1 with a 3-month period. The supermarket has t="0", meaning it is irregular, with a 40
        /// percent variation.
        /// </summary>
        public int Turnus;
        public int Var;
        public int NextMonat;
        public int NextJahr;
    }

    /// <summary>
    /// Die Liste der Demo-Empfänger (DemoDaten.xml), aus der DemoDaten Umsätze, Aufträge und Bestände erzeugt.
    /// </summary>
    internal class clsDemoEmpf
    {
        private const string DemoDatenXml = @"<DemoDaten>
<e n=""Stadtwerke Musterstadt"" i=""DE81100200300004711000"" w=""-84,00"" v=""Abschlag Strom und Gas"" g=""005"" m=""1"" t=""1"" x=""5"" k=""6""/>
<e n=""Gehalt Musterfirma GmbH"" i=""DE52100200300004711037"" w=""2450,00"" v=""Gehalt"" g=""051"" m=""1"" t=""1"" x=""0"" k=""21""/>
<e n=""Wohnbau Vermietung"" i=""DE23100200300004711074"" w=""-780,00"" v=""Miete Wohnung"" g=""020"" m=""1"" t=""1"" x=""0"" k=""5""/>
<e n=""Versicherung AG"" i=""DE91100200300004711111"" w=""-42,50"" v=""Beitrag Hausrat"" g=""005"" m=""1"" t=""3"" x=""0"" k=""7""/>
<e n=""Telefon Mobilfunk"" i=""DE62100200300004711148"" w=""-29,99"" v=""Mobilfunk Rechnung"" g=""005"" m=""1"" t=""1"" x=""10"" k=""8""/>
<e n=""Supermarkt Frisch"" i=""DE33100200300004711185"" w=""-65,40"" v=""Einkauf"" g=""005"" m=""1"" t=""0"" x=""40"" k=""2""/>
<e n=""Tankstelle am Ring"" i=""DE04100200300004711222"" w=""-55,00"" v=""Tanken"" g=""005"" m=""1"" t=""0"" x=""30"" k=""10""/>
<e n=""Kaufhaus Zentrum"" i=""DE72100200300004711259"" w=""-120,00"" v=""Einkauf Kleidung"" g=""020"" m=""2"" t=""2"" x=""50"" k=""3""/>
<e n=""Rundfunkbeitrag"" i=""DE43100200300004711296"" w=""-55,08"" v=""Beitrag Quartal"" g=""005"" m=""1"" t=""3"" x=""0"" k=""13""/>
<e n=""Sportverein 1900 e.V."" i=""DE14100200300004711333"" w=""-15,00"" v=""Mitgliedsbeitrag"" g=""005"" m=""1"" t=""1"" x=""0"" k=""12""/>
<e n=""Kindergeld Familienkasse"" i=""DE82100200300004711370"" w=""250,00"" v=""Kindergeld"" g=""051"" m=""1"" t=""1"" x=""0"" k=""22""/>
<e n=""Zeitungsverlag"" i=""DE53100200300004711407"" w=""-32,90"" v=""Abonnement"" g=""005"" m=""1"" t=""1"" x=""0"" k=""13""/>
<e n=""Apotheke am Markt"" i=""DE24100200300004711444"" w=""-18,75"" v=""Rezept"" g=""020"" m=""3"" t=""2"" x=""60"" k=""14""/>
<e n=""Finanzamt Musterstadt"" i=""DE92100200300004711481"" w=""-310,00"" v=""Einkommensteuer"" g=""020"" m=""3"" t=""3"" x=""0"" k=""15""/>
<e n=""Baeckerei Korn"" i=""DE63100200300004711518"" w=""-12,30"" v=""Brot und Broetchen"" g=""005"" m=""1"" t=""0"" x=""40"" k=""2""/>
<e n=""Zinsgutschrift"" i=""DE34100200300004711555"" w=""4,12"" v=""Zinsen"" g=""051"" m=""3"" t=""3"" x=""20"" k=""23""/>
</DemoDaten>";

        /// <summary>
        /// The list is empty until Parse is called.
        /// </summary>
        public List<clsDemoEmpfDaten> Daten = new List<clsDemoEmpfDaten>();

        public clsDemoEmpfDaten Item(int Index)
        {
            // An index outside 0 to Daten.Count-1 throws ArgumentOutOfRangeException.
            return Daten[Index];
        }

        public void Parse()
        {
            // Clearing first means that a second call to Parse rebuilds the list rather than
            // doubling it.
            Daten.Clear();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(DemoDatenXml);
            // The cast to XmlElement requires every child of the root to be an element. Whitespace
            // is dropped by LoadXml by default, but an XML comment here would throw.
            foreach (XmlElement e in doc.DocumentElement.ChildNodes)
            {
                Daten.Add(new clsDemoEmpfDaten
                {
                    Name = e.GetAttribute("n"),
                    IBAN = e.GetAttribute("i"),
                    BIC = "TESTDEFFXXX",
                    Betrag = e.GetAttribute("w"),
                    Vwz = e.GetAttribute("v"),
                    GVCode = e.GetAttribute("g"),
                    Monat = Convert.ToInt32(e.GetAttribute("m")),
                    Turnus = Convert.ToInt32(e.GetAttribute("t")),
                    Var = Convert.ToInt32(e.GetAttribute("x")),
                    Kategorie = Convert.ToInt32(e.GetAttribute("k"))
                });
            }
        }
    }
}
