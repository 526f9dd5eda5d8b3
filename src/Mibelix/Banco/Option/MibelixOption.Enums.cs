/*
 * Nested enums of MibelixOption that name settings, flags, rights of restricted users, pages,
 * order and job states and program functions. Enums without explicit values number their members
 * from 0 in declaration order, so inserting or removing a name shifts every later value.
 * mibelixRights, mibelixPages and mibelixFunctions also declare second names equal to an earlier
 * member: such names compare equal to it, Enum.ToString on a shared value may return any of its
 * names, and a switch can have only one case label per value.
 */
namespace Mibelix.Banco.Option
{
    public static partial class MibelixOption
    {
        /// <summary>
        /// Implicit numbering: AktKonto is 0, AktuellesProgramm 1, ALT_IMPORT_PATH_CAMT 2 and so
        /// on; GetSetting is called with these names, for example ProgName, UserPath, ExePath and
        /// PathAppData, and a value kept as a number only matches while this order stays.
        /// </summary>
        public enum mibelixSettings
        {
            AktKonto, AktuellesProgramm, ALT_IMPORT_PATH_CAMT, ALT_IMPORT_PATH_CSV, ALT_IMPORT_PATH_MT940, ALT_IMPORT_PATH_QIF,
            App, AppData, AppFolderPath, AppLong, AsSkonto, Autoabruf,
            AutoabrufLetztesDatum, AutoAbrufModus, AutoabrufTage, AutoAbrufZeitraum, BackgroundPbDraw, BackupAnz,
            BackupLauf, BackupManLast, BackupMax, BackupWarn, Banco_Version, BanCoSetting,
            Chipkarte, csUserSettings, DataDir, DatenVerzeichnis, datRef, dbpath,
            DbPfad, DBVersion, Default_Print, DirAuszug, DirRoot, DirRootPath,
            DirUmsatz, eAllUsers, EBICSFormat, EBICSPath, EKAEbicsPath, eMIBELIXData,
            ePathBanCo, ePathMibelixADD, eProgrammName, eStartExitPage, eUserApp, ExePath,
            IconBackmain, ImageFrmSende, IMPORT_PATH_CAMT, IMPORT_PATH_CSV, IMPORT_PATH_DTAUS, IMPORT_PATH_DTAZV,
            IMPORT_PATH_MT940, IMPORT_PATH_OFX, IMPORT_PATH_QIF, IMPORT_PATH_XML, ImXMLCopy, iniBackgroundSendImageFile,
            IniPfad, Key20, KeyINI, konRef, LastDruckLayout, LastPage,
            LicPfad, localhbci, LoeschProtokoll, LogZeitraum, MibelixDataPath, MibelixFlags,
            mibelixFrmConnect, MibelixOptionsPath, mibelixPathTools, mibelixRootPath, mibelixUserDataPath, MsgBitLenPath,
            myAppDaten, myDatenFix, myKONTOID, myPathRoot, myPfadImEx, myPfadZSB,
            myPfadZSC, myPfadZSD, myPfadZSE, myPfadZSM, myPfadZSO, myPfadZSR,
            myPfadZSV, myPfadZSX, myPfadZSZ, OpticCodeFlickerIntervall, OpticCodeFlickerOrientation, OpticCodeFlickerSize,
            PathAllUser, PathAllUsers, PathAppData, pathAppEXE, PathBackup, PathBackupManCentral,
            PathBanCoRoot, PathBPD, PathCommonData, PathCurUser, PathFixData, PathLog,
            PathRoot, PathUserData, PdfPath, PfadAppData, picAbout, PreViewImage,
            ProgName, Programmdatum, Programmname, Programmversion, ProgrammversionAnzeige, ProgramName,
            readsettingsLogo, Rechner, sePfadEinstellungen, seSkontoStandard, Setting29, SndBackImage,
            SSCPathCC, SSCPathDAT, strBetaProgName, strConfigFile, sw_SoftwarePath, sXMLPath,
            TempVerzeichnis, UmsAbfrageAb, UmsRegelAnwAuf, User_Settings, UserFirma, UserPath,
            /// <summary>
            /// version and Version are two members with different values, since C# names are
            /// case-sensitive.
            /// </summary>
            ValutaGutPath, version, Version, VersionDB, win_FormTitle, WinAfterLogin,
            ZahlSplitPos
        }

