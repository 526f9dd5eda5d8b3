using System.Xml.Serialization;

namespace Mibelix.Banco.Serialize
{
    /// <summary>
    /// Root of the per-user options; the field names become XML element names, so renaming one
    /// stops older files from loading into it.
    /// </summary>
    public class Options
    {

        #region ---------- SerializerStructures ----------
        //-------Classen-------
        public Flags Flag = new Flags();        //AlleUserflags
        /// <summary>
        /// Serialised after Flag because XmlSerializer keeps the order in which members are
        /// declared.
        /// </summary>
        public Settings Setting = new Settings();   //Die Einstellungen
        /// <summary>Settings und Flags, für die Settings/Flags kein eigenes Feld haben (MibelixOption.Get/SetSetting, Get/SetFlag)</summary>
        public System.Collections.Generic.List<OptionWert> Weitere = new System.Collections.Generic.List<OptionWert>();
        #endregion
    }

    /// <summary>
    /// Every user flag is a bool with the name of its XML element. A flag missing from an older
    /// file stays false, or keeps its field default.
    /// </summary>
    public class Flags
    {
        #region ---------- SerializerStructures ----------

        // sollte die genaue Reihenfolge die MibelixOptionsFrm.UserEinstellungenSchreiben widerspiegeln
        //---Flags---
        public bool DruckBeleg { get; set; }
        public bool DruckSdoUmsDetails { get; set; }
        public bool OffAuftrFragen { get; set; }
        public bool SendIfOnline { get; set; }
        
        public bool UmsNeuShow { get; set; }
        public bool UmsNeuRead { get; set; }
        public bool UmsNeuIfExist { get; set; }
        public bool ShowAuftragNeu { get; set; }      // aus UmsZeigeNeu
        public bool AuszgKundenInfos { get; set; }      // 7.7.4 (4.04.23) 8.6.00 auch hier gerichtet AuszgKundenInfos
        public bool SaldoAbrufDatum { get; set; }     //7.7.9 (08.04.09) 
        public bool DruckBetrFarbig { get; set; }
        public bool DruckUmsKatFull { get; set; }   //7.7.10, geändert danach
        public bool CheckCardInserted { get; set; }
        public bool AuszugInDB { get; set; }
        public bool BelegSammelDetails { get; set; }

        public bool DruckBelegLast { get; set; }    //7.7.10
        public bool AuszgAbrufEKP { get; set; }
        
        // anders: 7.6.16 (12.01.08)
        public bool AuswShowNulls { get; set; }
        public bool AuswVwzDetails { get; set; }
        public bool AuswBuchDetailNotiz { get; set; }
        public bool AuswParentKat { get; set; }
        public bool UmsShowOffen { get; set; }

        public bool UmsNeueOben { get; set; }       // neue werden oben angezeit
        public bool UmsMehrzeilig { get; set; }     // 7.7.12 (08.04.08)
        public bool UmsAutoResize { get; set; }     // 5.3 (06.04.01)
        public bool UmsReadManual { get; set; }     // 7.3.4 (04.11.10)
        public bool UmsShowMT942 { get; set; }      // bool veraltet asulesen

