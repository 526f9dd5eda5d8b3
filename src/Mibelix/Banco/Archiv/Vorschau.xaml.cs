/*
 * Wizard page that previews the archiving and then runs it. OnLoad finds the accounts with
 * bookings before Global.gDatumBis and shows a summary. Plausi calls Archiv.NewArchive or
 * Archiv.AddToArchive according to Global.gModus. SearchAccounts fills Global.gKontoIDs,
 * Global.gUmsCount and Global.gBankIDs. ShowProgress appends lines to lst, which is made visible
 * only for a new archive.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using System.IO;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;


namespace Mibelix.Banco.Archiv
{
    /// <summary>
    /// Interaktionslogik für Vorschau.xaml
    /// </summary>
    public partial class Vorschau : MibelixWizardPage
    {
        #region Construktor
        public Vorschau()
        {
            this.InitializeComponent();
        }
        #endregion

        #region public methods
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }
        #endregion

        #region override methods
        public override bool OnLoad()
        {
            // The progress list stays hidden until archiving starts.
            lst.Visibility = Visibility.Hidden;
            ShowInfos();
            
            return true;
        }

        public override bool Plausi()
        {
            // The no-data text set by ShowInfos keeps archiving from starting.
            if (lbl.Content.ToString().Contains("Es wurden keine Daten"))
                return false;

            bool ok = false;
            Global.gResult = "";

            switch (Global.gModus)
            {
                case Global.eModus.Mod_NewArchive:
                    // For a new archive the progress list is cleared and shown before
                    // Archiv.NewArchive runs. The old-archive path leaves it hidden.
                    lst.Items.Clear();
                    lst.Visibility = Visibility.Visible;
                    ok = Archiv.NewArchive();
                    break;
                case Global.eModus.Mod_OldArchive:
                    ok = Archiv.AddToArchive();
                    break;
            }
            // On success gResult becomes "comp". The folder of the txtDatei of Global.gfrm.d is
            // saved as ExPathArchiv with a trailing backslash, and the wizard form is closed.
            if (ok)
            {
                Global.gResult = "comp";
                Mibelix.Banco.Option.MibelixOption.Serializer.CurUser.Option.Setting.ExPathArchiv = System.IO.Path.GetDirectoryName(Global.gfrm.d.txtDatei.Text) + "\\";
                System.Windows.MessageBox.Show("Die Daten wurden erfolgreich archiviert.", "Archivierung beendet");
                
                Global.gfrm.Close();
            }
            // The page returns false in every case, including after a successful run has closed
            // the form.
            return false;
        }
        #endregion

        #region private methods
        private void ShowInfos()
        {
            SearchAccounts();

            string sInfo = "";

            if (Global.gKontoIDs.Count > 0)
            {
                // A single account gets singular wording. Otherwise both counts are shown, for
                // example "2 Institut(e) und 3 Konten".
                if(Global.gKontoIDs.Count == 1)
                    sInfo = "Es wurden Daten für " + Global.gBankIDs.Count.ToString() + " Institut(e) und 1 Konto gefunden.";
                else
                    sInfo = "Es wurden Daten für " + Global.gBankIDs.Count.ToString() + " Institut(e) und " + Global.gKontoIDs.Count.ToString() + " Konten gefunden.";
                
                sInfo = sInfo + System.Environment.NewLine + "Um die Daten zu archivieren, klicken Sie auf 'Starten'";
            }
            else
            {
                // When no account qualifies, the label names the cutoff date.
                sInfo = "Es wurden keine Daten vor dem " + Global.gDatumBis.ToShortDateString() + " gefunden.";
            }
            lbl.Content = sInfo;
        }
        private void SearchAccounts()
        {
            // The three lists are recreated on every call, so results for an earlier date do not
            // carry over.
            Global.gKontoIDs = new List<int>();
            Global.gUmsCount = new List<int>();
            Global.gBankIDs = new List<int>();
            RecordSet rs = new RecordSet();
            // The cutoff is converted by MibelixProcs.ConvDate2Hbci and compared as a string with
            // Buchungsdatum. The test is strict, so bookings on the cutoff date itself are not
            // counted.
            string datum = MibelixProcs.ConvDate2Hbci(Global.gDatumBis);

            int umsCount = 0;

            // The tables are tried in the order umsätze, UmsZusatz, OffeneUmsätze. The first with
            // a positive count decides, and later tables are not queried. An account with 0 rows
            // in umsätze and 5 in UmsZusatz is added with 5.
            foreach (KontoDaten kto in Global.gKonten.Items)
            {
                rs = new RecordSet("select count(*) from umsätze where KontoID = " + kto.KontoID.ToString() + " AND Buchungsdatum < '" + datum + "'", Global.gDB);
                if ((umsCount = rs.GetLong("count(*)")) > 0)
                {
                    // gKontoIDs and gUmsCount grow together, so the same index belongs to the same
                    // account. gBankIDs keeps each BankID only once.
                    Global.gKontoIDs.Add(kto.KontoID);
                    Global.gUmsCount.Add(umsCount);
                    if (Global.gBankIDs.IndexOf(kto.BankID) < 0)
                        Global.gBankIDs.Add(kto.BankID);
                }
                else
                {
                    rs = new RecordSet("select count(*) from UmsZusatz where KontoID = " + kto.KontoID.ToString() + " AND Buchungsdatum < '" + datum + "'", Global.gDB);
                    if ((umsCount = rs.GetLong("count(*)")) > 0)
                    {
                        Global.gKontoIDs.Add(kto.KontoID);
                        Global.gUmsCount.Add(umsCount);
                        if (Global.gBankIDs.IndexOf(kto.BankID) < 0)
                            Global.gBankIDs.Add(kto.BankID);
                    }
                    else
                    {
                        rs = new RecordSet("select count(*) from OffeneUmsätze where KontoID = " + kto.KontoID.ToString() + " AND Buchungsdatum < '" + datum + "'", Global.gDB);
                        if ((umsCount = rs.GetLong("count(*)")) > 0)
                        {
                            Global.gKontoIDs.Add(kto.KontoID);
                            Global.gUmsCount.Add(umsCount);
                            if (Global.gBankIDs.IndexOf(kto.BankID) < 0)
                                Global.gBankIDs.Add(kto.BankID);
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Appends one line of progress text to lst.
        /// </summary>
        public void ShowProgress(string sText)
        {
            lst.Items.Add(sText);

        }
        #endregion

    }
}