        /// <summary>
        /// Also numbered from 0, starting with _38_UmsOffenMonat; ImXMLCopy appears here and in
        /// mibelixSettings as members of two separate types whose values are unrelated.
        /// </summary>
        public enum mibelixFlags
        {
            _38_UmsOffenMonat, AbrufAlleKonten, afFlag_bNoImport, afFlag_bUseCompact, alflUmsNotiz, AuszugPerKonto,
            AutoAbrufErneut, AutoBackup, AWKontenEKAK, Backup, BackupAsk, BackupAuto,
            BelegSammelDetails, BetragUebernehmen, BuchungsExport, BuchungsTagVormerkZugang, C_LFLAG_PRGSTART_FAV, CheckCapsLock,
            CheckedAskAutoabruf, CheckedShowOnlyNewUms, CheckKorrekturBuchung, DoneOncePerSessionAutoabruf, DruckAnfrageBeleg, DruckBeleg,
            DruckBelegLast, DruckBetrFarbig, DruckUmsKatFull, DruckungBooleanSaldo, EbicsEkaKtoNrPfad, EBICSUmsIgnorieren,
            eExitCardRemove, EmpfSave, eOhneAuftrFragen, ExtendedLog, Flag_PlanEingang, Flag_PlanEingangAbruf,
            flgOptAllowEPay, flgOptEmpfauto, flgOptNeubuchung, flgOptNeukonfig, flgOptRueckEmpfauto, flgOptSkonto,
            flgOptTextSert, flgOptZahlNeu, flgOptZahlungen, flgOptZahlungSenden, ImOpt1Gut, ImOpt2SofortAus,
            ImOpt3OPOS, ImOpt4Compare, ImOpt5Profi, ImportSammel, ImportSammelToOne, ImXMLCopy,
            ImXMLDelete, ImXMLDurch, KIM_Meldungen, KontenGeaendert, KontoauszugEKP, LastCheck,
            LogFinish, logging, MB_IDI_HAND, MB_TOP, mibelixOptSammelEinzelbuchung, NeinButtonActivated_MBX,
            NotizenInAuswertung, OfflineAuftrag, OnlAbrufMaxTage, OnlAbrufSofortSnd, OnlShowConnWin, OnlWarnCapsLock,
            ParserLog, PlanBuchung, QUIETMULTIMEDIA, SaldoCheck, SammelWiederkFaellig, SaveEBICSMT940,
            ScrapingShowBrowser, SendAskReq, SendAutoSdo, SendAutoUms, SendDirekt, SENDENACHFRAGEN,
            SendUseOptic, ShowBrowser, ShowCapsLockWarningVoi, showCommWindow, ShowIfUmsOhneWin, ShowInsertMedium,
            ShowMsgKorrekturbuchung, ShowPlannedIncome, UmbuchAendernO, UmbuckMessage, UmsCheckLas, UmsDruckEndToEndId,
            UmsMehrzeilig, UmsNeuShow, UmsPayPalShowAll, UmsReadManual, UmsRegelAnwenden, UmsRegelAssAuto,
            UmsRegelVerbuchen, UmsShowMT942, UmsShowOffen, UmsVorLetzterTagDesMonats, UmsVorschauOhneMonat, UmsZahlBetragAb,
            UmsZahlVWZHinzu, UmsZahlVWZHinzufuegen, UsePinPad, ZahlAutoComplete, ZahlAutoEPay, ZahlEmpfBetrag,
            ZahlMwStAbziehen, ZahlNeuStop, ZahlShowCtrlWin, ZahlShowOfflineWin, ZahlSkontoInVwz, ZahlungKontoUebernehmen,
            ZahlungVormerken, ZahlUseDefaultKonto
        }

