/*
 * Fills the open user database with a full set of demo records: banks, accounts of several kinds,
 * booked, unbooked and open transactions, standing and collective orders, recipients, payments,
 * invoices, statements, depot holdings, and stored messages and reports. ErzeugeDemoDaten is the
 * single entry point. It parses the demo recipient list once, starts one transaction, and calls
 * the private helpers in a fixed order, passing the parsed list and running ID counters by ref so
 * that IDs do not repeat across the tables. Record sets for Bestand, Konten and Umsätze are opened
 * up front and handed to several helpers, which only add rows; the entry point writes and closes
 * them near the end. Most other helpers open, write and close their own record set, and an
 * exception that reaches the entry point rolls the whole transaction back.
 */
using System;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.DemoDaten
{
    internal static class DemoDaten
    {
        /// <summary>
        /// Account number of the giro account; Sammel and SammelBestand also write it as the RefNr
        /// of their first collective order.
        /// </summary>
        private const string KontoNr = "12345678";
        /// <summary>
        /// Bank code shared by the first two bank rows and by the giro, Bauspar, depot and invoice
        /// accounts.
        /// </summary>
        private const string BLZ = "10020030";
        private const string IBAN = "DE71600100700088776655";
        private const string BIC = "PBNKDEFFXXX";
        private const string BankName = "Test-Bank";
        private const string Benutzer = "Benutzerkennung";
        private const string Benutzer2 = "Benutzerk_2";
        private const string KundenID = "Kunden-ID 1";
        private const string KundenID2 = "Kunden-ID 2";
        private const string Währung = "EUR";
        /// <summary>
        /// Communication address of the first bank row; the second and third bank rows both use
        /// IPAdresse2.
        /// </summary>
        private const string IPAdresse = "keine.echte.url.de/pintan";
        private const string IPAdresse2 = "hbci.demo-bank.example";
        private const string KontoInhaber = "Mibelix Mustermann";
        private const string KontoName = "Girokonto";
        /// <summary>
        /// Written into the Memo of the B2B standing order in Bestand and stored on its own as the
        /// Typ 14 Daten row by GläubigerID.
        /// </summary>
        private const string GID = "DE98ZZZ09999999999";

        private const int UMS_MONATE = 24; // maximale Monate für erzeugte Test-Konto-Umsätze

        /// <summary>
        /// KontoID starts at 1 and is advanced by each helper that writes an account row. So every
        /// step that runs before GiroKonto (transactions, statements, orders, open items,
        /// collective orders, payment traffic) refers to account 1. The second Umsätze call runs
        /// after the two depot accounts, when KontoID is 4, which is the ID the offline account
        /// then receives.
        /// </summary>
        public static void ErzeugeDemoDaten()
        {
            // Declared outside the try so the catch block can still close the window if it was
            // already shown.
            MibelixProgress Pr = null;
            try
            {
                // Objekte erzeugen
                //
                Int32 BankID = 1;
                Int32 KontoID = 1;
                // UmsID and ZusID run across both Umsätze calls and BausparUms, so the Umsätze and
                // UmsZusatz rows written in one run do not repeat an ID.
                Int32 UmsID = 0;
                Int32 ZusID = 0;
                // AufID numbers the Sammelaufträge rows. Sammel takes 1 to 3 and SammelBestand
                // takes 4 and 5. Sammel's detail rows and the Aufträge rows refer to IDs 1 and 3
                // by fixed value.
                Int32 AufID = 0;
                Int32 datenID = 0;
                // EmpfID is passed on as the payment ID counter: Empfänger, MultiPay and
                // FaelligeRechnung all number their Zahlungen rows from it.
                Int32 EmpfID = 0;
                // Receives the closing running balance from each Umsätze call, which becomes the
                // saldo of the account row written next for those transactions.
                Double Saldo = 0;

                Pr = new MibelixProgress();
                Pr.Show("Demo-Daten erzeugen", "", true);
                Pr.Text = "DemoDaten erzeugen";

                Pr.Text = "DemoDaten.xml parsen";
                // The parsed list feeds transactions, standing orders, open items, orders,
                // collective orders and recipients; several helpers index into it up to entry 14.
                clsDemoEmpf DemoEmpf = new clsDemoEmpf();
                DemoEmpf.Parse();

                // Begun before the first record set is opened, so every row written below belongs
                // to one transaction that the catch block can undo.
                User.Db.BeginTrans();

                Pr.Text = "Datenbank öffnen";
                // These three record sets stay open across many helpers, which only call AddNew
                // and set fields; the pending rows are written by the Update calls further down.
                RecordSet rsBest = new RecordSet("SELECT * FROM Bestand", User.Db);
                RecordSet rsKonten = new RecordSet("SELECT * FROM Konten", User.Db);
                RecordSet rsUms = new RecordSet("SELECT * FROM Umsätze", User.Db);

                // Datenbank füllen
                //
                Pr.Text = "Bankdaten";
                // BankDaten catches its own exceptions, shows them and returns, so a failure there
                // does not reach the rollback below and the run continues.
                BankDaten(BankID);

                Pr.Text = "Umsätze erzeugen";
                // Progress moves in fixed steps (10, 20, 40, 60, 80, 90, 100) between groups of
                // steps, not in proportion to the work done.
                Pr.Progress = 10;
                // KontoID is still 1 here, so these transactions belong to the giro account that
                // GiroKonto writes later, and Saldo returns their closing balance for that row.
                Umsätze(KontoID, ref UmsID, ref ZusID, rsUms, DemoEmpf, out Saldo);
                Pr.Text = "Kontoauszüge erzeugen";
                Kontoauszuege(KontoID);

                Pr.Text = "Aufträge erzeugen";
                Aufträge(KontoID, DemoEmpf);

                Pr.Text = "Terminaufträge erzeugen";
                Pr.Progress = 20;
                // Standing orders go into the shared rsBest with IDs 1 to 10.
                Bestand(KontoID, rsBest, DemoEmpf);
                Pr.Text = "Offene Umsätze erzeugen";
                // Both write OffeneUmsätze rows for account 1; their IDs (6, 7, 9, 10 and 2, 3, 4)
                // do not overlap.
                UmsaetzeUngebucht(KontoID, DemoEmpf);
                UmsaetzeOffen(KontoID, DemoEmpf);

                Pr.Text = "Sammelaufträge erzeugen";
                // AufID is 0 on entry, so the three collective orders get IDs 1 to 3, which the
                // fixed sammelID values of their detail rows rely on.
                Sammel(KontoID, ref AufID, DemoEmpf);
                SammelBestand(KontoID, ref AufID);

                Pr.Text = "Zahlungsverkehr erzeugen";
                Zahlungsverkehr(KontoID);

                Pr.Progress = 40;

                Pr.Text = "Gruppen erzeugen";
                Gruppen();

                // The Daten rows written below take IDs counted up from this value, each helper
                // adding 1 before it writes.
                datenID = clsDb.FindLastID("Daten");

                // The two report rows keep the next two datenID values, but are written once the
                // account rows exist.
                Int32 AuswDatenID = datenID;
                // KontoID is still 1 here, so both reports name the giro account.
                Int32 AuswKontoID = KontoID;
                datenID += 2;

                Pr.Text = "KIM erzeugen";
                // With two IDs reserved above, KIM writes its row at the returned value + 3; the
                // reports later use + 1 and + 2.
                KIM(BankID, ref datenID);

                Pr.Text = "Girokonto anlegen";
                // Writes account 1 with the balance from the first Umsätze call and moves KontoID
                // to 2.
                GiroKonto(ref KontoID, BankID, Saldo, rsKonten);

                Pr.Text = "Empfänger erzeugen";
                // EmpfID is 0 here. With N parsed entries, Empfänger leaves it at N + 40, and
                // MultiPay continues from that value.
                Empfänger(ref EmpfID, DemoEmpf);
                MultiPay(ref EmpfID);

                Pr.Text = "Depot-Konto erzeugen";
                // Writes the online depot as account 2 and the offline depot as account 3, leaving
                // KontoID at 4.
                DepotKonto(ref KontoID, BankID, rsKonten);

                Pr.Progress = 60;

                Pr.Text = "Offline-Konto: Umsätze erzeugen";
                // Generates a second, independent history for KontoID 4. Its Saldo goes into the
                // offline account row, and UmsID continues so these IDs follow the first batch.
                Umsätze(KontoID, ref UmsID, ref ZusID, rsUms, DemoEmpf, out Saldo);
                OfflineKonto(ref KontoID, Saldo, rsKonten);

                Pr.Text = "Bauspar-Konto anlegen";
                // BausparUms, called inside, adds four more Umsätze rows for account 5 to rsUms
                // before the account row is written; KontoID ends at 6.
                BausparKonto(ref KontoID, BankID, ref UmsID, rsKonten, rsUms);

                Pr.Text = "Rechnungs-Konto anlegen";
                // RechnungsKonto leaves KontoID at 6, so FaelligeRechnung ties its payments and
                // invoices to this same account.
                RechnungsKonto(ref KontoID, rsKonten);
                FaelligeRechnung(KontoID, ref EmpfID);

                Pr.Progress = 80;

                Pr.Text = "Gläubiger-ID anlegen";
                // GläubigerID and then Freistell keep counting from where KIM left datenID.
                GläubigerID(ref datenID);

                Pr.Text = "Freistellaufträge anlegen";
                Freistell(ref datenID);

                Pr.Progress = 90;
                Pr.Text = "Datenbank aktualisieren";

                // rsBest and rsKonten are written here; rsUms is written only after the reports.
                rsBest.Update();
                rsBest.Close();

                rsKonten.Update();
                rsKonten.Close();

                Pr.Text = "Auswertungen erzeugen";
                // Runs after rsKonten has written the account rows, and reads the Konten table
                // through its own record set.
                SaveDemoAuswertung(AuswKontoID, ref AuswDatenID);

                // All transaction rows added since the first Umsätze call are written here, still
                // inside the transaction.
                rsUms.Update();
                rsUms.Close();

                // Reached only when no step threw; everything written above becomes permanent at
                // once.
                User.Db.CommitTrans();

                Pr.Progress = 100;
                Pr.Text = "Demo-Daten erfolgreich erzeugt:";
                Pr.Close();
                Pr = null;
            }
            catch (Exception Exc1)
            {
                 // An exception from any step ends up here. None of the steps after the failing one
                 // run; what the steps wrote is rolled back, the progress window closed and the message shown.
                 User.Db.RollbackTrans();
                 if (Pr != null)
                     Pr.Close();
                 MessageBox.Show("Fehler beim Erzeugen der Demo-Daten: \n" + Exc1.Message, "Demo-Daten");
            }
        }
        
        /// <summary>
        /// Adds three bank access rows with IDs 1, 2 and 3. The first two share the BLZ but differ
        /// in user ID, customer ID, address, HBCI version and security mode. The third has its own
        /// code and security mode 30. The first row takes the given BankID; the second always gets
        /// 2 because BankID is set to 1 before it; the third is fixed at 3. Any exception is shown
        /// with its full text and swallowed, so the caller carries on.
        /// </summary>
        private static void BankDaten(Int32 BankID)
        {
            try
            {
                RecordSet rs = new RecordSet("SELECT * FROM BankDaten", User.Db);

                // 1. Bank
                //
                rs.AddNew();

                rs.SetLong("ID", BankID);
                rs.SetValue("Benutzerkennung", Benutzer);
                rs.SetValue("Bankleitzahl", BLZ);
                rs.SetValue("BankName", BankName);
                rs.SetValue("Kommunikationsadresse", IPAdresse);
                rs.SetValue("KundenID", KundenID);
                rs.SetValue("MediumName", "erstes Medium");
                // GVs is a list of transaction codes joined by '+'; the second row uses the same
                // list and the third an empty one.
                rs.SetValue("GVs", "HKSAL+HKKAZ+HKUEB+HKDAB+HKDAE+HKDAN+HKTUE+HKTUB+HKTUL+HKTUA+HKLAS+HKSLA+HKSUB+HKAOM");
                rs.SetLong("Sicherheitsmedium", 1);
                rs.SetLong("HBCIVersion", 220);
                rs.SetLong("SicherheitsModus", 2);
                rs.SetValue("SicherheitsDatei", "");
                rs.SetValue("PIN", "");
                rs.SetValue("TANVerfahren", "900");
                // TANVerfErlaubt holds colon-separated codes, and the TANVerfahren value set above
                // is the first of them.
                rs.SetValue("TANVerfErlaubt", "900:999");
                // Amounts are stored as strings with a comma as decimal separator, the same form
                // used for every amount in this file.
                rs.SetValue("FreistellBetrag", "400,00");

                // 2. Bank
                //
                BankID = 1;
                rs.AddNew();

                rs.SetLong("ID", BankID + 1);
                rs.SetValue("Benutzerkennung", Benutzer2);
                rs.SetValue("Bankleitzahl", BLZ);
                rs.SetValue("BankName", "Zweite Bank");
                rs.SetValue("Kommunikationsadresse", IPAdresse2);
                rs.SetValue("KundenID", KundenID2);
                rs.SetValue("MediumName", "zweites Medium");
                rs.SetValue("GVs", "HKSAL+HKKAZ+HKUEB+HKDAB+HKDAE+HKDAN+HKTUE+HKTUB+HKTUL+HKTUA+HKLAS+HKSLA+HKSUB+HKAOM");
                rs.SetLong("Sicherheitsmedium", 1);
                rs.SetLong("HBCIVersion", 300);
                rs.SetLong("SicherheitsModus", 1);
                rs.SetValue("SicherheitsDatei", "\\rsa.key");
                rs.SetValue("PIN", "");
                rs.SetValue("TANVerfahren", "");
                rs.SetValue("TANVerfErlaubt", "");
                rs.SetValue("FreistellBetrag", "250,00");

                // 3. Bank Test-EBICS-Institut
                //
                rs.AddNew();

                rs.SetLong("ID", 3);
                rs.SetValue("Benutzerkennung", "EBICS-Kennung");
                rs.SetValue("Bankleitzahl", "FIDUCIA1");
                rs.SetValue("BankName", "EBICS Testzugang");
                rs.SetValue("Kommunikationsadresse", IPAdresse2);
                rs.SetValue("KundenID", "EBICS-ID");
                rs.SetValue("MediumName", "EBICS Testzugang");
                rs.SetValue("GVs", "");
                rs.SetLong("Sicherheitsmedium", 1);
                rs.SetLong("HBCIVersion", 300);
                rs.SetLong("SicherheitsModus", 30);
                rs.SetValue("SicherheitsDatei", @"e:\ebics.ses");
                rs.SetValue("PIN", "");
                rs.SetValue("TANVerfahren", "");
                rs.SetValue("TANVerfErlaubt", "");

                // One Update writes all three pending rows.
                rs.Update();
                rs.Close();


            }
            catch (Exception Exc1)
            {
                 // Exc1 is concatenated whole, so the message shows the exception's ToString text,
                 // including its stack trace, rather than only Message as in the outer handler.
                 MessageBox.Show("Fehler beim Anlegen der Bank-Daten:" + Environment.NewLine + Exc1, "Demo-Daten");
            }
        }

        /// <summary>
        /// Adds the giro account row (KontoTyp 1) at the current KontoID, which is also used as Nr.
        /// It stores the given transaction balance as the saldo and today's date and time as the
        /// balance and update stamps, then advances KontoID by one for the next account.
        /// </summary>
        private static void GiroKonto(ref Int32 KontoID, Int32 BankID, Double Saldo, RecordSet rs)
        {
            rs.AddNew();

            rs.SetLong("ID", KontoID);
            rs.SetLong("Nr", KontoID);
            rs.SetLong("KontoTyp", 0x1);
            rs.SetLong("Abruf", 3);
            rs.SetValue("Icon", "Volksbank");
            rs.SetValue("KontoNummer", KontoNr);
            rs.SetValue("BLZ_Konto", BLZ);
            rs.SetValue("UnterKonto", "");
            rs.SetLong("BankID", BankID);
            // Name holds two tab-separated parts: the holder and a second name line.
            rs.SetValue("Name", KontoInhaber + "\t" + "Name 2");
            rs.SetValue("KontoWährung", Währung);
            rs.SetValue("KundenID", KundenID);
            rs.SetValue("IBAN", IBAN);
            rs.SetValue("BIC", BIC);
            rs.SetValue("Kontoproduktbezeichnung", "Online-Konto");
            // Saldo is the value the first Umsätze call returned: its random opening balance plus
            // every generated amount.
            rs.SetValue("Saldo", MibelixProcs.Betrag2String(Saldo));
            rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
            rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
            rs.SetValue("UmsStand", MibelixProcs.NowHbci());
            rs.SetValue("GVs", "HKAOM+HKAUB+HKAUP+DKBAZ+HKBMB+HKBME+HKCAZ+HKCCM+HKCCS+HKCMB+HKCME+HKCML+HKCSB+HKCSE+HKCUB+HKCDB+HKCDE+HKCDL+HKDAB+HKDAE+HKDAL+HKDAN+HKDMB+HKDMC+HKDME+HKDSE+HKEKA+HKEKP+HKIPM+HKIPZ+HKKAU+HKKAZ+HKKDM+HKLSW+HKPAE+HKPPD+HKPSP+HKSAL+HKSLA+HKSLE+HKSTP+HKSUB+HKTLA+HKTLF+HKTSE+HKTSP+HKTUE+HKTUB+HKTUL+HKTUA+HKUEB+HKUMB+DKZDF+DKZDL");
            // This second assignment overwrites the first, so the stored list is the shorter one,
            // without HKKAU and HKKAZ.
            rs.SetValue("GVs", "HKAOM+HKAUB+HKAUP+DKBAZ+HKBMB+HKBME+HKCAZ+HKCCM+HKCCS+HKCMB+HKCME+HKCML+HKCSB+HKCSE+HKCUB+HKCDB+HKCDE+HKCDL+HKDAB+HKDAE+HKDAL+HKDAN+HKDMB+HKDMC+HKDME+HKDSE+HKEKA+HKEKP+HKIPM+HKIPZ+HKKDM+HKLSW+HKPAE+HKPPD+HKPSP+HKSAL+HKSLA+HKSLE+HKSTP+HKSUB+HKTLA+HKTLF+HKTSE+HKTSP+HKTUE+HKTUB+HKTUL+HKTUA+HKUEB+HKUMB+DKZDF+DKZDL");
            // nur bei EBICS-Banken:
            rs.SetValue("EbicsOrders", "AUB+BKA+C53+CCT+STA");

            rs.SetBool("NurErlaubteGVs", true);
            rs.SetValue("KontoName", KontoName);
            rs.SetValue("KontoMin", "1000,00");
            rs.SetValue("KontoMax", "4000,00");
            rs.SetValue("DAStand", MibelixProcs.NowHbci());
            rs.SetValue("TUStand", MibelixProcs.NowHbci());
            rs.SetValue("AnlageGrenze", "");
            rs.SetValue("Medien", "1\t2");

            // The caller relies on this increment: the next account written takes the following
            // ID.
            KontoID += 1;
        }

        /// <summary>
        /// Adds the offline account (KontoTyp 2) with no account number, bank code or BankID, using
        /// the balance from the second Umsätze call, then advances KontoID.
        /// </summary>
        private static void OfflineKonto(ref Int32 KontoID, Double Saldo, RecordSet rs)
        {
            rs.AddNew();

            rs.SetLong("ID", KontoID);
            rs.SetLong("Nr", KontoID);
            rs.SetLong("KontoTyp", 0x2);
            rs.SetValue("Icon", "Postbank");
            rs.SetLong("OnlineKonto", 1);
            rs.SetValue("KontoNummer", "");
            rs.SetValue("BLZ_Konto", "");
            rs.SetValue("UnterKonto", "");
            rs.SetValue("Name", KontoInhaber);
            rs.SetValue("KontoWährung", Währung);
            // KundenID takes the BankName constant for this account.
            rs.SetValue("KundenID", BankName);
            rs.SetValue("Kontoproduktbezeichnung", "Offline-Konto");
            rs.SetValue("Saldo", MibelixProcs.Betrag2String(Saldo));
            rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
            rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
            rs.SetValue("UmsStand", MibelixProcs.NowHbci());
            rs.SetValue("GVs", "");
            rs.SetValue("KontoName", "Offline-Konto");
            rs.SetValue("KontoMin", "1000,00");
            rs.SetValue("KontoMax", "4000,00");
            rs.SetValue("AnlageGrenze", "");

            KontoID += 1;
        }

        /// <summary>
        /// Writes four booked transactions for the current KontoID through BausparUms, then the
        /// Bauspar account row (KontoTyp 0x80) itself, and advances KontoID. The saldo is the fixed
        /// string 800,00. It is not computed from those four rows, which sum to 0 (500 + 300 − 400
        /// − 400).
        /// </summary>
        private static void BausparKonto(ref Int32 KontoID, Int32 BankID, ref Int32 UmsID, RecordSet rs, RecordSet rsUms)
        {
            BausparUms(KontoID, ref UmsID, rsUms);

            rs.AddNew();

            rs.SetLong("ID", KontoID);
            rs.SetLong("Nr", KontoID);
            rs.SetLong("KontoTyp", 0x80);
            rs.SetLong("BankID", BankID);
            rs.SetLong("OnlineKonto", 1);
            rs.SetValue("Icon", "SchwäbHall");
            rs.SetLong("Abruf", 1);
            rs.SetValue("KontoNummer", "5678900001");
            rs.SetValue("BLZ_Konto", BLZ);
            rs.SetValue("UnterKonto", "");
            rs.SetValue("Name", KontoInhaber);
            rs.SetValue("KontoWährung", Währung);
            rs.SetValue("KundenID", Benutzer);
            rs.SetValue("Kontoproduktbezeichnung", "Bauspar-Konto");
            rs.SetValue("Saldo", "800,00");
            rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
            rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
            rs.SetValue("UmsStand", MibelixProcs.NowHbci());
            rs.SetValue("GVs", "DKBKD+DKBKU+DKBUM");
            rs.SetValue("KontoName", "Bauspar-Konto");
            rs.SetValue("KontoMin", "1000,00");
            rs.SetValue("KontoMax", "4000,00");
            rs.SetValue("AnlageGrenze", "");
            rs.SetBool("NurErlaubteGVs", true);

            // weitere Konto-Informationen: Bausparen
            //          0  1        2   3    4    5   6    7   8   9
            // Info = HK~NameVN~TN~BS~KSoll~KB~N~J~NaechTRate~FaelligAm
            // Info = HK~NameVN~TN~BS~KSoll~KB~N~R~NaechTRate~FaelligAm
            rs.SetValue("KontoInfos", "1~NameVertragsinhaber_1~Tarifname_1~Bausparsumme_1~Kontosumme_1~Kontostand_1~N~J\t");

            KontoID += 1;
        }

        private static void DepotKonto(ref Int32 KontoID, Int32 BankID, RecordSet rs)
        {
            Double KontoSaldo;
            Int32 I = 0;

            // online
            Depot(KontoID, ref I, out KontoSaldo);
            DepotOrderBuch(KontoID);

            rs.AddNew();

            rs.SetLong("ID", KontoID);
            rs.SetLong("Nr", KontoID);
            // Both depot rows set OnlineKonto to −1, while the offline, Bauspar and invoice
            // accounts set 1 and the giro account leaves it unset.
            rs.SetLong("OnlineKonto", -1);
            rs.SetLong("KontoTyp", 4);
            rs.SetLong("Abruf", 16);
            rs.SetLong("BankID", BankID);
            rs.SetValue("Name", KontoInhaber);
            rs.SetValue("Icon", "Sparkasse");
            rs.SetValue("KontoNummer", "1234567810");
            rs.SetValue("BLZ_Konto", BLZ);
            rs.SetValue("UnterKonto", "");
            rs.SetValue("KontoWährung", Währung);
            rs.SetValue("KundenID", Benutzer);
            rs.SetValue("Kontoproduktbezeichnung", "Wertpapierdepot");
            rs.SetValue("Saldo", MibelixProcs.Betrag2String(KontoSaldo));
            rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
            rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
            rs.SetValue("UmsStand", MibelixProcs.NowHbci());
            rs.SetValue("GVs", "HKWPD+HKWPO+HKWPK+HKWPS+WKWPR");
            rs.SetBool("NurErlaubteGVs", true);
            rs.SetValue("KontoName", "Wertpapierdepot");
            rs.SetValue("KontoMin", "");
            rs.SetValue("KontoMax", "");
            rs.SetValue("AnlageGrenze", "");

            KontoID += 1;

            // offline
            Depot(KontoID, ref I, out KontoSaldo);

            rs.AddNew();

            rs.SetLong("ID", KontoID);
            rs.SetLong("Nr", KontoID);
            rs.SetLong("OnlineKonto", -1);
            rs.SetLong("KontoTyp", 8);
            rs.SetValue("Icon", "Commerzbank");
            rs.SetLong("BankID", 0);
            rs.SetValue("Name", KontoInhaber);
            rs.SetValue("KontoNummer", "");
            rs.SetValue("BLZ_Konto", "");
            rs.SetValue("UnterKonto", "");
            rs.SetValue("KontoWährung", Währung);
            rs.SetValue("KundenID", "Depot-Bank");
            rs.SetValue("Kontoproduktbezeichnung", "Offline-Wertpapierdepot");
            rs.SetValue("Saldo", MibelixProcs.Betrag2String(KontoSaldo));
            rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
            rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
            rs.SetValue("UmsStand", MibelixProcs.NowHbci());
            rs.SetValue("GVs", "");
            rs.SetValue("KontoName", "Offline-Depot");
            rs.SetValue("KontoMin", "");
            rs.SetValue("KontoMax", "");
            rs.SetValue("AnlageGrenze", "");

            KontoID += 1;
        }

        /// <summary>
        /// Writes quantity, price and position value into the current Depot row and returns that
        /// value so Depot can add up the account saldo. Example: 20 units at a price of 27.00 give
        /// a Saldo of 540.00. The returned value is the unrounded double product.
        /// </summary>
        private static Double SetDepotBestand(RecordSet rs, Int32 Anzahl, Double Kurs)
        {
            rs.SetLong("Anzahl", Anzahl);
            rs.SetValue("Kurspreis", MibelixProcs.Betrag2String(Kurs));
            Double Wert = Anzahl * Kurs;
            rs.SetValue("Saldo", MibelixProcs.Betrag2String(Wert));
            return Wert;
        }

        /// <summary>
        /// Adds the invoice account (KontoTyp 32, BankID 0) with a fixed saldo at the current
        /// KontoID. Unlike the other account writers it leaves KontoID unchanged, so the caller's
        /// following FaelligeRechnung call uses the same ID.
        /// </summary>
        private static void RechnungsKonto(ref Int32 KontoID, RecordSet rs)
        {
            rs.AddNew();

            rs.SetLong("ID", KontoID);
            rs.SetLong("Nr", KontoID);
            rs.SetLong("KontoTyp", 32);
            rs.SetLong("BankID", 0);
            rs.SetLong("OnlineKonto", 1);
            rs.SetValue("Icon", "Deutsche Bank");
            rs.SetLong("Abruf", 0);
            rs.SetValue("KontoNummer", "12345");
            rs.SetValue("BLZ_Konto", BLZ);
            rs.SetValue("UnterKonto", "");
            rs.SetValue("Name", KontoInhaber);
            rs.SetValue("KontoWährung", Währung);
            rs.SetValue("KundenID", Benutzer);
            rs.SetValue("Kontoproduktbezeichnung", "Rechnungskonto");
            rs.SetValue("Saldo", "200,00");
            rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
            rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
            rs.SetValue("UmsStand", MibelixProcs.NowHbci());
            rs.SetValue("GVs", "");
            rs.SetValue("KontoName", "Rechnungs-Konto");
            rs.SetValue("KontoMin", "");
            rs.SetValue("KontoMax", "");
            rs.SetValue("AnlageGrenze", "");
            rs.SetBool("NurErlaubteGVs", true);
        }

        /// <summary>
        /// Adds ten standing and scheduled orders for the account, one per demo entry 1 to 10
        /// (entry 0 is skipped); each row's ID equals its entry index. The index picks the kind: 1
        /// gives Typ 32 dated two days ahead, 2 a monthly Typ 6, 3–4 Typ 4, 5–6 Typ 40, 7–8 Typ 41,
        /// 9 Typ 5 and 10 Typ 48. Amounts are made positive for Typ 32, 6, 4 and 5; the other kinds
        /// keep the sign from the demo entry.
        /// </summary>
        private static void Bestand(Int32 KontoID, RecordSet rs, clsDemoEmpf empfList)
        {
            clsDemoEmpfDaten ed;
            Double betrag;

            for (Int32 I = 1; I <= 10; I++)
            {
                // Daten is indexed from 1 up to 10 here, so the list needs at least eleven
                // entries.
                ed = empfList.Daten[I];

                rs.AddNew();

                rs.SetLong("ID", I);

                betrag = MibelixProcs.BetragWert(ed.Betrag);
                rs.SetValue("Kennung", "");

                // empfaenger
                rs.SetValue("EmpfKonto", ed.IBAN);
                // The IBAN goes into the account field and the BIC into the bank-code field, as in
                // every row built from demo entries.
                rs.SetValue("EmpfBLZ", ed.BIC);

                // monatlich-einmalig
                rs.SetLong("Turnus", 1);

                // The branches form one chain, so I < 3 only matches 2, I < 5 only 3 and 4, and so
                // on.
                if (I == 1) // Ueberweisung
                {
                    rs.SetLong("Typ", 32);
                    rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(2)));
                    // AuftragsID is derived from the index, e.g. 123 for index 1 and 2468 for
                    // index 2 in the next branch.
                    rs.SetValue("AuftragsID", (I * 123).ToString());
                    betrag = Math.Abs(betrag);
                }
                else if (I < 3) // monatlich Ueberweisung
                {
                    rs.SetLong("Typ", 6);
                    rs.SetLong("Status", 1);
                    rs.SetValue("Kennung", "");
                    rs.SetValue("AusfDatum", MibelixProcs.TodayHbci());
                    rs.SetValue("Erstmals", MibelixProcs.TodayHbci());
                    rs.SetValue("AuftragsID", (I * 1234).ToString());
                    rs.SetLong("Turnus", 1);
                    rs.SetLong("AusfTag", 1);
                    rs.SetValue("Letztmals", "");
                    betrag = Math.Abs(betrag);
                }
                else if (I < 5) // Lastschrift
                {
                    rs.SetLong("Typ", 4);
                    rs.SetValue("Kennung", "");
                    rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(4)));
                    rs.SetValue("AuftragsID", (I * 123).ToString());
                    betrag = Math.Abs(betrag);
                    rs.SetLong("Turnus", 0);
                }
                else if (I < 7) // CBD-Lastschrift
                {
                    rs.SetLong("Typ", 40);
                    rs.SetValue("Kennung", "");
                    rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(4)));
                    rs.SetValue("AuftragsID", (I * 123).ToString());
                }
                else if (I < 9) //		COR1
                {
                    rs.SetLong("Typ", 41);
                    rs.SetValue("Kennung", "");
                    rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(4)));
                    rs.SetValue("AuftragsID", (I * 123).ToString());
                    rs.SetValue("Erstmals", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(4)));
                    rs.SetLong("AusfTag", 1);
                }
                else if (I == 9) // B2B
                {
                    rs.SetLong("Typ", 5);
                    rs.SetValue("Kennung", "");
                    rs.SetValue("AusfDatum", MibelixProcs.TodayHbci());
                    rs.SetValue("Erstmals", MibelixProcs.TodayHbci());
                    rs.SetValue("AuftragsID", (I * 1234).ToString());
                    betrag = Math.Abs(betrag);
                    rs.SetLong("Turnus", 0);
                    // Memo pairs the creditor ID with a mandate reference, separated by a tab.
                    rs.SetValue("Memo", GID + "\t" + "Mandat-1");
                }
                else if (I == 10) // CAMT
                {
                    rs.SetLong("Typ", 48);
                    rs.SetValue("Kennung", "");
                    rs.SetValue("AusfDatum", MibelixProcs.TodayHbci());
                    rs.SetValue("Erstmals", MibelixProcs.TodayHbci());
                    rs.SetValue("AuftragsID", (I * 1234).ToString());
                }
                
                // These fields are set after the branch for all ten rows, whichever kind was
                // chosen.
                rs.SetValue("Letztmals", "");
                rs.SetValue("ZeitEinheit", "M");
                rs.SetLong("KontoID", KontoID);
                rs.SetValue("Name", ed.Name);
                // betrag still holds the demo amount's sign unless the branch called Math.Abs.
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(betrag));
                rs.SetValue("Währung", Währung);
                rs.SetValue("TextSchl", "52");
                rs.SetValue("Vwz", ed.Vwz);
            }
        }
        /// <summary>
        /// Generates about two years of booked transactions for one account into the caller's
        /// record set and returns the closing running balance in Saldo. It walks 25 calendar
        /// months, from UMS_MONATE months before now up to the current month. In each month it goes
        /// through the demo entries in list order and books those whose next due month is this one.
        /// Booking days start at 1, advance by 0 to 3 after each booking and are capped at 28, and
        /// the month stops at today. Split parts for the seventh entry go into UmsZusatz, which
        /// this method writes itself.
        /// </summary>
        private static void Umsätze(Int32 KontoID, ref Int32 UmsID, ref Int32 ZusID, RecordSet rs, clsDemoEmpf EmpfList, out Double Saldo)
        {
            Double d;
            Double d1;
            DateTime FirstDate;
            DateTime LastDate;
            Int64 max;
            Int32 Tag;
            Int32 StartJahr;
            Int32 EndeJahr;
            Int32 EndeMon;
            Int32 EndeTag;
            Int32 StartMon;
            String Datum;
            String BuchID;
            Boolean Start;
            Int32 AusNr;
            Double Var;
            System.Random r;

            // StartJahr holds the current year. EndeJahr holds the year UMS_MONATE months ago, and
            // together with StartMon it serves as the cursor for the month being filled.
            FirstDate = DateTime.Now;
            StartJahr = FirstDate.Year;

            FirstDate = DateTime.Now;
            FirstDate = FirstDate.AddMonths(-UMS_MONATE);
            EndeJahr = FirstDate.Year;

            FirstDate = DateTime.Now;
            // EndeMon and EndeTag hold today's month and day; they stop bookings in the last month
            // at today's date.
            EndeMon = FirstDate.Month;
            FirstDate = DateTime.Now;
            EndeTag = FirstDate.Day;
            FirstDate = DateTime.Now;
            FirstDate = FirstDate.AddMonths(-UMS_MONATE);
            StartMon = FirstDate.Month;

            AusNr = 1;

            foreach (clsDemoEmpfDaten empfDat1 in EmpfList.Daten)
            {
                // Schedules are reset so that the second call, for the offline account, plans from
                // scratch; a Turnus changed by an earlier call stays changed.
                empfDat1.NextMonat = 0;
                empfDat1.NextJahr = 0;
            }

            r = new System.Random();
            // The opening balance is random, between 1200 and 1399.
            Saldo = r.Next(200) + 1200;

            RecordSet rsZus = new RecordSet("SELECT * FROM UmsZusatz", User.Db);

            // 25 passes cover the month 24 months back through the current month, inclusive.
            max = 25; // bis zu 25 Monate Umsätze werden erzeugt

            do
            {
                // Each month starts at day 1; Tag advances only after a row is booked.
                Tag = 1;

                Int32 I1 = 0;
                foreach (clsDemoEmpfDaten empfDat2 in EmpfList.Daten)
                {
                    I1 += 1;
                    // The day is fixed before checking whether the entry is due. If that day lies
                    // after today, the rest of the month is skipped, which can happen only in the
                    // current month.
                    LastDate = new DateTime(EndeJahr, StartMon, Tag);

                    if (LastDate > DateTime.Today)
                    {
                        break;
                    }

                    Start = false;

                    // First visit to an entry with an interval: start at its own Monat in the
                    // first year and step by Turnus until reaching the first generated month.
                    // Example: Monat 3, Turnus 6 and StartMon 5 give NextMonat 9. Monat 11, Turnus
                    // 3 and StartMon 12 give 14, which wraps to month 2 of the next year.
                    if (empfDat2.NextMonat == 0 & empfDat2.Turnus > 0)
                    {
                        empfDat2.NextMonat = empfDat2.Monat;
                        empfDat2.NextJahr = EndeJahr;

                        while (empfDat2.NextMonat < StartMon)
                            empfDat2.NextMonat = empfDat2.NextMonat + empfDat2.Turnus;

                        if (empfDat2.NextMonat > 12)
                        {
                            empfDat2.NextJahr = empfDat2.NextJahr + 1;
                            empfDat2.NextMonat = empfDat2.NextMonat - 12;
                        }
                    }
                    else if(empfDat2.NextMonat == 0 & empfDat2.Turnus == 0)
                    {
                        empfDat2.NextMonat = StartMon;
                        empfDat2.NextJahr = EndeJahr;
                        empfDat2.Turnus = 1;
                    }

                    // The entry is due when its planned month and year match the month being
                    // filled.
                    if (empfDat2.NextMonat == StartMon & empfDat2.NextJahr == EndeJahr)
                        Start = true;

                    if (Start)
                    {
                        // Plans the following occurrence before booking this one.
                        empfDat2.NextMonat = empfDat2.NextMonat + empfDat2.Turnus;
                        if (empfDat2.NextMonat > 12)
                        {
                            empfDat2.NextJahr = empfDat2.NextJahr + 1;
                            empfDat2.NextMonat = empfDat2.NextMonat - 12;
                        }

                        rs.AddNew();

                        UmsID += 1;

                        rs.SetLong("ID", UmsID);
                        rs.SetLong("KontoID", KontoID);
                        rs.SetLong("Status", 1);
                        rs.SetLong("LeseStatus", 1);
                        rs.SetValue("KontoWährung", Währung);

                        rs.SetValue("KontoNummer", empfDat2.IBAN);
                        rs.SetValue("BLZ_Konto", empfDat2.BIC);

                        rs.SetValue("Name", empfDat2.Name);
                        d = MibelixProcs.BetragWert(empfDat2.Betrag);

                        // Var is a percentage. The amount is scaled by a random factor between 1 −
                        // Var and 1 + Var, then its whole part is kept and the original cents are
                        // put back. Example: −50,25 with Var 10 and a factor of 1.05 gives
                        // −52.7625, which is truncated to −52 and, with −0.25 added back, becomes
                        // −52,25.
                        if (empfDat2.Var > 0)
                        {
                            Var = empfDat2.Var / 100.0;
                            d1 = d - Math.Truncate(d);
                            d *= 1 + Var - r.NextDouble() * Var * 2.0;
                            d = Math.Truncate(d) + d1;
                        }

                        rs.SetValue("Betrag", MibelixProcs.Betrag2String(d));

                        // Only incoming amounts get the Einnahme flag; outgoing rows leave it
                        // unset.
                        if (d > 0) rs.SetLong("Einnahme", 1);

                        rs.SetValue("Währung", Währung);
                        rs.SetValue("Vwz", empfDat2.Vwz);

                        Datum = MibelixProcs.ConvDate2Hbci(LastDate);
                        rs.SetValue("Buchungsdatum", Datum);
                        rs.SetValue("AuswDatum", Datum);
                        rs.SetValue("WertstellungsDatum", Datum);

                        // The booking ID is the row's date string followed by the entry's list
                        // position padded to four digits; position 7 gives the suffix 0007, so two
                        // entries booked on the same day still differ.
                        BuchID = Datum + I1.ToString().PadLeft(4, '0');
                        rs.SetValue("BuchungsID", BuchID);

                        rs.SetValue("GVCode", empfDat2.GVCode);
                        // Code 005 is labelled Lastschrift and also sets Flags to 1; every other
                        // code is labelled Ueberweisung.
                        if (empfDat2.GVCode == "005")
                        {
                            rs.SetValue("Buchungstext", "Lastschrift");
                            rs.SetLong("Flags", 1);
                        }
                        else
                        {
                            rs.SetValue("Buchungstext", "Ueberweisung");
                        }

                        rs.SetValue("Primanota", "1234");
                        rs.SetValue("Referenz", "5678");
                        rs.SetValue("BankReferenz", "");
                        rs.SetValue("BuchungsSchlüssel", "");

                        // Adds 0 or 1 (1 only when the random number is at least 2/3), so
                        // statement numbers climb slowly and restart at 1 after 12.
                        AusNr += (Int32)(r.NextDouble() * 1.5);
                        if (AusNr > 12) AusNr = 1;

                        rs.SetLong("AuszugNummer", AusNr);
                        rs.SetLong("SeitenNummer", 1);
                        rs.SetLong("Kategorie", empfDat2.Kategorie);
                        // Uncategorised outgoing amounts get category −1; uncategorised income
                        // keeps 0.
                        if (empfDat2.Kategorie == 0)
                        {
                            if (d < 0) rs.SetLong("Kategorie", -1);
                        }
                        // SaldoVor and SaldoNach chain the running balance, so within one call
                        // each row's SaldoNach equals the next row's SaldoVor.
                        rs.SetValue("SaldoVor", MibelixProcs.Betrag2String(Saldo));
                        Saldo += d;
                        rs.SetValue("SaldoNach", MibelixProcs.Betrag2String(Saldo));
                        rs.SetValue("EndToEndId", "Referenz_ID " + I1.ToString());
                        // References are numbered by list position, so an entry gets the same
                        // references in every month.
                        rs.SetValue("MandatsRef", "Mand_Referenz " + I1.ToString());
                        rs.SetValue("GläubigerID", "GIDXXZZ99" + I1.ToString());

                        // The seventh entry in list order is split into three parts in UmsZusatz
                        // under the same booking ID, and its main row gets EditStatus 2.
                        if (I1 == 7)
                        {
                            rs.SetLong("EditStatus", 2);
                            SplitBuchung(KontoID, BuchID, d, Datum, rsZus, ref ZusID);
                        }

                        // 0 bis 3 Tage addieren
                        Tag += (Int32)(r.NextDouble() * 4.0);
                        // Capping at 28 keeps the DateTime valid in every month, February
                        // included; later bookings in that month then repeat day 28.
                        if (Tag > 28)
                        {
                            Tag = 28;
                        }

                        // In the current month, booking stops once the next day would pass today's
                        // day, and the remaining entries stay unbooked.
                        if (StartMon == EndeMon && EndeJahr == StartJahr && Tag > EndeTag)
                        {
                            break;
                        }
                    }
                }

                // max Monate
                max--;

                // Monat addieren
                StartMon = StartMon + 1;

                // StartMonat / StartJahr auf neues Intervall setzen
                if (StartMon > 12)
                {
                    // Year rollover for the month cursor.
                    EndeJahr++;
                    StartMon = 1;
                }
            } while (max > 0);

            // Only the split-part record set is written here; the transaction rows stay pending in
            // the caller's record set.
            rsZus.Update();
            rsZus.Close();

        }
        /// <summary>
        /// Writes three UmsZusatz parts for one booked transaction, each carrying its booking ID
        /// and date, with categories 1 to 3. The parts are one fifth, one third and the remainder,
        /// so they add up to the full amount: for −90 they are −18, −30 and −42. ZusID advances
        /// once per part.
        /// </summary>
        private static void SplitBuchung(Int32 KontoID, String BuchungsID, Double Betrag, String Buchungsdatum, RecordSet rs, ref Int32 ZusID)
        {
            Double d1;
            Double d2 = 0;

            for (Int32 I = 1; I < 4; I++)
            {
                rs.AddNew();

                ZusID += 1;
                rs.SetLong("ID", ZusID);
                rs.SetLong("Typ", 1);
                rs.SetLong("KontoID", KontoID);
                rs.SetValue("Name", "Name " + I.ToString());
                if (I == 1) d1 = Betrag / 5;
                else if (I == 2) d1 = Betrag / 3;
                else d1 = Betrag - d2;
                // d2 accumulates what has been assigned so far, so the third part can take the
                // rest.
                d2 = d2 + d1;
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(d1));
                rs.SetValue("Vwz", "VWZ " + I.ToString());
                rs.SetValue("Buchungsdatum", Buchungsdatum);
                rs.SetValue("AuswDatum", Buchungsdatum);
                rs.SetValue("BuchungsID", BuchungsID);
                rs.SetLong("Kategorie", I);
            }
        }

        /// <summary>
        /// Adds one Empfänger row and one matching Zahlungen row per demo entry, then 20 numbered
        /// test recipients with two payments each. Recipient IDs come from the local Id counter,
        /// starting at 1. Payment IDs come from ZahlID, which the caller continues in MultiPay and
        /// FaelligeRechnung. With N demo entries this writes N + 20 recipients and N + 40 payments.
        /// </summary>
        private static void Empfänger(ref Int32 ZahlID, clsDemoEmpf EmpfList)
        {
            Int64 i;
            Int32 Id = 0;

            Random r = new Random();

            RecordSet rsZahl = new RecordSet("SELECT * FROM Zahlungen", User.Db);
            RecordSet rs = new RecordSet("SELECT * FROM Empfänger", User.Db);

            foreach (clsDemoEmpfDaten empfDat in EmpfList.Daten)
            {
                rs.AddNew();
                
                Id += 1;

                rs.SetLong("ID", Id);
                rs.SetLong("Typ", 0x2);
                rs.SetValue("Name", empfDat.Name);
                rs.SetValue("Bankleitzahl", empfDat.BIC);
                rs.SetValue("KontoNummer", empfDat.IBAN);
                rs.SetValue("BankName", "");
                rs.SetValue("BankOrt", "");
                rs.SetLong("BankLand", 0x118);
                rs.SetValue("Ort", "");
                rs.SetValue("Telefon", "");
                rs.SetValue("Strasse", "");
                // Recipient and payment amounts use the absolute value of the demo amount, so
                // debits and credits alike appear positive.
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(empfDat.Betrag))));
                rs.SetValue("Vwz", empfDat.Vwz);
                // Anzahl is random, from 0 to 9.
                rs.SetLong("Anzahl", r.Next(10));
                rs.SetValue("Datum", MibelixProcs.TodayHbci());


                // Zahlungen erzeugen, für Ueberweisungen, Lastschriften und B2B-LS
                //
                rsZahl.AddNew();

                ZahlID += 1;

                rsZahl.SetLong("ID", ZahlID);
                // EmpfID links the payment to the recipient row just added.
                rsZahl.SetLong("EmpfID", Id);
                rsZahl.SetValue("Währung", Währung);
                rsZahl.SetValue("Betrag", MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(empfDat.Betrag))));
                rsZahl.SetValue("Vwz", empfDat.Vwz);
            }

            String vwz = "";
            // Builds 13 purpose lines, each followed by a tab, shared by all test recipients and
            // their payments.
            for (Int32 I = 1; I < 14; I++)
            {
                vwz += "VWZ-Zeile " + I + "\t";
            }

            for (Int32 I = 1; I <= 20; I++)
            {
                rs.AddNew();

                Id += 1;

                rs.SetLong("ID", Id);
                rs.SetLong("Typ", 0x2);
                rs.SetValue("Name", "ZZZ" + I + " Testempfänger ");
                // Bank code and account number are derived from the index; test recipient 3 gets
                // 300 and 3000.
                rs.SetValue("Bankleitzahl", (I*100).ToString());
                rs.SetValue("KontoNummer", (I*1000).ToString());
                rs.SetValue("BankName", "");
                rs.SetValue("BankOrt", "");
                rs.SetLong("BankLand", 0x118);
                rs.SetValue("Ort", "");
                rs.SetValue("Telefon", "");
                rs.SetValue("Strasse", "");
                // erhoehe betrag fuer jeden Empfaenger um 1 Euro
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(I));
                rs.SetValue("Vwz", vwz);
                rs.SetLong("Anzahl", r.Next(10));
                rs.SetValue("Datum", MibelixProcs.TodayHbci());

                // pro Empfaenger 2 Zahlungen erzeugen
                //
                for (i = 1; i <= 2; i++)
                {
                    rsZahl.AddNew();

                    ZahlID += 1;

                    rsZahl.SetLong("ID", ZahlID);
                    rsZahl.SetLong("EmpfID", Id);
                    rsZahl.SetValue("Währung", Währung);
                    // The two payments of each test recipient are 1,00 and 2,00, whatever the
                    // recipient's own amount.
                    rsZahl.SetValue("Betrag", MibelixProcs.Betrag2String(i));
                    rsZahl.SetValue("Vwz", vwz);
                }
            }

            // Both sets are written only after all rows have been added.
            rs.Update();
            rsZahl.Update();
            rs.Close();
            rsZahl.Close();
        }

        /// <summary>
        /// Adds three open items for demo entries 7 to 9 with IDs 2 to 4 (index minus 5), Typ 0 and
        /// Status 1. Entry 9 gets the fixed amount 137,51, which matches the −137,51 that
        /// UmsaetzeUngebucht writes for the same entry. Entries 7 and 8 get a random whole amount
        /// from 0 to 299.
        /// </summary>
        private static void UmsaetzeOffen(Int32 KontoID, clsDemoEmpf EmpfList)
        {
            Double b;
            Random r = new Random();
            RecordSet rs = new RecordSet("SELECT * FROM OffeneUmsätze", User.Db);

            for (Int32 I1 = 7; I1 <= 9; I1++)
            {
                clsDemoEmpfDaten DatClass = EmpfList.Item(I1);

                rs.AddNew();

                rs.SetLong("ID", I1 - 5);
                rs.SetLong("KontoID", KontoID);
                rs.SetLong("Typ", 0);
                rs.SetLong("Status", 1);
                rs.SetValue("BLZ_Konto", DatClass.BIC);
                rs.SetValue("KontoWährung", Währung);
                rs.SetValue("KontoNummer", DatClass.IBAN);

                rs.SetValue("Name", DatClass.Name);
                if (I1 == 9)
                    b = 137.51;
                else
                    b = r.Next(300);
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(b));

                if (I1 == 0)
                {
                    rs.SetValue("Währung", "USD");
                }
                else
                {
                    rs.SetValue("Währung", Währung);
                }

                rs.SetValue("Vwz", DatClass.Vwz);
            }

            rs.Update();
            rs.Close();
        }
        
        /// <summary>
        /// Adds unbooked items (Status 0) for demo entries 6, 7, 9 and 10, each with an ID equal to
        /// its index, so they sit beside the IDs 2 to 4 from UmsaetzeOffen in the same table. Entry
        /// 10 is Typ 0, the others Typ 1.
        /// </summary>
        private static void UmsaetzeUngebucht(Int32 KontoID, clsDemoEmpf EmpfList)
        {
            RecordSet rs = new RecordSet("SELECT * FROM OffeneUmsätze", User.Db);

            for (Int32 I = 6; I <= 10; I++)
            {
                if (I != 8)
                {
                    clsDemoEmpfDaten DatClass = EmpfList.Item(I);

                    rs.AddNew();

                    rs.SetLong("ID", I);
                    rs.SetLong("KontoID", KontoID);
                    if (I == 10)
                    {
                        rs.SetLong("Typ", 0);
                    }
                    else
                    {
                        rs.SetLong("Typ", 1);
                    }
                    rs.SetLong("Status", 0);
                    // Keeps the first six characters of today's date string and appends the index
                    // padded to two digits, so entry 6 ends in 06 and entry 10 in 10.
                    String datum = MibelixProcs.TodayHbci().Substring(0, 6) + I.ToString().PadLeft(2, '0');
                    rs.SetValue("Buchungsdatum", datum);
                    rs.SetValue("WertstellungsDatum", datum);

                    rs.SetValue("BLZ_Konto", DatClass.BIC);
                    rs.SetValue("KontoWährung", Währung);
                    rs.SetValue("KontoNummer", DatClass.IBAN);

                    rs.SetValue("Name", DatClass.Name);
                    // Entry 9 is set to −137,51; the others take the demo amount string unchanged.
                    if (I == 9)
                    {
                        rs.SetValue("Betrag", "-137,51");
                    }
                    else
                        rs.SetValue("Betrag", DatClass.Betrag);

                    rs.SetValue("Währung", Währung);
                    rs.SetValue("Vwz", DatClass.Vwz);

                }
            }

            rs.Update();
            rs.Close();
        }
        
        /// <summary>
        /// Adds 14 order-log rows for the account, with IDs 1 to 14 in the order written. They
        /// cover requests identified only by their Kennung, transfers with and without error texts,
        /// a collective debit and a collective transfer, three single items, a top-up, a debit and
        /// a customer message. The SammelID values 1 and 3 point at the first and third
        /// Sammelaufträge rows, which Sammel creates with those IDs when its counter starts at 0.
        /// </summary>
        private static void Aufträge(Int32 KontoID, clsDemoEmpf EmpfList)
        {
            Int32 ID;
            clsDemoEmpfDaten empfDat;

            ID = 0;
            RecordSet rs = new RecordSet("SELECT * FROM Aufträge", User.Db);

            ID += 1;
            rs.AddNew();

            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKSAL");
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            ID += 1;
            rs.AddNew();

            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKCDB");
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            ID += 1;
            rs.AddNew();

            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKKAZ");
            rs.SetLong("Status", 1);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("DatumVon", "");
            rs.SetValue("DatumBis", "");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            // hohe Ueberweisung
            //
            ID += 1;
            rs.AddNew();

            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKCCS");
            rs.SetLong("Status", 3);
            rs.SetLong("Flags", 1);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("EmpfKonto", "DE1234567890123");
            rs.SetValue("EmpfBLZ", "BICBIC");
            rs.SetValue("Name", "MISTER X");
            rs.SetValue("Betrag", "1498,90");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "MEIN VERWENDUNGSZWECK\tZEILE 2 +++++++++++++\tZEILE 3 +++++++++++++\tZEILE 4 +++++++++++++");
            // ErrText holds two messages separated by a tab.
            rs.SetValue("ErrText", "9010 - Auftrag fehlerhaft - Betrag über Limit\t9020 - Bitte reichen Sie den Auftrag erneut ein.");
            rs.SetValue("TextSchl", "51");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            // Gutschrift
            //
            ID += 1;
            rs.AddNew();

            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKCCS");
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("EmpfKonto", "DE27100200300012345678");
            rs.SetValue("EmpfBLZ", "BIC1DE01");
            rs.SetValue("Name", "Frau Musterfrau");
            rs.SetValue("Betrag", "321,90");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Gutschrift Vwz-Zeile 1\tGutschrift Vwz-Zeile 2\tGutschrift Vwz-Zeile 3\tGutschrift Vwz-Zeile 4");
            rs.SetValue("ErrText", "BETRAG ZU GROSS");
            rs.SetValue("TextSchl", "51");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            
            // Sammellastschrift HKDMC
            //
            ID += 1;
            rs.AddNew();

            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKDMC");
            // SammelID 1 is the collective debit that Sammel writes first.
            rs.SetLong("SammelID", 1);
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Betrag", "100,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Name", "Beispiel_Sammellastschrift");
            rs.SetLong("Turnus", 2);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            // Überweisung - Empfänger 2
            //
            ID += 1;
            rs.AddNew();

            rs.SetLong("ID", ID);
            rs.SetValue("Kennung", "HKCCS");
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("EmpfKonto", "DE27100200300012345678");
            rs.SetValue("EmpfBLZ", "BIC1DE01");
            rs.SetValue("Name", "Herr Mustermann");
            rs.SetValue("Betrag", "54,30");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Auftragsdaten der SEPA-Zahlung mit bis zu 140 Zeichen in einer Zeile.");
            rs.SetValue("TextSchl", "");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            // Sammel-Überweisung HKCCM
            //
            ID += 1;
            rs.AddNew();

            rs.SetLong("ID", ID);
            rs.SetLong("Typ", 1);
            rs.SetValue("Kennung", "HKCCM");
            // SammelID 3 is the third Sammel row, the collective transfer with Status 1.
            rs.SetLong("SammelID", 3);
            rs.SetLong("Beleg", 1);
            rs.SetLong("Status", 4);
            rs.SetLong("Flags", 2);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Betrag", "200,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Name", "Sammel-Überweisung");
            rs.SetLong("Turnus", 2);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            Int32 I = 0;
            for (Int32 J = 1; J <= 3; J++)
            {
                I++;
                if (I >= EmpfList.Daten.Count)
                {
                    I = 1;
                }
                empfDat = EmpfList.Item(I);

                ID += 1;
                rs.AddNew();

                rs.SetLong("ID", ID);
                rs.SetLong("Typ", 1);
                // The third single item is tagged HKIPZ, the first two HKCCS.
                if (J == 3)
                {
                    rs.SetValue("Kennung", "HKIPZ");
                }
                else
                {
                    rs.SetValue("Kennung", "HKCCS");
                }
                rs.SetLong("Beleg", 1);
                rs.SetLong("Status", 4);
                rs.SetLong("Flags", 2);
                rs.SetLong("KontoID", KontoID);
                rs.SetValue("EmpfKonto", empfDat.IBAN);
                rs.SetValue("EmpfBLZ", empfDat.BIC);
                rs.SetValue("Name", empfDat.Name);
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(empfDat.Betrag))));
                rs.SetValue("Währung", Währung);
                rs.SetValue("Vwz", empfDat.Vwz);
                // This second Vwz assignment replaces the demo entry's purpose set on the line
                // before.
                rs.SetValue("Vwz", "MEIN VERWENDUNGSZWECK\tZEILE 2 +++++++++++++\tZEILE 3 +++++++++++++\tZEILE 4 +++++++++++++");
                rs.SetValue("ErrText", "Auftrag erfolgreich ausgeführt");
                rs.SetValue("TextSchl", "51");
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.SetValue("Zeit", MibelixProcs.NowHbci());
            }

            // Prepaid-Aufladung HKPPD
            //
            ID += 1;
            rs.AddNew();

            rs.SetLong("ID", ID);
            rs.SetLong("Typ", 1);
            rs.SetValue("Kennung", "HKPPD");
            rs.SetLong("Status", 4);
            rs.SetLong("Flags", 2);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("EmpfKonto", "017012345678");
            rs.SetValue("EmpfBLZ", "2");
            rs.SetValue("Name", "Frau Musterfrau");
            rs.SetValue("Betrag", "15,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("ErrText", "Aufladung erfolgreich ausgeführt");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            // Lastschrift DSE
            //
            ID += 1;
            rs.AddNew();

            rs.SetLong("ID", ID);
            rs.SetLong("Typ", 1);
            rs.SetValue("Kennung", "HKDSE");
            rs.SetLong("Status", 4);
            rs.SetLong("Flags", 2);
            rs.SetLong("KontoID", KontoID);
            empfDat = EmpfList.Item(3);
            rs.SetValue("EmpfKonto", empfDat.IBAN);
            rs.SetValue("EmpfBLZ", empfDat.BIC);
            rs.SetValue("Name", empfDat.Name);
            rs.SetValue("Betrag", MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(empfDat.Betrag))));
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", empfDat.Vwz);
            rs.SetValue("ErrText", "Auftrag erfolgreich ausgeführt");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            // Mandatsref packs three tab-separated parts: a reference, an eight-digit date and
            // FRST.
            rs.SetValue("Mandatsref", "MandRef1\t20210104\tFRST");

            // Kundennachricht KDM
            //
            ID += 1;
            rs.AddNew();

            rs.SetLong("ID", ID);
            rs.SetLong("Typ", 1);
            rs.SetValue("Kennung", "HKKDM");
            rs.SetLong("Status", 4);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("EmpfKonto", "");
            rs.SetValue("EmpfBLZ", "");
            rs.SetValue("Name", "Betreff der Kundemmeldung");
            // Memo carries the message body with CRLF line breaks, and Name carries its subject.
            rs.SetValue("Memo", "Dies ist eine Kundenmeldung.\r\nZeile 2 xxxxxxxxx\r\nZeile 3 yyyyyyyyy");
            rs.SetValue("Betrag", "");
            rs.SetValue("Währung", "");
            rs.SetValue("ErrText", "Auftrag erfolgreich ausgeführt");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            rs.Update();
            rs.Close();
        }

        /// <summary>
        /// Adds three holdings for the given depot account and returns their total value in
        /// KontoSaldo. One random factor KursAkt in [0.5, 1.5) scales all three base prices, so the
        /// total is 4140 × KursAkt: 100 × 30 + 20 × 27 + 15 × 40. ID advances per row and is
        /// carried between calls by the caller.
        /// </summary>
        private static void Depot(Int32 KontoID, ref Int32 ID, out Double KontoSaldo)
        {
            Double KursAkt;

            System.Random rnd = new System.Random();

            KursAkt = rnd.NextDouble() + 0.5;

            RecordSet rs = new RecordSet("SELECT * FROM Depot", User.Db);

            rs.AddNew();

            ID += 1;
            rs.SetLong("ID", ID);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("WPArt", "111");
            rs.SetValue("Qualifier", "1234");
            rs.SetValue("KursWaehrung", Währung);
            rs.SetValue("KursZeit", "091234");
            rs.SetValue("KursBoerse", "XFRA");
            rs.SetValue("Kaufpreis", "20,24");
            rs.SetValue("Kaufdatum", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-300)));
            rs.SetValue("KursDatum", MibelixProcs.TodayHbci());
            // The first SetDepotBestand call assigns KontoSaldo; the next two add to it.
            KontoSaldo = SetDepotBestand(rs, 100, 30 * KursAkt);
            rs.SetValue("Waehrung", Währung);
            rs.SetValue("WKN", "710000");
            rs.SetValue("ISIN", "DE0007100000");
            rs.SetValue("WpName", "Daimler AG");

            rs.AddNew();

            ID += 1;
            rs.SetLong("ID", ID);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("WPArt", "111");
            rs.SetValue("Qualifier", "1234");
            rs.SetValue("KursWaehrung", Währung);
            rs.SetValue("KursZeit", "091234");
            rs.SetValue("KursBoerse", "XFRA");
            rs.SetValue("Kaufdatum", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-300)));
            rs.SetValue("KursDatum", MibelixProcs.TodayHbci());
            rs.SetValue("Waehrung", Währung);
            rs.SetValue("Kaufpreis", "29,14");
            KontoSaldo += SetDepotBestand(rs, 20, 27 * KursAkt);
            rs.SetValue("WKN", "519000");
            rs.SetValue("ISIN", "DE0005190003");
            rs.SetValue("WpName", "BMW AG");

            rs.AddNew();

            ID += 1;
            rs.SetLong("ID", ID);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("WPArt", "111");
            rs.SetValue("Qualifier", "1234");
            rs.SetValue("KursWaehrung", Währung);
            rs.SetValue("KursZeit", "091234");
            rs.SetValue("KursBoerse", "XFRA");
            rs.SetValue("Kaufdatum", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-300)));
            rs.SetValue("KursDatum", MibelixProcs.TodayHbci());
            rs.SetValue("Waehrung", Währung);
            rs.SetValue("Kaufpreis", "32,88");
            KontoSaldo += SetDepotBestand(rs, 15, 40 * KursAkt);
            rs.SetValue("WKN", "A1EWWW");
            rs.SetValue("ISIN", "DE000A1EWWW0");
            rs.SetValue("WpName", "Adidas AG");

            rs.Update();
            rs.Close();
        }

        /// <summary>
        /// Adds three fixed buy orders with IDs 1 to 3 and Status values 2, 6 and 8; DepotKonto
        /// calls this only for the online depot.
        /// </summary>
        private static void DepotOrderBuch(Int32 KontoID)
        {
            RecordSet rs = new RecordSet("SELECT * FROM DepotOrder", User.Db);

            // Kauf
            //
            rs.AddNew();

            rs.SetLong("ID", 1);
            rs.SetLong("KontoID", KontoID);
            rs.SetBool("Kauf", true);
            rs.SetValue("AuftragsID", "Auftrag01");
            rs.SetValue("Ordernummer", "Order001");
            rs.SetValue("WKN", "123456");
            rs.SetValue("ISIN", "DE0012345678");
            rs.SetValue("WpName", "Nanosoft Software AG");
            rs.SetValue("Menge", "100");
            rs.SetValue("Einheit", "STK");
            rs.SetValue("Kaufpreis", "10,24");
            rs.SetLong("Status", 2);
            rs.SetValue("Boerse", "XFRA");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("Waehrung", Währung);
            rs.SetValue("Sonder", "");
            rs.SetValue("Gueltigkeit", "");
            rs.SetValue("Fon", "");
            rs.SetValue("Zusatz", "");

            // Kauf
            //
            rs.AddNew();

            rs.SetLong("ID", 2);
            rs.SetLong("KontoID", KontoID);
            rs.SetBool("Kauf", true);
            rs.SetValue("AuftragsID", "Auftrag02");
            rs.SetValue("Ordernummer", "Order002");
            rs.SetValue("Menge", "200");
            rs.SetValue("Einheit", "STK");
            rs.SetValue("WKN", "367123");
            rs.SetValue("ISIN", "DE00367123678");
            rs.SetValue("WpName", "Diesel Kreisel Auto AG");
            rs.SetValue("Kaufpreis", "9,14");
            rs.SetLong("Status", 6);
            rs.SetValue("Boerse", "XFRA");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("Waehrung", Währung);
            rs.SetValue("Sonder", "");
            rs.SetValue("Gueltigkeit", "");
            rs.SetValue("Fon", "");
            rs.SetValue("Zusatz", "");

            // Kauf
            //
            rs.AddNew();

            rs.SetLong("ID", 3);
            rs.SetLong("KontoID", KontoID);
            rs.SetBool("Kauf", true);
            rs.SetValue("AuftragsID", "Auftrag03");
            rs.SetValue("Ordernummer", "Order003");
            rs.SetValue("Menge", "300");
            rs.SetValue("Einheit", "STK");
            rs.SetValue("WKN", "181818");
            rs.SetValue("ISIN", "DE00181818181");
            rs.SetValue("WpName", "Donald Inc., Ganzhausen");
            rs.SetValue("Kaufpreis", "12,88");
            rs.SetLong("Status", 8);
            rs.SetValue("Boerse", "XFRA");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("Waehrung", Währung);
            rs.SetValue("Sonder", "");
            rs.SetValue("Gueltigkeit", "");
            rs.SetValue("Fon", "");
            rs.SetValue("Zusatz", "");

            rs.Update();

            rs.Close();

        }

        /// <summary>
        /// Adds three collective orders (one debit, two transfers) numbered from sammelID, then
        /// their seven single items in SammelEinzel. The detail rows name their parent by the fixed
        /// values 1, 2 and 3, so they match only when sammelID enters at 0. Each parent's Anzahl
        /// and Betrag equal its detail rows: 40 + 60 = 100,00 for order 1, 120 + 80 + 12,50 =
        /// 212,50 for order 2, and 123 + 67,50 = 190,50 for order 3. The detail rows read demo
        /// entries 8 to 14, so the list needs at least fifteen entries.
        /// </summary>
        private static void Sammel(Int32 KontoID, ref Int32 sammelID, clsDemoEmpf EmpfList)
        {
            Int32 tag = DateTime.Today.Day;
            Int32 monat = DateTime.Today.Month;
            Int32 Jahr = DateTime.Today.Year;

            RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge", User.Db);

            // 1. Sammel-Lsch ohne Ausführung
            //
            rs.AddNew();

            sammelID += 1;
            rs.SetLong("ID", sammelID);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Kennung", "HKDMC");
            rs.SetLong("Status", 0);
            rs.SetLong("Flags", 16);
            rs.SetValue("Name", "Beispiel_Sammellastschrift");
            rs.SetLong("Anzahl", 2);
            rs.SetValue("Betrag", "100,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("RefNr", KontoNr);
            rs.SetValue("Sequenz", "RCUR");
            rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(10)));

            // 2. Sammel-Ueb ohne Ausführungstag
            //
            rs.AddNew();

            sammelID += 1;
            rs.SetLong("ID", sammelID);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("Status", 0);
            rs.SetLong("Flags", 16);
            rs.SetValue("Kennung", "HKCCM");
            rs.SetValue("Name", "Beispiel_Sammel-Überweisung");
            rs.SetLong("Anzahl", 3);
            rs.SetValue("Betrag", "212,50");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("RefNr", "987654321");
            rs.SetValue("AusfDatum", "");

            // 3. Sammel-- bereits ausgeführt, Einzelaufträge erfolgreich
            //
            rs.AddNew();

            sammelID += 1;
            rs.SetLong("ID", sammelID);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("Status", 1);
            rs.SetLong("Flags", 16);
            rs.SetValue("Kennung", "HKCCM");
            rs.SetValue("Name", "gesendete Sammel-Überweisung");
            rs.SetLong("Anzahl", 2);
            rs.SetValue("Betrag", "190,50");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("RefNr", "652154321");
            rs.SetValue("AusfDatum", "");

            rs.Update();
            rs.Close();

            // Sammel-Einzelauftraege
            //
            rs.Open("SELECT * FROM SammelEinzel", User.Db);

            // The same RecordSet object was reopened on SammelEinzel after the parents were
            // written; i numbers the single items 1 to 7 across all three parents.
            Int32 i = 0;

            // 1. 1. Sammel-Lastschrift - Einzeltransaktionen
            //
            //
            rs.AddNew();

            // Sammel-Einzelauftrag-ID
            i++;
            rs.SetLong("ID", i);

            // Sammel-Auftrags-ID
            rs.SetLong("sammelID", 1);

            // HKCCS BLZ-str, HKIPZ BLZ-spl BLZ-SEPA
            rs.SetValue("Kennung", "HKDSE");
            rs.SetValue("Konto_Empf", EmpfList.Item(10).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(10).BIC);
            rs.SetValue("Name", "Heinz Muster");
            rs.SetValue("Betrag", "40,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Vereinsbeitrag");
            rs.SetValue("TextSchl", "04");
            rs.SetValue("Mandatsref", "MandRef1\t20210104\tFRST");

            rs.AddNew();

            // Ident-Nr des ESA
            i++;
            rs.SetLong("ID", i);

            // Ident-Nr des zugehörigen SA
            rs.SetLong("sammelID", 1);

            rs.SetValue("Kennung", "HKDSE");
            rs.SetValue("Konto_Empf", EmpfList.Item(11).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(11).BIC);
            rs.SetValue("Name", "Max Müller");
            rs.SetValue("Betrag", "60,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Vereinsbeitrag");
            rs.SetValue("TextSchl", "05");
            rs.SetValue("Mandatsref", "MandRef2\t20210108\tRCUR");

            // 2. Sammel-Ueberweisung
            //
            rs.AddNew();

            // Sammel-Einzelauftrag-ID
            i++;
            rs.SetLong("ID", i);

            // Sammel-Auftrags-ID
            rs.SetLong("sammelID", 2);

            // HKCCS BLZ-str, HKIPZ BLZ-spl BLZ-SEPA
            rs.SetValue("Kennung", "HKCCS");
            rs.SetValue("Konto_Empf", EmpfList.Item(12).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(12).BIC);
            rs.SetValue("Name", "Eva Adam");
            rs.SetValue("Betrag", "120,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Rücküberweisung zuviel gezahlter Beiträge");
            rs.SetValue("TextSchl", "51");

            rs.AddNew();

            // Ident-Nr des ESA
            i++;
            rs.SetLong("ID", i);

            // Ident-Nr des zugehörigen SA
            rs.SetLong("sammelID", 2);

            // HKCCS BLZ-str, HKIPZ BLZ-spl BLZ-SEPA
            rs.SetValue("Kennung", "HKCCS");
            rs.SetValue("Konto_Empf", EmpfList.Item(13).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(13).BIC);
            rs.SetValue("Name", "Adam Eva");
            rs.SetValue("Betrag", "80,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Rücküberweisung zuviel gezahlter Beiträge");
            rs.SetValue("TextSchl", "51");

            rs.AddNew();

            // Ident-Nr des ESA
            i++;
            rs.SetLong("ID", i);

            // Ident-Nr des zugehörigen SA
            rs.SetLong("sammelID", 2);

            // HKCCS BLZ-str, HKIPZ BLZ-spl BLZ-SEPA
            rs.SetValue("Kennung", "HKCCS");
            rs.SetValue("Konto_Empf", EmpfList.Item(8).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(8).BIC);
            rs.SetValue("Name", "Kain Abel");
            rs.SetValue("Betrag", "12,50");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "3. Einzelauftrag in diesem Sammelauftrag");
            rs.SetValue("TextSchl", "51");

            // 3. Sammel-Terminüberweisung, Status ausgeführt
            //
            rs.AddNew();

            // Sammel-Einzelauftrag-ID
            i++;
            rs.SetLong("ID", i);

            // Sammel-Auftrags-ID
            rs.SetLong("sammelID", 3);

            // HKCCS BLZ-str, HKIPZ BLZ-spl BLZ-SEPA
            rs.SetValue("Kennung", "HKCCS");
            rs.SetValue("Konto_Empf", EmpfList.Item(14).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(14).BIC);
            rs.SetValue("Name", "Max Mustermann");
            rs.SetValue("Betrag", "123,00");
            rs.SetValue("Währung", Währung);
            // 8.ToString() appends the literal digit 8 to the purpose text.
            rs.SetValue("Vwz", "Testüberweisung mit MIBELIX-BanCo " + 8.ToString());
            rs.SetValue("TextSchl", "51");

            rs.AddNew();

            // Ident-Nr des ESA
            i++;
            rs.SetLong("ID", i);

            // Ident-Nr des zugehörigen SA
            rs.SetLong("sammelID", 3);

            // HKCCS BLZ-str, HKIPZ BLZ-spl BLZ-SEPA
            rs.SetValue("Kennung", "HKCCS");
            rs.SetValue("Konto_Empf", EmpfList.Item(9).IBAN);
            rs.SetValue("BLZ_Empf", EmpfList.Item(9).BIC);
            rs.SetValue("Name", "Minni Maus");
            rs.SetValue("Betrag", "67,50");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Vwz", "Micky Maus Abo  Kundennummer 1234567");
            rs.SetValue("TextSchl", "51");

            rs.Update();
            rs.Close();
        }

        /// <summary>
        /// Adds twelve statement rows, the first dated one year before today and each following one
        /// a month later, with IDs 1 to 12. Each statement covers a single day and uses its month
        /// as AuszugsNummer. Even positions point at a demo .sta file and carry info texts; odd
        /// positions point at a demo PDF.
        /// </summary>
        private static void Kontoauszuege(Int32 KontoID)
        {
            RecordSet rs = new RecordSet("SELECT * FROM Auszüge", User.Db);
            DateTime dt = DateTime.Today.AddYears(-1);

            for (Int32 i = 0; i < 12; i++)
            {
                rs.AddNew();

                rs.SetLong("ID", i + 1);
                rs.SetLong("Flags", 128);
                rs.SetLong("KontoID", KontoID);
                rs.SetLong("InDb", 0);
                rs.SetLong("Quittung", 2);
                
                rs.SetValue("Jahr", dt.Year.ToString());
                rs.SetLong("AuszugsNummer", dt.Month);
                rs.SetValue("Erstellart", "Internet-Auszug");
                
                rs.SetValue("DatumVon", MibelixProcs.ConvDate2Hbci(dt));
                rs.SetValue("DatumBis", MibelixProcs.ConvDate2Hbci(dt));

                if (i % 2 == 0)
                {
                    rs.SetValue("Auszug", "FixData\\DemoKontoAuszug.sta");
                    rs.SetValue("Auszugname", "DemoKontoAuszug.sta");

                    String s = "";
                    // Appends twenty CRLF-prefixed filler lines to both info texts.
                    for (Int32 i2 = 1; i2 <= 20; i2++) s += "\r\n ... weitere Informationen ... ";

                    rs.SetValue("InfoRechnung", "Abrechnung 31.03.2008\r\nInformation zur Abrechnung\r\nKontostand am 31.03.2008                         1.767,11 H\r\n                                             --------------\r\nAbrechnungszeitraum vom 28.12.2007 bis 31.03.2008\r\nZinsen für Guthaben                                   3,42H" + s);
                    
                    rs.SetValue("InfoKunde", "Einwendungen gegen den Kontoauszug richten Sie bitte unverzüglich an die Revisionsabteilung des kontoführenden Kreditinstituts.\r\nDer angegebene Kontostand berücksichtigt nicht die Wertstellung der einzelnen Buchungen. Dies bedeutet, dass der genannte Betrag nicht dem für die Zinsrechnung maßgeblichen Kontostand entsprechen muss und bei Verfügungen möglicherweise Zinsen für die Inanspruchnahme einer eingeräumten oder geduldeten Kontoüberziehung anfallen können.\r\nRechnungsabschlüsse gelten als genehmigt, sofern Sie innerhalb von sechs Wochen nach Zugang keine Einwendungen erheben." + s);
                }
                else
                {
                    rs.SetValue("Auszug", "FixData\\DemoKontoAuszug2.pdf");
                    rs.SetValue("Auszugname", "DemoKontoAuszug2.pdf");
                }
                // AddMonths keeps the day where it can; from the 31st it moves to the month's last
                // day, and later months keep that shorter day.
                dt = dt.AddMonths(1);
            }

            rs.Update();
            rs.Close();

        }

        /// <summary>
        /// Adds four transactions to the caller's Umsätze record set for the Bauspar account:
        /// credits of 500,00 and 300,00 from two days and one day ago with BankLand 1, and two
        /// debits of 400,00 today with BankLand 2. Each booking ID is its date followed by 0001, so
        /// the two rows from today share one booking ID. UmsID continues from the Umsätze calls.
        /// </summary>
        private static void BausparUms(Int32 KontoID, ref Int32 UmsID, RecordSet rs)
        {
            rs.AddNew();

            UmsID += 1;
            rs.SetLong("ID", UmsID);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("BankLand", 0x1);

            String datum = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-2));
            rs.SetValue("Buchungsdatum", datum);
            rs.SetValue("AuswDatum", datum);
            rs.SetValue("BuchungsID", datum + "0001");
            rs.SetValue("WertstellungsDatum", datum);
            rs.SetValue("BLZ_Konto", "");
            rs.SetValue("KontoNummer", "");
            rs.SetValue("Name", "");
            rs.SetValue("Betrag", "500,00");
            rs.SetValue("SaldoNach", "");
            rs.SetValue("Buchungstext", "");
            rs.SetValue("Vwz", "Bausparkonto Buchungstext bis zu 100 Zeichen lang");

            rs.AddNew();

            UmsID += 1;
            rs.SetLong("ID", UmsID);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("BankLand", 0x1);
            datum = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-1));
            rs.SetValue("Buchungsdatum", datum);
            rs.SetValue("AuswDatum", datum);
            rs.SetValue("BuchungsID", datum + "0001");
            rs.SetValue("WertstellungsDatum", datum);
            rs.SetValue("BLZ_Konto", "");
            rs.SetValue("KontoNummer", "");
            rs.SetValue("Name", "");
            rs.SetValue("Betrag", "300,00");
            rs.SetValue("SaldoNach", "");
            rs.SetValue("Buchungstext", "");
            rs.SetValue("Vwz", "Bausparkonto Buchungstext bis zu 100 Zeichen lang");

            rs.AddNew();

            UmsID += 1;
            rs.SetLong("ID", UmsID);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("BankLand", 0x2);
            datum = MibelixProcs.TodayHbci();
            rs.SetValue("Buchungsdatum", datum);
            rs.SetValue("AuswDatum", datum);
            rs.SetValue("BuchungsID", datum + "0001");
            rs.SetValue("WertstellungsDatum", datum);
            rs.SetValue("BLZ_Konto", "");
            rs.SetValue("KontoNummer", "");
            rs.SetValue("Name", "");
            rs.SetValue("Betrag", "-400,00");
            rs.SetValue("SaldoNach", "");
            rs.SetValue("Buchungstext", "");
            rs.SetValue("Vwz", "Bausparkonto Kredit-Umsatz");

            rs.AddNew();

            UmsID += 1;
            rs.SetLong("ID", UmsID);
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("BankLand", 0x2);
            datum = MibelixProcs.TodayHbci();
            rs.SetValue("Buchungsdatum", datum);
            rs.SetValue("AuswDatum", datum);
            rs.SetValue("BuchungsID", datum + "0001");
            rs.SetValue("WertstellungsDatum", datum);
            rs.SetValue("BLZ_Konto", "");
            rs.SetValue("KontoNummer", "");
            rs.SetValue("Name", "");
            rs.SetValue("Betrag", "-400,00");
            rs.SetValue("SaldoNach", "");
            rs.SetValue("Buchungstext", "");
            rs.SetValue("Vwz", "Bausparkonto Kredit-Umsatz");
        }

        /// <summary>
        /// Adds a two-level group tree: Hauptgruppe1 and Hauptgruppe2 at the top (Parent 0) and one
        /// subgroup under each, linked by the parent's ID.
        /// </summary>
        private static void Gruppen()
        {
            RecordSet rs = new RecordSet("SELECT * FROM Gruppen", User.Db);

            rs.AddNew();

            rs.SetLong("ID", 1);
            rs.SetLong("Nr", 1);
            rs.SetLong("Typ", -1);
            rs.SetValue("Name", "Hauptgruppe1");
            rs.SetLong("Parent", 0);

            rs.AddNew();

            rs.SetLong("ID", 2);
            rs.SetLong("Nr", 2);
            rs.SetLong("Typ", -1);
            rs.SetValue("Name", "Hauptgruppe2");
            rs.SetLong("Parent", 0);

            rs.AddNew();

            rs.SetLong("ID", 3);
            rs.SetLong("Nr", 3);
            rs.SetLong("Typ", -1);
            rs.SetValue("Name", "Untergruppe1");
            rs.SetLong("Parent", 1);

            rs.AddNew();

            rs.SetLong("ID", 4);
            rs.SetLong("Nr", 4);
            rs.SetLong("Typ", -1);
            rs.SetValue("Name", "Untergruppe2");
            rs.SetLong("Parent", 2);

            rs.Update();
            rs.Close();

        }

        /// <summary>
        /// Stores one bank message as a Daten row of Typ 4, tied to the given bank, using the next
        /// datenID.
        /// </summary>
        private static void KIM(Int32 BankID, ref Int32 datenID)
        {
            RecordSet rs = new RecordSet("SELECT * FROM Daten", User.Db);

            rs.AddNew();

            datenID += 1;
            rs.SetLong("ID", datenID);
            rs.SetLong("Typ", 4);  // Typ 4 = KIM
            rs.SetValue("Titel", "Änderung HBCI-Sicherheitsprofil");
            rs.SetValue("Daten", "Wichtige Änderung an Ihrem HBCI-Zugangsmedium\n\nDie Sicherheit im HBCI wird größtenteils durch die Schlüssellänge und das Verschlüsselungsverfahren des jeweiligen Sicherheitsmediums bestimmt. Zur Erhöhung der Sicherheit bei der HBCI-Kommunikation haben wir beschlossen, die Empfehlung des Bundesamtes für Sicherheit in der Informationstechnik (BSI - www.bsi.de), neue Sicherheitsprofile im HBCI einzuführen, umzusetzen.\n\nDaher ist es notwendig, dass Sie bis zum 01.09.2009 für Ihren elektronischen Schlüssel einen Profil- bzw. Mediumwechsel durchführen, bei dem Ihr aktueller Schlüssel gegen einen neuen mit höherer Verschlüsselung ausgetauscht wird.\n\nVoraussetzung ist, dass Ihre Software die neuen Schlüssellängen (RDH-9 bzw. RDH-10) unterstützt. Nähere Informationen, ob Ihr Softwareprodukt die neuen Sicherheitsprofile unterstützt, erfahren Sie über Ihren Hersteller.\n\nUmstellungsanleitungen zu den gängigen Finanzsoftwareprodukten finden Sie auf unseren Internetseiten oder wenden Sie sich hierzu direkt an Ihren Hersteller. Arbeiten Sie aktuell mit einer HBCI-Karte, so bestellen Sie vor der Umstellung eine neue Karte über die Bank. Arbeiten Sie über einen Wechseldatenträger/ Diskette, so können Sie den Wechsel sofort vornehmen.\n\nBitte beachten Sie, dass Sie den Profilwechsel bis spätestens 01.09.2009 durchgeführt haben, danach verlieren alte Sicherheitsprofile Ihre Gültigkeit und Sie können ab diesem Zeitpunkt kein Online Banking mehr durchführen.\n\nMit freundlichen Grüßen\n\nIhre Bank");
            rs.SetLong("Flag", 0);
            rs.SetLong("BankID", BankID);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());

            rs.Update();
            rs.Close();

        }

        /// <summary>
        /// Stores the creditor ID constant GID as a Daten row of Typ 14 under the next datenID; the
        /// record set is opened filtered on Typ 14 and used only to add this row.
        /// </summary>
        private static void GläubigerID(ref Int32 datenID)
        {
            RecordSet rs = new RecordSet("select * from Daten where Typ = " + 14.ToString(), User.Db);

            rs.AddNew();

            datenID += 1;
            rs.SetLong("ID", datenID);
            rs.SetValue("Titel", "");
            rs.SetLong("Typ", 14);
            rs.SetValue("Daten", GID);

            rs.Update();
            rs.Close();
        }

        /// <summary>
        /// Stores the exemption list as one Daten row of Typ 13. Entries are separated by tabs, and
        /// each entry has six tilde-separated fields: institution, amount, text and three empty
        /// fields.
        /// </summary>
        private static void Freistell(ref Int32 datenID)
        {
            String ds = "Sparkasse~400,00~Freistellbetrag für Sparkasse~~~\t";
            ds += "Volksbank~400,00~Freistellbetrag für Volksbank~~~\t";

            RecordSet rs = new RecordSet("select * from Daten where Typ = " + 13.ToString(), User.Db);

            rs.AddNew();

            datenID += 1;
            rs.SetLong("ID", datenID);
            rs.SetLong("Typ", 13);
            rs.SetValue("Daten", ds);

            rs.Update();
            rs.Close();
        }

        /// <summary>
        /// Adds two due payments (Typ 10) for recipient 1 on the invoice account, then one invoice
        /// per payment in Rechnungen. The invoices refer to the payments as ZahlID − 1 and ZahlID,
        /// the two IDs just assigned, so the counter must not change between the two parts. Invoice
        /// IDs restart at 1 on every call.
        /// </summary>
        private static void FaelligeRechnung(Int32 KontoID, ref Int32 ZahlID)
        {
            Int32 RechID = 0;
            RecordSet rs = new RecordSet("Select * from Zahlungen", User.Db);

		    rs.AddNew();

		    ZahlID += 1;
		    rs.SetLong("ID", ZahlID);
		    rs.SetLong("Nr", ZahlID);
		    rs.SetLong("EmpfID", 1);
		    rs.SetLong("KontoID", KontoID);
		    rs.SetLong("Typ", 10);
		    rs.SetValue("Betrag", "480,00");
		    rs.SetValue("Währung", Währung);
		    rs.SetValue("Vwz", "Miete");
		    rs.SetValue("TextSchl", "51");
		    rs.SetLong("Kategorie", 0);
		    rs.SetValue("Erstmals","");
            rs.SetValue("Letztmals", "");
            rs.SetLong("Turnus", 0);
		    rs.SetValue("NextTermin", MibelixProcs.TodayHbci());
		    rs.SetValue("EndToEndId", "End_To_End_ID");
		    rs.SetValue("Notiz", "Notizen");

		    rs.AddNew();

		    ZahlID += 1;
		    rs.SetLong("ID", ZahlID);
		    rs.SetLong("Nr", ZahlID);
		    rs.SetLong("EmpfID", 1);
            rs.SetLong("KontoID", KontoID);
		    rs.SetLong("Typ", 10);
		    rs.SetValue("Betrag", "188,99");
		    rs.SetValue("Währung", Währung);
		    rs.SetValue("Vwz", "Autoversicherung");
		    rs.SetValue("TextSchl", "51");
		    rs.SetLong("Kategorie", 0);
		    rs.SetValue("Erstmals", MibelixProcs.TodayHbci());
		    rs.SetValue("Letztmals","");
            rs.SetLong("Turnus", 0);
		    rs.SetValue("NextTermin", MibelixProcs.TodayHbci());
		    rs.SetValue("EndToEndId", "End_To_End_ID");
		    rs.SetValue("Notiz", "Meine Notizen");

            rs.Update();
            rs.Close();

            // The same RecordSet object is reopened on Rechnungen after the payments have been
            // written and closed.
            rs.Open("select * from Rechnungen", User.Db);

		    rs.AddNew();

            RechID += 1;
            rs.SetLong("ID", RechID);
		    rs.SetLong("KontoID", KontoID);
		    rs.SetLong("EmpfID", 1);
		    // ZahlID − 1 is the first payment above (480,00), and ZahlID is the second (188,99).
		    rs.SetLong("ZahlID", ZahlID - 1);
		    rs.SetLong("Typ", 1);
		    rs.SetValue("Skonto", "2,50");
		    rs.SetValue("SkontoDatum", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(10)));
		    rs.SetValue("Faellig", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(20)));
		    rs.SetValue("Notiz", "Meine Notiz");
		    rs.SetLong("Flags", 2);

            rs.AddNew();

            RechID += 1;
            rs.SetLong("ID", RechID);
		    rs.SetLong("KontoID", KontoID);
		    rs.SetLong("EmpfID", 1);
		    rs.SetLong("ZahlID", ZahlID);
		    rs.SetLong("Typ", 1);
		    rs.SetValue("Skonto", "3,00");
		    rs.SetValue("SkontoDatum", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(10)));
		    rs.SetValue("Faellig", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(20)));
		    rs.SetValue("Notiz", "Meine Notiz");
		    rs.SetLong("Flags", 2);

            rs.Update();
            rs.Close();
        }

        /// <summary>
        /// Adds four recurring monthly payments without an account (KontoID 0) for recipients 1 to
        /// 4, next due one month from today. Their IDs continue from ZahlID after Empfänger's
        /// payments.
        /// </summary>
        private static void MultiPay(ref Int32 ZahlID)
        {
            RecordSet rs = new RecordSet("Select * from Zahlungen", User.Db);

            rs.AddNew();

            ZahlID += 1;
            rs.SetLong("ID", ZahlID);
		    rs.SetLong("Nr", 1);
		    rs.SetLong("EmpfID", 1);
		    rs.SetLong("KontoID", 0);
		    rs.SetLong("Typ", 1);
		    rs.SetValue("Betrag", "38,50");
		    rs.SetValue("Währung", Währung);
		    rs.SetValue("Vwz", "Wartung");
		    rs.SetValue("TextSchl", "51");
		    rs.SetValue("Erstmals", MibelixProcs.TodayHbci());
		    rs.SetValue("Letztmals","");
            rs.SetLong("Turnus",1);
		    rs.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddMonths(1)));
		    rs.SetLong("Gruppe", 0);
		    rs.SetLong("Kategorie", 0);

            rs.AddNew();

            ZahlID += 1;
            rs.SetLong("ID", ZahlID);
		    rs.SetLong("Nr", 2);
		    rs.SetLong("EmpfID", 2);
		    rs.SetLong("KontoID", 0);
		    rs.SetLong("Typ", 1);
		    rs.SetValue("Betrag", "125,00");
		    rs.SetValue("Währung", Währung);
		    rs.SetValue("Vwz", "Wartung Software");
		    rs.SetValue("TextSchl", "51");
		    rs.SetValue("Erstmals", MibelixProcs.TodayHbci());
		    rs.SetValue("Letztmals","");
            rs.SetLong("Turnus",1);
		    rs.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddMonths(1)));
		    rs.SetLong("Gruppe", 0);
		    rs.SetLong("Kategorie", 0);

            rs.AddNew();

            ZahlID += 1;
            rs.SetLong("ID", ZahlID);
		    rs.SetLong("Nr", 2);
		    rs.SetLong("EmpfID", 3);
		    rs.SetLong("KontoID", 0);
		    rs.SetLong("Typ", 2);
		    rs.SetValue("Betrag", "19,99");
		    rs.SetValue("Währung", Währung);
		    rs.SetValue("Vwz", "Wartung");
		    rs.SetValue("TextSchl", "51");
		    rs.SetValue("Erstmals", MibelixProcs.TodayHbci());
		    rs.SetValue("Letztmals","");
            rs.SetLong("Turnus",1);
		    rs.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddMonths(1)));
		    rs.SetLong("Gruppe", 0);
		    rs.SetLong("Kategorie", 0);

            rs.AddNew();

            ZahlID += 1;
            rs.SetLong("ID", ZahlID);
		    rs.SetLong("Nr", 2);
		    rs.SetLong("EmpfID", 4);
		    rs.SetLong("KontoID", 0);
		    rs.SetLong("Typ", 2);
		    rs.SetValue("Betrag", "49,75");
		    rs.SetValue("Währung", Währung);
		    rs.SetValue("Vwz", "Telefon");
		    rs.SetValue("TextSchl", "51");
		    rs.SetValue("Erstmals", MibelixProcs.TodayHbci());
		    rs.SetValue("Letztmals","");
            rs.SetLong("Turnus",1);
		    rs.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddMonths(1)));
		    rs.SetLong("Gruppe", 0);
		    rs.SetLong("Kategorie", 0);

            rs.Update();
            rs.Close();

        }

        /// <summary>
        /// Adds two more Typ 0x0A collective debits, numbered after Sammel's three (4 and 5 when
        /// Sammel started at 0), with execution dates 10 and 14 days ahead. No single items are
        /// written for them.
        /// </summary>
        private static void SammelBestand(Int32 KontoID, ref Int32 sammelID)
        {
            RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge", User.Db);

            // 1. Sammel-Bestand ohne Ausfuehrungstag
            //

            rs.AddNew();

            sammelID += 1;
            rs.SetLong("ID", sammelID);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Kennung", "HKDMC");
            rs.SetLong("Status", 0);
            rs.SetLong("Typ", 0x0A);
            rs.SetValue("Name", "Sammellastschrift");
            rs.SetLong("Anzahl", 3);
            rs.SetValue("Betrag", "180,00");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("RefNr", KontoNr);
            rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(10)));
            rs.SetLong("AuftragsID", 1);

            // 2. Sammel-Bestand, bereits ausgefuehrt
            //
            rs.AddNew();

            sammelID += 1;
            rs.SetLong("ID", sammelID);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue("Kennung", "HKDMC");
            rs.SetLong("Status", 0);
            rs.SetLong("Typ", 0x0A);
            rs.SetValue("Name", "Sammellastschrift");
            rs.SetLong("Anzahl", 7);
            rs.SetValue("Betrag", "2140,85");
            rs.SetValue("Währung", Währung);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("RefNr", "987654321");
            rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(14)));
            rs.SetLong("AuftragsID", 2);

            rs.Update();
            rs.Close();
        }

        /// <summary>
        /// Stores two report definitions as Daten rows of Typ 1, one over two years and one over
        /// twelve months, using the two Daten IDs the caller reserved. It first reads the Konten
        /// table and collects the IDs of accounts with KontoTyp 1 or 2 as a semicolon list, so the
        /// account rows must already be written. With only this run's accounts the list is 1;4;,
        /// the giro and the offline account.
        /// </summary>
        private static void SaveDemoAuswertung(Int32 KontoID, ref Int32 datenID)
        {
            RecordSet rsK = new RecordSet("SELECT * FROM Konten", User.Db);

            rsK.MoveFirst();
            String Konten = "";

            while (!rsK.EOF)
            {
                if (rsK.GetLong("KontoTyp") == 0x1 || rsK.GetLong("KontoTyp") == 0x2) Konten += rsK.GetLong("ID").ToString() + ";";

                rsK.MoveNext();
            }

            rsK.Close();

            // Auswertungen
            //
            String[] v = new String[17];
            String z;
            String falsch = "false";
            // Typen holds seven semicolon-terminated values, written into slot 11 of both reports.
            String Typen = "0;1;0;1;1;0;0;";
            
            RecordSet rs1 = new RecordSet("SELECT * FROM Daten", User.Db);


            // Bestände
            v[0] = "Demo Auswertung 1";
            v[1] = System.Convert.ToString(KontoID);                                       
            v[2] = "0";
            v[3] = "1";
            v[4] = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddYears(-2));
            v[5] = MibelixProcs.TodayHbci();
            v[6] = "Falsch";
            v[7] = " ";
            v[8] = " ";
            v[9] = "10";
            v[10] = Konten;
            v[11] = Typen;
            v[12] = "";
            v[13] = System.Convert.ToString(true);
            v[14] = falsch;
            v[15] = falsch;

            // v has 17 slots, but only 0 to 15 are set. String.Join writes the null slot 16 as
            // empty, so the result has 17 fields with 16 NUL separators and ends in a NUL before
            // the CRLF added below.
            z = String.Join("\0", v);

            // abspeichern
            //
            rs1.AddNew();

            datenID += 1;

            rs1.SetLong("ID", datenID);
            rs1.SetValue("Titel", v[0]);
            rs1.SetLong("Typ", 1);
            // Each stored report string ends with a CRLF.
            z += "\r\n";
            rs1.SetValue("Daten", z);
            rs1.SetValue("Datum", MibelixProcs.TodayHbci());
            
            // Umsätze
            //
            v[0] = "Demo Auswertung 2";
            // The second report reuses v, changing only the title, slot 2 and the start date.
            v[1] = System.Convert.ToString(KontoID);
            v[2] = "1";
            v[3] = "1";
            v[4] = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddMonths(-12));
            v[5] = MibelixProcs.TodayHbci();
            v[6] = "Falsch";
            v[7] = " ";
            v[8] = " ";
            v[9] = "10";
            v[10] = Konten;
            v[11] = Typen;
            v[12] = "";
            v[13] = System.Convert.ToString(true);
            v[14] = falsch;
            v[15] = falsch;

            z = String.Join("\0", v);
            rs1.AddNew();

            datenID += 1;

            rs1.SetLong("ID", datenID);
            rs1.SetValue("Titel", v[0]);
            rs1.SetLong("Typ", 1);
            z += "\r\n";
            rs1.SetValue("Daten", z);
            rs1.SetValue("Datum", MibelixProcs.TodayHbci());

            rs1.Update();
            rs1.Close();
        }

        /// <summary>
        /// Adds two payment-traffic records for the account, a credit and a debit, with fixed
        /// amounts and IDs 1 and 2; ErstellDatum joins today's date and time with a colon.
        /// </summary>
        private static void Zahlungsverkehr(Int32 KontoID)
        {
			RecordSet rs = new RecordSet("SELECT * FROM Zahlungsverkehr", User.Db);
            rs.AddNew();

            rs.SetLong("ID", 1);
			rs.SetLong("Flags", 0);
			rs.SetLong("KontoID", KontoID);
			rs.SetLong("Status", 0);
			rs.SetLong("Anzahl", 1);
			rs.SetValue("Betrag", "1234,50");
			rs.SetValue("AuftragsId", "ID-123456");
			rs.SetValue("GutLast", "Gutschrift");
			rs.SetValue("AusführungsDatum", MibelixProcs.TodayHbci());
			rs.SetValue("ErstellDatum", MibelixProcs.TodayHbci() + ":" + MibelixProcs.NowHbci());
			rs.SetValue("Einreichername", "Name des Einreichers");
			rs.SetValue("DateiId", "Datei ID-123456");
			rs.SetValue("HashWert", "HashWert");
			rs.SetValue("ZusatzInfo", "Zusätzliche Informationen zu diesem Zahlungs-Satz");

            rs.AddNew();

            rs.SetLong("ID", 2);
			rs.SetLong("Flags", 0);
			rs.SetLong("KontoID", KontoID);
			rs.SetLong("Status", 0);
			rs.SetLong("Anzahl", 2);
			rs.SetValue("Betrag", "4530,20");
			rs.SetValue("AuftragsId", "ID-6789");
			rs.SetValue("GutLast", "Lastschrift");
			rs.SetValue("AusführungsDatum", MibelixProcs.TodayHbci());
			rs.SetValue("ErstellDatum", MibelixProcs.TodayHbci() + ":" + MibelixProcs.NowHbci());
			rs.SetValue("Einreichername", "Name des Einreichers");
			rs.SetValue("DateiId", "Datei ID-123456");
			rs.SetValue("HashWert", "HashWert");
			rs.SetValue("ZusatzInfo", "Zusätzliche Informationen zu diesem Zahlungs-Satz");

            rs.Update();
            rs.Close();
        }
    }
}
