/*
 * Holds the price and payment data of an "AIPDT" message: fixed header fields followed by one
 * clsPayVersion per purchasable version. SplitPayData parses a raw string into an HbciSegment and
 * hands its first element to WerteAusPDT, which fills the fields by position. MakePayDataString
 * writes the same layout back through SendPuffer. GetPayByVersion returns the first version with a
 * matching state, or null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Comm
{
    class clsPayData
    {
        public gardaRiaState OldRegVer;                  // alte Bank-Registrierungsversion
        public string OldVerNr;                         // Bankregistrierungsnummer
        public string BIC;                              // BIC
        public string IBAN;                             // IBAN
        public string VWZ;                              // VWZ neuer Name
        public string Name;                             // Name des Empfängers
        public int AnzPlaetzeVerguenstigt;              // bis zu 20 Arbeitsplätze preisreduziert
        public string UpdatePreisProPlatz;              // Updatepreis je Arbeitsplatz
        /// <summary>
        /// Index of the first repeating 8-field version group; each later group starts 8 positions
        /// further on.
        /// </summary>
        const int REPEAT = 12;                          // 1. Param nach 12 Feldern beginnt
        
        private List<clsPayVersion> mVersions = new List<clsPayVersion>();

        public void Clear()
        {
            OldRegVer = gardaRiaState.Blocked;
            AnzPlaetzeVerguenstigt = 0;
            UpdatePreisProPlatz = "";
            BIC = "";
            IBAN = "";
            VWZ = "";
            Name = "";
            Versions.Clear();
        }

        public List<clsPayVersion> Versions
        {
            get { return mVersions; }
        }
        public clsPayVersion GetPayByVersion(gardaRiaState version)
        {
            foreach(clsPayVersion pv in mVersions)
            {
                if (pv.Version == version) return pv;
            }
            return null;
        }

        internal bool WerteAusPDT(MibelixElement el)
        {
            try
            {
                bool success = false;
                // Header fields are read from the fixed positions 3 to 11; position 9 is not read.
                if (el.SubElemente.Count < 11) return false;
                mVersions.Clear();
                // OldRegVer and each Version go through LicFile.GetInt before the cast, so the
                // enum can end up holding a value that has no named member.
                OldRegVer = (gardaRiaState)LicFile.GetInt(el.SubElemente[3].Value);
                OldVerNr = el.SubElemente[4].Value;
                AnzPlaetzeVerguenstigt = MibelixProcs.StringToInt(el.SubElemente[5].Value);
                // Counts outside 0..20 are replaced by 0, e.g. 25 becomes 0 rather than 20.
                if (AnzPlaetzeVerguenstigt > 20 || AnzPlaetzeVerguenstigt < 0) AnzPlaetzeVerguenstigt = 0;
                UpdatePreisProPlatz = el.SubElemente[6].Value;
                Name = el.SubElemente[7].Value;
                VWZ = el.SubElemente[8].Value;
                IBAN = el.SubElemente[10].Value;
                BIC = el.SubElemente[11].Value;
                // The loop runs while i <= Count-5. With 20 sub-elements, i=12 reads positions
                // 12..19 and i=20 stops, giving one version; with 28 it reads groups at 12 and 20.
                for (int i = REPEAT; i <= el.SubElemente.Count - 5; i += 8)
                {
                    clsPayVersion tVersion = new clsPayVersion();
                    tVersion.Name = el.SubElemente[i].Value;
                    tVersion.Preis = el.SubElemente[i + 1].Value;
                    tVersion.Url = el.SubElemente[i + 2].Value;
                    tVersion.PreisNeu = el.SubElemente[i + 3].Value;
                    tVersion.Version = (gardaRiaState)LicFile.GetInt(el.SubElemente[i + 4].Value);
                    tVersion.Beschreibung = el.SubElemente[i + 5].Value;
                    tVersion.ModulPreis = el.SubElemente[i + 6].Value;
                    tVersion.PlatzPreis = el.SubElemente[i + 7].Value;
                    mVersions.Add(tVersion);
                    success = true;

                    tVersion = null;
                }
                if (success == true)
                {
                    MakePayDataString();
                }
                // true is returned once the header is read, whether or not any version group
                // followed; any exception shows its message and yields false.
                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "WerteAusPDT");
                return false;
            }
        }

        internal bool SplitPayData(string data)
        {
            HbciSegment seg = new HbciSegment(data, true);
            if (seg.Elemente.Count > 0)
            {
                // Only the first element is used, and it must have more than 2 sub-elements to be
                // passed on.
                if (seg.Elemente[0].SubElemente.Count > 2)
                {
                    MibelixElement elem = seg.Elemente[0];
                    return WerteAusPDT(elem);
                }
            }
            return false;
        }

        internal string MakePayDataString()
        {
            SendPuffer blo = new SendPuffer("AIPDT");
            blo.Add((int)OldRegVer);
            blo.Add(OldVerNr);
            blo.Add(AnzPlaetzeVerguenstigt);
            blo.Add(UpdatePreisProPlatz);
            blo.Add(Name);
            blo.Add(VWZ);
            // The empty strings fill the slots WerteAusPDT skips (position 9) or reads as Url
            // (i+2), so field positions match the parsed layout; Url itself is not written back.
            blo.Add("");
            blo.Add(IBAN);
            blo.Add(BIC);
            for (int i = 0; i < mVersions.Count; i++)
            {
                clsPayVersion tVersion = (clsPayVersion)mVersions[i];
                blo.Add(tVersion.Name);
                blo.Add(tVersion.Preis);
                blo.Add("");
                blo.Add(tVersion.PreisNeu);
                blo.Add((int)tVersion.Version);
                blo.Add(tVersion.Beschreibung);
                blo.Add(tVersion.ModulPreis);
                blo.Add(tVersion.PlatzPreis);
            }
            return blo.Puffer;
        }
    }
}