        /// <summary>Rechte eines eingeschränkten Benutzers: die ersten sechs gelten pro Konto, Admin und Konten
        /// für die ganze Datenbank; die übrigen Namen sind Zweitnamen dieser acht.</summary>
        public enum mibelixRights
        {
            /// <summary>
            /// The eight base rights carry explicit values 0 to 7, which every later name in this
            /// enum repeats.
            /// </summary>
            Sichtbar = 0, Umsatz = 1, Saldo = 2, Buchen = 3, Senden = 4,
            /// <summary>
            /// Each second name equals one base right: SendMail = Senden = 4 and ReadBalance =
            /// Saldo = 2, so a check against SendMail succeeds for a right stored as Senden, and
            /// casting 4 back and calling ToString may yield Senden, Send, SendMail or another name
            /// of 4.
            /// </summary>
            Abrufen = 5, Admin = 6, Konten = 7, Abruf = Abrufen, AnalyseNutzen = Umsatz,
            AppParent = Senden, Ausführen = Senden, Auswertung = Umsatz, AutomatischerAbruf = Abrufen, BALKontoLesen = Sichtbar,
            BALOffen = Abrufen, BALOnline = Abrufen, BALSaldo = Saldo, BALZahlung = Buchen, Berichte_Rechenschaftsbericht = Umsatz,
            Buchungen = Umsatz, changeData = Buchen, eSeeSaldo = Saldo, eSeeUmsatz = Umsatz, eTransErstellen = Buchen,
            eTransSenden = Senden, GVG_Abruf = Abrufen, GVG_Senden = Senden, HbEinzug = Buchen, HbRight = Abrufen,
            HbUmsatz = Umsatz, Holen = Abrufen, InputAllowed = Buchen, Kontosumme = Saldo, mibelixRight_AmountAll = Saldo,
            mibelixRight_Book = Buchen, mibelixRight_KtoShow = Sichtbar, mibelixRight_Retrieve = Abrufen, mibelixRight_Send = Senden, mibelixRight_StatementAll = Umsatz,
            mibelixWrite = Buchen, NeuSammel = Buchen, NeuZahlung = Buchen, r_KontenInfoSaldo = Saldo, ReadAccount = Sichtbar,
            ReadAcknowledgment = Abrufen, ReadBalance = Saldo, ReadTransactions = Umsatz, recRead = Sichtbar, recWrite = Buchen,
            requestData = Abrufen, rgtGVFreigeben = Senden, RightDataSum = Umsatz, SaldoSehen = Saldo, Send = Senden,
            /// <summary>
            /// ShowTools is the only second name of Admin (6); no second name refers to Konten, so
            /// Konten exists under that one name.
            /// </summary>
            SendAllowed = Senden, SendMail = Senden, ShowTools = Admin, Statistik = Umsatz,
            Ueberweisung = Buchen, Umsaetze = Umsatz, UmsAnzeigen = Umsatz, UmsatzAnzeigen = Umsatz, UmsatzHolen = Abrufen,
            UmsatzSehen = Umsatz, UmsDetailsAnzeigen = Umsatz, UmsEdit = Buchen, ViewPaymentOptions = Buchen, Write = Buchen
        }