        public bool UmsCheckLas { get; set; }         // 7.7.9 - prüft auf lastschriften bvehandelt sie dementsprechend
        public bool UmsShowVorIfExist { get; set; }   // 7.7.10 (08.04.09)
        public bool UmsShowDetails { get; set; }      // 7.7.10 (08.04.09) [statt UmsShowNurDetails]
        public bool UmsVwzJoin { get; set; }          // 7.7.10 (08.04.09)
        public bool UmsZahlVWZHinzu { get; set; }     // 7.7.10 (08.04.09)
        public bool UmsZahlBetragAb { get; set; }     // 7.7.10 (08.04.09)
        public bool UmsDruckSaldo { get; set; }       // 7.7.10 (08.04.09)
        public bool UmsTooltip { get; set; }          // 7.7.10 (08.04.09)
        public bool UmsVwzKurz { get; set; }          // 7.7.10 - nur Anzeige, Details sind ausgenommen
        public bool UmsNameKurz { get; set; }         // 7.7.10 - nur Anzeige, Details sind ausgenommen
        public bool UmsBelegRelativ { get; set; }     // Datum von Buchung oder um ein Datum Relativ bedruckt
        public bool UmsPayPalShowAll { get; set; }    // zeige alle PP-Umsätze
        public bool PayPalDetailsAbruf { get; set; }  // Details von PP (USD statt EUR)
        public bool UmsRegelAssAuto { get; set; }     // ob asulesen oder buchen nach Regel
        public bool UmsVorKalenderMonat { get; set; } // auf Monat kalendarisch mit Vortaz beginnen
        public bool UmsRegelAnwenden { get; set; }    // ob asulesen oder buchen nach Regel
        public bool UmsDruckAbsteigend { get; set; }  // Beleg-Druck kommt immer mit Auftr.ums. von oben nach unten
        public bool UmsDruckEndToEndId { get; set; }    // neu 8.6.8 - beim Druck auch die EndToEndID ausdrucken

        // Spezielle Meldungen den Einzelfunktionen zugeordnet und nicht mehr frei packend
        public bool AnzOptExpert { get; set; }
        public bool AutoClose { get; set; }                 // Formulare selbstständig schliessen, wenn alles abgesendet
        
        public bool ShowInsertMedium { get; set; }
        public bool SaldoCheck { get; set; }                // 1.03.28 Saldocheck bei Anzeige der Bank
        public bool ShowTan { get; set; }                   // 7.3.6 (04.11.13) TAN anzeigen bei Login-Dron
        /// <summary>
        /// Also turns on UseSecurePIN in the reader INI section, because WriteBanCoAllini ORs it
        /// with the reader's UseSPE.
        /// </summary>
        public bool UsePinPad { get; set; }                 // 7.3.6 (04.11.13) Use PIN PAD
        //5.4--->
        public bool SendAutoSdo{get;set;}			        // 5.7 (06.08.02) automatisch Online-Saldenabruf
        public bool SendAutoUms{get;set;}			        // 5.4 (06.05.30) automatisch Online-Umsatzabruf
        public bool SendAskReq{get;set;}					// 5.7 (06.08.02) fragen, wenn nichts mehr anliegt
        public bool ShowKIM{ get; set; }					// 5.4 (06.05.30) neu: HB anzeigen
        //<---5.4
        //5.7.9 HBCISoftPad>
        public bool OnlUseSoftPad{get;set;}			        // 5.7 (06.08.16)
        public bool OnlWarnCapsLock{get;set;}		        // 6.3 (07.03.13)	
        //4.35>
        public bool ParserLog { get; set; }
        //5.3.23>
        public bool OnlPinPadShift{get;set;}				// 5.3 (06.05.25)
        public bool OnlPinPadNumbers{get;set;}			    // 5.3 (06.05.25)
        //<5.3.23
        public bool OnlAbrufSofortSnd{get;set;}				// 5.3 (06.05.25) alle jetzt Sofortabruf --> immer !
        //5.22 >
        public bool OnlShowConnWin{get;set;}			    // 5.2 (06.03.22) neu: mit Anzeigefenster
        public bool OnlNetLog{get;set;} 				    // 5.2 (06.05.04) 
        //5.22 <
        public bool OnlAbrufAlleKonten { get; set; }        // 5.3 (06.05.25)
        /// <summary>
        /// This one has a backing field. The explicit false is the same as the default for bool, so
        /// it does not change the result.
        /// </summary>
        public bool OnlAbrufMaxTage
        {
            get { return _OnlAbrufMaxTage; }
            set { _OnlAbrufMaxTage = value; }
        }
        private bool _OnlAbrufMaxTage = false;             // 5.3 (06.05.25)
        public bool OnlShowMultiMedien { get; set; }
        //<4.35
        public bool ReminderInTray { get; set; }            // 7.3.6 (04.11.27) Erinnerung im Tray schon ohne laufendem Erinnerungsformular
        public bool BudgetUmsWarnung { get; set; }          // 7.3.6 (04.11.27) warnung bei Budgetausschöpfung
        public bool BudgetSummeJahr { get; set; }           // 7.3.9 (06.12.05) im Budget alles aufs Jahr runter
        public bool SammelAssistent { get; set; }           // 7.3.6 (04.11.28) nicht nachfragen, nur Assi
        public bool SammelEinzelbuchung { get; set; }       // 7.3.6 (04.11.28) Buchungs-Einzelheiten anzeigen
        public bool SammelWiederkFaellig { get; set; }      // 7.3.6 (04.11.28) Wiederkehrende automatisch mitbuchen, wenn fällig
        public bool SammelCheckDoppel { get; set; }         // 7.3.8 (05.10.22) prüfung auf doppelbuchungen bei Wiederkehrend

