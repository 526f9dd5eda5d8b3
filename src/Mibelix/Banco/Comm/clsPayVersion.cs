/*
 * One purchasable version: its gardaRiaState plus name, description, URL and price strings, filled
 * from one 8-field group by clsPayData.WerteAusPDT.
 */
using System;

namespace Mibelix.Banco.Comm
{
    class clsPayVersion
    {
        public gardaRiaState Version;
        public string Name;
        public string Preis;
        public string PreisNeu;
        public string Beschreibung;
        public string ModulPreis;
        public string PlatzPreis;
        public string Url;
    }
}
