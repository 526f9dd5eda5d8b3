namespace Mibelix.Banco.Send
{
    using System;
    using System.Collections.Generic;
    using Mibelix.Banco.Procs;

    /// <summary>
    ///     Kollektion von Banken für den Versand
    /// </summary>
    internal class colBanken
    {
        private List<clsBank> mBanken = new List<clsBank>();                        // eine Liste mit einzelnen Banken

        /// <summary>
        ///     Bezeichnet die aktuell ausgewählte Bank
        /// </summary>
        public int Active;

        /// <summary>
        ///     Fügt eine Bank der Liste hinzu
        /// </summary>
        /// <returns>Die hinzugefügte Bank</returns>
        public clsBank Add()
        {
            // Always appends, even if a bank with the same BankID is already in the list; use
            // ItemByid first to avoid duplicates.
            var bank = new clsBank();
            mBanken.Add(bank);
            // Only the first added bank sets Active to 0; later adds leave the selected index
            // unchanged.
            if (mBanken.Count == 1)                                                 // erste Bank, Sie ist automatisch aktiv
                Active = 0;

            return bank;
        }

        /// <summary>
        ///     Löscht alle Banken
        /// </summary>
        public void Clear()
        {
            // Active is not reset here, so after Clear ItemActive returns null until a bank is
            // added again.
            mBanken.Clear();
        }

        /// <summary>
        ///     Anzahl der gespeicherten Banken
        /// </summary>
        public int Count => mBanken.Count;

        /// <summary>
        ///     Bankenliste
        /// </summary>
        public List<clsBank> Items => mBanken;

        /// <summary>
        ///     Sucht eine Bank an Hand des Datenbank-Schlüssels
        /// </summary>
        /// <param name="BankId">BankID aus der Datenbank</param>
        /// <returns>die gefundene Bank oder null</returns>
        public clsBank ItemByid(int BankId)
        {
            // Linear search that returns the first match, so with duplicate BankIDs only the
            // earliest entry is found.
            for (var i = 0; i < mBanken.Count; i++)
                if (mBanken[i].BankID == BankId)
                    return mBanken[i];

            return null;
        }

        /// <summary>
        ///     Die aktuelle Bank
        /// </summary>
        public clsBank ItemActive
        {
            get
            {
                // Returns null rather than throwing when Active is negative or past the end, for
                // example after Clear.
                if ((Active >= 0) && (Active < mBanken.Count))
                {
                    return mBanken[Active];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        ///     Sortiert die Liste nach definierter Konten-Nr
        /// </summary>
        public void Sort()
        {
            // Each bank sorts its own accounts first, because clsBank.Sort sets the bank's Nr from
            // its lowest account Nr, and the list order below depends on that Nr.
            foreach (var t in mBanken)
                t.Sort();

            // List.Sort is not stable, so banks with equal Nr may come out in any order.
            mBanken.Sort(
                delegate (clsBank x, clsBank y)
                { return (x.Nr.CompareTo(y.Nr)); }
                );
        }

    }       // end of collection colBanken

   

    /// <summary>
    ///  Enthält alle Daten einer Bank, für die etwas versendet wird
    /// </summary>
    internal class clsBank
    {
        /// <summary>
        ///     Schlüssel in der Datenbank
        /// </summary>
        public int BankID;

        private List<clsSendKonto> mKonten = new List<clsSendKonto>();      // Liste der Konten zu dieser Bank

        /// <summary>
        ///     Kundenkennung, falls in der Bank anders als in der Anwendung
        /// </summary>
        public string KundenID;

        /// <summary>
        ///     Bankname, falls eine neue Bank hinzugefügt wird
        /// </summary>
        public string BankName;

        /// <summary>
        ///     Anzahl der Aufträge für die Bank
        /// </summary>
        public int AnzAuftr;

        public Procs.HbSecModus Modus;

        public Procs.HbMedium Medium;

        /// <summary>
        ///     Sicherheitsverfahren laut UPD
        /// </summary>
        public string TANVerf;

        /// <summary>
        ///     Sicherheitsverfahren laut Erlaubnis
        /// </summary>
        public string TANVerfErl;

        /// <summary>
        ///     Bezeichnung des Sicherheitsmediums für Benutzer
        /// </summary>
        public string TANMedBez;

        /// <summary>
        ///     Liste der angebundenen TAN-Medien
        /// </summary>
        public string TANMedien;

        // Geplante Zahlungen, Lastschriften

        /// <summary>
        ///     Summe der zu sendenden Überweisungsbeträge für diese Bank
        /// </summary>
        public double Zahl;

        /// <summary>
        ///     Summe der zu sendenden Lastschriften für diese Bank
        /// </summary>
        public double Last;

        /// <summary>
        ///     BLZ aus den Bankdaten
        /// </summary>
        public string BLZ;

        /// <summary>
        ///     Schnittstellen-Version des Zugangs (210, 220)
        /// </summary>
        public int HBCIVersion;

        /// <summary>
        ///     Liste der unterstützten HBCI-Sicherheitsmedien
        /// </summary>
        public string Medien;

        /// <summary>
        ///     PIN
        /// </summary>
        public string PIN;

        /// <summary>
        ///     Name und Pfad für Sicherheitsmedium, für Chipcard Typ mibelix_BTXG2002_CHIP_READER,
        ///     bei Diskette bzw. mibelix_HBCI_DISK eine Datei
        /// </summary>
        public string MediumName;

        /// <summary>
        ///     Nur Abruf, keine Uebertragung (vollstaendigUebertragen == False)
        /// </summary>
        public bool NurAbruf;

        /// <summary>
        ///     Flags für Informationen zum Sicherheitsmedienstatus und zur Durchführung
        ///     von Multi-Admin-signaturen und TAN-Verfahren
        /// </summary>
        public int Flags;

        /// <summary>
        ///     URL, an die die UserMessage geschickt werden soll
        ///     Address of Dialog-System. This value is undefined if address  does not contain a legal url to access.
        /// </summary>
        public string URL;

        /// <summary>
        ///     eindeutiger Schlüssel für die Bank
        /// </summary>
        public int Nr;

        /// <summary>
        ///     Add a send account to bank (with payment and debit sum)
        /// </summary>
        /// <param name="ktoDat">Kenndaten des zu sendenden Kontos</param>
        /// <param name="dZahl">Summe der Zahlungen</param>
        /// <param name="dLast">Summe der Lastschriften</param>
        public void AddKonto(KontoDaten ktoDat, double dZahl, double dLast)
        {
            // Orders for the same KontoID are merged into one entry; the name and Nr are taken
            // only from the first order for that account.
            clsSendKonto konto = ItemByID(ktoDat.KontoID);
            if (konto is null)
            {
                konto = new clsSendKonto() { KontoID = ktoDat.KontoID, KontoName = ktoDat.KontoName, Nr = ktoDat.Nr };
                mKonten.Add(konto);
            }

            // Amounts are added up over every call, so passing the same order twice counts it
            // twice. Example: calls with dZahl 100 and 50 leave Zahlungen at 150.
            konto.Lastschriften += dLast;
            konto.Zahlungen += dZahl;

            // für alle Konten

            Zahl += dZahl;
            // The bank totals run alongside the account totals, so Zahl stays equal to the sum of
            // all Konten.Zahlungen as long as mKonten is changed only through AddKonto.
            Last += dLast;
        }

        /// <summary>
        ///     Liste der betroffenen Konten der zu versendenden Aufträge
        /// </summary>
        public List<clsSendKonto> Konten => mKonten;

        /// <summary>
        ///     Prüft, ob das Konto schon in der Liste vorhanden ist
        /// </summary>
        /// <param name="KontoID"></param>
        /// <returns></returns>
        public bool Exists(int KontoID)
        {
            for (var i = 0; i < mKonten.Count; i++)
                if (mKonten[i].KontoID == KontoID)
                    return true;

            return false;
        }

        /// <summary>
        ///     liest das Konto aus der Kontenliste, falls vorhanden
        /// </summary>
        /// <param name="KontoID">DatenbankID des Kontos</param>
        /// <returns>gefundenes Konto oder null</returns>
        public clsSendKonto ItemByID(int KontoID)
        {
            for (var i = 0; i < mKonten.Count; i++)
                if (mKonten[i].KontoID == KontoID)
                    return mKonten[i];

            return null;
        }

        // ---------------------------------------- Kontenliste ------------------------------------

        /// <summary>
        ///     Liefert die Liste der betroffenen Konten
        /// </summary>
        public string KontoListe
        {
            get
            {
                // Returns an empty string when there are no accounts. Example: accounts "A" and
                // "B" give "A, B".
                var str = "";
                foreach (var x in mKonten)
                    if (str == "")
                    {
                        // An account whose name is empty also leaves str empty, so the next name
                        // is added without a leading separator.
                        str = x.KontoName;
                    }
                    else
                    {
                        str = str + ", " + x.KontoName;
                    }

                return str;
            }
        }

        /// <summary>
        ///     Sortiert die Konteneinträge
        /// </summary>
        public void Sort()
        {
            // With no accounts the bank keeps its previous Nr.
            if (mKonten.Count > 0)
            {
                mKonten.Sort(
                    delegate (clsSendKonto x, clsSendKonto y)
                    { return (x.Nr.CompareTo(y.Nr)); }
                    );

                // After sorting, the bank takes the smallest Nr of its accounts, which is the key
                // colBanken.Sort uses to order the banks.
                Nr = mKonten[0].Nr;
            }
        }

    }       // end of clsBank

    /// <summary>
    ///     Enthält die zu sendenden Daten eines Kontos
    /// </summary>
    internal class clsSendKonto
    {
        /// <summary>
        ///     Schlüssel in der Datenbank der Konten
        /// </summary>
        public int KontoID;                                 // relevante Kontodatenbank

        /// <summary>
        ///     Name für die UI
        /// </summary>
        public string KontoName;                            // Kontoname / Kundenkennung for UI colum and hbas

        // Geplante Zahlungen, Lastschriften

        /// <summary>
        ///     Summe der zu sendenden Überweisungsbeträge
        /// </summary>
        public double Zahlungen;

        /// <summary>
        ///     Summe der zu sendenden Lastschriften
        /// </summary>
        public double Lastschriften;

        /// <summary>
        ///     Schlüssel in Bankenliste
        /// </summary>
        public int Nr;                                      // eindeutige Nummer, Index in Liste der Konten
    }

}