        /// <summary>
        /// Page names are numbered implicitly: _31_pageKonten is 0, _38_pageBestandOffline 1, aABGL
        /// 2, and every page after them follows in declaration order up to Übersicht.
        /// </summary>
        public enum mibelixPages
        {
            _31_pageKonten, _38_pageBestandOffline, aABGL, aBDA,
            AenderBudget, AenderSammel,
            Aenderung, AktuellVormerkungen,
            Archiv, Auftraege, AuftrBudget,
            Aufträge, AusgDauer, AusgLast, AusgUeberw,
            Auswertung, Auswertungen, Auszug, BankIndex, BankTransfer, Budgetplanung,
            Datei, Depot, DepotChart, DepotKauf, DepotListe, DepotOrderbuch,
            Eingang, FreistellungKF, Fremd, GeldKarte, grdSammel, HandyLaden,
            Info, KIM, Konten, Kontenverwaltung, Kontoauszüge, Kontodetails,
            Kundenmeldung, LastschAbbuchungen, LastschriftGeplant, LastschriftMandate, mibelixKonto, NeuAbruf,
            NeuBudget, NeuerBankKontakt, NeueVerwaltungKonten, NeuLast, NeuUeberrw, none,
            NULL, ODBCSchnittstelle, OffeneAufträge, p_Depot, pageAktOffAuftraege, PageAllOrders,
            pageKontenverwaltung, pageNeueZahlungNeu, PageNewOrders, PageOldOrders, pageUmsatz, pageUmsatzakt,
            pageUmsatzkredit, paSuchen, PDFAufträge, pgAuftrag, pgAuftragsliste, pgAuszug,
            pgeOffline, pgMessageBank, pgMessageInfo, pgMessages, pgNone, pgPlanZahl,
            pgPromise, pgSammelAuftr, pgSparbrief, pgStart, pgUmsatz, pgUmsLst,
            pgUmsWertpapier, pgUmsätze, pgVorschau, Rechnungen, Sammelaufträge, Setting,
            Start, Suche, TaskSend, Termine, Ums, Umsaetze,
            UmsatzUms, Umsatzvorschau, umsRechnungen, Umsätze, UnDefined, Vergleich,
            Verrechnung, Verwalten, Wiederkehrend, Zahlung, Zahlung2, Zahlungsverkehr,
            Zugänge, Zusatz, Übersicht,
            // Seiten des Hauptmenüs (007 MibelixMainMenu): Zweitnamen der Seiten, die MainWindow.NavigateToPage öffnet
            aMain_Deskboard = Übersicht, aMain_Buchungen = Umsätze, aUms_Kontobewegung = Umsatzvorschau, aUms_Kontobeweg2 = Suche,
            aMain_Export = Kontoauszüge, aMain_Auswertung = Auswertung, aMain_Zahlung = Zahlung, aMain_Sammel = Sammelaufträge,
            aMain_ZahlungsverkehrDetails = Zahlungsverkehr, aMain_ZahlungsverkehrEingang = Zahlungsverkehr, aMain_ZahlungsverkehrAusgang = Zahlungsverkehr, aMain_ZahlungsverkehrBack = Zahlungsverkehr,
            aMain_Order = Aufträge, aOrder_Order = OffeneAufträge, aOrder_AddOrder = Zahlung, aMain_Planung = LastschriftGeplant,
            aPlan_Prozent = Budgetplanung, aPlan_Plan = Wiederkehrend, aPlan_Abgleich = LastschAbbuchungen, aMain_Depot = Depot,
            /// <summary>
            /// The four depot menu names map to four different depot pages, unlike the
            /// Zahlungsverkehr group above.
            /// </summary>
            aDepot_Deposit = DepotListe, aDepot_Depotposition = DepotOrderbuch, aDepot_DepotChange = DepotKauf, aDepot_Information = DepotChart,
            aMain_Zusatzdaten = Zusatz, aMut_Container = Konten, aMain_Addon = HandyLaden, aMut_LeAK = Zugänge,
            aMut_Querverweis = FreistellungKF, aMain_Dokumente = Kundenmeldung, aDok_Meldungen = KIM, aDok_Dokuments = Kontoauszüge,
            /// <summary>
            /// A name added after this one without a value would get Info + 1, which is the value
            /// of KIM, so it would become another name for KIM rather than a page of its own.
            /// </summary>
            aMain_Banners = Info
        }

        /// <summary>Aufträge.Status: die Antwort-Werte der Bank-Engine (HbStatus: 0 ungesendet, 3 Fehler, 4 erfolgreich), neue Aufträge 5</summary>
        public enum mibelixStatus
        {
            /// <summary>
            /// 1 and 2 have no name: a status of 1 still converts to this type, but Enum.IsDefined
            /// returns false for it and ToString gives "1".
            /// </summary>
            NewAuftrag = 0, TestError = 3, OK = 4, NewOpen = 5
        }

        /// <summary>Sammelauftrag: Aufträge.Typ of a queued batch order, the queue (Typ 0) that 027 FillRequests sends.
        /// Sepa: Sammelaufträge.Typ of a SEPA batch as frmsammelneu writes it (frmSammelSplitten lists Typ 0 or 16).</summary>
        public enum mibelixJobsTyp
        {
            /// <summary>
            /// Explicit values, so a variable of this type that is never assigned holds
            /// Sammelauftrag.
            /// </summary>
            Sammelauftrag = 0, Sepa = 16
        }

        public enum mibelixJobsStatus
        {
            /// <summary>
            /// Values are explicit, so the declaration order changes nothing; offen is 0 and
            /// therefore the default of this type.
            /// </summary>
            DTAUS = 4, gesendet = 1, offen = 0
        }

        public enum MibelixDaten
        {
            /// <summary>
            /// The only member is 13, so a variable of this type that was never assigned holds 0,
            /// which has no name here.
            /// </summary>
            cDatenFreistellAuftrag = 13
        }

        public enum mibelixDatenTyp
        {
            /// <summary>
            /// Likewise KIM is 4 and the default 0 has no name.
            /// </summary>
            KIM = 4
        }

