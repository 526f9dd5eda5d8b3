/*
 * Turns a set of selected invoices into payment orders for a chosen account, either as one single
 * SEPA order per invoice or as one collective order with its single entries. The constructor takes
 * the invoice ids and their expected total, and Init fills the labels and the account list. Save
 * checks first that the account permits the FinTS transaction, then dispatches on the
 * Einzel/Sammel radio choice. The collective path writes its single rows with SammelID -1 inside a
 * transaction and, once count and sum match the caller's figures, creates the header and relinks
 * those rows to its id. Callers read Option and KontoID after the dialog closes.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmRechnungSend.xaml
    /// </summary>
    public partial class frmRechnungSend : MibelixFormBase
    {
        /// <summary>
        /// Currently selected account; replaced on every account combo change and used by Plausi,
        /// the KontoID property and both save paths.
        /// </summary>
        private KontoDaten _kd;
        //======================================================
        private int _KontoID = 0;
        /// <summary>
        /// Number of invoice ids passed in, compared against the rows actually written in the
        /// collective path.
        /// </summary>
        private int _Anzahl = 0;
        /// <summary>
        /// Expected total, rounded to two places in the constructor so it can be compared exactly
        /// with the rounded collective sum.
        /// </summary>
        private double _Betrag = 0.0;
        /// <summary>
        /// True for single orders and false for a collective order; set only by the
        /// rbEinzel/rbSammel handlers and read by Plausi and Save.
        /// </summary>
        private bool _Einzel = true;
        /// <summary>
        /// Ids of the selected invoices; clsRechnung.GetSQL builds the query for both save paths
        /// from this list.
        /// </summary>
        private List<int> _RechIDs = new List<int>();
        /// <summary>
        /// Selected index of cboZuRech, exposed unchanged through Option.
        /// </summary>
        private int _option = 0;
        //============================================================
        private bool mSkonto = false;
        //============================================================
        public frmRechnungSend(int KontoID, double Betrag, List<int> RechIDs)
        {
            InitializeComponent();
            _KontoID = KontoID;
            // The account object is looked up once here; afterwards cboKonto_SelectionChanged
            // overwrites it.
            _kd = User.Konten.ItemByID(_KontoID);

            // The count is taken at construction, so later changes to the caller's list are not
            // reflected in _Anzahl, while _RechIDs still refers to the same list.
            _Anzahl = RechIDs.Count;
            _Betrag = Math.Round(Betrag, 2);
            _RechIDs = RechIDs;
            // User option that, when set, appends " abzgl. Skonto" to the purpose text of every
            // discounted payment.
            mSkonto = Mibelix.Banco.Option.MibelixOption.Serializer.CurUser.Option.Flag.RechSkontoInVwz;
            Init();
        }
        //=========================================================================
        private void Init()
        {
            this.Background = Mibelix.Banco.Option.MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Hintergrund);
            // The bottom toolbar gets the same background as the window.
            tbUnten.Background = this.Background;

            lblAnzahl.Content = _Anzahl.ToString();

            // Shown without currency here; the account selection handler rewrites it with the
            // currency appended.
            lblBetrag.Content = MibelixProcs.FormatBetragOut(_Betrag);
            User.Konten.Anzeige(cboKonto);
            cboKonto.SelectKontoWithID(_KontoID);

            // These keys are the ones tbUnten_Click switches on.
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }
        //============================================================
        public int Option
        {
            // Index chosen in cboZuRech, 0 until the user changes it.
            get { return _option; }
        }
        public int KontoID
        {
            // Reflects the account selected in the combo, not the id passed to the constructor;
            // both save paths write this value into their rows.
            get { return _kd.KontoID; }
        }
        //============================================================
        private void Save()
        {
            // Nothing is written unless Plausi passes; on success DataChanged and DialogResult are
            // set, and the dialog closes either way, leaving DialogResult unset on failure.
            bool bFlag = false;
            if(!Plausi())
                return;

            if (_Einzel)
                bFlag = SaveAsEinzel();
            else
                bFlag = SaveAsSammel();

            if (bFlag)
            {
                User.DataChanged = true;
                this.DialogResult = true;
            }
            this.Close();
        }
        //======================================================
        private bool Plausi()
        {
            // ist SEPA-Überweisung erlaubt?
            if (_Einzel)
            {
                // HKCCS is the FinTS code checked for single SEPA transfers on the selected
                // account; a refusal shows a message and keeps the dialog open.
                if (!clsGVs.HbGVErlaubt("HKCCS", false, _kd.KontoID))
                {
                    System.Windows.MessageBox.Show("Das gewählte Konto unterstützt keine SEPA-Überweisungen.\r\n\r\nBitte ein anderes Konto wählen", "Fällige Rechnungen ausführen");
                    return false;
                }
            }
            // ist SEPA-Sammelüberweisung erlaubt?
            if (!_Einzel)
            {
                // The collective path checks HKCCM instead.
                if (!clsGVs.HbGVErlaubt("HKCCM", false, _kd.KontoID))
                {
                    System.Windows.MessageBox.Show("Das gewählte Konto unterstützt keine SEPA-Sammelüberweisungen.\r\n\r\nBitte ein anderes Konto wählen", "Fällige Rechnungen ausführen");
                    return false;
                }
            }

            return true;
        }
        //============================================================
        private bool SaveAsEinzel()
        {
            try
            {
                // One order row is built per invoice row returned by this query.
                string strSql = clsRechnung.GetSQL(_RechIDs);
                // A query that matches no rows, opened only to get a record set to add the new
                // rows to.
                RecordSet rsAuft = new RecordSet("Select * from Aufträge where ID = 0", User.Db);
                // Ids continue from the current highest id in Aufträge and are incremented once
                // per invoice.
                int iID = clsDb.FindLastID("Aufträge") + 1;
                int iHeute = 0;
                // Today's date and each invoice's discount date are both parsed to integers and
                // compared numerically; if a parse fails the value stays 0.
                int.TryParse(MibelixProcs.TodayHbci(), out iHeute);
                int iDatum = 0;
                string strText = "";
                double dBetrag = 0;
                double dSkonto = 0.0;
                int iAnzahl = 0;
                using (RecordSet rs = new RecordSet(strSql, User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF) // aktueller Eintrag liegt jenseits des letzten Eintrageiner Tabelle
                    {
                        rsAuft.AddNew();
                        rsAuft.SetLong("ID", iID++);
                        rsAuft.SetLong("Typ", 0); //Online
                        rsAuft.SetLong("Status", 5);
                        rsAuft.SetLong("KontoID", KontoID);
                        rsAuft.SetValue("Name", rs.GetValue("Name"));

                        // An unparsable or empty SkontoDatum leaves iDatum at 0, which is below
                        // iHeute, so the full amount is used. A discount date equal to today still
                        // gets the discount.
                        int.TryParse(rs.GetValue("SkontoDatum"), out iDatum);
                        if (iDatum < iHeute)
                        {
                            // Past the discount date, the Betrag1 text is copied unchanged and no
                            // suffix is added.
                            rsAuft.SetValue("Betrag", rs.GetValue("Betrag1"));
                            strText = rs.GetValue("VWZ1");
                        }
                        else
                        {
                            dBetrag = MibelixProcs.BetragWert(rs.GetValue("Betrag1"));
                            dSkonto = MibelixProcs.BetragWert(rs.GetValue("Skonto"));
                            // Skonto is a percentage. For example, Betrag1 100,00 with Skonto 3
                            // gives 100 * 97 / 100 = 97,00, which is then formatted back to an
                            // amount string.
                            dBetrag = dBetrag * (100.0 - dSkonto) / 100.0;
                            rsAuft.SetValue("Betrag", MibelixProcs.FormatBetrag(dBetrag.ToString()));
                            strText = rs.GetValue("VWZ1");
                            if(mSkonto)
                                strText += " abzgl. Skonto";
                        }
                            
                        rsAuft.SetValue("Währung", rs.GetValue("Währung"));
                        rsAuft.SetValue("TextSchl", rs.GetValue("TextSchl"));
                        rsAuft.SetValue("Vwz", strText);
                        rsAuft.SetValue("EmpfKonto", rs.GetValue("KontoNummer"));
                        rsAuft.SetValue("EmpfBLZ", rs.GetValue("Bankleitzahl"));
                        // An immediate transfer gets HKCCS. Otherwise the order is written as
                        // HKCSE with the execution date from dtAm; a missing date makes .Value
                        // throw, which ends in the catch below.
                        if (rbSofort.IsChecked.Value)
                            rsAuft.SetValue("Kennung", "HKCCS");
                        else
                        {
                            rsAuft.SetValue("Kennung", "HKCSE");
                            rsAuft.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dtAm.SelectedDate.Value));
                        }
                        rsAuft.SetValue("EndToEndId", rs.GetValue("EndToEndId"));
                        rsAuft.SetValue("Datum", MibelixProcs.TodayHbci());
                        rsAuft.SetValue("Zeit", MibelixProcs.NowHbci());
                        rs.MoveNext();
                        iAnzahl++;
                    }
                    // Update runs once, after the loop, and only when at least one invoice row was
                    // read.
                    if (iAnzahl > 0) rsAuft.Update();
                }
                rsAuft.Close();
                // The message wording depends on how many invoices were processed: none, one or
                // several.
                if (iAnzahl == 0)
                    strText = "Der Auftrag konnte nicht gespeichert werden";
                else if (iAnzahl == 1)
                    strText = "Der Auftrag wurde zu den offenen Aufträgen hinzugefügt";
                else
                    strText = "Die Aufträge wurden zu den offenen Aufträgen hinzugefügt";
                System.Windows.MessageBox.Show(strText, "Rechungen ausführen");
            }
            catch (Exception ex)
            {
                // Any exception is reported with its full text and the method returns false, so
                // Save does not set DialogResult.
                System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Fällige Rechnungen ausführen: Einzel");
                return false;
            }
            return true;
        }
        //============================================================
        private bool SaveAsSammel()
        {
            try
            {
                bool bAuftrag = false;
                // The overload returns the new SammelAufträge id, or 0 on any abort. bAuftrag is
                // set once the header row has been built.
                int iID = SaveAsSammel(ref bAuftrag);
                if (iID > 0)
                {
                    if (bAuftrag)
                    {
                        // The header row is read back so clsSammel.AuftragEinfügen can queue it as
                        // an open order in Sammel1 mode.
                        using (RecordSet rs = new RecordSet($"SELECT * FROM SammelAufträge WHERE Id = {iID}", User.Db))
                        {
                            rs.MoveFirst();
                            // The header is queued only when it has entries and an account.
                            if (rs.GetLong("Anzahl") > 0 && rs.GetLong("KontoID") > 0)
                            {
                                clsSammel.AuftragEinfügen(rs, clsSammel.AuftragsModus.Sammel1);
                                clsAnzeige.ZeigeAnzahlAufträge();
                                System.Windows.MessageBox.Show("Der Sammelauftrag wurde zu den offenen Aufträgen hinzugefügt", "Rechungen ausführen");
                            }
                        }
                    }
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Fällige Rechnungen ausführen: Sammel");
                return false;
            }
            return true;
        }
        //============================================================
        private int SaveAsSammel(ref bool bAuftrag)
        {
            int iID = 0;
            double dBetrag = 0.0;
            try
            {
                string strSql = clsRechnung.GetSQL(_RechIDs);
                // ...... nur zur Kontrolle
                using (RecordSet rsTest = new RecordSet(strSql, User.Db))
                {
                    // Guards against invoices that no longer exist. For example, five selected ids
                    // with only four rows found aborts before anything is written.
                    if (rsTest.RecordCount != _RechIDs.Count)
                    {
                        string str = $"Gewählte Rechnungen = {_RechIDs.Count}, gefundene Rechnungen = {rsTest.RecordCount}";
                        System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + str, "Fällige Rechnungen ausführen: Sammel");
                        return 0;
                    }
                }
                // SammelID -1 marks single entries not yet attached to a collective order. Rows
                // left over from earlier runs would otherwise be swept into this order by the
                // final UPDATE, so the user must either bundle them into a separate order or
                // cancel.
                using (RecordSet rs = new RecordSet("Select * from SammelEinzel where SammelID = -1", User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        string str = "Es wurden " + rs.RecordCount + " nicht zugeordnete Einzelaufträge gefunden. Möchten Sie diese zu einem Sammelauftrag hinzufügen?";
                        if (System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + str, "Fällige Rechnungen ausführen: Sammel", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                        {
                            // This runs before BeginTrans, so the bundled order stays in the
                            // database even if this collective order later fails.
                            if (!SaveToTempSammel())
                                return 0;
                        }
                        else
                            return 0;
                    }
                }
                // New single entries are added to this record set and saved with one Update after
                // the totals have been checked.
                RecordSet rsSam = new RecordSet("Select * from SammelEinzel", User.Db);
                int iEinzelId = clsDb.FindLastID("SammelEinzel") + 1;
                int iAnzahl = 0;
                int iHeute = 0;
                int.TryParse(MibelixProcs.TodayHbci(), out iHeute);
                int iDatum = 0;
                string strText = "";
                double dBetrag1 = 0;
                double dSkonto = 0.0;
                // From here on, the single entries, the header and the relinking are committed or
                // rolled back together.
                User.Db.BeginTrans();
                using (RecordSet rs = new RecordSet(strSql, User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF) // aktueller Eintrag liegt jenseits des letzten Eintrageiner Tabelle
                    {
                        rsSam.AddNew();
                        rsSam.SetLong("ID", iEinzelId++);
                        rsSam.SetValue("Konto_Empf", rs.GetValue("KontoNummer"));
                        rsSam.SetValue("BLZ_Empf", rs.GetValue("Bankleitzahl"));
                        rsSam.SetValue("Name", rs.GetValue("Name"));
                        // Same discount rule as the single path: a discount date below today means
                        // the full amount, anything else means the reduced amount.
                        int.TryParse(rs.GetValue("SkontoDatum"), out iDatum);
                        if (iDatum < iHeute)
                        {
                            rsSam.SetValue("Betrag", rs.GetValue("Betrag1"));
                            strText = rs.GetValue("VWZ1");
                            // The running total adds the amount actually written for each row,
                            // full or discounted.
                            dBetrag += MibelixProcs.BetragWert(rs.GetValue("Betrag1"));
                        }
                        else
                        {
                            dBetrag1 = MibelixProcs.BetragWert(rs.GetValue("Betrag1"));
                            dSkonto = MibelixProcs.BetragWert(rs.GetValue("Skonto"));
                            dBetrag1 = dBetrag1 * (100.0 - dSkonto) / 100.0;
                            rsSam.SetValue("Betrag", MibelixProcs.FormatBetrag(dBetrag1.ToString()));
                            strText = rs.GetValue("VWZ1");
                            if (mSkonto)
                                strText += " abzgl. Skonto";
                            // For example, invoices of 100,00 (past the discount date) and 50,00
                            // with 2 % Skonto add up to 100 + 49 = 149,00.
                            dBetrag += dBetrag1;
                        }
                        rsSam.SetValue("Währung", rs.GetValue("Währung"));
                        rsSam.SetValue("TextSchl", rs.GetValue("TextSchl"));
                        rsSam.SetValue("Vwz", strText);
                        // Temporary marker; replaced with the real header id after the header is
                        // written.
                        rsSam.SetLong("sammelID", -1);
                        // The single entries get HKCME for immediate execution and HKCCM
                        // otherwise.
                        if (rbSofort.IsChecked.Value)
                            rsSam.SetValue("Kennung", "HKCME");
                        else
                        {
                            rsSam.SetValue("Kennung", "HKCCM");
                        }
                        rsSam.SetLong("Kategorie", rs.GetLong("Kategorie"));
                        rsSam.SetValue("zusatz", rs.GetValue("Notiz"));
                        rsSam.SetValue("EndToEndId", rs.GetValue("EndToEndId"));
                        iAnzahl++;
                        rs.MoveNext();

                    }
                }
                // Rounding to two places makes the exact comparison with the rounded _Betrag
                // possible. In the example above, a caller total of 150,00 against 149,00 aborts,
                // so the dialog's expected total must already include any discount.
                dBetrag = Math.Round(dBetrag, 2);
                // On any mismatch the unsaved rows are discarded, the transaction is rolled back,
                // and both counts and sums are shown.
                if (iAnzahl != _Anzahl || _Betrag != dBetrag)
                {
                    rsSam.Close();
                    User.Db.RollbackTrans();
                    string str = $"Gewählte Rechnungen: Anzahl = {_Anzahl}, Betrag = {_Betrag}";
                    str += $"\r\n Sammelauftrag: Anzahl = {iAnzahl}, Betrag = {dBetrag}";
                    System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + str, "Fällige Rechnungen ausführen: Sammel");
                    return 0;
                }
                rsSam.Update();
                rsSam.Close();
                using (RecordSet rsSammelAuftrag = new RecordSet("Select * from SammelAufträge", User.Db))
                {
                    // An id of 0 means no id could be obtained; the transaction is rolled back
                    // before any header is written.
                    iID = clsSammel.GetNewSammelID();
                    if (iID == 0)
                    {
                        User.Db.RollbackTrans();
                        System.Windows.MessageBox.Show("Der Sammelauftrag konnte nicht erstellt werden", "Fällige Rechnungen ausführen: Sammel");
                        return 0;
                    }
                    rsSammelAuftrag.AddNew();
                    rsSammelAuftrag.SetLong("ID", iID);
                    // The name carries the creation date and time down to seconds.
                    rsSammelAuftrag.SetValue("Name", "Sammel_Rechnung_" + DateTime.Now.ToString("dd.MM.yyyy_HH:mm:ss"));
                    rsSammelAuftrag.SetLong("status", 0);
                    rsSammelAuftrag.SetValue("RefNr", "");
                    // For the header, an immediate order gets HKCCM with an empty execution date;
                    // otherwise it gets HKCME with the date from dtAm.
                    if (rbSofort.IsChecked.Value)
                    {
                        rsSammelAuftrag.SetValue("AusfDatum", "");
                        rsSammelAuftrag.SetValue("Kennung", "HKCCM");
                    }
                    else
                    {
                        rsSammelAuftrag.SetValue("Kennung", "HKCME");
                        rsSammelAuftrag.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dtAm.SelectedDate.Value));
                    }
                    bAuftrag = true;
                    rsSammelAuftrag.SetLong("Flags", 16);
                    rsSammelAuftrag.SetLong("KontoID", KontoID);
                    // The header currency is taken from User.AktivKonto, not from the selected
                    // account _kd.
                    rsSammelAuftrag.SetValue("Währung", User.AktivKonto.KontoWährung);
                    // The count and amount are the values just verified against the caller's
                    // figures.
                    rsSammelAuftrag.SetLong("Anzahl", iAnzahl);
                    rsSammelAuftrag.SetValue("Betrag", MibelixProcs.FormatBetrag(dBetrag.ToString()));
                    rsSammelAuftrag.Update();
                }
                // Because the pre-check removed or rejected older -1 rows, this attaches exactly
                // the entries written in this call.
                User.Db.Execute("UPDATE SammelEinzel set SammelID = " + iID + " where SammelID = -1");
                User.Db.CommitTrans();
                clsAnzeige.ZeigeAnzahlSammelAuftr();
            }
            catch (Exception ex)
            {
                // Only the exception message is shown here. The outer SaveAsSammel receives 0 and
                // returns false.
                System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Fällige Rechnungen ausführen: Sammel");
                User.Db.RollbackTrans();
                return 0;
            }
            return iID;
        }
        //============================================================
        private bool SaveToTempSammel()
        {
            // The id is fetched before the record set is opened; if it is 0, nothing is written.
            int iID = clsSammel.GetNewSammelID();
            string name = "Sammel_Nicht_Zugeordnet_" + DateTime.Now.ToString("dd.MM.yyyy_HH:mm:ss");
            using (RecordSet rs = new RecordSet("Select * from SammelAufträge", User.Db))
            {
                if (iID == 0)
                {
                    System.Windows.MessageBox.Show("Der Sammelauftrag konnte nicht erstellt werden", "Fällige Rechnungen ausführen: Sammel");
                    return false;
                }
                rs.AddNew();
                rs.SetLong("ID", iID);
                rs.SetValue("Name", name);
                rs.SetLong("status", 0);
                rs.SetValue("RefNr", "");
                rs.SetValue("AusfDatum", "");
                rs.SetValue("Kennung", "HKCCM");
                rs.SetLong("Flags", 16);
                rs.SetLong("KontoID", KontoID);
                rs.SetValue("Währung", User.AktivKonto.KontoWährung);
                // The count and amount written here are placeholder values.
                // clsSammel.UpdateSammelDetails is called for this id after the orphaned rows are
                // attached.
                rs.SetLong("Anzahl", 1);
                rs.SetValue("Betrag", "0");
                rs.Update();
            }
            // Every entry still marked -1 moves to this new order, which lets the caller's
            // pre-check proceed.
            User.Db.Execute("Update Sammeleinzel set SammelID = " + iID + " where SammelID = -1");
            clsSammel.UpdateSammelDetails(iID);
            System.Windows.MessageBox.Show("Der Sammelauftrag '" + name + "' wurde angelegt", "Fällige Rechnungen ausführen: Sammel");
            return true;
        }
        //============================================================
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        //==============================================================================
        private void tbUnten_Click(string key)
        {
            // The keys match those registered in Init; any other key is ignored.
            switch (key)
            {
                case "ok":
                    {
                        Save();
                        break;
                    }
                case "cancel":
                    {
                        this.Close();
                        break;
                    }
                default:
                    break;
            }
        }
        //=============================================================================
        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the selected item is not a KontoDaten, _kd becomes null and the labels keep their
            // previous text.
            _kd = cboKonto.SelectedItem as KontoDaten;
            if (_kd != null)
            {
                lblAnzahl.Content = _Anzahl.ToString();
                lblBetrag.Content = MibelixProcs.FormatBetragOut(_Betrag) + " " + _kd.KontoWährung;
                // Shows the balance after payment. For example, a Saldo of 1000,00 with a total of
                // 149,00 shows 851,00 plus the account currency.
                lblSaldo.Content = MibelixProcs.FormatBetragOut(MibelixProcs.BetragWert(_kd.Saldo) - _Betrag) + " " + _kd.KontoWährung;
                //============================================================
                hdKonto.Title = "Saldo vom " + MibelixProcs.ConvHbci2DateString(_kd.SaldoStand) + " um " + MibelixProcs.ConvTime2String(_kd.SaldoZeit) + " Uhr " + _kd.KontoWährung + " " + MibelixProcs.FormatBetragOut(_kd.Saldo);
            }
        }
        //=============================================================================
        private void cboZuRech_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only stored here; the Option property hands it to the caller.
            _option = cboZuRech.SelectedIndex;
        }
        //=============================================================================
        private void rbSofort_Click(object sender, RoutedEventArgs e)
        {
            // An immediate execution needs no date, so the picker is disabled. The save paths
            // decide by rbSofort, not by this state.
            dtAm.IsEnabled = false;
        }
        //===============================================================
        private void rbAm_Click(object sender, RoutedEventArgs e)
        {
            dtAm.IsEnabled = true;
        }
        //===============================================================
        private void rbEinzel_Click(object sender, RoutedEventArgs e)
        {
            // Plausi and Save read this flag; it decides between the HKCCS and HKCCM checks and
            // between the single and collective save paths.
            _Einzel = true;
        }
        //===============================================================
        private void rbSammel_Click(object sender, RoutedEventArgs e)
        {
            _Einzel = false;
        }
        //===============================================================
    }
}
