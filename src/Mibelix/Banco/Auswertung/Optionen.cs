/*
 * Wizard page that collects the evaluation options, copies them into the shared Global.gAusw
 * settings and starts the calculation. Plausi reads the checkboxes, opens the transaction
 * recordset when the chosen variant needs it and then hands over to Berechnung.DoAuswertung.
 * SetOptions works the other way and fills the controls from Global.gAusw. SetAuswDataString
 * flattens the same settings object into one semicolon-separated string in Global.gAuswData.
 * clsCheckView is a node of a checkable tree whose change notifications are held back while
 * Global.gbLoad is false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Interaktionslogik für Optionen.xaml
    /// </summary>
    public partial class Optionen : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        public Optionen()
        {
            InitializeComponent();
        }

        public Grid GetGrid() { return grd; }

        

        #region Implemented abstract members of MibelixWizzardSeite

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Runs when the page is confirmed. Returning false keeps the wizard from going on;
        /// otherwise the result of DoAuswertung is passed back.
        /// </summary>
        public override bool Plausi()
        {
            Global.UpdateUmsZusatz();

            // IsChecked.Value throws if a checkbox is left in the indeterminate (null) state, so
            // these checkboxes must be two-state.
            Global.gAusw.Umbuchung = chkUmbuch.IsChecked.Value;
            Global.gAusw.EinzelKto = chkEinzelKto.IsChecked.Value;
            Global.gAusw.Notizen = chkNotiz.IsChecked.Value;
            // The notes choice is also stored as a program-wide option, not only in this
            // evaluation's settings.
            Mibelix.Banco.Option.MibelixOption.SetFlag(Mibelix.Banco.Option.MibelixOption.mibelixFlags.NotizenInAuswertung, chkNotiz.IsChecked.Value);

            if (Global.gModus == Global.eModus.ChangeStart) {
                // In ChangeStart mode the fourth argument is true for every variant except
                // Kontostand. A failed open stops the page only for non-Kontostand variants;
                // Kontostand goes on to the calculation anyway. This branch returns before
                // txtAuswName is read, so the stored name is kept.
                if (false == Global.OpenUmsatzRecordset(Global.gAusw.KontoID, Global.gAusw.dVon, Global.gAusw.dBis, (Global.gAusw.Variante != Global.eVariante.Kontostand)))
                    if (Global.gAusw.Variante != Global.eVariante.Kontostand)
                        return false;
                return Berechnung.DoAuswertung();
                    
            }

            // Kontostand does not open the transaction recordset here; every other variant does,
            // and fails the page if that open fails.
            if (Global.gAusw.Variante != Global.eVariante.Kontostand) {
                if (false == Global.OpenUmsatzRecordset(Global.gAusw.KontoID, Global.gAusw.dVon, Global.gAusw.dBis))
                    return false;
            }

            Global.gAusw.Name = txtAuswName.Text;
            return Berechnung.DoAuswertung();
        }
        #endregion

        /// <summary>
        /// Copies back only these three values; the other checkboxes keep whatever state they
        /// already have.
        /// </summary>
        public void SetOptions()
        {
            chkEinzelKto.IsChecked = Global.gAusw.EinzelKto;
            chkUmbuch.IsChecked = Global.gAusw.Umbuchung;
            txtAuswName.Text = Global.gAusw.Name;
        }

        /// <summary>
        /// Builds the record in a fixed field order: name, variant number, Darstellung, -1 or 0 for
        /// rbVon, range, from and to dates, account, account list, five flags, three tilde lists,
        /// Kostenstelle, three flags, graph settings and BisString. ToShortDateString follows the
        /// current culture, so the date text depends on regional settings.
        /// </summary>
        private void SetAuswDataString()
        {
            string sIDs = "";

            Global.gAuswData = Global.gAusw.Name + ";";
            Global.gAuswData += ((int)Global.gAusw.Variante).ToString() + ";";
            Global.gAuswData += Global.gAusw.Darstellung.ToString() + ";";
            Global.gAuswData += (Global.gfrmAusw.z.rbVon.IsChecked.Value ? "-1;" : "0;");
            Global.gAuswData += Global.gAusw.Bereich + ";";
            Global.gAuswData += Global.gAusw.dVon.ToShortDateString() + ";";
            Global.gAuswData += Global.gAusw.dBis.ToShortDateString() + ";";
            Global.gAuswData += Global.gAusw.KontoID.ToString() + ";";
            // Each ID gets a colon after it, so the accounts 3 and 7 give "3:7:" with the trailing
            // colon kept.
            foreach (clsKonto Kto in Global.gAusw.Konten)
            {
                sIDs += Kto.KontoID + ":";
            }
            Global.gAuswData += sIDs + ";";
            Global.gAuswData += Global.gAusw.Umbuchung ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.NullAnzeigen ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.EinzelKto ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.HauptKatSumme ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.Notizen ? "1;" : "0;";
            sIDs = "";
            string sEmpf = "";
            string sOL = "";
            if (Global.gAusw.AuswahlIDs != null)
            {
                // The three lists are walked by the length of AuswahlIDs, and shorter lists are
                // padded with "" or "0". For example, IDs [5,9], Empf [x] and levels [0,1] give
                // "5~9", "x~" and "0~1" once the last tilde is cut.
                for (int i = 0; i < Global.gAusw.AuswahlIDs.Count; i++)
                {
                    sIDs += (Global.gAusw.AuswahlIDs.Count > i ? Global.gAusw.AuswahlIDs[i].ToString() : "0") + "~";
                    sEmpf += (Global.gAusw.AuswahlEmpf.Count > i ? Global.gAusw.AuswahlEmpf[i].ToString() : "") + "~";
                    sOL += (Global.gAusw.OutlineLevel.Count > i ? Global.gAusw.OutlineLevel[i].ToString() : "0") + "~";
                }
                if (sIDs.Length > 0) sIDs = sIDs.Substring(0, sIDs.Length - 1);
                if (sEmpf.Length > 0) sEmpf = sEmpf.Substring(0, sEmpf.Length - 1);
                if (sOL.Length > 0) sOL = sOL.Substring(0, sOL.Length - 1);
            }
            Global.gAuswData += sIDs + ";";
            Global.gAuswData += sEmpf + ";";
            Global.gAuswData += sOL + ";";
            Global.gAuswData += Global.gAusw.Kostenstelle + ";";
            Global.gAuswData += Global.gAusw.AnzeigeUms ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.AktMonth ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.NoSaldo ? "1;" : "0;";
            // Called just before GraphSettings is read.
            Global.GetChartLookAndFeel();
            // Semicolons inside the graph settings become tildes so they do not split the record
            // into extra fields.
            Global.gAuswData += Global.gAusw.GraphSettings.Replace(";", "~");
            Global.gAuswData += ";" + Global.gAusw.BisString + ";";
        }

    }

    public class clsCheckView : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raised every time isChecked was changed
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// While Global.gbLoad is false, neither the binding event nor chkClick runs. The node is
        /// passed to chkClick only when chkUnterkat is checked.
        /// </summary>
        void OnChanged(string prop)
        {
            if (!Global.gbLoad) return;

            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));

            if (Global.gfrmAusw.a.chkUnterkat.IsChecked.Value)
            {
                Global.gfrmAusw.a.chkClick(this);
            }

        }

        public bool Empfaenger { get; set; }

        List<clsCheckView> mChildren = new List<clsCheckView>();

        bool _isChecked = false;

        /// <summary>
        /// Checked Property
        /// </summary>
        public bool isChecked
        {
            get { return _isChecked; }
            // Sends a notification on every assignment, even when the value does not change.
            set
            {
                _isChecked = value;
                OnChanged("isChecked");
            }
        }

        public Mibelix.Banco.Procs.KategorieDaten dKat { get; set; }

        /// <summary>
        /// Collection property containing all the children
        /// </summary>
        public List<clsCheckView> Children
        {
            get { return mChildren; }
        }

        /// <summary>
        /// dKat must be set before Name, SubText, Einnahme or GetColor is read.
        /// </summary>
        public string Name { get { return dKat.Name; } }
        public int OutlineLevel { get; set; }
        public string SubText { get { if (Empfaenger) return ""; return dKat.SubText; } }
        public bool Einnahme { get { return dKat.Einnahme; } }

        public System.Windows.Media.Brush GetColor
        {
            get
            {
                // Empfaenger is tested first, so dKat is not read for recipient entries. An ID of
                // -2 gives black, while -1 falls through to green for income or red otherwise.
                if (Empfaenger || dKat.ID < -1)
                    return Brushes.Black;
                if (Einnahme)
                    return Brushes.Green;
                return Brushes.Red;
            }
        }
    }
}
