/*
 * Holds process-wide static state for the licensing and purchase flow and maps each feature of
 * MibelixOption.mibelixFunctions to a display text and the minimum license state that unlocks it.
 * clsOnline reads Mode and KaufKontoID. Mode decides whether the server exchange checks an
 * existing user or sends user data, and KaufKontoID names the account the unlock payment is sent
 * from. FunctionText is a pure lookup with no shared state. CommDllVersion reads the running
 * assembly's file metadata each time it is queried. FindLastIDByDB is a thin helper over
 * RecordSet.GetMax.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Comm
{
    static internal class Global
    {
        public static int SendCount = 0;
        /// <summary>
        /// Must be set before clsOnline.DoZahlung runs, since this value is what
        /// MibelixKonten.ItemByID is asked for and passed to SendFreischalt. A null lookup result
        /// aborts the payment with a message showing this number.
        /// </summary>
        public static int KaufKontoID = 0;
        /// <summary>
        /// Only WizMode.Upgrade is tested in the shown code: it makes StartOnline use
        /// gardaRiaModus.CheckUser, and every other value leads to SendUserData.
        /// </summary>
        public static WizMode Mode;

        /// <summary>
        /// Creates a fresh RecordSet and returns whatever GetMax yields for the ID column of sTable
        /// on the given connection. sTable is passed on unchanged, so the caller supplies the exact
        /// table name.
        /// </summary>
        public static int FindLastIDByDB(Connection db, string sTable)
        {
            RecordSet rs = new RecordSet();
            return rs.GetMax("ID", sTable, db);
        }

        /// <summary>
        /// Gibt Funktions-Text und Mindestversion einer Funktion zurück
        /// </summary>
        /// <param name="Funct"></param>
        /// <param name="abVer"></param>
        public static string FunctionText(MibelixOption.mibelixFunctions Funct, out gardaRiaState abVer)
        {
            // Both erg and the out parameter abVer must be definitely assigned on every path
            // before the return. That is why each case sets both before break and why the default
            // branch is needed; C# would not compile otherwise.
            string erg;
            // Worked example: FunctionText(mibelixFunctions.depot, out v) returns
            // "Depot-Verwaltung (Kauf/Verkauf/Chart)" with v set to gardaRiaState.RegProfi. The
            // order of the cases does not affect the result, because each value matches exactly
            // one label.
            switch (Funct)
            {
                // Each case pairs a German display text with the minimum gardaRiaState needed for
                // the feature. Moving a feature to another tier only means changing its abVer
                // assignment; the text is independent of it.
                case MibelixOption.mibelixFunctions.archivierung:
                    abVer = gardaRiaState.RegProfi; erg = "Archivierung"; break;
                case MibelixOption.mibelixFunctions.auslandsueberweisung:
                    abVer = gardaRiaState.RegSpezial; erg = "Auslandszahlungen"; break;
                case MibelixOption.mibelixFunctions.auswertung:
                    abVer = gardaRiaState.RegSpezial; erg = "Auswertung"; break;
                case MibelixOption.mibelixFunctions.baufirechner:
                    abVer = gardaRiaState.RegProfi; erg = "Baufi-Rechner"; break;
                case MibelixOption.mibelixFunctions.budgetplanung:
                    abVer = gardaRiaState.RegProfi; erg = "Budget-Planung"; break;
                case MibelixOption.mibelixFunctions.depot:             // 38
                    abVer = gardaRiaState.RegProfi; erg = "Depot-Verwaltung (Kauf/Verkauf/Chart)"; break;
                case MibelixOption.mibelixFunctions.depotbestand:
                    abVer = gardaRiaState.RegSpezial; erg = "Depotbestand abrufen und anzeigen"; break;
                // ebics is the only case that returns gardaRiaState.EbicsModul; every other listed
                // function returns RegProfi, RegSpezial or RegBusiness.
                case MibelixOption.mibelixFunctions.ebics:
                    abVer = gardaRiaState.EbicsModul; erg = "EBICS-Zugänge einrichten und nutzen"; break; 
                case MibelixOption.mibelixFunctions.epay:
                    abVer = gardaRiaState.RegSpezial; erg = "E.Pay (Zahlungen automatisch aus der Zwischenablage übernehmen)"; break;
                case MibelixOption.mibelixFunctions.exportCSV:                  // 41
                    abVer = gardaRiaState.RegProfi; erg = "Export von Auswertungen im CSV-Format"; break; 
                case MibelixOption.mibelixFunctions.exportADO:                  // 42
                    abVer = gardaRiaState.RegBusiness; erg = "ADO-Export"; break; 
                // exportBanCo2 and exportXml return the same text "erweiterter Export / Import"
                // but different minimums, RegProfi here and RegSpezial for exportXml. The text
                // alone therefore does not identify the function or its tier.
                case MibelixOption.mibelixFunctions.exportBanCo2:             // 4
                    abVer = gardaRiaState.RegProfi; erg = "erweiterter Export / Import"; break;
                case MibelixOption.mibelixFunctions.exportOfxQif:           // 45
                    abVer = gardaRiaState.RegProfi; erg = "Export im QIF- oder OFX-Format"; break; 
                case MibelixOption.mibelixFunctions.exportXml:
                    abVer = gardaRiaState.RegSpezial; erg = "erweiterter Export / Import"; break;
                case MibelixOption.mibelixFunctions.fileTan:                    // 44
                    abVer = gardaRiaState.RegProfi; erg = "TAN-Liste importieren/exportieren"; break;
                case MibelixOption.mibelixFunctions.freieUmsatzFarben:          // 46
                    abVer = gardaRiaState.RegProfi; erg = "Eigene Farben für Umsatz-Markierung"; break; 
                case MibelixOption.mibelixFunctions.festgelder:          // 47
                    abVer = gardaRiaState.RegProfi; erg = "Festgeld-Vergleich"; break; 
                case MibelixOption.mibelixFunctions.freistelleFreibetr:         // 48
                    abVer = gardaRiaState.RegProfi; erg = "Freistellaufträge verwalten"; break; 
                // RegBusiness cases are interleaved with the others rather than grouped, so
                // searching for RegBusiness is the way to list every feature that needs it.
                case MibelixOption.mibelixFunctions.glaeubigerId:               // 68
                    abVer = gardaRiaState.RegBusiness; erg = "Mehrere Gläubiger-IDs verwalten"; break;

                case MibelixOption.mibelixFunctions.geplanteZahlungImportiereb: // 69
                    abVer = gardaRiaState.RegBusiness; erg = "Geplante Zahlungen importieren"; break;

                case MibelixOption.mibelixFunctions.kateogoryEditor:      
                    abVer = gardaRiaState.RegSpezial; erg = "Kategorien bearbeiten"; break;
                case MibelixOption.mibelixFunctions.kontenMehrAls3Bearbeiten:
                    abVer = gardaRiaState.RegSpezial; erg = "Mehr als 3 Konten verwalten bzw. einrichten"; break;
                case MibelixOption.mibelixFunctions.kontenGruppierungInUebersicht:   // 70
                    abVer = gardaRiaState.RegBusiness; erg = "Konten auf der Übersichtsseite gruppieren können"; break;

                // konten, kontenOffline and kontenMehrAls3Bearbeiten all require RegSpezial, while
                // kontenGruppierungInUebersicht needs RegBusiness.
                case MibelixOption.mibelixFunctions.konten:
                    abVer = gardaRiaState.RegSpezial; erg = "Konten"; break;
                case MibelixOption.mibelixFunctions.kontenOffline:
                    abVer = gardaRiaState.RegSpezial; erg = "Offline-Konten anlegen und verwalten"; break;
                case MibelixOption.mibelixFunctions.paypal:             // 52
                    abVer = gardaRiaState.RegProfi; erg = "PayPal-Konten anlegen und abrufen"; break; 
                case MibelixOption.mibelixFunctions.kontoauszug:
                    abVer = gardaRiaState.RegSpezial; erg = "Elektronische Kontoauszüge"; break;
                case MibelixOption.mibelixFunctions.medienMehrFuerEinKonto:    // 49
                    abVer = gardaRiaState.RegProfi; erg = "Mehrere wechselnde Sicherheitsmedien pro Konto"; break; 

                case MibelixOption.mibelixFunctions.kostenstellenEditor:    // 71
                    abVer = gardaRiaState.RegBusiness; erg = "Kostenstellen"; break;

                case MibelixOption.mibelixFunctions.kundenmeldung:
                    abVer = gardaRiaState.RegSpezial; erg = "Kundenmeldung an Ihr Institut"; break;

                // Plain lastschrift needs RegProfi, while lastschriftWochen needs only RegSpezial.
                // They are separate enum values with separate entries.
                case MibelixOption.mibelixFunctions.lastschrift:        // 50
                    abVer = gardaRiaState.RegProfi; erg = "Lastschriften"; break; 
                case MibelixOption.mibelixFunctions.lastschriftWochen:   
                    abVer = gardaRiaState.RegSpezial; erg = "Termin-Lastschriften"; break;

                case MibelixOption.mibelixFunctions.layout:
                    abVer = gardaRiaState.RegSpezial; erg = "Layout anpassen"; break;
                case MibelixOption.mibelixFunctions.lbsBausparkonten:   // 51 LBS
                    abVer = gardaRiaState.RegSpezial; erg = "LBS-Bausparkonten abrufen"; break;      
                case MibelixOption.mibelixFunctions.merkliste: 
                    abVer = gardaRiaState.RegSpezial; erg = "Daueraufträge und Terminüberweisungen"; break; 
                case MibelixOption.mibelixFunctions.picIt:             // 53
                    abVer = gardaRiaState.RegProfi; erg = "PicIt - Android-App für Fotoerkennung von Zahlungen"; break; 
                case MibelixOption.mibelixFunctions.pruefungLast:
                    abVer = gardaRiaState.RegSpezial; erg = "Erwartete Lastschriften"; break;

                case MibelixOption.mibelixFunctions.planZahlungAbgleichMehrseitenEditorUndPrueZahleingang: // 73
                    abVer = gardaRiaState.RegBusiness; erg = "Abgleich/Erinnerung geplante Zahlungs-Eingänge"; break;

                case MibelixOption.mibelixFunctions.planzahlung:    // 54
                    abVer = gardaRiaState.RegProfi; erg = "Geplante Zahlungen"; break; 

                case MibelixOption.mibelixFunctions.rechnungErfassenEditor: // 74
                    abVer = gardaRiaState.RegBusiness; erg = "Rechnungen erfassen"; break;

                case MibelixOption.mibelixFunctions.rechteDefinierenEditor: // 75
                    abVer = gardaRiaState.RegBusiness; erg = "Rechte-Verwaltung"; break;

                case MibelixOption.mibelixFunctions.regeln:
                    abVer = gardaRiaState.RegSpezial; erg = "Neue Regeln anlegen oder Regeln bearbeiten"; break;
                case MibelixOption.mibelixFunctions.sammelPhase3_versteckt: // 55
                    abVer = gardaRiaState.RegProfi; erg = "Sammelaufträge anlegen und verwalten"; break; 

                // sammelUeberwEchtzeit, sammelLastschriftRueckgaben and sammelLastschriftAbfrage
                // need RegBusiness, whereas sammelPhase3_versteckt above needs RegProfi.
                case MibelixOption.mibelixFunctions.sammelUeberwEchtzeit:   // 76
                    abVer = gardaRiaState.RegBusiness; erg = "Echtzeit-Sammelüberweisungen"; break;

                case MibelixOption.mibelixFunctions.sammelLastschriftRueckgaben:        // 77
                    abVer = gardaRiaState.RegBusiness; erg = "Rücklastschriften bei Sammellastschriften verwalten"; break;

                case MibelixOption.mibelixFunctions.sammelLastschriftAbfrage:   // 78
                    abVer = gardaRiaState.RegBusiness; erg = "Sammelaufträge suchen"; break;

                case MibelixOption.mibelixFunctions.sqlServerDbNutzung:   // 79
                    abVer = gardaRiaState.RegBusiness; erg = "Nutzung einer SQL-Server-Datenbank"; break;

                case MibelixOption.mibelixFunctions.screenscraping:    // 57
                    abVer = gardaRiaState.RegProfi; erg = "Konten über Screenscraping abrufen"; break; 
                case MibelixOption.mibelixFunctions.dkbVisa:           // 58
                    abVer = gardaRiaState.RegProfi; erg = "DKB-Kreditkartenkonto abrufen"; break; 
                case MibelixOption.mibelixFunctions.search:
                    abVer = gardaRiaState.RegSpezial; erg = "Suchfunktion über gesamte Datenbank"; break;
                case MibelixOption.mibelixFunctions.tagesOpti:          // 59
                    abVer = gardaRiaState.RegProfi; erg = "Tagesgeld-Optimierer"; break; 
                case MibelixOption.mibelixFunctions.termine:
                    abVer = gardaRiaState.RegSpezial; erg = "Manuelle Terminaufträge"; break;
                case MibelixOption.mibelixFunctions.textbausteine:          // 60
                    abVer = gardaRiaState.RegProfi; erg = "Textbausteine im Verwendungszweck"; break; 
                case MibelixOption.mibelixFunctions.txtassoc_versteckt:     // 61
                    abVer = gardaRiaState.RegProfi; erg = "Datei mit Umsatz verknüpfen (zuordnen) können"; break; 
                case MibelixOption.mibelixFunctions.umsatzAdd: 
                    abVer = gardaRiaState.RegSpezial; erg = "Splitten und Editieren von Umsätzen"; break;
                case MibelixOption.mibelixFunctions.umsatzDruckUmgekehrt:    // 80 nicht verändert
                    abVer = gardaRiaState.RegSpezial; erg = "Umsatz-Druck in umgekehrter Reihenfolge"; break; 
                case MibelixOption.mibelixFunctions.umsatzPreview: 
                    abVer = gardaRiaState.RegSpezial; erg = "Umsatz-Vorschau"; break;
                case MibelixOption.mibelixFunctions.usbversion_versteckt:   // 62
                    abVer = gardaRiaState.RegProfi; erg = "USB-Version"; break; 
                case MibelixOption.mibelixFunctions.user: 
                    abVer = gardaRiaState.RegSpezial; erg = "Mehr als einen Benutzer anlegen können"; break;

                case MibelixOption.mibelixFunctions.wiederkehrendeZahlungsdateien:  // 81
                    abVer = gardaRiaState.RegBusiness; erg = "Verwaltung wiederkehrender Zahlungen"; break;

                case MibelixOption.mibelixFunctions.zahlungsdateienWorkflowFreigabe:  // 82
                    abVer = gardaRiaState.RegBusiness; erg = "Freigabe von Zahlungsverkehrs-Dateien"; break;

                // The single echtzeitueb feature needs RegProfi, while sammelUeberwEchtzeit needs
                // RegBusiness.
                case MibelixOption.mibelixFunctions.echtzeitueb:        // 64
                    abVer = gardaRiaState.RegProfi; erg = "Echtzeit-Überweisung"; break; 
                case MibelixOption.mibelixFunctions.offlineKontoBuchSplitt:    // 63
                    abVer = gardaRiaState.RegProfi; erg = "Offline-Buchung direkt bei Eingabe splitten"; break; 
                case MibelixOption.mibelixFunctions.placehold: 
                    abVer = gardaRiaState.RegSpezial; erg = "Platzhalter im Verwendungszweck"; break;
                case MibelixOption.mibelixFunctions.zahlvorlagen: 
                    abVer = gardaRiaState.RegSpezial; erg = "Beliebig viele Zahlungsvorlagen pro Empfänger"; break;
                // Any value without a case, including an int cast to the enum, yields the text
                // "---- Funktion nicht definiert ---" paired with RegBusiness. A newly added enum
                // member therefore shows this text until a case is written for it.
                default:
                    erg = "---- Funktion nicht definiert ---";
                    abVer = gardaRiaState.RegBusiness;
                    break;
            }
            return erg;
        }

        static internal DateTime BetaAblaufDatum = new DateTime(2021, 3, 15);
        /// <summary>
        /// Looks up the file version resource of the assembly containing this code on every read,
        /// without caching, and returns its ProductVersion string. That string can differ from the
        /// assembly's own version number.
        /// </summary>
        static public string CommDllVersion
        {
            get
            {
                // Das Assembly abfragen
                Assembly ass = Assembly.GetExecutingAssembly();
                // die Datei-Info abfragen
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(ass.Location);
                // Wert zurückgeben, z.B. "2.0.0.0"
                return fvi.ProductVersion;
            }
        }

        public static bool Finished = false;
    }
}