        public enum elleRa
        {
            /// <summary>
            /// Implicit: DeleteSave is 0 and the default, Save is 1.
            /// </summary>
            DeleteSave, Save
        }

        public enum eFarben
        {
            /// <summary>
            /// Bookmarks is 1, so the default 0 has no name.
            /// </summary>
            Bookmarks = 1
        }

        /// <summary>Programm-Funktionen, die IsAllowed prüft. Die Namen aus 005 (Comm) und der übrigen Teile sind
        /// Zweitnamen der gleichen Funktion, wo es sie gibt;
        /// die Nummern der Comm-Funktionen (38 … 82) sind fest, weil Aufrufer sie als Zahl nennen.</summary>
        public enum mibelixFunctions
        {
            /// <summary>
            /// Functions without a fixed number use 100 and above, kept apart from the fixed block
            /// 38 to 82 that is declared mixed in with them, such as DepotFull = 38 next to
            /// DepotShow = 110.
            /// </summary>
            AdrExportCSV = 100, AdrExportXML = 101, AdrShowAll = 102, Archiv = 103, Ausland = 104,
            Auswertung = 105, AutoAbruf = 106, Baufi = 107, Budget = 108, DBPath = 109,
            DepotFull = 38, DepotShow = 110, DoRefresh = 111, DruckAuszug = 112, DruckHalb = 113,
            DruckJahr = 114, DruckMonat = 115, DruckQuartal = 116, DruckVorjahr = 117, EBICS = 118,
            EmpfSkonto = 119, ExpAZV = 120, ExpAuswCSV = 41, ExpAutoADO = 42, ExpQIF_OFX = 45,
            ExpSpezial = 121, ExpTANListe = 44, ExportAll = 122, Farben = 46, Festgeld = 47,
            Freistell = 48, Handy = 123, KatEdit = 124, KontenEasy = 125, KontenFull = 126,
            KontoMedien = 49, Kontoauszug = 127, Kundenmeldung = 128, LBSBauspar = 51, LastCheck = 129,
            LastTermin = 130, Lastschrift = 50, Layout = 131, Online = 132, PayPal = 52,
            PicIt = 53, PlanZahl = 54, Planung = 133, PrintAll = 134, RegelEdit = 135,
            Sammel = 55, ShowMT942 = 136, Ssc = 57, Ssc_DKB = 58, Tagesgeld = 59,
            /// <summary>
            /// UmsDateiZuor refers to txtassoc_versteckt, declared further down as 61; C# resolves
            /// enum members in any order as long as no cycle arises, so MaskenBelegZuordnen =
            /// UmsDateiZuor is 61 as well.
            /// </summary>
            TerminManuel = 137, Textbausteine = 60, USBVersion = 62, Umbuchung = 138, UmsDateiZuor = txtassoc_versteckt,
            UmsEdit = 140, UmsVorschau = 141, UserExport = 142, UserFull = 143, UserViews = 144,
            /// <summary>
            /// ZahlPlatzhalter takes the value of placehold, 155.
            /// </summary>
            VormerkSetzen = 145, VormerkView = 146, ZahlEchtzeit = 64, ZahlOffSplit = 63, ZahlPlatzhalter = placehold,
            ZahlVorlagen = 148, Basic = 149, Mail = 150, NONE = 151, epay = 152,
            geplanteZahlungImportiereb = 69, glaeubigerId = 68, konten = 153, kontenGruppierungInUebersicht = 70, kontenOffline = 154,
            kostenstellenEditor = 71, placehold = 155, planZahlungAbgleichMehrseitenEditorUndPrueZahleingang = 73, rechnungErfassenEditor = 74, rechteDefinierenEditor = 75,
            sammelLastschriftAbfrage = 78, sammelLastschriftRueckgaben = 77, sammelUeberwEchtzeit = 76, search = 156, sqlServerDbNutzung = 79,
            termine = 157, txtassoc_versteckt = 61, umsatzDruckUmgekehrt = 80, wiederkehrendeZahlungsdateien = 81, zahlungsdateienWorkflowFreigabe = 82,
            /// <summary>
            /// BankZVS equals Ausland (104) and flgAllowOffline equals kontenOffline (154), so each
            /// pair is one function.
            /// </summary>
            AchtFristAbschalten = 158, AfAdd = 159, alfspZugrMandant = 160, BankZVS = Ausland, DargestellteZahlenVeraendern = 162,
            DbScript = 163, DtZrv = 164, eDigitaleZahlung = 165, flgAllowOffline = kontenOffline, Gutschrift_auf_Offline_Konto = 167,
            KontoEdit_UnterkontoAendern = 168, KontoKesPublish = kontenGruppierungInUebersicht, Kredikarte = 170, lliDtaSpeichern = 171, MaskenBelegZuordnen = UmsDateiZuor,
            /// <summary>
            /// Prozesse_Ändern shares 167 with Gutschrift_auf_Offline_Konto.
            /// </summary>
            mibelixMoney5 = 173, NetApi = 174, NetApiAuftrVerw = 175, OPOS = 176, Prozesse_Ändern = Gutschrift_auf_Offline_Konto,
            SCCardOrders = 178, Schreiben = 179, sClientsRTF = 180, Scripting = 181, sDepot_ChangeFields = 182,
            /// <summary>
            /// Chains of names resolve to the last value: sDepot_Details = DEPOT = DepotShow = 110,
            /// sMisc_CollectiveBook = SAMMEL = Sammel = 55, sPortfolio = LASTPLAN = PlanZahl = 54.
            /// </summary>
            sDepot_Details = DEPOT, SEPA_GLG_ALLE_VERW = glaeubigerId, sLeAK_Structure = 185, sMisc_CollectiveBook = SAMMEL, sMisc_PaymentTransactions = UEBANZ,
            sPortfolio = LASTPLAN, sPortfolio_Cross = 189, sPortfolio_Structure = 190, sTransactions_Changing = 191, UEBANZ = 192,
            Umsatz___Offene_umsätze_anzeigen = 193, zMibelixFinanzen = 194, zOPOS = OPOS,