        //8.3.38
        // Abruf
        public bool AutoAbrufShow { get; set; }           // 7.3.6 (04.11.28) Dialog am Anfang zeigen
        public bool AutoAbrufFirstShown { get; set; }     // 7.3.6 (04.11.28) abrufen des Kontos, das im ersten Dialogfenster ausgewählt wird
        public bool AutoAbrufAskSend { get; set; }     // 7.3.6 (04.11.28) Dialog am Anfang zeigen

        // Online EBICS
        //--> 6.03.09
        public bool EbicsMT940Save { get; set; }
        public bool EbicsMT940Replace { get; set; }
        public bool EbicsTrace { get; set; }
        //<---6.3.09
        /* 7.5.05 */
        public bool EbicsVmk { get; set; }

        public bool EbicsAbrufZugang { get; set; }          // EBICS-Untertransaktionen

        //8.3.15 add auch ohne ebics
        public bool EbicsUmlauteErsetzen { get; set; }

        // Online SSC
        public bool SSCExtendedLog { get; set; }            // 8.3.19 Schrittweises Anzeigen, Loggen ...
        public bool SSCShowBrowser { get; set; }            // 8.3.19 Schrittweises Anzeigen, Loggen ...
        public bool SSCSingleStep { get; set; }             // 8.3.19 Schrittweises Anzeigen, Loggen ...
        public bool SSCUseIng { get; set; }                 // 8.3.32
        
        //4.36.1--->
        public bool ZahlAutoComplete { get; set; }          // 5.7.28 (16.12.14)
        public bool ZahlSaveEmpf { get; set; }              // 5.7.28 (16.12.14)
        public bool ZahlEmpfBetrag { get; set; }
        
        public bool ZahlShowCtrlWin { get; set; }
        public bool ZahlUseDefaultKonto { get; set; }       // 6.02.54
        public bool ZahlNeuStop { get; set; }			        // 4.39.2
        public bool ZahlAutoEPay { get; set; }				// 4.39.2	        
        // >4.36.1
        public bool ZahlSaveAllEmpfZahl { get; set; }  // (5.7.28) neu für Importer - immer und in Banco
        public bool ZahlFocusHighlight { get; set; }  // (5.7.28) neu
        public bool ZahlShowOfflineWin { get; set; }  // (5.7.28)
        public bool ZahlSkontoInVwz { get; set; }   // 7.2.73
        public bool RechSkontoInVwz { get; set; }
        //<---4.36.1

        public bool ZahlShowNurEmpf { get; set; }           // nur Empfänger anzeigen
        public bool ZahlFavRechts { get; set; }             // Favoriten rechts anzeigen

        //6.7.01
        public bool ZahlShowSendCtlWin { get; set; }        // Fenster mit den anstehenden Buchungen zeigen
        public bool ZahlEmpfVwz { get; set; }

        //5.7.29 (6.12.17) --->
        public bool ExAutoADO { get; set; }
        public bool ExAutoPrgEnd { get; set; }
        //<--- 5.7.29
        

