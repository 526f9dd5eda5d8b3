using System;
using System.Globalization;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Freischalt-Daten des Kunden (Inhalt der Lizenzdatei) und die Testregeln, die daraus folgen.
    /// Datumswerte im HBCI-Format JJJJMMTT.
    /// </summary>
    public class UserDaten
    {
        internal const int TESTTAGE = 30;       // Testzeitraum ab dem ersten Start
        internal const int RESTARTTAGE = 14;    // Verlängerung, Test einer höheren Version / des Moduls, neuer PC

        #region gespeicherte Daten
        public string Anrede { get; set; } = "";
        public string Vorname { get; set; } = "";
        public string Nachname { get; set; } = "";
        public string Strasse { get; set; } = "";
        public string PLZ { get; set; } = "";
        public string Ort { get; set; } = "";
        public string EMail { get; set; } = "";
        public string BLZ { get; set; } = "";
        public string BankName { get; set; } = "";
        public string KundenNr { get; set; } = "";
        public gardaRiaState State { get; set; } = gardaRiaState.NotStarted;
        public gardaRiaState TestVer { get; set; } = gardaRiaState.NotStarted;
        public bool TestVerChange { get; set; }
        public string StartDatum { get; set; } = "";
        public string LastDatum { get; set; } = "";
        public string CheckDatum { get; set; } = "";
        public string ZahlDatum { get; set; } = "";
        public string PayString { get; set; } = "";
        public int Module { get; set; }
        public int AnzLiz { get; set; }
        public int DateiNr { get; set; }
        public string SysInfo { get; set; } = "";
        public string SysInfoChgDatum { get; set; } = "";
        public string SperrInfo { get; set; } = "";
        public string BasisKonto { get; set; } = "";
        public gardaRiaState RestartVer { get; set; } = gardaRiaState.NotStarted;
        public string RestartDatum { get; set; } = "";
        public string Modul1Test { get; set; } = "";
        public int OldVerNr { get; set; }
        public gardaRiaState OldRegVer { get; set; } = gardaRiaState.NotStarted;
        public int OldAnzPlaetze { get; set; }
        #endregion

        #region Sitzungsdaten (Kauf, Schlüssel, Passwort-Anfrage)
        public gardaRiaState KaufVersion { get; set; } = gardaRiaState.NotStarted;
        public string KaufPreis { get; set; } = "";
        public int KaufModule { get; set; }
        public int KaufPlaetze { get; set; }
        public string Gutschein { get; set; } = "";
        public string SofortKey { get; set; } = "";
        public string PwdBenutzer { get; set; } = "";
        public string PwdId { get; set; } = "";
        public bool IsKunde { get; set; }
        public bool VersionIsKostenlos { get; set; }
        internal clsPayData PayData { get; } = new clsPayData();
        #endregion

        #region Testregeln
        /// <summary>Heute; liegt das letzte Startdatum später (Uhr zurückgestellt), zählt dieses.</summary>
        internal DateTime Heute
        {
            get
            {
                DateTime last;
                // A later LastDatum wins, so setting the clock back does not bring back expired
                // test days.
                if (TryDatum(LastDatum, out last) && last > DateTime.Today) return last;
                return DateTime.Today;
            }
        }

        /// <summary>verbleibende Tage eines Zeitraums ab datum (leer: noch nicht begonnen)</summary>
        internal int Rest(string datum, int tage)
        {
            DateTime start;
            // An empty, null or unparseable date counts as not started, so the full period
            // remains.
            if (!TryDatum(datum, out start)) return tage;
            // Elapsed days are truncated, and the result never drops below zero. For example, 30
            // days started 10 days ago leaves 20.
            return Math.Max(0, tage - (int)(Heute - start).TotalDays);
        }

        internal static bool TryDatum(string datum, out DateTime dt)
        {
            // The exact format with the invariant culture makes parsing independent of the user's
            // locale.
            return DateTime.TryParseExact(datum ?? "", "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        }

        internal static string HbciDatum(DateTime dt)
        {
            return dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>Test einer höheren Version durch einen freigeschalteten Kunden</summary>
        public bool IsRestartTest
        {
            // This needs a registered State, a higher RestartVer and days left in the 14-day
            // window.
            get { return State >= gardaRiaState.RegBasis && RestartVer > State && RestartDatum != "" && Rest(RestartDatum, RESTARTTAGE) > 0; }
        }

        /// <summary>Test des EBICS-Moduls</summary>
        public bool IsModulTest
        {
            // This applies only while no module bit is set at all.
            get { return Module == 0 && Modul1Test != "" && Rest(Modul1Test, RESTARTTAGE) > 0; }
        }

        public int RestTage
        {
            get
            {
                // Order matters here. A pending PC change overrides the restart and module tests,
                // and otherwise a registered user has 0 days.
                if (!string.IsNullOrWhiteSpace(SysInfoChgDatum)) return Rest(SysInfoChgDatum, RESTARTTAGE);
                if (IsRestartTest) return Rest(RestartDatum, RESTARTTAGE);
                if (IsModulTest) return Rest(Modul1Test, RESTARTTAGE);
                if (State >= gardaRiaState.RegBasis) return 0;
                int rest = Rest(StartDatum, TESTTAGE);
                // A restart date can revive an expired test. Started 40 days ago gives 0,
                // restarted 3 days ago gives 11, and the result is 11.
                if (RestartDatum != "") rest = Math.Max(rest, Rest(RestartDatum, RESTARTTAGE));
                return rest;
            }
        }

        /// <summary>
        /// Wendet die Testregeln an: der erste Start beginnt den Test, nach Ablauf ist der Test vorbei,
        /// ein neuer PC muss innerhalb der Frist neu freigeschaltet werden. true, wenn sich etwas geändert hat.
        /// </summary>
        internal bool PruefeTest(string sysCheckSum)
        {
            gardaRiaState alt = State;
            string altLast = LastDatum, altChg = SysInfoChgDatum, altStart = StartDatum;
            if (State >= gardaRiaState.RegBasis)
            {
                // The grace period starts on the first checksum mismatch only; later calls keep
                // the stored date.
                if (SysInfo != "" && SysInfo != sysCheckSum && SysInfoChgDatum == "") SysInfoChgDatum = HbciDatum(Heute);
                // When the 14 days on the new PC run out, a registered State drops to TestOver.
                if (SysInfoChgDatum != "" && RestTage <= 0) State = gardaRiaState.TestOver;
            }
            else if (State <= gardaRiaState.TestOver)
            {
                if (StartDatum == "") StartDatum = HbciDatum(Heute);
                // RestTage is read after StartDatum is set, so a first start yields the full 30
                // days.
                State = RestTage > 0 ? gardaRiaState.TestStarted : gardaRiaState.TestOver;
            }
            // Because Heute never goes back before LastDatum, LastDatum only moves forward.
            LastDatum = HbciDatum(Heute);
            // Returns true when any of these four fields differs from its value on entry.
            return alt != State || altLast != LastDatum || altChg != SysInfoChgDatum || altStart != StartDatum;
        }

        public bool ModulAllowed(CommModule modul)
        {
            // EBICS needs bit 0 of Module or a running module test. Every other module returns
            // false.
            if (modul == CommModule.Ebics) return (Module & 1) == 1 || IsModulTest;
            return false;
        }
        #endregion

        #region Texte
        /// <summary>freigeschaltete Version (bei einem Test die zuletzt freigeschaltete)</summary>
        public gardaRiaState RegVer
        {
            get { return State >= gardaRiaState.RegBasis ? State : OldRegVer; }
        }

        public string VersionName(gardaRiaState ver)
        {
            switch (ver)
            {
                case gardaRiaState.RegBasis: return "Basis-Version";
                case gardaRiaState.RegEasy: return "Easy-Version";
                case gardaRiaState.RegSpezial: return "Spezial-Version";
                case gardaRiaState.RegProfi: return "Profi-Version";
                case gardaRiaState.RegBusiness: return "Business-Version";
                default: return "Test-Version";
            }
        }

        public string StatusText
        {
            get
            {
                string prg = "MIBELIX-BanCo";
                switch (State)
                {
                    case gardaRiaState.Blocked: return prg + " ist gesperrt: " + SperrInfo;
                    case gardaRiaState.TestOver: return "Der Testzeitraum ist abgelaufen.";
                    case gardaRiaState.TestStarted: return "Test der " + VersionName(TestVer) + ", noch " + RestTage + " Tage";
                    case gardaRiaState.NotStarted: return prg + " ist nicht freigeschaltet.";
                }
                // States below RegBasis that are not listed above fall back to this text.
                if (State < gardaRiaState.RegBasis) return prg + " ist nicht freigeschaltet.";
                string txt = "Freigeschaltet: " + VersionName(State);
                if (KundenNr != "") txt += " (Kunden-Nr. " + KundenNr + ")";
                return txt;
            }
        }

        /// <summary>E-Mail für den Verwendungszweck der Überweisung ('@' ist dort nicht erlaubt)</summary>
        public string MailAsVwz
        {
            get { return EMail.Replace("@", " AT "); }
        }
        #endregion
    }
}