            /// <summary>
            /// Case matters among the second names: depot = DepotFull = 38, while DEPOT = DepotShow
            /// = 110; archivierung, ARCHIV and Archiv are all 103.
            /// </summary>
            archivierung = Archiv, auslandsueberweisung = Ausland, auswertung = Auswertung, baufirechner = Baufi,
            budgetplanung = Budget, depot = DepotFull, depotbestand = DepotShow, dkbVisa = Ssc_DKB,
            ebics = EBICS, echtzeitueb = ZahlEchtzeit, exportADO = ExpAutoADO, exportBanCo2 = ExportAll,
            exportCSV = ExpAuswCSV, exportOfxQif = ExpQIF_OFX, exportXml = ExpSpezial, festgelder = Festgeld,
            fileTan = ExpTANListe, freieUmsatzFarben = Farben, freistelleFreibetr = Freistell, kateogoryEditor = KatEdit,
            kontenMehrAls3Bearbeiten = KontenFull, kontoauszug = Kontoauszug, kundenmeldung = Kundenmeldung, lastschrift = Lastschrift,
            lastschriftWochen = LastTermin, layout = Layout, lbsBausparkonten = LBSBauspar, medienMehrFuerEinKonto = KontoMedien,
            merkliste = TerminManuel, offlineKontoBuchSplitt = ZahlOffSplit, paypal = PayPal, picIt = PicIt,
            planzahlung = PlanZahl, pruefungLast = LastCheck, regeln = RegelEdit, sammelPhase3_versteckt = Sammel,
            screenscraping = Ssc, tagesOpti = Tagesgeld, textbausteine = Textbausteine, umsatzAdd = UmsEdit,
            umsatzPreview = UmsVorschau, usbversion_versteckt = USBVersion, user = UserFull, zahlvorlagen = ZahlVorlagen,
            Abbuchungsauftrag = Lastschrift, AccEinrichten_EBICS = EBICS, AccEinrichten_OfflineDepot = DepotFull, AccEinrichten_PayPal = PayPal,
            AccEinrichten_RechnungsKonto = rechnungErfassenEditor, AccEinrichten_Ssc = Ssc, alffuncTextbausteine = Textbausteine, AllDepOrders = DepotFull,
            AllLSAuf = Lastschrift, AllMSEPAU = Sammel, AllowMultimedia = KontoMedien, AllTerminU = TerminManuel,
            /// <summary>
            /// Online = 132 backs many names, such as Drucken, SEPA, Change and Überweisen, so a
            /// check of any of them gives the same result.
            /// </summary>
            AllTransA = Ausland, aoDoDrucken = Online, ARCHIV = Archiv, As_CheckLas = LastCheck,
            AUSLAND = Ausland, AUSWERTUNG = Auswertung, BankFaelligeRechnung = rechnungErfassenEditor, BankLastschrift = Lastschrift,
            BankMultipay = Sammel, BankTransferUmbuchung = Umbuchung, BUDGET = Budget, cardAbfr = Online,
            Change = Online, CommZugang = Online, creditAbfr = PayPal, DauerPlanen = TerminManuel,
            DauerTerminEchtzeit = ZahlEchtzeit, DEPOT = DepotShow, DEPOTHANDEL = DepotFull, DruckAuftrag = Online,
            Drucken = Online, drucken_Kontenübersicht = Online, DruckZusatzinfos = Online, EbicsUse = EBICS,
            eBT_Layout = Layout, Echtzeitueberweisung = ZahlEchtzeit, eExportDaten = ExportAll, eFarben = Farben,
            efEbicsNew = EBICS, EintageKurs = DepotShow, eKategorien = KatEdit, eKostenstellen = kostenstellenEditor,
            eRegelListe = RegelEdit, Export = ExportAll, FarbmarkerAnpassen = Farben, FillByUser = Online,
            Fkt_FarbenBearbeiten = Farben, flgAllowAuslandsZahlung = Ausland, flgAllowDauerauftrag = TerminManuel, flgAllowEPay = epay,
            FREIGABE = TerminManuel, FREISTELL = Freistell, FutureTransfer = TerminManuel, HANDY = Handy,
            HbDepot = DepotShow, HbDepotAufstellung = DepotShow, HbKontoAuszug = Kontoauszug, HbKontoBestand = Online,
            KeineAnzahlKontenBegrenzung = KontenFull, KontenGruppieren = kontenGruppierungInUebersicht, Kostenstelle = kostenstellenEditor, Kostenstellen = kostenstellenEditor,
            KTOAUSZ = Kontoauszug, KUNDENMELDUNG = Kundenmeldung, LASTAKT = LastCheck, LASTNEU = Lastschrift,
            LASTPLAN = PlanZahl, Lastschrift_Widerspruch = Lastschrift, lliPlanzahlDrucken = PlanZahl, Markierung_bearbeiten = Farben,
            MEDIENWAHLMERKEN = KontoMedien, mibelixDepot = DepotShow, mibelixDepotKaufVerkauf = DepotFull, mibelixOrderDepot = DepotFull,
            Modules_BenutzerRechte = rechteDefinierenEditor, O55Gruppenauftrag = Sammel, PayPalUse = PayPal, PermitSend = Online,
            pgeSammelauftraege_Wiederkehrend = Sammel, PlanKosten = Planung, Planung_bearbeiten = Planung, RECHNUNG = rechnungErfassenEditor,
            /// <summary>
            /// Sammelauftrag and SammelAuftrag are distinct names that differ only in case, both
            /// equal to Sammel (55), as are Sammler and SAMMEL.
            /// </summary>
            RegelmäßigeÜberweisung = TerminManuel, RegularTransfer = TerminManuel, SAMMEL = Sammel, Sammelauftrag = Sammel,
            SammelAuftrag = Sammel, Sammler = Sammel, Seitenbetreiber_Farben = Farben, SEPA = Online,
            SEPAForeignTrans = Ausland, SEPAMulti = Sammel, SEPASingleDebit = Lastschrift, SimpleMask300_Markierungen = Farben,
            SortKontenGruppe = kontenGruppierungInUebersicht, SpalteAuswerten = Auswertung, SplitBuch = ZahlOffSplit, SplitBuchung = ZahlOffSplit,
            SQLSERVER = sqlServerDbNutzung, SSCDkbKK = Ssc_DKB, SSCUse = Ssc, StatistikAuswertung = Auswertung,
            SUCHE = search, UMBUCHEN = Umbuchung, Umsatz_Recherchieren = search, Umsatzvorschau = UmsVorschau,
            UmsFarbenZuweisung = Farben, UVORS = UmsVorschau, WeitereKonten = KontenFull, WIEDERKEHRZ = TerminManuel,
            WPDepotAbfr = DepotShow, ZahlungAbfrageOnline = Online, ZahlungLastschriftErgaenzung = Lastschrift, ZahlungManuell = Online,
            ZahlungOffline = Online, ZahlungSplitten = ZahlOffSplit, Überweisen = Online
        }
    }
}