        //5.3.30
        public bool ExMT940Warnung { get; set; }    // Warnung vor Zielen
        
        
        public bool ImVariant { get; set; }          // Import
        public bool ImFormat { get; set; }           // Import
        public bool ImKonto { get; set; }            // Import
        
        //7.5.36
        public bool ImXMLPassThrough { get; set; }      // wenn ja, headerwerte nicht ändern, sondern den ganzen SEPA-Delivery Methodeninhalt in 1:1 übergeben. nur mit Rücksprache und brauchen, wenn Sammler sich einmischen - defaultmäßig abgeschaltet
        public bool ImXMLDeleteAfterImport { get; set; }      // Import
        public bool ImXMLCopyAfterImport { get; set; }      // neu, falls IMXMLDeleteAfterImport abgeschaltet wird
        /// <summary>
        /// Puts all imported XML files into one split transaction.
        /// </summary>
        public bool ImXMLOneSammel { get; set; }      // Alle XML auf einmal in eine SPlitTransaction(=Sammler) - WICHTIG bei ZVD!!!!!!
        public bool ImZahlSammel { get; set; }       // Im Sammelauftrag belassen
        public bool ImZahlEinzel { get; set; }       // Einzeln mit UI ausfüllen
        public bool ImZahlSent { get; set; }         // Sendebereit
        public bool ImZahlMultiPay { get; set; }         // Multipayment Änderungen des Laos beachten
        public bool ImZahlSaveEmpf { get; set; }     // Empfänger als Regel abspeichern
        public bool ImSaveProfile { get; set; }
        
        public bool ImRegelAbgleich { get; set; }    // Regelabgleich mit Schlupfsuche
        
        //7.7.17 (29.10.1X) Umstellung des Imports aufs allgemeinere SpendingTransaction
        public bool ImUTF8 { get; set; }             // neutarls TeilFlag für den Dateiübergabeort

        // 7.2.72 (19.11.06) Backup-Settings
        public bool BackupAuto { get; set; }
        public bool BackupWarn { get; set; }
        public bool BackupZip { get; set; }
        public bool BackupUnzipDel { get; set; }
        public bool BackupAutoAsk { get; set; }
                
        //6.3.9
        public bool PlanStartShow { get; set; }
        public bool PlanAbrufShow { get; set; }
        
        public bool MenuAutoShow { get; set; }
        public bool MenuMinimized { get; set; }
        
        public bool DruckQuerformat { get; set; }
        public bool DruckEinzeilig { get; set; }

        public bool KontoAutoSort { get; set; }

        public bool AnzKontenSaldo { get; set; }
        public bool AnzKontenIcon { get; set; }
        public bool AuszgUseSubDir { get; set; }

        public bool AnzKontenNeuLink { get; set; }
        
        public bool PlanungEinmaligDelete { get; set; }
        public bool AnzPageSammel { get; set; }
        public bool AnzPageZahlVerkehr { get; set; }
        public bool AnzPageZusatz { get; set; }
        public bool AnzPagePlanung { get; set; }
        public bool AnzPageDepot { get; set; }
        
        public bool WiederkehrendLast { get; set; }
        public bool KontenGruppieren { get; set; }
        public bool KontenGruppiertDrucken { get; set; }
        public bool MenuAnimation { get; set; }
         // 8.6.15 neu: Moduswechsel ---------------
        public bool ProxyUseProxy    { get; set; }
        public bool ProxyNeedAuth    { get; set; }
        // -------------------------

        
        public bool ShowMsgKorrekturbuchung { get; set; }


        //7.6.23 (11.02.23) 
        public bool ExpMultiDatei { get; set; }
        //7.6.24 (11.03.02)
        public bool ExpBuchungstag { get; set; }

        /// <summary>
        /// Last element in the XML; new flags added after it are written at the end.
        /// </summary>
        public bool UseChipTANHHD14 { get; set; }

        #endregion
    }
}
